#!/usr/bin/env python3
"""Stand-in for a robot (RS, RC, RX or RK) on its serial link.

It opens a pseudo-terminal, links its path to --link (e.g. /tmp/robot), and answers the station's
frames (AA L D ID P1 P2 payload C, C = 8-bit sum of bytes 0..L-2, values big-endian) from its own
state: configuration, acknowledges echoing the packet ids, EEPROM parameters and defaults (single,
batch and count), strings, writes it keeps, keep-alive and sleep counter, user messages.
Stop it with SIGTERM or Ctrl-C; start it again with the same --link to come back on that path.
"""
import argparse, os, select, signal, sys, time, tty

ROBOT_TYPES = {"RS": 1, "RC": 2, "RX": 3, "RK": 4}
ACK, DUMMY, EEPROM_GET, EEPROM_SET, FACTORY, STRING_GET = 4, 5, 6, 7, 8, 9
GET_DEFAULT, RESET, CONFIGURATION, BIT, MISC, STRING_SET = 12, 14, 15, 3, 22, 23
USER_MESSAGE, PARAMS_GET, DEFAULT_PARAMS_GET, PARAMS_GET_1 = 25, 29, 30, 32
MISC_KEEP_ALIVE, MISC_PARAM_ID_NUMBER = 0, 1
REPLY_DELAY = 0.005


def checksum(frame):
    return sum(frame) & 0xFF


def u16(value):
    return [(value >> 8) & 0xFF, value & 0xFF]


def s32(value):
    value &= 0xFFFFFFFF
    return [(value >> 24) & 0xFF, (value >> 16) & 0xFF, (value >> 8) & 0xFF, value & 0xFF]


class Robot:
    def __init__(self, kind, serial):
        self.type = ROBOT_TYPES[kind]
        self.release_id = 0x0105
        self.configuration_id = 3
        self.mainboard_version = 4
        # EEPROM table: id -> value, ids 0..LAST_PARAMETER_ID. 0 is the debug bitmap, 1 the
        # software version, 2 the GSM flag; the rest are plain settings.
        self.defaults = {i: 100 + i for i in range(41)}
        self.defaults.update({0: 0, 1: (self.release_id << 8) | 7, 2: 1})
        self.parameters = dict(self.defaults)
        self.parameters[5] = 555
        self.strings = {0: "MB-" + kind + "-V4", 1: serial, 2: "MB" + serial[2:], 3: kind + " robot"}
        self.keep_alive_count = 0
        self.sleep_counter_resets = 0
        self.user_message = (0, 0, 0, 0)  # bitmap, user message id, stop reason id, failure id

    def answer(self, frame):
        """The reply frames (payloads after the device byte) for one frame from the station."""
        device, message, p1, p2 = frame[2], frame[3], frame[4], frame[5]
        data = frame[6:-1]
        ack = [ACK, p1, p2]
        if message == CONFIGURATION:
            return device, [[CONFIGURATION, self.type, self.configuration_id] + u16(self.release_id) + [self.mainboard_version]]
        if message in (DUMMY, RESET, FACTORY, BIT):
            return device, [ack]
        if message == EEPROM_SET:
            self.parameters[(data[0] << 8) | data[1]] = int.from_bytes(bytes(data[3:7]), "big", signed=True)
            return device, [ack]
        if message in (EEPROM_GET, GET_DEFAULT):
            table = self.parameters if message == EEPROM_GET else self.defaults
            return device, [[message, p1, p2] + s32(table.get((data[0] << 8) | data[1], -1))]
        if message in (PARAMS_GET, DEFAULT_PARAMS_GET, PARAMS_GET_1):
            table = self.defaults if message == DEFAULT_PARAMS_GET else self.parameters
            first, last = (data[0] << 8) | data[1], (data[2] << 8) | data[3]
            values = []
            for i in range(first, last + 1):
                values += s32(table.get(i, -1))
            return device, [[message, p1, p2] + values]
        if message == STRING_GET:
            sid = (data[0] << 8) | data[1]
            return device, [[STRING_GET, p1, sid & 0xFF] + list(self.strings.get(sid, "").encode("ascii"))]
        if message == STRING_SET:
            sid, length = (data[0] << 8) | data[1], data[3]
            self.strings[sid] = bytes(data[4:4 + length]).decode("ascii")
            return device, [ack]
        if message == MISC:
            subtype = (data[0] << 8) | data[1]
            if subtype == MISC_KEEP_ALIVE:
                if len(data) > 2:
                    self.keep_alive_count += 1
                else:
                    self.sleep_counter_resets += 1
            elif subtype == MISC_PARAM_ID_NUMBER:
                return device, [[MISC, 0, 0] + u16(subtype) + u16(max(self.parameters))]
            return device, []
        if message == USER_MESSAGE:
            bitmap, user_id, stop_id, failure_id = self.user_message
            return device, [[USER_MESSAGE, bitmap] + u16(user_id) + u16(stop_id) + u16(failure_id)]
        return device, []


def frame_of(device, body):
    frame = [0xAA, len(body) + 4, device] + body
    return bytes(frame + [checksum(frame)])


def serve(robot, master, log):
    buffer = bytearray()
    while True:
        readable, _, _ = select.select([master], [], [], 1.0)
        if not readable:
            continue
        try:
            chunk = os.read(master, 1024)
        except OSError:
            time.sleep(0.05)
            continue
        buffer += chunk
        while buffer:
            if buffer[0] != 0xAA:
                del buffer[0]
                continue
            if len(buffer) < 2 or len(buffer) < buffer[1]:
                break
            length = buffer[1]
            frame = list(buffer[:length])
            del buffer[:length]
            if length < 7 or frame[-1] != checksum(frame[:-1]):
                log("bad frame " + bytes(frame).hex())
                continue
            device, replies = robot.answer(frame)
            log("got id %d, %d replies" % (frame[3], len(replies)))
            for body in replies:
                time.sleep(REPLY_DELAY)
                os.write(master, frame_of(device, body))


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--type", default="RC", choices=sorted(ROBOT_TYPES))
    parser.add_argument("--link", default="/tmp/robot", help="symlink made to the pseudo-terminal")
    parser.add_argument("--serial", default="RC0001234", help="robot serial number (string 1)")
    parser.add_argument("--verbose", action="store_true")
    args = parser.parse_args()

    master, slave = os.openpty()
    tty.setraw(slave)
    path = os.ttyname(slave)
    # Only the station keeps the terminal open, so its last close clears the terminal's state.
    os.close(slave)
    if os.path.lexists(args.link):
        os.remove(args.link)
    os.symlink(path, args.link)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    print("robot %s on %s -> %s" % (args.type, args.link, path), flush=True)
    log = (lambda text: print(text, flush=True)) if args.verbose else (lambda text: None)
    try:
        serve(Robot(args.type, args.serial), master, log)
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
