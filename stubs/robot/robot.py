#!/usr/bin/env python3
"""Stand-in for a robot (RS, RC, RX or RK) on its serial link.

It opens a pseudo-terminal, links its path to --link (e.g. /tmp/robot), and answers the station's
frames (AA L D ID P1 P2 payload C, C = 8-bit sum of bytes 0..L-2, values big-endian) from its own
state: configuration, acknowledges echoing the packet ids, EEPROM parameters and defaults (single,
batch and count), strings, writes it keeps, keep-alive and sleep counter, user messages, telemetry
and A2D readings that follow its motors, factory default and reset, buttons, date and time, remote
control and the ROM memory test. While its debug bitmap (EEPROM parameter 0) is not zero it streams
debug text rows and debug data rows (prefix 100: debug type 1 row 1, wheel speeds and mow current;
prefix 7: wire signals), as signed bytes, shorts or longs.
It runs a BIT when asked: it acknowledges, then after BIT_TIME replies with the status word and the
extended result (inputs as sent, outputs from its own values, error bits for a fault set on the
test or an input out of range).
Lines on its standard input change it: "message BITMAP USER_ID STOP_ID FAILURE_ID" raises user
messages, "battery STATE" sets the battery state, "fault TEST_ID BITS" sets a test's error bits,
"bit_answer 0|1" stops or resumes BIT results.
After a bluetooth miscellaneous request (mainboard serial number or device name) its bluetooth
module and its main board send frames for BLE_TIME, as a module does while it reconnects.
Its boot loader takes a firmware image: SYNC (0x7F) is answered with ACK (0x79) and starts it;
then WRITE (0x31, address 4 bytes, length 1 byte, data, 8-bit sum of address, length and data)
stores a page, answered ACK, or NACK (0x1F) on a wrong sum; GO (0x21) checks the image's version
header (release id 2 bytes and test id 1 byte at address 0, not erased): ACK, and the robot
restarts running that version, or NACK and it stays in the boot loader.
CR and AAC robots have RS's layouts.
--type ATE, DOCK or METER makes it a test fixture instead of a robot:
  ATE: the test fixture's gardens (open and close, type, length, wire thickness), LEDs, drive
    motors and 14 A2D values of its own, acknowledging each command; it prints its state when it
    changes. "ack 0|1" on its standard input stops or resumes its acknowledges.
  DOCK: a docking station with its signal type, wire state and readings, answering the
    get-parameters request and acknowledging a new signal type.
  METER: a bench multimeter streaming 14-byte display frames (byte i carries i in its high
    nibble) of the value set by "value TEXT UNIT" on its standard input (e.g. "value -0.500 V",
    "value 1.500 A"): four seven-segment digits, sign, decimal point and unit.
Stop it with SIGTERM or Ctrl-C; start it again with the same --link to come back on that path.
"""
import argparse, os, random, select, signal, sys, threading, time, tty

ROBOT_TYPES = {"RS": 1, "RC": 2, "RX": 3, "RK": 4, "CR": 5, "AAC": 6}
RS_LAYOUT = ("RS", "CR", "AAC")
ACK, DUMMY, EEPROM_GET, EEPROM_SET, FACTORY, STRING_GET = 4, 5, 6, 7, 8, 9
GET_DEFAULT, RESET, CONFIGURATION, BIT, MISC, STRING_SET = 12, 14, 15, 3, 22, 23
USER_MESSAGE, PARAMS_GET, DEFAULT_PARAMS_GET, PARAMS_GET_1 = 25, 29, 30, 32
A2D, TELEMETRY, FAKE_BUTTON, FINAL_TEST, MOW_MOTOR, AUTOMATIC = 1, 2, 11, 13, 19, 21
DRIVE_MOTOR, REMOTE_CONTROL, EXTERNAL_DATA, ROM_TEST = 24, 26, 28, 34
A2D_CHANNELS = 27
DEBUG_TEXT, DEBUG_DATA = 9, 10  # device bytes of debug frames
SIGNED_BYTE, SIGNED_SHORT, SIGNED_LONG = 1, 2, 4
DEBUG_INTERVAL = 0.2
BIT_TIME = 0.3
BIT_TEST_DRIVE = 5
BIT_INPUT_LIMIT = 100
# Telemetry layout (field: frame offset, width) of the fields this robot fills, and the data size.
TELEMETRY_LAYOUT = {
    "RS": ({"software_version": (14, 1), "software_version_release_id": (15, 2), "drive_left_current": (20, 2),
            "drive_right_current": (22, 2), "drive_left_speed": (24, 1), "drive_right_speed": (25, 1),
            "mow_left_current": (33, 2), "mow_right_current": (35, 2), "drive_odo_left_ticks": (61, 4),
            "drive_odo_right_ticks": (65, 4), "battery_volt": (77, 2), "battery_state": (102, 1),
            "software_version_test_id": (136, 1)}, 181),
    "RC": ({"software_version": (11, 1), "software_version_release_id": (12, 2), "drive_left_current": (17, 2),
            "drive_right_current": (19, 2), "drive_left_speed": (21, 1), "drive_right_speed": (22, 1),
            "mow_current": (27, 2), "drive_odo_left_ticks": (52, 4), "drive_odo_right_ticks": (56, 4),
            "battery_volt": (66, 2), "battery_state": (91, 1), "software_version_test_id": (121, 1)}, 162),
}
MISC_KEEP_ALIVE, MISC_PARAM_ID_NUMBER, MISC_BLUETOOTH_SERIAL, MISC_BLUETOOTH_NAME = 0, 1, 2, 3
BLE_DEVICE, BLE_TIME, BLE_INTERVAL = 32, 2.0, 0.1
BOOT_SYNC, BOOT_ACK, BOOT_NACK, BOOT_WRITE, BOOT_GO = 0x7F, 0x79, 0x1F, 0x31, 0x21
REPLY_DELAY = 0.005


def checksum(frame):
    return sum(frame) & 0xFF


def u16(value):
    return [(value >> 8) & 0xFF, value & 0xFF]


def s32(value):
    value &= 0xFFFFFFFF
    return [(value >> 24) & 0xFF, (value >> 16) & 0xFF, (value >> 8) & 0xFF, value & 0xFF]


ERASED_LONG, ERASED_WORD, ERASED_BYTE, NOT_SET_ZONE = -1, 0xFFFF, 0xFF, 255
FIRST_DAY = 9400  # days since 1 January 2000


def eeprom_layout(kind):
    """Logs (six operation events and five battery runs set, the rest erased), seven zones and a
    schedule, at the ids the station reads for this robot family."""
    table = {}
    def block(base, values):
        for i, value in enumerate(values):
            table[base + i] = value
    def log(value, erased, used):
        return [value(i) if i < used else erased for i in range(10)]
    if kind in RS_LAYOUT:
        block(160, log(lambda i: FIRST_DAY + i, ERASED_LONG, 6))
        block(170, log(lambda i: 600 + 30 * i, ERASED_WORD, 6))
        block(180, log(lambda i: i % 6, ERASED_BYTE, 6))
        block(190, log(lambda i: i + 1, ERASED_LONG, 6))
        block(200, log(lambda i: i % 2, ERASED_BYTE, 6))
        block(210, log(lambda i: i % 7, ERASED_BYTE, 6))
        for base, value in ((220, lambda i: FIRST_DAY + i), (230, lambda i: 480 + i), (240, lambda i: 25000 + i),
                            (250, lambda i: 90 - i), (260, lambda i: 60 + i)):
            block(base, log(value, ERASED_LONG if base == 220 else ERASED_WORD, 5))
        zone_columns = 9
        block(410, [1, 1, 1, 0, 600, 720, ERASED_WORD, ERASED_WORD, 0b1000001, 0b111])
    else:
        block(22, log(lambda i: FIRST_DAY + i, ERASED_LONG, 6))
        block(44, log(lambda i: 4 * i + 1, ERASED_LONG, 6))
        block(97, log(lambda i: 600 + 30 * i, ERASED_WORD, 6))
        block(107, log(lambda i: i, ERASED_WORD, 6))
        block(238, log(lambda i: 80 - i, ERASED_BYTE, 6))
        block(248, log(lambda i: i % 6, ERASED_BYTE, 6))
        block(258, log(lambda i: i % 7, ERASED_BYTE, 6))
        for base, value in ((32, lambda i: FIRST_DAY + i), (137, lambda i: 480 + i), (54, lambda i: i + 1),
                            (127, lambda i: 25000 + i), (150, lambda i: 90 - i), (117, lambda i: 60 + i)):
            block(base, log(value, ERASED_LONG if base in (32, 54) else ERASED_WORD, 5))
        zone_columns = 11
        weekdays = [0, 1, 1, 1, 1, 1, 0]
        block(420, [1, 0b0111110])
        block(430, [540 if on else ERASED_WORD for on in weekdays])
        block(440, [90 if on else ERASED_WORD for on in weekdays])
        block(450, [d % 3 if on else NOT_SET_ZONE for d, on in enumerate(weekdays)])
    # Zones: active flag (three zones set), area band, then small settings.
    block(300, [1, 1, 0, NOT_SET_ZONE, NOT_SET_ZONE, NOT_SET_ZONE, NOT_SET_ZONE])
    block(310, [3 * z + 1 for z in range(7)])
    for column in range(2, zone_columns):
        block(300 + 10 * column, [column + z for z in range(7)])
    return table


class Robot:
    def __init__(self, kind, serial, rom_crc):
        self.kind = kind
        self.type = ROBOT_TYPES[kind]
        self.release_id = 0x0105
        self.configuration_id = 3
        self.mainboard_version = 4
        # EEPROM table: id -> value. 0 is the debug bitmap, 1 the software version, 2 the GSM flag,
        # then the operation and battery logs, the zones and the schedule (eeprom_layout).
        self.defaults = {i: 100 + i for i in range(41)}
        self.defaults.update({0: 0, 1: (self.release_id << 8) | 7, 2: 1})
        self.defaults.update(eeprom_layout(kind))
        self.parameters = dict(self.defaults)
        self.parameters[5] = 555
        self.strings = {0: "MB-" + kind + "-V4", 1: serial, 2: "MB" + serial, 3: kind + " robot"}
        self.keep_alive_count = 0
        self.sleep_counter_resets = 0
        self.user_message = (0, 0, 0, 0)  # bitmap, user message id, stop reason id, failure id
        self.rom_crc = rom_crc
        self.test_id = 7
        self.battery_state = 2
        self.mow_until, self.mow_pwm = 0.0, 0
        self.drive_pwm = (0, 0)
        self.odometer = [0.0, 0.0]
        self.odometer_time = time.time()
        self.asleep_until = 0.0
        self.final_test = False
        self.buttons = []
        self.clock = None
        self.remote_control = None
        self.automatic_operation = None
        self.bit_faults = {}
        self.bit_answer = True
        self.pending = []  # (time, body, device) frames sent later
        self.boot = None  # the image (address -> byte) while the boot loader runs

    def update_odometer(self):
        now = time.time()
        for side in (0, 1):
            self.odometer[side] += self.drive_pwm[side] * 10 * (now - self.odometer_time)
        self.odometer_time = now

    def readings(self):
        """The robot's current readings; motor currents follow the motors, with some noise."""
        self.update_odometer()
        mowing = time.time() < self.mow_until
        noise = lambda: random.randint(0, 9)
        return {
            "software_version": self.release_id & 0xFF, "software_version_release_id": self.release_id,
            "drive_left_current": 300 + 5 * self.drive_pwm[0] + noise() if self.drive_pwm[0] else 0,
            "drive_right_current": 300 + 5 * self.drive_pwm[1] + noise() if self.drive_pwm[1] else 0,
            "drive_left_speed": self.drive_pwm[0] // 2, "drive_right_speed": self.drive_pwm[1] // 2,
            "mow_current": 800 + 3 * self.mow_pwm + noise() if mowing else 0,
            "mow_left_current": 800 + 3 * self.mow_pwm + noise() if mowing else 0,
            "mow_right_current": 800 + 3 * self.mow_pwm + noise() if mowing else 0,
            "drive_odo_left_ticks": int(self.odometer[0]), "drive_odo_right_ticks": int(self.odometer[1]),
            "battery_volt": 25200 + noise(), "battery_state": self.battery_state,
            "software_version_test_id": self.test_id,
        }

    def telemetry(self):
        layout, size = TELEMETRY_LAYOUT["RS" if self.kind in RS_LAYOUT else "RC"]
        data = bytearray(size)
        values = self.readings()
        for name, (offset, width) in layout.items():
            data[offset:offset + width] = (values[name] & ((1 << (8 * width)) - 1)).to_bytes(width, "big")
        return [TELEMETRY] + list(data[4:])

    def a2d(self, p1, p2):
        values = self.readings()
        channels = [100 + 10 * i for i in range(A2D_CHANNELS)]
        channels[13] = values["mow_current"]
        channels[14], channels[15] = values["drive_left_current"], values["drive_right_current"]
        body = [A2D, p1, p2, A2D_CHANNELS]
        for value in channels:
            body += u16(value)
        return body

    def debug_frames(self, count):
        """The debug frames of one period: a text row and two data rows."""
        values = self.readings()
        motors = [100, 1, 1, values["drive_left_speed"], values["drive_right_speed"], values["mow_current"], 0]
        wire = [7, 0, 40 + count % 20, -(40 + count % 20), 0]
        frames = [(DEBUG_TEXT, list(("motors %d %d" % (values["drive_left_speed"], count)).encode("ascii")))]
        if count % 2:
            frames.append((DEBUG_DATA, [SIGNED_LONG] + [b for v in motors for b in s32(v)]))
        else:
            frames.append((DEBUG_DATA, [SIGNED_SHORT] + [b for v in motors for b in u16(v & 0xFFFF)]))
        frames.append((DEBUG_DATA, [SIGNED_BYTE] + [v & 0xFF for v in wire]))
        return frames

    def bit_result(self, p1, p2, test_id, inputs):
        """The BIT result: status word, then N, I, errors, warnings (two words each), inputs, outputs."""
        outputs = [300 + 5 * inputs[0], 300 + 5 * inputs[0]] if test_id == BIT_TEST_DRIVE and inputs else []
        errors = self.bit_faults.get(test_id, 0) | (0b10 if any(v > BIT_INPUT_LIMIT for v in inputs) else 0)
        words = [5 + len(inputs) + len(outputs), len(inputs), errors >> 16, errors & 0xFFFF, 0, 0] + inputs + outputs
        return [BIT, p1, p2] + u16(errors & 0xFFFF) + [b for w in words for b in u16(w & 0xFFFF)]

    def command(self, line):
        """A line of the standard input."""
        words = line.split()
        if words and words[0] == "message":
            self.user_message = tuple(int(w) for w in words[1:5])
        elif words and words[0] == "fault":
            self.bit_faults[int(words[1])] = int(words[2])
        elif words and words[0] == "bit_answer":
            self.bit_answer = words[1] == "1"
        elif words and words[0] == "battery":
            self.battery_state = int(words[1])


    def answer(self, frame):
        """The reply frames (payloads after the device byte) for one frame from the station."""
        device, message, p1, p2 = frame[2], frame[3], frame[4], frame[5]
        data = frame[6:-1]
        ack = [ACK, p1, p2]
        if time.time() < self.asleep_until:
            return device, []
        if message == TELEMETRY:
            return device, [self.telemetry()]
        if message == A2D:
            return device, [self.a2d(p1, p2)]
        if message == ROM_TEST:
            return device, [[ROM_TEST, p1, p2] + u16(self.rom_crc)]
        if message == FACTORY:
            self.parameters = dict(self.defaults)
            return device, [ack]
        if message == RESET:
            # The robot restarts: motors stop and it does not answer for a moment.
            self.mow_until, self.drive_pwm = 0.0, (0, 0)
            self.asleep_until = time.time() + 0.3
            return device, [ack]
        if message == FINAL_TEST:
            self.final_test = True
            return device, [ack]
        if message == FAKE_BUTTON:
            self.buttons.append(data[0])
            return device, [ack]
        if message == MOW_MOTOR:
            self.mow_until, self.mow_pwm = time.time() + ((data[0] << 8) | data[1]), data[3]
            return device, [ack]
        if message == DRIVE_MOTOR:
            self.update_odometer()
            self.drive_pwm = (data[1], data[3])
            return device, [ack]
        if message == REMOTE_CONTROL:
            self.remote_control = (p1, p2, data[0])
            return device, []
        if message == EXTERNAL_DATA:
            self.clock = list(data[2:])
            return device, []
        if message == AUTOMATIC:
            self.automatic_operation = list(data)
            return device, [ack]
        if message == CONFIGURATION:
            return device, [[CONFIGURATION, self.type, self.configuration_id] + u16(self.release_id) + [self.mainboard_version]]
        if message == BIT:
            count = data[2]
            inputs = [int.from_bytes(bytes(data[3 + 2 * i:5 + 2 * i]), "big", signed=True) for i in range(count)]
            if self.bit_answer:
                self.pending.append((time.time() + BIT_TIME, self.bit_result(p1, p2, data[1], inputs), ROBOT_DEVICE))
            return device, [ack]
        if message == DUMMY:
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
            elif subtype in (MISC_BLUETOOTH_SERIAL, MISC_BLUETOOTH_NAME):
                steps = int(BLE_TIME / BLE_INTERVAL)
                self.pending += [(time.time() + BLE_INTERVAL * i, [MISC, 0, 0] + u16(subtype),
                                  BLE_DEVICE if i % 2 else ROBOT_DEVICE) for i in range(1, steps)]
            return device, []
        if message == USER_MESSAGE:
            bitmap, user_id, stop_id, failure_id = self.user_message
            return device, [[USER_MESSAGE, bitmap] + u16(user_id) + u16(stop_id) + u16(failure_id)]
        return device, []

    def boot_input(self, buffer):
        """Runs the boot loader on the bytes received; returns its answers."""
        answers = bytearray()
        while buffer:
            command = buffer[0]
            if command == BOOT_SYNC:
                del buffer[0]
                answers.append(BOOT_ACK)
            elif command == BOOT_WRITE:
                if len(buffer) < 6 or len(buffer) < 7 + buffer[5]:
                    break
                length = buffer[5]
                page = bytes(buffer[1:6 + length])
                total = buffer[6 + length]
                del buffer[:7 + length]
                if sum(page) & 0xFF != total:
                    answers.append(BOOT_NACK)
                    continue
                address = int.from_bytes(page[:4], "big")
                for i, value in enumerate(page[5:]):
                    self.boot[address + i] = value
                answers.append(BOOT_ACK)
            elif command == BOOT_GO:
                del buffer[0]
                header = [self.boot.get(i, 0xFF) for i in range(3)]
                if header == [0xFF] * 3:
                    answers.append(BOOT_NACK)
                    continue
                answers.append(BOOT_ACK)
                self.release_id, self.test_id = (header[0] << 8) | header[1], header[2]
                self.parameters[1] = self.defaults[1] = (self.release_id << 8) | self.test_id
                self.boot, self.asleep_until = None, time.time() + 0.3
                del buffer[:]
            else:
                del buffer[0]
        return answers


class Fixture:
    """What the frame loop needs of a device that is not a robot."""

    def __init__(self):
        self.pending, self.boot, self.asleep_until, self.parameters = [], None, 0.0, {0: 0}
        self.acknowledge = True

    def command(self, line):
        words = line.split()
        if words and words[0] == "ack":
            self.acknowledge = words[1] == "1"

    def ack(self, subtype):
        return [[MISC, 0, 0] + u16(subtype)] if self.acknowledge else []


class Ate(Fixture):
    PORTS, LEDS, OPEN_GARDEN, CLOSE_GARDEN = 72, 73, 74, 75
    GARDEN_NAMES = {1: "A", 2: "B"}

    def __init__(self):
        super().__init__()
        self.gardens = {}  # garden type -> (length in hundreds of metres, wire thickness) while open
        self.leds = [0, 0, 0, 0]
        self.drive_pwm = (0, 0)

    def state(self):
        gardens = ", ".join("%s %d00m %d ohm" % (self.GARDEN_NAMES.get(g, g), length, thickness)
                            for g, (length, thickness) in sorted(self.gardens.items()))
        print("gardens open: %s; leds %s; drive %s" % (gardens or "none", self.leds, list(self.drive_pwm)), flush=True)

    def a2d(self, p1, p2):
        garden_current = sum(150 * length for length, _ in self.gardens.values())
        values = [4, 300 + 5 * self.drive_pwm[1] if self.drive_pwm[1] else 0, 35, garden_current, 0, 0,
                  50 if self.gardens else 0, 0, 0, 0, 25200, 10, 300 + 5 * self.drive_pwm[0] if self.drive_pwm[0] else 0, 0]
        return [A2D, p1, p2, len(values)] + [b for v in values for b in u16(v)]

    def answer(self, frame):
        device, message, p1, p2, data = frame[2], frame[3], frame[4], frame[5], frame[6:-1]
        if message == A2D:
            return device, [self.a2d(p1, p2)]
        if message == DRIVE_MOTOR:
            self.drive_pwm = (data[1], data[3])
            self.state()
            return device, []
        if message != MISC:
            return device, []
        subtype, data = (data[0] << 8) | data[1], data[2:]
        if subtype == self.OPEN_GARDEN:
            if data[3]:
                self.gardens[data[0]] = (data[1], data[2])
            else:
                self.gardens.pop(data[0], None)
        elif subtype == self.CLOSE_GARDEN:
            self.gardens = {}
        elif subtype == self.LEDS:
            self.leds = list(data[:4])
        elif subtype != self.PORTS:
            return device, []
        self.state()
        return device, self.ack(subtype)


class DockingStation(Fixture):
    SET_SIGNAL_TYPE, GET_PARAMETERS = 69, 70

    def __init__(self):
        super().__init__()
        self.signal_type = 1

    def answer(self, frame):
        device, message, data = frame[2], frame[3], frame[6:-1]
        subtype = (data[0] << 8) | data[1] if message == MISC and len(data) > 1 else None
        if subtype == self.SET_SIGNAL_TYPE:
            self.signal_type = data[2]
            return device, self.ack(subtype)
        if subtype == self.GET_PARAMETERS:
            wire_connected = 1
            amplitude = 80 + 5 * self.signal_type
            body = u16(0x0203) + [4, self.signal_type, 2, wire_connected, amplitude] + u16(300) + u16(10 * amplitude) + u16(14 * amplitude) + u16(1000 * self.signal_type)
            return device, [[MISC, 0, 0] + u16(subtype) + body]
        return device, []


SEGMENTS = {0: 0x7D, 1: 0x05, 2: 0x5B, 3: 0x1F, 4: 0x27, 5: 0x3E, 6: 0x7E, 7: 0x15, 8: 0x7F, 9: 0x3F}
METER_UNITS = {"V": (0x4, 0, 0), "A": (0x8, 0, 0), "mA": (0x8, 0x8, 0), "Hz": (0x2, 0, 0), "Ohms": (0, 0, 0x4)}
METER_INTERVAL = 0.1


def display_frame(text, unit):
    """The 14 bytes of a display showing text (up to four digits, right-aligned with blank leading
    digits, sign, at most one point) in unit."""
    low = [0] * 15  # low nibbles of bytes 1..14
    if text.startswith("-"):
        low[2] |= 0x8
        text = text[1:]
    digits = text.replace(".", "")[:4].rjust(4)
    blanks = len(digits) - len(digits.lstrip())
    if "." in text and text.index(".") + blanks < len(digits):
        point = text.index(".") + blanks  # the point follows this digit
        low[2 * point + 2] |= 0x8
    for i, digit in enumerate(digits):
        code = SEGMENTS[int(digit)] if digit != " " else 0
        low[2 * i + 2] |= code >> 4
        low[2 * i + 3] |= code & 0x0F
    low[13], low[11], low[12] = METER_UNITS[unit]
    return bytes((i << 4) | low[i] for i in range(1, 15))


def stream_meter(master, display):
    while True:
        time.sleep(METER_INTERVAL)
        try:
            os.write(master, display_frame(*display))
        except OSError:
            pass


ROBOT_DEVICE = 30  # device byte of frames the robot sends on its own (the station's Robot)


def frame_of(device, body):
    frame = [0xAA, len(body) + 4, device] + body
    return bytes(frame + [checksum(frame)])


def stream_debug(robot, master, write_lock):
    count = 0
    while True:
        time.sleep(DEBUG_INTERVAL)
        if robot.parameters.get(0, 0) == 0 or time.time() < robot.asleep_until or robot.boot is not None:
            continue
        for device, body in robot.debug_frames(count):
            with write_lock:
                try:
                    os.write(master, frame_of(device, body))
                except OSError:
                    pass
        count += 1


def read_commands(robot):
    for line in sys.stdin:
        robot.command(line)


def serve(robot, master, log, write_lock):
    buffer = bytearray()
    while True:
        readable, _, _ = select.select([master], [], [], 0.05)
        for due, body, device in [p for p in robot.pending if p[0] <= time.time()]:
            robot.pending.remove((due, body, device))
            with write_lock:
                os.write(master, frame_of(device, body))
        if not readable:
            continue
        try:
            chunk = os.read(master, 1024)
        except OSError:
            time.sleep(0.05)
            continue
        buffer += chunk
        if robot.boot is not None:
            with write_lock:
                os.write(master, robot.boot_input(buffer))
            continue
        while buffer:
            if buffer[0] == BOOT_SYNC:
                robot.boot, robot.pending = {}, []
                log("boot loader")
                with write_lock:
                    os.write(master, robot.boot_input(buffer))
                break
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
            log("got id %d data %s" % (frame[3], bytes(frame[6:-1]).hex()))
            for body in replies:
                time.sleep(REPLY_DELAY)
                with write_lock:
                    os.write(master, frame_of(device, body))


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--type", default="RC", choices=sorted(ROBOT_TYPES) + ["ATE", "DOCK", "METER"])
    parser.add_argument("--link", default="/tmp/robot", help="symlink made to the pseudo-terminal")
    parser.add_argument("--serial", default="RC0001234", help="robot serial number (string 1)")
    parser.add_argument("--rom-crc", type=int, default=0x1234, help="CRC of its firmware (ROM memory test)")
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
    if args.type == "METER":
        display = ["0.000", "V"]
        threading.Thread(target=stream_meter, args=(master, display), daemon=True).start()
        for line in sys.stdin:
            words = line.split()
            if len(words) == 3 and words[0] == "value":
                display[:] = words[1:]
        signal.pause()
    fixtures = {"ATE": Ate, "DOCK": DockingStation}
    robot = fixtures[args.type]() if args.type in fixtures else Robot(args.type, args.serial, args.rom_crc)
    write_lock = threading.Lock()
    threading.Thread(target=read_commands, args=(robot,), daemon=True).start()
    threading.Thread(target=stream_debug, args=(robot, master, write_lock), daemon=True).start()
    try:
        serve(robot, master, log, write_lock)
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
