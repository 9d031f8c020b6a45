#!/usr/bin/env python3
"""Starts the station's file servers on this machine with real servers from Debian's packages:
Python's http.server on port 80 (http://fs-*.example/rt/Files/) and pyftpdlib on port 2120
(ftp://fs-*.example:2120/Files/), both serving --root. The FTP server takes the logins the code
gives (the withheld placeholders as written). Without --root content it makes a small one: a test
image, software version files (Intel HEX images starting with their version header, see
stubs/robot), "Local DB Tamplate.zip" and "STM Software Programmer.zip".
Run it with Debian's python3 (/usr/bin/python3), where python3-pyftpdlib is installed.
"""
import argparse, functools, http.server, os, threading, zipfile

LOGINS = [("<SERVER_USER>", "<SERVER_PASSWORD>"), ("<FTP_USER>", "<FTP_PASSWORD>"), ("<SERVER_USERNAME>", "<SERVER_PASSWORD>")]
STM_PROGRAMMER_SIZE = 7352572  # the size Check_for_local_files expects


def firmware_hex(release_id, test_id, size=1024):
    """An Intel HEX image whose first bytes are its version: release id (2 bytes), test id."""
    image = bytes([release_id >> 8, release_id & 0xFF, test_id]) + bytes(i % 251 for i in range(size - 3))
    lines = []
    for address in range(0, size, 16):
        record = bytes([16, address >> 8, address & 0xFF, 0]) + image[address:address + 16]
        lines.append(":" + (record + bytes([-sum(record) & 0xFF])).hex().upper())
    return "\n".join(lines + [":00000001FF"]) + "\n"


def make_content(files):
    os.makedirs(os.path.join(files, "Test Images"), exist_ok=True)
    os.makedirs(os.path.join(files, "Software Versions"), exist_ok=True)
    os.makedirs(os.path.join(files, "Buttons Icon", "Drive"), exist_ok=True)
    with open(os.path.join(files, "Test Images", "battery.png"), "wb") as f:
        f.write(b"PNG battery test image")
    with open(os.path.join(files, "Buttons Icon", "Drive", "drive.png"), "wb") as f:
        f.write(b"PNG drive button")
    for name, release_id, test_id in (("RC_261_8", 261, 8), ("RX_262_1", 262, 1), ("CR_262_1", 262, 1)):
        with open(os.path.join(files, "Software Versions", name + ".hex"), "w") as f:
            f.write(firmware_hex(release_id, test_id))
    with zipfile.ZipFile(os.path.join(files, "Local DB Tamplate.zip"), "w") as z:
        z.writestr("README.txt", "Local copies of the station tables, one file per catalog.\n")
    with zipfile.ZipFile(os.path.join(files, "STM Software Programmer.zip"), "w", zipfile.ZIP_DEFLATED) as z:
        z.writestr("STM_Programmer.bin", bytes(STM_PROGRAMMER_SIZE))


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--root", default="/tmp/file-servers")
    parser.add_argument("--http-port", type=int, default=80)
    parser.add_argument("--ftp-port", type=int, default=2120)
    parser.add_argument("--link", help="unused; accepted like the other stand-ins")
    args = parser.parse_args()
    files = os.path.join(args.root, "rt", "Files")
    if not os.path.isdir(files):
        make_content(files)

    handler = functools.partial(http.server.SimpleHTTPRequestHandler, directory=args.root)
    handler.log_message = lambda *_: None
    web = http.server.ThreadingHTTPServer(("0.0.0.0", args.http_port), handler)
    threading.Thread(target=web.serve_forever, daemon=True).start()
    from pyftpdlib.authorizers import DummyAuthorizer
    from pyftpdlib.handlers import FTPHandler
    from pyftpdlib.servers import FTPServer
    authorizer = DummyAuthorizer()
    for user, password in LOGINS:
        authorizer.add_user(user, password, os.path.join(args.root, "rt"), perm="elr")
    FTPHandler.authorizer = authorizer
    server = FTPServer(("0.0.0.0", args.ftp_port), FTPHandler)
    print("file servers: http %d and ftp %d serving %s" % (args.http_port, args.ftp_port, files), flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
