"""The firmware side of the robot stand-ins (devices.py): what a robot does while it is being
programmed instead of answering the robot API.

RK robots: after the API message Enter_firmware_update (35) the robot runs its DFU bootloader.
Frames, both ways: 0xAA, payload length (2 bytes, low first), 00 00 32, the payload (a protobuf
DfuMessage, rk_boot.proto), then a CRC-8 of the payload (polynomial 0x07, seed 50). The bootloader
keeps per target (controller, monitor, UI loader, UI app) the image it runs and its version, and
a pending image: its info (SetFwInfo PENDING), the flash buffer being filled (Data; parts with a
total size are zlib streams of the next bytes) and the copy to the target (LoadToTarget, refused
when the flash buffer's size or CRC is not the pending info's). CRCs are the STM32 CRC unit's
(polynomial 0x04C11DB7, initial 0xFFFFFFFF, little-endian words, a last partial word padded with
0xFF). StartDfu with nop false ends the bootloader: the robot then runs the loaded images and its
EEPROM parameter 0 (SOFTWARE_VERSION) reports the controller's as major * 10000 + minor * 100 +
patch.

RS, RC, RX and RT robots: a programmer opening the port and sending 0x7F starts the ROM
bootloader of the STM32 USART protocol: ACK 0x79, NACK 0x1F; commands as byte and complement:
Erase 0x43 (global: FF 00), Write Memory 0x31 (address 4 bytes big-endian + XOR, then N-1, N
bytes, XOR of both), Read Memory 0x11 (address + XOR, then N-1 and its complement), Go 0x21
(address + XOR). Go ends the bootloader: the robot runs what was written, so its program memory
CRC (rom_memory_test, control key rom_crc) is the CRC-32 of the flash up to the last byte written.
"""
import struct
import zlib

# DFU frames.
DFU_START, DFU_ID, DFU_SEED = 0xAA, b"\x00\x00\x32", 50
API_PREAMBLE, API_TYPE_UART, ENTER_FIRMWARE_UPDATE = 0xAA, 30, 35
# DfuMessage fields.
DATA, START_DFU, GET_DFU_INFO, SET_DFU_TARGET, FW_INFO = 1, 2, 3, 4, 5
GET_FW_XSTATUS, SET_FW_XSTATUS, FW_XSTATUS, GET_FW_INFO, SET_FW_INFO = 6, 7, 8, 9, 10
PING, DFU_INFO, LOAD_TO_TARGET, ABORT, RESPONSE = 11, 12, 13, 14, 15
ACK, NOACK, ERROR = 0, 1, 2
PENDING, CURRENT = 0, 1
FBUFF, TARGET = 0, 1
DFU_WAITING_CMD, DFU_RCVING_DATA, DFU_ERROR = 1, 2, 5
CONTROLLER, MONITOR, UI_LOADER, UI_APP = 0, 1, 2, 3
FLASH_BUFFER_SIZE = 512 * 1024
# DfuMessage kinds received are counted under 1000 + field number (control key count.1013 =
# LoadToTarget messages).
DFU_COUNT_BASE = 1000

# STM32 USART bootloader.
SYNC, BOOT_ACK, BOOT_NACK = 0x7F, 0x79, 0x1F
ERASE, WRITE_MEMORY, READ_MEMORY, GO = 0x43, 0x31, 0x11, 0x21
FLASH_BASE, FLASH_SIZE = 0x08000000, 1024 * 1024


def take_link(device, buffer):
    """Called with the bytes the device received (buffer, a bytearray); True when a bootloader
    has the link and took them."""
    session = getattr(device, "firmware", None)
    if session is None:
        session = start(device, buffer)
        if session is None:
            return False
        device.firmware = session
    session.feed(buffer)
    if session.ended:
        device.firmware = None
    return True


def start(device, buffer):
    if device.name == "RK":
        length = buffer[1] if len(buffer) > 1 else 0
        if (length >= 7 and len(buffer) >= length and buffer[0] == API_PREAMBLE and buffer[2] == API_TYPE_UART
                and buffer[3] == ENTER_FIRMWARE_UPDATE and (sum(buffer[:length - 1]) - buffer[5]) & 0xFF == buffer[length - 1]):
            frame = bytes(buffer[:length])
            del buffer[:length]
            device.on_frame(frame)
            return Dfu(device)
        return None
    if buffer[:1] == bytes([SYNC]):
        return Bootloader(device)
    return None


def stm32_crc(data):
    data = bytes(data)
    if len(data) % 4:
        data += b"\xff" * (4 - len(data) % 4)
    crc = 0xFFFFFFFF
    for (word,) in struct.iter_unpack("<I", data):
        crc ^= word
        for _ in range(4):
            crc = ((crc << 8) & 0xFFFFFFFF) ^ CRC_TABLE[crc >> 24]
    return crc


def crc_table():
    table = []
    for i in range(256):
        crc = i << 24
        for _ in range(8):
            crc = ((crc << 1) ^ 0x04C11DB7) & 0xFFFFFFFF if crc & 0x80000000 else (crc << 1) & 0xFFFFFFFF
        table.append(crc)
    return table


CRC_TABLE = crc_table()


def frame_check(payload):
    crc = DFU_SEED
    for value in payload:
        crc ^= value
        for _ in range(8):
            crc = ((crc << 1) ^ 0x07) & 0xFF if crc & 0x80 else (crc << 1) & 0xFF
    return crc


# Protobuf wire format: varints and length-delimited fields only.

def read_varint(data, at):
    value, shift = 0, 0
    while True:
        byte = data[at]
        at += 1
        value |= (byte & 0x7F) << shift
        shift += 7
        if not byte & 0x80:
            return value, at


def decode(data):
    """{field number: int or bytes}; raises ValueError on a malformed message."""
    fields, at = {}, 0
    try:
        while at < len(data):
            key, at = read_varint(data, at)
            number, wire = key >> 3, key & 7
            if wire == 0:
                fields[number], at = read_varint(data, at)
            elif wire == 2:
                length, at = read_varint(data, at)
                if at + length > len(data):
                    raise ValueError("field past the end")
                fields[number], at = bytes(data[at:at + length]), at + length
            else:
                raise ValueError("wire type %d" % wire)
    except IndexError:
        raise ValueError("truncated varint")
    return fields


def varint(value):
    out = bytearray()
    while True:
        byte = value & 0x7F
        value >>= 7
        out.append(byte | (0x80 if value else 0))
        if not value:
            return bytes(out)


def encode(*fields):
    """fields: (number, int or bytes); zero ints are left out as proto3 does."""
    out = bytearray()
    for number, value in fields:
        if isinstance(value, (bytes, bytearray)):
            out += varint(number << 3 | 2) + varint(len(value)) + value
        elif value:
            out += varint(number << 3) + varint(value)
    return bytes(out)


class Image:
    """An image with its version: what a target runs, or what is pending for it."""

    def __init__(self, data=b"", version=(0, 0, 0)):
        self.data, self.version = bytes(data), version

    def info(self, target):
        return encode((1, target), (2, len(self.data)), (3, stm32_crc(self.data)), (4, self.version[0]),
                      (5, self.version[1]), (6, self.version[2]))


class Dfu:
    """The RK DFU bootloader. Its images stay with the device from one session to the next."""

    def __init__(self, device):
        self.device = device
        self.ended = False
        self.pending = bytearray()
        if not hasattr(device, "fw_targets"):
            software = device.params[0]
            version = (software // 10000, software // 100 % 100, software % 100)
            device.fw_targets = {target: Target(name, version if target == CONTROLLER else (1, 0, 0))
                                 for target, name in ((CONTROLLER, "controller"), (MONITOR, "monitor"),
                                                      (UI_LOADER, "ui loader"), (UI_APP, "ui app"))}
        self.targets = device.fw_targets
        self.target = CONTROLLER
        self.state = DFU_WAITING_CMD

    def feed(self, buffer):
        self.pending += buffer
        buffer.clear()
        while True:
            start = self.pending.find(DFU_START)
            if start < 0:
                self.pending.clear()
                return
            del self.pending[:start]
            if len(self.pending) < 6:
                return
            if self.pending[3:6] != DFU_ID:
                del self.pending[:1]
                continue
            size = self.pending[1] | self.pending[2] << 8
            if len(self.pending) < size + 7:
                return
            payload = bytes(self.pending[6:6 + size])
            if frame_check(payload) != self.pending[6 + size]:
                del self.pending[:1]
                continue
            del self.pending[:size + 7]
            answer = self.answer(payload)
            self.device.write(bytes([DFU_START, len(answer) & 0xFF, len(answer) >> 8]) + DFU_ID + answer
                              + bytes([frame_check(answer)]))
            if self.ended:
                return

    def answer(self, payload):
        try:
            message = decode(payload)
            if len(message) != 1:
                raise ValueError("not one message")
            (kind, body), = message.items()
            fields = decode(body) if isinstance(body, bytes) else {}
            return self.handle(kind, fields)
        except ValueError:
            return self.response(NOACK)

    @staticmethod
    def response(value):
        return encode((RESPONSE, encode((1, value)) or b""))

    def handle(self, kind, fields):
        with self.device.lock:
            self.device.counts[DFU_COUNT_BASE + kind] = self.device.counts.get(DFU_COUNT_BASE + kind, 0) + 1
        which = fields.get(1, 0)
        if kind == START_DFU:
            if not fields.get(1, 0):
                self.finish()
            return self.response(ACK)
        if kind == PING:
            return encode((PING, encode((1, fields.get(1, 0)))))
        if kind == GET_DFU_INFO:
            return encode((DFU_INFO, encode((1, self.state), (2, FLASH_BUFFER_SIZE), (3, self.target))))
        if kind == ABORT:
            for target in self.targets.values():
                target.abort()
            self.state = DFU_WAITING_CMD
            return self.response(ACK)
        if kind in (SET_DFU_TARGET, GET_FW_INFO, GET_FW_XSTATUS, SET_FW_XSTATUS, LOAD_TO_TARGET) and which not in self.targets:
            return self.response(ERROR)
        if kind == SET_DFU_TARGET:
            self.target = which
            return self.response(ACK)
        if kind == GET_FW_INFO:
            target = self.targets[which]
            image = target.current if fields.get(2, 0) == CURRENT else target.pending
            return encode((FW_INFO, image.info(which) or b""))
        if kind == SET_FW_INFO:
            info = decode(fields.get(3, b""))
            target = self.targets.get(info.get(1, 0))
            if target is None or fields.get(2, 0) != PENDING or info.get(2, 0) > FLASH_BUFFER_SIZE:
                return self.response(ERROR)
            target.set_pending(info)
            self.target = info.get(1, 0)
            self.state = DFU_RCVING_DATA
            return self.response(ACK)
        if kind == SET_FW_XSTATUS:
            self.targets[which].set_status(fields.get(2, 0), decode(fields.get(3, b"")))
            return self.response(ACK)
        if kind == GET_FW_XSTATUS:
            return encode((FW_XSTATUS, self.targets[which].status(fields.get(2, 0)) or b""))
        if kind == DATA:
            if not self.targets[self.target].take_data(fields.get(1, b""), fields.get(2, 0)):
                self.state = DFU_ERROR
                return self.response(ERROR)
            return self.response(ACK)
        if kind == LOAD_TO_TARGET:
            if not self.targets[which].load():
                self.state = DFU_ERROR
                return self.response(ERROR)
            return self.response(ACK)
        return self.response(NOACK)

    def finish(self):
        """The robot restarts and runs what was loaded."""
        self.ended = True
        controller = self.targets[CONTROLLER].current.version
        with self.device.lock:
            self.device.params[0] = controller[0] * 10000 + controller[1] * 100 + controller[2]


class Target:
    def __init__(self, name, version):
        self.current = Image(("RK %s firmware %d.%d.%d " % ((name,) + version)).encode("ascii") * 200, version)
        self.pending = Image()
        self.pending_size, self.pending_crc = 0, 0
        self.fbuff = bytearray()
        self.part = bytearray()
        self.loaded = 0
        self.statuses = {FBUFF: {}, TARGET: {}}

    def abort(self):
        self.fbuff.clear()
        self.part.clear()
        self.loaded = 0

    def set_pending(self, info):
        self.pending = Image(b"", (info.get(4, 0), info.get(5, 0), info.get(6, 0)))
        self.pending_size, self.pending_crc = info.get(2, 0), info.get(3, 0)
        self.abort()

    def set_status(self, kind, status):
        self.statuses[kind] = status
        if kind == FBUFF:
            # A rewind: the flash buffer keeps its bytes up to the given offset.
            del self.fbuff[status.get(3, 0):]
            self.part.clear()

    def status(self, kind):
        status = self.statuses[kind]
        data = self.fbuff if kind == FBUFF else self.current.data[:self.loaded]
        return encode((1, status.get(1, 0)), (2, status.get(2, 0)), (3, len(data)), (4, stm32_crc(data)))

    def take_data(self, data, total_size):
        if total_size:
            self.part += data
            if len(self.part) < total_size:
                return True
            try:
                data = zlib.decompress(bytes(self.part))
            except zlib.error:
                self.part.clear()
                return False
            self.part.clear()
        if len(self.fbuff) + len(data) > self.pending_size:
            return False
        self.fbuff += data
        return True

    def load(self):
        """Copies the flash buffer to the target; refused when it is not the pending image."""
        if len(self.fbuff) != self.pending_size or stm32_crc(self.fbuff) != self.pending_crc:
            return False
        self.current = Image(self.fbuff, self.pending.version)
        self.loaded = len(self.fbuff)
        return True


class Bootloader:
    """The STM32 ROM bootloader of RS, RC, RX and RT robots."""

    def __init__(self, device):
        self.device = device
        self.ended = False
        if not hasattr(device, "flash"):
            device.flash = bytearray(b"\xff" * FLASH_SIZE)
            device.flash_end = 0
        self.pending = bytearray()
        self.steps = self.run()
        self.need = next(self.steps)

    def feed(self, buffer):
        self.pending += buffer
        buffer.clear()
        while not self.ended and len(self.pending) >= self.need:
            chunk = bytes(self.pending[:self.need])
            del self.pending[:self.need]
            try:
                self.need = self.steps.send(chunk)
            except StopIteration:
                self.ended = True

    def reply(self, ok):
        self.device.write(bytes([BOOT_ACK if ok else BOOT_NACK]))

    def address(self, raw):
        """The flash offset of a 4-byte address with its XOR, or None."""
        if raw[0] ^ raw[1] ^ raw[2] ^ raw[3] != raw[4]:
            return None
        offset = int.from_bytes(raw[:4], "big") - FLASH_BASE
        return offset if 0 <= offset < FLASH_SIZE else None

    def run(self):
        yield 1
        self.reply(True)
        flash = self.device.flash
        while True:
            command = yield 2
            if command[0] ^ command[1] != 0xFF or command[0] not in (ERASE, WRITE_MEMORY, READ_MEMORY, GO):
                # Not a bootloader command: the programmer has gone; back to the robot API.
                self.reply(False)
                return
            self.reply(True)
            if command[0] == ERASE:
                selection = yield 2
                self.reply(selection == b"\xff\x00")
                if selection == b"\xff\x00":
                    flash[:] = b"\xff" * FLASH_SIZE
                    self.device.flash_end = 0
                continue
            offset = self.address((yield 5))
            self.reply(offset is not None)
            if offset is None:
                continue
            if command[0] == GO:
                program = bytes(flash[:self.device.flash_end])
                with self.device.lock:
                    self.device.rom_crc = struct.unpack("<i", struct.pack("<I", zlib.crc32(program)))[0]
                return
            if command[0] == READ_MEMORY:
                count = yield 2
                ok = count[0] ^ count[1] == 0xFF
                self.reply(ok)
                if ok:
                    self.device.write(bytes(flash[offset:offset + count[0] + 1]))
                continue
            count = (yield 1)[0] + 1
            data = yield count + 1
            checksum = count - 1
            for value in data[:-1]:
                checksum ^= value
            ok = checksum == data[-1] and offset + count <= FLASH_SIZE
            if ok:
                flash[offset:offset + count] = data[:-1]
                self.device.flash_end = max(self.device.flash_end, offset + count)
            self.reply(ok)
