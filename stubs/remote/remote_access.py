#!/usr/bin/env python3
"""Stand-in for the remote-access server, on HTTP port 8082 (robotoolsfs*.synodor.example).

It reaches robots on its own serial lines (--robot SERIAL=PATH, e.g. a robot stand-in's link) and
relays bytes between a station's session and that robot:
  POST /remote_access/session/open (robot_serial, station, session_id, new_session) answers the
      session id; the id offered is kept unless new_session is True. An unknown serial or an
      empty station is refused (403).
  POST /remote_access/session/ID/to_robot writes the body to the robot.
  GET  /remote_access/session/ID/from_robot answers the robot's bytes received since the last pull.
  POST /remote_access/session/ID/close ends the session.
"""
import argparse, http.server, itertools, os, threading, tty, urllib.parse

ids = itertools.count(1000)


class Robot_line:
    """A robot's serial line; the bytes it sends are kept for the session's next pull."""

    def __init__(self, path):
        self.fd = os.open(path, os.O_RDWR | os.O_NOCTTY)
        tty.setraw(self.fd)
        self.received = bytearray()
        self.lock = threading.Lock()
        threading.Thread(target=self.read, daemon=True).start()

    def read(self):
        while True:
            data = os.read(self.fd, 1024)
            with self.lock:
                self.received += data

    def take(self):
        with self.lock:
            data, self.received = bytes(self.received), bytearray()
        return data


class Handler(http.server.BaseHTTPRequestHandler):
    def answer(self, status, body=b""):
        self.send_response(status)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def session(self, parts):
        """The robot line of the session named in the path, or None."""
        try:
            return self.server.sessions.get(int(parts[2]))
        except ValueError:
            return None

    def do_GET(self):
        parts = self.path.strip("/").split("/")
        line = self.session(parts) if len(parts) == 4 and parts[3] == "from_robot" else None
        if line is None:
            self.answer(404)
            return
        self.answer(200, line.take())

    def do_POST(self):
        parts = self.path.strip("/").split("/")
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if parts[:3] == ["remote_access", "session", "open"]:
            form = {k: v[0] for k, v in urllib.parse.parse_qs(body.decode("utf-8")).items()}
            line = self.server.robots.get(form.get("robot_serial", ""))
            if line is None or not form.get("station"):
                self.answer(403, b"Unknown robot serial or station")
                return
            offered = int(form.get("session_id", "0"))
            session_id = offered if offered and form.get("new_session") != "True" else next(ids)
            # One session per robot: a new one ends the last.
            for old in [k for k, v in self.server.sessions.items() if v is line]:
                del self.server.sessions[old]
            self.server.sessions[session_id] = line
            line.take()
            self.answer(200, str(session_id).encode())
            return
        line = self.session(parts) if len(parts) == 4 else None
        if line is None:
            self.answer(404)
        elif parts[3] == "to_robot":
            os.write(line.fd, body)
            self.answer(200)
        elif parts[3] == "close":
            del self.server.sessions[int(parts[2])]
            self.answer(200)
        else:
            self.answer(404)

    def log_message(self, *args):
        pass


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, default=8082)
    parser.add_argument("--robot", action="append", default=[], help="SERIAL=PATH of a robot's serial line")
    parser.add_argument("--link", help="unused; accepted like the other stand-ins")
    args = parser.parse_args()
    server = http.server.ThreadingHTTPServer(("", args.port), Handler)
    server.robots = {serial: Robot_line(path) for serial, path in (r.split("=", 1) for r in args.robot)}
    server.sessions = {}
    print("remote access on port %d, robots %s" % (args.port, ", ".join(server.robots)), flush=True)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
