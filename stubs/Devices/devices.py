#!/usr/bin/env python3
"""Stand-in for the devices the Server library talks to: the robots RS, RC, RX, RT and RK, and the
test bench's ATE, docking station and multimeter.

One process is one device. It answers the robot API frames on a loopback data port (socat
bridges it to a pty that the library opens as a serial port) from its own state, and takes
test commands on a text control port. The contract is the robot API link protocol page.

    python3 devices.py robot --type RS --port 5100 --control 5101 [--serial RS0000123]
    python3 devices.py ate|docking|multimeter --port 5110 --control 5111
"""
import argparse
import datetime
import signal
import socket
import socketserver
import struct
import sys
import threading
import time
import zlib

import firmware

PREAMBLE = 0xAA
PACKET_TYPE_UART = 30
DEVICE_TYPE_ROBOT = 0
# No frame a device sends is longer: half the host's 1024-byte receive ring (PROTOCOL.md).
MAX_FRAME = 512


def check_sum(frame, status_index):
    """Low byte of the sum of all bytes but the last, leaving out the status byte."""
    return (sum(frame[:-1]) - frame[status_index]) & 0xFF


def build_frame(message_id, sequence, status, payload, device_type, bad):
    """A short frame when it fits in 255 bytes, else a long frame."""
    length = 7 + len(payload)
    if length <= 255:
        frame = bytearray([PREAMBLE, length, PACKET_TYPE_UART, message_id, sequence, status])
        status_index = 5
    else:
        length = 9 + len(payload)
        frame = bytearray([PREAMBLE, 0, length & 0xFF, length >> 8, device_type, message_id,
                           sequence, status])
        status_index = 7
    frame += payload + b"\0"
    frame[-1] = (check_sum(frame, status_index) + (1 if bad else 0)) & 0xFF
    return bytes(frame)


def i32s(*values):
    return struct.pack("<%di" % len(values), *values)


class Device:
    """Data link, frame parsing and the control port shared by every device kind."""

    device_type = DEVICE_TYPE_ROBOT

    def __init__(self, name):
        self.name = name
        self.lock = threading.Lock()
        self.write_lock = threading.Lock()
        self.client = None
        self.paused = False
        self.bad_answers = 0
        self.counts = {}
        self.bad_frames = 0
        # While restarting (time.monotonic() below this) the device hears nothing.
        self.silent_until = 0.0

    # Data link

    def serve_data(self, connection):
        self.client = connection
        buffer = bytearray()
        try:
            while True:
                data = connection.recv(4096)
                if not data:
                    break
                if self.paused or time.monotonic() < self.silent_until:
                    continue
                buffer += data
                # While a bootloader runs (firmware.py), it takes the link.
                if firmware.take_link(self, buffer):
                    continue
                for frame in self.take_frames(buffer):
                    self.on_frame(frame)
        except OSError:
            pass
        finally:
            self.client = None

    def take_frames(self, buffer):
        """Cuts the complete frames off the buffer; drops bad ones and resynchronises."""
        while True:
            start = buffer.find(PREAMBLE)
            if start < 0:
                buffer.clear()
                return
            del buffer[:start]
            if len(buffer) < 2:
                return
            long_frame = buffer[1] == 0
            if long_frame:
                if len(buffer) < 4:
                    return
                length = buffer[2] | buffer[3] << 8
                minimum = 9
            else:
                length = buffer[1]
                minimum = 7
            if length < minimum:
                del buffer[:1]
                continue
            if len(buffer) < length:
                return
            frame = bytes(buffer[:length])
            if check_sum(frame, 7 if long_frame else 5) != frame[-1]:
                with self.lock:
                    self.bad_frames += 1
                del buffer[:1]
                continue
            del buffer[:length]
            yield frame

    def on_frame(self, frame):
        if frame[1] == 0:
            packet_type, message_id, sequence, payload = PACKET_TYPE_UART, frame[5], frame[6], frame[8:-1]
        else:
            packet_type, message_id, sequence, payload = frame[2], frame[3], frame[4], frame[6:-1]
        with self.lock:
            self.counts[message_id] = self.counts.get(message_id, 0) + 1
            if packet_type != PACKET_TYPE_UART:
                self.debug_request(packet_type, payload)
                return
            answer = self.handle(message_id, payload)
            if answer is None:
                return
            status, answer_payload = answer
            if 9 + len(answer_payload) > MAX_FRAME:
                status, answer_payload = 1, b""
            bad = self.bad_answers > 0
            if bad:
                self.bad_answers -= 1
        self.write(build_frame(message_id, sequence, status, answer_payload, self.device_type, bad))

    def write(self, data):
        connection = self.client
        if connection is None:
            return False
        with self.write_lock:
            try:
                connection.sendall(data)
            except OSError:
                return False
        return True

    def handle(self, message_id, payload):
        """(status, answer payload) for a request, or None for no answer."""
        raise NotImplementedError

    def debug_request(self, packet_type, payload):
        """A frame of another packet type than 30 (the robot's debug stream)."""

    # Control port

    def control(self, line):
        words = line.split(" ", 2)
        command = words[0]
        if command == "pause" or command == "resume":
            self.paused = command == "pause"
            return "ok"
        if command == "bad_checksum" and len(words) == 2 and words[1].isdigit():
            with self.lock:
                self.bad_answers = int(words[1])
            return "ok"
        if command == "send" and len(words) > 1:
            try:
                data = bytes.fromhex(line[5:])
            except ValueError:
                return "error bad hex bytes"
            return "ok" if self.write(data) else "error no data client"
        if command == "get" and len(words) == 2:
            with self.lock:
                value = self.get_value(words[1])
            return "error unknown key " + words[1] if value is None else value
        if command == "set" and len(words) >= 2:
            with self.lock:
                try:
                    known = self.set_value(words[1], words[2] if len(words) == 3 else "")
                except (ValueError, OverflowError, struct.error) as error:
                    return "error bad value: %s" % error
            return "ok" if known else "error unknown key " + words[1]
        return "error unknown command"

    def get_value(self, key):
        if key == "count.bad":
            return str(self.bad_frames)
        if key.startswith("count.") and key[6:].isdigit():
            return str(self.counts.get(int(key[6:]), 0))
        return None

    def set_value(self, key, value):
        if key == "count.bad":
            self.bad_frames = int(value)
            return True
        if key.startswith("count.") and key[6:].isdigit():
            self.counts[int(key[6:])] = int(value)
            return True
        return False


def indexed(key, prefix, items):
    """The index of 'prefix.<i>' in items, or None."""
    if key.startswith(prefix + ".") and key[len(prefix) + 1:].isdigit():
        index = int(key[len(prefix) + 1:])
        if index < len(items):
            return index
    return None


def check_i32(value):
    struct.pack("<i", value)
    return value


class Robot(Device):
    """An RS, RC, RX, RK or RT robot."""

    TYPES = {"RS": 1, "RC": 2, "RX": 3, "RK": 4, "RT": 5}
    # ApiMessageId values: 1..34 for every robot, RK adds Enter_firmware_update = 35.
    A2D, TELEMETRY, BIT, ACKNOWLEDGE, DUMMY = 1, 2, 3, 4, 5
    PARAM_GET, PARAM_SET, FACTORY_DEFAULT, STRING_GET = 6, 7, 8, 9
    FAKE_BUTTON, PARAM_GET_DEFAULT, FINAL_TEST, RESET = 11, 12, 13, 14
    CONFIGURATION, SLEEP, MOW_MOTOR, AUTOMATIC_OPERATION, MISCELLANEOUS = 15, 16, 19, 21, 22
    STRING_SET, DRIVE_MOTOR, PARAMS_GET, REMOTE_CONTROL, USER_MESSAGE = 23, 24, 25, 26, 27
    LAWN_OPTIONS, SD_CARD, DEFAULT_PARAMS_GET, LOGS, ROM_TEST = 28, 29, 30, 33, 34
    # MiscellaneousType: eeprom_param_id_number = 0 .. Enable_ble_debug = 6, set_date_time = 7,
    # calibration_state = 8.
    MISC_PARAM_NUMBER, MISC_BLE_NAME, MISC_LAST, MISC_SET_DATE_TIME, MISC_CALIBRATION_STATE = 0, 2, 6, 7, 8
    # Fake button codes: ok, cancel, up, down, stop.
    BUTTONS = (0, 1, 2, 3, 50)
    RESTART_SECONDS = 0.3
    # SD card commands (get names, get content, delete file) and the content chunk size.
    SD_NAMES, SD_CONTENT, SD_DELETE, SD_CHUNK = 1, 2, 3, 256
    # Logs (operation events, battery run time) and actions (read, erase); each log keeps its
    # newest LOG_ENTRIES_MAX entries.
    OPERATION_LOG, BATTERY_LOG, LOG_READ, LOG_ERASE, LOG_ENTRIES_MAX = 0, 1, 0, 1, 30
    # Lawn options kinds: options, alternative schedule, zone areas.
    LAWN_INFO, LAWN_ALTERNATIVE, LAWN_ZONES = 0, 1, 2
    TIME_ORIGIN = datetime.datetime(2000, 1, 1)

    # Per type: robot serial, mainboard serial, mainboard version name, mainboard version,
    # configuration, api version, software version, robot model id, parameter count,
    # telemetry (battery mV, battery state, mainboard temperature C, software version test id),
    # a2d count.
    SETUP = {
        "RS": ("RS0000123", "MBS2210457", "RS-MB-3.1", 31, 1, 7, 30512, 101, 12, (25300, 2, 36, 0), 8),
        "RC": ("RC0000456", "MBC2208113", "RC-MB-2.4", 24, 3, 7, 20907, 201, 14, (25100, 1, 39, 0), 8),
        "RX": ("RX0000789", "MBX2301882", "RX-MB-4.0", 40, 5, 8, 40201, 301, 16, (28800, 2, 34, 0), 10),
        "RK": ("RK0000321", "MBK2305090", "RK-MB-1.2", 12, 2, 9, 10403, 401, 13, (18500, 3, 41, 0), 6),
        "RT": ("RT0000654", "MBT2111376", "RT-MB-2.0", 20, 4, 6, 21118, 501, 11, (32400, 2, 37, 0), 8),
    }
    # Defaults of the parameters after SOFTWARE_VERSION, ROBOT_MODEL_ID, DEBUG_MISC_BITMAP and
    # ENABLE_GSM: blade height mm, mowing speed %, wire signal type, rain delay min, edge mode,
    # max slope deg, charge current mA, pin code, language, zone count, beep volume, sleep s.
    MORE_DEFAULTS = (40, 80, 1, 60, 1, 20, 2000, 0, 0, 1, 5, 300)

    def __init__(self, kind, serial):
        super().__init__(kind)
        (robot_serial, mainboard_serial, mainboard_name, self.mainboard_version, self.configuration,
         self.api_version, software, model, count, telemetry, a2d_count) = self.SETUP[kind]
        self.robot_type = self.TYPES[kind]
        self.strings = [serial or robot_serial, mainboard_serial, mainboard_name, ""]
        self.strings[3] = self.ble_name()
        gsm = 1 if kind in ("RX", "RK") else 0
        self.defaults = ([software, model, 0, gsm] + list(self.MORE_DEFAULTS))[:count]
        self.params = list(self.defaults)
        self.params[4] += 5 * self.robot_type   # blade height set by the user
        self.params[7] = 30 + 15 * self.robot_type   # rain delay set by the user
        self.telemetry = list(telemetry)
        self.a2d = [(1000 + 337 * i * self.robot_type) % 4096 for i in range(a2d_count)]
        self.clock_offset = datetime.timedelta()
        self.user_messages = []
        # Calibration bitmap: bit 0 wire left, 1 wire right, 2 battery current.
        self.calibrations = 0b011
        self.last_id = 35 if kind == "RK" else 34
        self.refused = set()
        self.final_test = 0
        self.buttons = []
        self.mow = [0, 0, 0, 0, 0]
        self.drive = [0, 0, 0, 0]
        self.remote = 0
        self.automatic = -1
        self.misc = {}
        # Last BIT start: test type, test id, then index=value per changed parameter.
        self.bit = ""
        program = ("%s program %d " % (kind, software)).encode("ascii") * 4096
        self.rom_crc = struct.unpack("<i", struct.pack("<I", zlib.crc32(program)))[0]
        self.lawn_defaults = {
            # on, inactive days (Sunday), shown, time 1 on, time 2 off, zones main + A,
            # inactive 20:00-23:59 and 00:00-06:00.
            self.LAWN_INFO: [1, 0b0000001, 1, 1, 0, 0b011, 1200, 1439, 0, 360],
            # off, Monday to Friday at 09:30 for 1:30 h in the main zone.
            self.LAWN_ALTERNATIVE: [0, 0b0111110] + [570] * 7 + [0, 90, 90, 90, 90, 90, 0] + [1] * 7,
        }
        self.lawn = {kind_: list(values) for kind_, values in self.lawn_defaults.items()}
        self.zone_areas = [300 + 150 * self.robot_type, 40 * self.robot_type, 0, 0, 0, 0, 0]
        self.operation_log = self.history(self.OPERATION_LOG, 30)
        self.battery_log = self.history(self.BATTERY_LOG, 12)
        self.sd_files = {}
        for name, lines in (("DEBUG001.SD", 60), ("OPERLOG.TXT", 3)):
            text = "".join("T %d auto oper stop 1: zone %d reason %d\r\n" % (i * 60, i % 7, (7 * i) % 40)
                           for i in range(lines))
            self.sd_files[name] = (self.robot_seconds(), text.encode("ascii"))

    def ble_name(self):
        """The BLE name the robot gives itself: its kind and the end of its serial number."""
        return "%s_%s" % (self.name, self.strings[0][-4:])

    def robot_seconds(self):
        return int((self.now() - self.TIME_ORIGIN).total_seconds())

    # Debug stream: packet types of the debug frames.
    REAL_TIME_GRAPH, DEBUG_STR, DEBUG_DATA = 7, 9, 10
    debug_on = False
    debug_generation = 0

    def debug_request(self, packet_type, payload):
        if packet_type != self.DEBUG_STR or not payload:
            return
        self.debug_on = payload[0] == 1
        if self.debug_on:
            self.debug_generation += 1
            threading.Thread(target=self.debug_stream, args=(self.debug_generation,), daemon=True).start()

    def debug_stream(self, generation):
        """Sends the debug rows every 100 ms until the stream is turned off (or on again)."""
        n = 0
        while self.debug_on and self.debug_generation == generation:
            time.sleep(0.1)
            if self.paused:
                continue
            n += 1
            self.write(self.debug_frame(self.DEBUG_DATA, 1, 0, i32s(*self.telemetry[:3], n)))
            if n % 5 == 0:
                self.write(self.debug_frame(self.DEBUG_STR, 0, 0, b"robot state %d" % n))
                self.write(self.debug_frame(self.REAL_TIME_GRAPH, 1, 0, i32s(n)))

    @staticmethod
    def debug_frame(packet_type, debug_id, row, payload):
        frame = bytearray([PREAMBLE, 7 + len(payload), packet_type, debug_id, row, 0]) + payload + b"\0"
        frame[-1] = check_sum(frame, 5)
        return bytes(frame)

    def history(self, log, count):
        """count log entries of the robot's past (at most LOG_ENTRIES_MAX), one an hour, oldest first."""
        count = min(count, self.LOG_ENTRIES_MAX)
        now = self.robot_seconds()
        entries = []
        for i in range(count):
            at = now - 3600 * (count - i)
            if log == self.OPERATION_LOG:
                entries.append([at, 1 + i % 5, (7 * i) % 40, i % 7])
            else:
                entries.append([at, 40 + (13 * i) % 50, 24000 + (37 * i) % 4000])
        return entries

    def now(self):
        return datetime.datetime.now().replace(microsecond=0) + self.clock_offset

    def handle(self, message_id, payload):
        if not 1 <= message_id <= self.last_id or message_id in self.refused:
            return 1, b""
        try:
            return self.answer(message_id, payload)
        except (IndexError, struct.error, ValueError):
            return 1, b""

    def answer(self, message_id, payload):
        ok, refused = 0, (1, b"")
        if message_id == self.CONFIGURATION:
            return ok, i32s(self.robot_type, self.configuration, self.mainboard_version, self.api_version)
        if message_id == self.TELEMETRY:
            return ok, i32s(*self.telemetry)
        if message_id == self.A2D:
            return ok, bytes([len(self.a2d)]) + i32s(*self.a2d)
        if message_id in (self.PARAM_GET, self.PARAM_GET_DEFAULT):
            (param_id,) = struct.unpack_from("<H", payload)
            if param_id >= len(self.params):
                return refused
            values = self.params if message_id == self.PARAM_GET else self.defaults
            return ok, i32s(values[param_id], param_id)
        if message_id in (self.PARAMS_GET, self.DEFAULT_PARAMS_GET):
            first, upper = struct.unpack_from("<HH", payload)
            values = self.params if message_id == self.PARAMS_GET else self.defaults
            chosen = values[first:min(upper, len(values))]
            return ok, i32s(len(chosen), *chosen)
        if message_id == self.PARAM_SET:
            param_id, value = struct.unpack_from("<Hi", payload)
            if param_id >= len(self.params):
                return refused
            self.params[param_id] = value
            return ok, i32s(param_id, value)
        if message_id == self.FACTORY_DEFAULT:
            kind = payload[0]
            if kind > 1:
                return refused
            first = 0 if kind == 1 else 4
            self.params[first:] = self.defaults[first:]
            self.lawn = {kind_: list(values) for kind_, values in self.lawn_defaults.items()}
            if kind == 1:
                self.operation_log, self.battery_log = [], []
            return ok, i32s(kind)
        if message_id == self.RESET:
            self.silent_until = time.monotonic() + self.RESTART_SECONDS
            return ok, b""
        if message_id == self.FINAL_TEST:
            self.final_test = 1
            return ok, b""
        if message_id == self.FAKE_BUTTON:
            if payload[0] not in self.BUTTONS:
                return refused
            self.buttons.append(payload[0])
            return ok, b""
        if message_id == self.MOW_MOTOR:
            (run_time,) = struct.unpack_from("<h", payload)
            settings = list(payload[2:6])
            if len(settings) != 4 or not self.motor_settings_valid(settings):
                return refused
            self.mow = [run_time] + settings
            return ok, b""
        if message_id == self.DRIVE_MOTOR:
            settings = list(payload[:4])
            if len(settings) != 4 or not self.motor_settings_valid(settings):
                return refused
            self.drive = settings
            return ok, b""
        if message_id == self.REMOTE_CONTROL:
            self.remote = payload[0]
            return ok, b""
        if message_id == self.AUTOMATIC_OPERATION:
            self.automatic = payload[0]
            return ok, b""
        if message_id == self.ROM_TEST:
            return ok, i32s(self.rom_crc)
        if message_id == self.SD_CARD:
            return self.sd_card(payload[0], payload[1:])
        if message_id == self.LOGS:
            return self.logs(payload[0], payload[1])
        if message_id == self.LAWN_OPTIONS:
            return self.lawn_options(payload[0], payload[1:])
        if message_id == self.STRING_GET:
            string_id = payload[0]
            if string_id >= len(self.strings):
                return refused
            return ok, bytes([string_id]) + self.strings[string_id].encode("ascii", "replace")
        if message_id == self.STRING_SET:
            string_id = payload[0]
            if string_id >= len(self.strings):
                return refused
            self.strings[string_id] = payload[1:].decode("ascii", "replace")
            return ok, bytes([string_id])
        if message_id == self.MISCELLANEOUS:
            return self.miscellaneous(payload[0], payload[1:])
        if message_id == self.USER_MESSAGE:
            return ok, i32s(*self.user_messages)
        if message_id == self.BIT:
            test_type, test_id = struct.unpack_from("<BH", payload)
            changes = [struct.unpack_from("<Hi", payload, offset) for offset in range(3, len(payload) - 5, 6)]
            self.bit = ",".join([str(test_type), str(test_id)] + ["%d=%d" % change for change in changes])
            return ok, i32s(test_id)
        # Acknowledge (keep-alive), Sleep (reset sleep counter) and the commands without an
        # answer of their own (buttons, motors, reset, tests ...) get an empty ack.
        return ok, b""

    @staticmethod
    def motor_settings_valid(settings):
        """left pwm, right pwm (0..100 %), left direction, right direction (0 or 1)."""
        return settings[0] <= 100 and settings[1] <= 100 and settings[2] <= 1 and settings[3] <= 1

    def sd_card(self, command, data):
        if command == self.SD_NAMES:
            answer = bytearray([command])
            for name, (at, content) in self.sd_files.items():
                encoded = name.encode("ascii")
                answer += struct.pack("<IIB", len(content), at, len(encoded)) + encoded
            return 0, bytes(answer)
        if command == self.SD_CONTENT:
            (offset,) = struct.unpack_from("<I", data)
            name = data[4:].decode("ascii")
            if name not in self.sd_files or offset > len(self.sd_files[name][1]):
                return 1, b""
            content = self.sd_files[name][1]
            return 0, struct.pack("<BII", command, offset, len(content)) + content[offset:offset + self.SD_CHUNK]
        if command == self.SD_DELETE:
            name = data.decode("ascii")
            if name not in self.sd_files:
                return 1, b""
            del self.sd_files[name]
            return 0, bytes([command])
        return 1, b""

    def logs(self, log, action):
        if log not in (self.OPERATION_LOG, self.BATTERY_LOG) or action not in (self.LOG_READ, self.LOG_ERASE):
            return 1, b""
        if action == self.LOG_ERASE:
            if log == self.OPERATION_LOG:
                self.operation_log = []
            else:
                self.battery_log = []
            return 0, i32s(log)
        entries = self.operation_log if log == self.OPERATION_LOG else self.battery_log
        return 0, i32s(len(entries), *[value for entry in entries for value in entry])

    def lawn_options(self, kind, data):
        if kind == self.LAWN_ZONES and not data:
            return 0, i32s(*self.zone_areas)
        if kind not in self.lawn:
            return 1, b""
        if not data:
            return 0, i32s(*self.lawn[kind])
        count = len(self.lawn[kind])
        if len(data) != 4 * count:
            return 1, b""
        values = list(struct.unpack("<%di" % count, data))
        if kind == self.LAWN_INFO:
            times, mow_times = values[6:10], []
        else:
            times, mow_times = values[2:9], values[9:16]
        if any(not 0 <= t <= 1439 for t in times) or any(not 0 <= t <= 1440 for t in mow_times):
            return 1, b""
        self.lawn[kind] = values
        return 0, i32s(kind)

    def miscellaneous(self, sub_type, data):
        if sub_type == self.MISC_PARAM_NUMBER:
            return 0, i32s(len(self.params))
        if sub_type == self.MISC_SET_DATE_TIME:
            second, minute, hour, day, month, year = data[:6]
            robot_time = datetime.datetime(2000 + year, month, day, hour, minute, second)
            self.clock_offset = robot_time - datetime.datetime.now().replace(microsecond=0)
            return 0, i32s(sub_type)
        if sub_type == self.MISC_CALIBRATION_STATE:
            return 0, i32s(self.calibrations)
        if sub_type == self.MISC_BLE_NAME:
            self.strings[3] = self.ble_name()
        if sub_type <= self.MISC_LAST:
            self.misc[sub_type] = bytes(data)
            return 0, i32s(sub_type)
        return 1, b""

    def list_keys(self):
        """The control keys whose values are comma lists."""
        return {"buttons": self.buttons, "mow": self.mow, "drive": self.drive,
                "lawn.options": self.lawn[self.LAWN_INFO], "lawn.alternative": self.lawn[self.LAWN_ALTERNATIVE],
                "lawn.zones": self.zone_areas, "refuse": sorted(self.refused)}

    def get_value(self, key):
        if key == "type":
            names = {number: name for name, number in self.TYPES.items()}
            return names.get(self.robot_type, str(self.robot_type))
        if key == "datetime":
            return self.now().strftime("%Y-%m-%d %H:%M:%S")
        if key == "user_messages":
            return ",".join(str(m) for m in self.user_messages)
        if key == "calibrations":
            return str(self.calibrations)
        lists = self.list_keys()
        if key in lists:
            return ",".join(str(v) for v in lists[key])
        if key in ("final_test", "remote", "automatic", "rom_crc", "bit"):
            return str(getattr(self, key))
        if key == "debug":
            return str(int(self.debug_on))
        if key.startswith("misc.") and key[5:].isdigit():
            return self.misc.get(int(key[5:]), b"").hex()
        if key == "sd.files":
            return ",".join(self.sd_files)
        if key.startswith("sd.") and key[3:] in self.sd_files:
            return self.sd_files[key[3:]][1].decode("latin-1")
        if key == "log.operation":
            return str(len(self.operation_log))
        if key == "log.battery":
            return str(len(self.battery_log))
        for prefix, items in (("param", self.params), ("default", self.defaults),
                              ("string", self.strings), ("telemetry", self.telemetry), ("a2d", self.a2d)):
            index = indexed(key, prefix, items)
            if index is not None:
                return str(items[index])
        return super().get_value(key)

    def set_value(self, key, value):
        if key == "type":
            self.robot_type = self.TYPES[value] if value in self.TYPES else check_i32(int(value))
            return True
        if key == "datetime":
            robot_time = datetime.datetime.strptime(value, "%Y-%m-%d %H:%M:%S")
            self.clock_offset = robot_time - datetime.datetime.now().replace(microsecond=0)
            return True
        if key == "user_messages":
            self.user_messages = [check_i32(int(m)) for m in value.split(",") if m.strip()]
            return True
        if key == "calibrations":
            self.calibrations = check_i32(int(value))
            return True
        lists = self.list_keys()
        if key in lists:
            values = [check_i32(int(v)) for v in value.split(",") if v.strip()]
            if key == "lawn.options":
                self.lawn[self.LAWN_INFO] = values
            elif key == "lawn.alternative":
                self.lawn[self.LAWN_ALTERNATIVE] = values
            elif key == "refuse":
                self.refused = set(values)
            else:
                lists[key][:] = values
            return True
        if key in ("final_test", "remote", "automatic"):
            setattr(self, key, check_i32(int(value)))
            return True
        if key.startswith("sd.") and key != "sd.files" and len(key) > 3:
            self.sd_files[key[3:]] = (self.robot_seconds(), value.encode("latin-1"))
            return True
        if key == "log.operation":
            self.operation_log = self.history(self.OPERATION_LOG, int(value))
            return True
        if key == "log.battery":
            self.battery_log = self.history(self.BATTERY_LOG, int(value))
            return True
        index = indexed(key, "string", self.strings)
        if index is not None:
            value.encode("ascii")
            self.strings[index] = value
            return True
        for prefix, items in (("param", self.params), ("default", self.defaults),
                              ("telemetry", self.telemetry), ("a2d", self.a2d)):
            index = indexed(key, prefix, items)
            if index is not None:
                items[index] = check_i32(int(value))
                return True
        return super().set_value(key, value)


class Bench(Device):
    """A bench device: answers only its own message ids, each with its whole state."""

    TELEMETRY, MISCELLANEOUS, DRIVE_MOTOR = 2, 22, 24

    def handle(self, message_id, payload):
        try:
            answer = self.answer(message_id, payload)
        except (IndexError, struct.error, ValueError):
            answer = None
        return (0, i32s(*self.state())) if answer else (1, b"")

    def get_value(self, key):
        if key == "state":
            return ",".join(str(v) for v in self.state())
        if key in self.keys:
            return ",".join(str(v) for v in getattr(self, key)) if isinstance(getattr(self, key), list) else str(getattr(self, key))
        return super().get_value(key)

    def set_value(self, key, value):
        if key in self.settable:
            setattr(self, key, check_i32(int(value)))
            return True
        return super().set_value(key, value)


class Ate(Bench):
    """The ATE test bench: garden wire loop, pneumatic pistons, relays, LEDs, drive motors."""

    device_type = 1
    # MiscellaneousType: config garden, pistons, high-amper relays, LEDs, capsize, output relays.
    GARDEN, PISTONS, RELAYS, LEDS, CAPSIZE, OUTPUTS = range(6)
    # Items per group (pistons, relays, outputs) and garden types, lengths, thicknesses.
    ITEMS, GARDEN_LIMITS = 4, (3, 3, 2)
    keys = ("garden", "pistons", "relays", "outputs", "leds", "motors")
    settable = ()

    def __init__(self):
        super().__init__("ATE")
        self.garden = [0, 0, 0, 0, 0]   # type, length, thickness, open, capsized
        self.pistons = self.relays = self.outputs = self.leds = 0
        self.motors = [0, 0, 0, 0]      # left dir, right dir, left pwm, right pwm

    def state(self):
        return self.garden + [self.pistons, self.relays, self.outputs, self.leds] + self.motors

    def answer(self, message_id, payload):
        if message_id == self.TELEMETRY:
            return True
        if message_id == self.DRIVE_MOTOR:
            left_pwm, right_pwm, left_dir, right_dir = payload[:4]
            if left_pwm > 100 or right_pwm > 100 or left_dir > 1 or right_dir > 1:
                return False
            self.motors = [left_dir, right_dir, left_pwm, right_pwm]
            return True
        if message_id != self.MISCELLANEOUS:
            return False
        sub_type, data = payload[0], payload[1:]
        if sub_type == self.GARDEN:
            if any(value >= limit for value, limit in zip(data[:3], self.GARDEN_LIMITS)) or data[3] > 1:
                return False
            self.garden[:4] = list(data[:4])
            return True
        if sub_type == self.CAPSIZE:
            self.garden[4] = 1 if data[0] else 0
            return True
        if sub_type == self.LEDS:
            bitmap, on = struct.unpack_from("<iB", data)
            self.leds = self.leds | bitmap if on else self.leds & ~bitmap
            return True
        if sub_type in (self.PISTONS, self.RELAYS, self.OUTPUTS):
            item, on = data[0], data[1]
            if item >= self.ITEMS:
                return False
            name = {self.PISTONS: "pistons", self.RELAYS: "relays", self.OUTPUTS: "outputs"}[sub_type]
            bits = getattr(self, name)
            setattr(self, name, bits | 1 << item if on else bits & ~(1 << item))
            return True
        return False


class Docking(Bench):
    """The docking station of the bench: wire signal type, charging voltage, wire current."""

    device_type = 2
    SET_SIGNAL_TYPE, SIGNAL_TYPES = 0, 3
    keys = settable = ("signal", "voltage", "current")

    def __init__(self):
        super().__init__("docking")
        self.signal, self.voltage, self.current = 0, 28500, 1200

    def state(self):
        return [self.signal, self.voltage, self.current]

    def answer(self, message_id, payload):
        if message_id == self.TELEMETRY:
            return True
        if message_id == self.MISCELLANEOUS and payload[0] == self.SET_SIGNAL_TYPE and payload[1] < self.SIGNAL_TYPES:
            self.signal = payload[1]
            return True
        return False


class Multimeter(Bench):
    """The bench multimeter: its measured value in mV."""

    device_type = 3
    keys = settable = ("value",)

    def __init__(self):
        super().__init__("multimeter")
        self.value = 12000

    def state(self):
        return [self.value]

    def answer(self, message_id, payload):
        return message_id == self.TELEMETRY


def serve(device, port, control_port):
    class DataHandler(socketserver.BaseRequestHandler):
        def handle(self):
            device.serve_data(self.request)

    class ControlHandler(socketserver.StreamRequestHandler):
        def handle(self):
            for raw in self.rfile:
                line = raw.decode("utf-8", "replace").rstrip("\r\n")
                self.wfile.write((device.control(line) + "\n").encode("utf-8"))
                self.wfile.flush()

    socketserver.TCPServer.allow_reuse_address = True
    # The data server is not threading: one client at a time, the next is accepted when it goes.
    data_server = socketserver.TCPServer(("127.0.0.1", port), DataHandler)
    control_server = socketserver.ThreadingTCPServer(("127.0.0.1", control_port), ControlHandler)
    control_server.daemon_threads = True
    for server in (data_server, control_server):
        threading.Thread(target=server.serve_forever, daemon=True).start()

    stop = threading.Event()
    signal.signal(signal.SIGTERM, lambda *_: stop.set())
    signal.signal(signal.SIGINT, lambda *_: stop.set())
    print("ready %s data=%d control=%d" % (device.name, port, control_port), flush=True)
    while not stop.wait(0.5):
        pass
    connection = device.client
    if connection is not None:
        try:
            connection.shutdown(socket.SHUT_RDWR)
        except OSError:
            pass
    for server in (data_server, control_server):
        server.shutdown()
        server.server_close()


def main():
    parser = argparse.ArgumentParser(description="Stand-in for the devices of the Server library.")
    kinds = parser.add_subparsers(dest="kind", required=True)
    robot = kinds.add_parser("robot", help="an RS, RC, RX, RK or RT robot")
    robot.add_argument("--type", required=True, choices=sorted(Robot.TYPES))
    robot.add_argument("--port", required=True, type=int, help="data link port")
    robot.add_argument("--control", required=True, type=int, help="control port")
    robot.add_argument("--serial", help="robot serial number (EEPROM string 0)")
    for kind, text in (("ate", "the ATE test bench"), ("docking", "the bench docking station"),
                       ("multimeter", "the bench multimeter")):
        bench = kinds.add_parser(kind, help=text)
        bench.add_argument("--port", required=True, type=int, help="data link port")
        bench.add_argument("--control", required=True, type=int, help="control port")
    args = parser.parse_args()
    if args.kind == "robot":
        device = Robot(args.type, args.serial)
    else:
        device = {"ate": Ate, "docking": Docking, "multimeter": Multimeter}[args.kind]()
    serve(device, args.port, args.control)
    return 0


if __name__ == "__main__":
    sys.exit(main())
