#!/usr/bin/env python3
"""Starts the mail server the station sends through (smtp.gmail.com:587, pointed at 127.0.0.1):
Debian's python3-aiosmtpd with STARTTLS on the certificate trust_cert.sh makes, accepting any login
and storing each received message as a file in --maildir. Run it with Debian's python3.
"""
import argparse, os, ssl, time, uuid
from aiosmtpd.controller import Controller
from aiosmtpd.smtp import AuthResult


class Store:
    def __init__(self, maildir):
        self.maildir = maildir

    async def handle_DATA(self, server, session, envelope):
        name = os.path.join(self.maildir, "%d-%s.eml" % (time.time() * 1000, uuid.uuid4().hex[:6]))
        with open(name, "wb") as f:
            f.write(envelope.original_content)
        return "250 OK"


def any_login(server, session, envelope, mechanism, auth_data):
    return AuthResult(success=True)


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, default=587)
    parser.add_argument("--maildir", default="/tmp/smtp-mail")
    parser.add_argument("--cert", default="/tmp/smtp-cert")
    parser.add_argument("--link", help="unused; accepted like the other stand-ins")
    args = parser.parse_args()
    os.makedirs(args.maildir, exist_ok=True)
    context = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
    context.load_cert_chain(os.path.join(args.cert, "cert.pem"), os.path.join(args.cert, "key.pem"))
    controller = Controller(Store(args.maildir), hostname="0.0.0.0", port=args.port, tls_context=context,
                            require_starttls=True, authenticator=any_login, auth_require_tls=True)
    controller.start()
    print("mail server on port %d, messages in %s" % (args.port, args.maildir), flush=True)
    try:
        while True:
            time.sleep(3600)
    finally:
        controller.stop()


if __name__ == "__main__":
    main()
