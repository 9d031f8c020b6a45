#!/usr/bin/env python3
"""Stand-in for the Priority ERP's robot records, on HTTP port 8081 (erp-main.example).

Each robot serial has a record: robot type, mainboard version and serial, software version
(the EEPROM form: release id << 8 | test id) and a stolen flag.
  POST /robots/SERIAL/Mainboard_replacement (robot_type, mainboard_version, mainboard_serial_number)
      takes the new mainboard and answers the robot's software version as decimal text; an
      unknown serial or another robot type gets "Replacement procedure was: Unsuccessful ...".
  POST /robots/SERIAL/Mainboard_version (the same fields) records the mainboard, answers a log line.
  GET  /robots/SERIAL/Stolen_flag answers 1 or 0.
--stolen SERIAL flags a robot as stolen.
"""
import argparse, http.server, threading, urllib.parse

ROBOT_TYPES = {"RS": 1, "RC": 2, "RX": 3, "RK": 4, "CR": 5, "AAC": 6}


def records():
    """The serials the robot stand-in is started with (TYPE0001234), and their releases."""
    versions = {"RS": (261, 7), "RC": (261, 8), "RX": (262, 1), "RK": (261, 7), "CR": (262, 1), "AAC": (261, 7)}
    return {kind + "0001234": {"robot_type": number, "mainboard_version": 4, "mainboard_serial_number": "MB" + kind,
                               "software_version": (versions[kind][0] << 8) | versions[kind][1], "stolen": False}
            for kind, number in ROBOT_TYPES.items()}


class Handler(http.server.BaseHTTPRequestHandler):
    def answer(self, text):
        body = text.encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "text/plain; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def request_parts(self):
        parts = [urllib.parse.unquote(p) for p in urllib.parse.urlparse(self.path).path.split("/") if p]
        if len(parts) != 3 or parts[0] != "robots":
            self.send_error(404)
            return None, None
        return self.server.records.get(parts[1]), parts

    def do_GET(self):
        record, parts = self.request_parts()
        if parts is None:
            return
        if parts[2] != "Stolen_flag":
            self.send_error(404)
            return
        self.answer("1" if record and record["stolen"] else "0")

    def do_POST(self):
        record, parts = self.request_parts()
        if parts is None:
            return
        length = int(self.headers.get("Content-Length", 0))
        form = {k: v[0] for k, v in urllib.parse.parse_qs(self.rfile.read(length).decode("utf-8")).items()}
        serial = parts[1]
        with self.server.lock:
            if parts[2] == "Mainboard_replacement":
                if record is None or str(record["robot_type"]) != form.get("robot_type"):
                    self.answer("Replacement procedure was: Unsuccessful - no robot %s of this type" % serial)
                    return
                record["mainboard_version"] = int(form.get("mainboard_version", 0))
                record["mainboard_serial_number"] = form.get("mainboard_serial_number", "")
                self.answer(str(record["software_version"]))
            elif parts[2] == "Mainboard_version":
                if record is None:
                    self.answer("Robot %s is not in Priority" % serial)
                    return
                record["mainboard_version"] = int(form.get("mainboard_version", 0))
                record["mainboard_serial_number"] = form.get("mainboard_serial_number", "")
                self.answer("Robot %s: mainboard %s version %s recorded" % (serial, record["mainboard_serial_number"], record["mainboard_version"]))
            else:
                self.send_error(404)

    def log_message(self, *args):
        pass


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, default=8081)
    parser.add_argument("--stolen", action="append", default=[], help="serial of a robot flagged stolen")
    parser.add_argument("--link", help="unused; accepted like the other stand-ins")
    args = parser.parse_args()
    server = http.server.ThreadingHTTPServer(("", args.port), Handler)
    server.records, server.lock = records(), threading.Lock()
    for serial in args.stolen:
        server.records[serial]["stolen"] = True
    print("Priority ERP on port %d" % args.port, flush=True)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
