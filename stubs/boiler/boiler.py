#!/usr/bin/env python3
"""Stand-in for the boiler device: answers a serial boiler protocol on a pty (the far end of the
socat pair whose near end is /dev/ttyS90) from a memory image held in memory. Reads are computed
from the image, writes change it; nothing is canned.

Usage: boiler.py [--protocol mcba|avanta|zalsarel|ralvinia] [--image FILE] [--port PATH]

A protocol is a class in PROTOCOLS with
  __init__(image)   image = the parsed JSON image file
  split(buf)        -> ('frame', n) buf[:n] is one request, ('skip', n) drop n bytes, or ('wait', 0)
  answer(request)   -> reply bytes, or None to stay silent
"""
import argparse
import json
import os
import select
import sys
import tty

HERE = os.path.dirname(os.path.abspath(__file__))


def num(v):
    """Image numbers may be written as ints or as "0x.." strings."""
    return int(v, 0) if isinstance(v, str) else int(v)


class Mcba:
    """MCBA, protocol 3 (4800 8N1). Every frame is: length byte (whole frame), body, checksum byte
    that brings the byte sum of the frame to 0 mod 256. Addresses are sent as page, low byte with
    page = 0xA0 + 2 * (address // 256)."""

    NACK = bytes([0x03, 0x80, 0x7D])
    FAILURE_COUNT = 1          # identification byte: failure count; writing 0 clears the history
    FAILURES = (0x08, 0x40)    # failure history rows 1..7, 8 bytes each

    def __init__(self, image):
        fill = num(image.get('fill', 0))
        self.eeprom = bytearray([fill]) * num(image['eeprom_size'])
        for region in image['eeprom']:
            a = num(region['address'])
            self.eeprom[a:a + len(region['bytes'])] = bytes(region['bytes'])
        self.samples = bytearray(image['samples'])
        # (length byte, command byte) -> handler
        self.commands = {
            (7, 0x42): self.read_block,     # 07 42 pg lo n 40 cs
            (6, 0x40): self.read_samples,   # 06 40 AE off n cs
            (10, 0x43): self.write_block,   # 0A 43 pg lo d0 d1 d2 d3 50 cs
            (7, 0x43): self.write_byte,     # 07 43 pg lo v 64 cs
            (7, 0x41): self.give_signs,     # 07 41 AE 40 00 00|20 cs
        }

    @staticmethod
    def frame(body):
        f = bytes([len(body) + 2]) + bytes(body)
        return f + bytes([-sum(f) & 0xFF])

    def split(self, buf):
        n = buf[0]
        if n not in {length for length, _ in self.commands}:
            return ('skip', 1)
        if len(buf) < n:
            return ('wait', 0)
        if sum(buf[:n]) & 0xFF:
            return ('skip', 1)
        return ('frame', n)

    def answer(self, q):
        handler = self.commands.get((q[0], q[1]))
        return (handler(q) if handler else None) or self.NACK

    def address(self, page, low, count):
        """EEPROM address for page/low, or None when it is not a valid page or runs off the image."""
        if page < 0xA0 or page % 2:
            return None
        a = (page - 0xA0) // 2 * 256 + low
        return a if a + count <= len(self.eeprom) else None

    def read_block(self, q):
        a, n = self.address(q[2], q[3], q[4]), q[4]
        if a is None or q[5] != 0x40 or n + 3 > 255:
            return None
        return self.frame([0x42] + list(self.eeprom[a:a + n]))

    def read_samples(self, q):
        off, n = q[3], q[4]
        if q[2] != 0xAE or off + n > len(self.samples) or n + 5 > 255:
            return None
        return self.frame([0x40, 0xAE, off] + list(self.samples[off:off + n]))

    def write_block(self, q):
        return self.store(q[2], q[3], q[4:8]) if q[8] == 0x50 else None

    def write_byte(self, q):
        return self.store(q[2], q[3], q[4:5]) if q[5] == 0x64 else None

    def store(self, page, low, data):
        a = self.address(page, low, len(data))
        if a is None:
            return None
        self.eeprom[a:a + len(data)] = data
        # Writing a failure count of 0 is the "clear failure history" command: empty the log too.
        if a <= self.FAILURE_COUNT < a + len(data) and self.eeprom[self.FAILURE_COUNT] == 0:
            start, end = self.FAILURES
            self.eeprom[start:end] = bytes(end - start)
        return self.frame([0x43, 0x00])

    def give_signs(self, q):
        if q[2:5] != bytes([0xAE, 0x40, 0x00]) or q[5] not in (0x00, 0x20):
            return None
        return self.frame([0x41, 0x00])


def memory(size, regions, fill=0):
    """A memory image: size bytes of fill, with each region's bytes stored at its address."""
    mem = bytearray([num(fill)]) * num(size)
    for region in regions:
        a = num(region['address'])
        mem[a:a + len(region['bytes'])] = bytes(region['bytes'])
    return mem


def xor(data):
    x = 0
    for b in data:
        x ^= b
    return x


class Avanta:
    """Avanta, protocol 2 (9600 8N1). Every frame is: STX 02, type (52 'R' read, 57 'W' write),
    05 ENQ (question) / 06 ACK / 15 NACK, length = frame size - 2 (also the index of the XOR byte),
    command, extended command, data, XOR of bytes 1 .. length-1, ETX 03. Questions are 8 bytes, or
    24 for a block write. The memory is an EEPROM of 16-byte blocks addressed by block number:
    block 0 the identification, block 1 byte 3 the failure count, 11..15 the failure log, 16 dF/dU.
    Blocks are written only in service mode."""

    STX, ETX, ENQ, ACK, NACK = 0x02, 0x03, 0x05, 0x06, 0x15
    READ, WRITE = 0x52, 0x57
    BLOCK = 16
    FAILURE_COUNT = 1 * 16 + 3          # block 1 byte 3; writing 0 clears the failure history
    FAILURES = (11 * 16, 16 * 16)       # failure log, blocks 11..15

    def __init__(self, image):
        self.eeprom = memory(image['eeprom_size'], image['eeprom'], image.get('fill', 0))
        self.samples = bytes(image['samples'])
        self.service = False
        # (type, command) -> handler; the extended command is the block number or a fixed code
        self.commands = {
            (self.READ, 0x01): self.identification,     # 02 52 05 06 01 0B xor 03
            (self.READ, 0x02): self.read_samples,       # 02 52 05 06 02 00 xor 03
            (self.READ, 0x10): self.read_block,         # 02 52 05 06 10 nn xor 03
            (self.WRITE, 0x08): self.service_start,     # 02 57 05 06 08 0C xor 03
            (self.WRITE, 0x1F): self.service_stop,      # 02 57 05 06 1F 0C xor 03
            (self.WRITE, 0x11): self.write_block,       # 02 57 05 16 11 nn d0..d15 xor 03
        }

    def frame(self, q, ack, data=b''):
        """The answer to question q: its type, command and extended command echoed."""
        f = bytes([self.STX, q[1], ack, len(data) + 6, q[4], q[5]]) + bytes(data)
        return f + bytes([xor(f[1:]), self.ETX])

    def split(self, buf):
        if buf[0] != self.STX:
            return ('skip', 1)
        if len(buf) < 4:
            return ('wait', 0)
        n = buf[3] + 2
        if n not in (8, 24):
            return ('skip', 1)
        if len(buf) < n:
            return ('wait', 0)
        if buf[2] != self.ENQ or buf[n - 1] != self.ETX or xor(buf[1:n - 2]) != buf[n - 2]:
            return ('skip', 1)
        return ('frame', n)

    def answer(self, q):
        handler = self.commands.get((q[1], q[4]))
        return (handler(q) if handler else None) or self.frame(q, self.NACK)

    def block(self, n):
        return self.eeprom[n * self.BLOCK:(n + 1) * self.BLOCK] if (n + 1) * self.BLOCK <= len(self.eeprom) else None

    def identification(self, q):
        return self.frame(q, self.ACK, self.block(0)) if q[5] == 0x0B and len(q) == 8 else None

    def read_samples(self, q):
        return self.frame(q, self.ACK, self.samples) if len(q) == 8 else None

    def read_block(self, q):
        data = self.block(q[5])
        return self.frame(q, self.ACK, data) if data is not None and len(q) == 8 else None

    def service_start(self, q):
        if q[5] != 0x0C or len(q) != 8:
            return None
        self.service = True
        return self.frame(q, self.ACK)

    def service_stop(self, q):
        if q[5] != 0x0C or len(q) != 8:
            return None
        self.service = False
        return self.frame(q, self.ACK)

    def write_block(self, q):
        n = q[5]
        if not self.service or len(q) != 24 or self.block(n) is None:
            return None
        self.eeprom[n * self.BLOCK:(n + 1) * self.BLOCK] = q[6:22]
        if self.eeprom[self.FAILURE_COUNT] == 0:
            start, end = self.FAILURES
            self.eeprom[start:end] = bytes(end - start)
        return self.frame(q, self.ACK)


def modbus_crc(data):
    crc = 0xFFFF
    for b in data:
        crc ^= b
        for _ in range(8):
            crc = (crc >> 1) ^ 0xA001 if crc & 1 else crc >> 1
    return crc


class ZalsarelDevice:
    """One device on the Zalsarel bus: its EEPROM of 16-byte blocks (identification = blocks
    16..19), its live samples and its service mode."""

    def __init__(self, image):
        self.name = image['name']
        self.address = num(image['address'])
        self.type = num(image['type'])
        self.eeprom = memory(image['eeprom_size'], image['eeprom'], image.get('fill', 0))
        self.samples = bytes(image['samples']) if 'samples' in image else None
        self.service_code = num(image['service_code']) if 'service_code' in image else None
        self.service = False

    def block(self, n):
        return self.eeprom[n * 16:(n + 1) * 16] if (n + 1) * 16 <= len(self.eeprom) else None


class Zalsarel:
    """Zalsarel, protocol 1 (9600 8N1). Every frame is: STX 02, source address, destination
    address, 05 ENQ / 06 ACK / 15 NACK, length = frame size - 2, command, extended command, data,
    Modbus CRC-16 (poly 0xA001, init 0xFFFF) of bytes 1 .. size-4 low byte first, ETX 03. The
    program (PC, address 15) asks each device by its address; a device answers with the addresses
    swapped and command and extended command echoed, or stays silent when no device has that
    address. Each device holds its own EEPROM; identification is EEPROM blocks 16..19 of the asked
    device. Blocks are written only in that device's service mode. Service code, auto-detect and
    dF/dU are commands of the PCU; dF/dU are PSU identification bytes 2 and 3, auto-detect
    rewrites the PSU's device table (identification bytes 16..31: type code per address)."""

    STX, ETX, ENQ, ACK, NACK = 0x02, 0x03, 0x05, 0x06, 0x15
    PSU, PCU = 0, 1
    IDENTIFICATION = (16, 20)       # blocks
    DEVICE_TABLE = 16 * 16 + 16     # PSU EEPROM address of the device table
    DFDU = 16 * 16 + 2              # PSU EEPROM address of dF, dU after it

    def __init__(self, image):
        self.devices = {}
        for d in image['devices']:
            device = ZalsarelDevice(d)
            self.devices[device.address] = device
        # (command, extended command or None for a block number) -> handler
        self.commands = {
            (0x01, 0x0B): self.identification,  # 10 bytes
            (0x02, 0x01): self.read_samples,    # 10 bytes (the SCU asks with 0x66)
            (0x66, 0x01): self.read_samples,
            (0x10, None): self.read_block,      # 10 bytes, ext = block
            (0x11, None): self.write_block,     # 26 bytes, ext = block, 16 data bytes
            (0x08, 0x0C): self.service_start,   # 10 bytes
            (0x1F, 0x0C): self.service_stop,    # 10 bytes
            (0x37, 0x0B): self.service_code,    # 12 bytes: [7] 0 read / 1 write, [8] code
            (0x33, 0x0B): self.auto_detect,     # 10 bytes
            (0x32, 0x0B): self.set_dfdu,        # 12 bytes: [7] dF, [8] dU
        }

    def frame(self, q, kind, data=b''):
        """The answer to question q from its destination: addresses swapped, command echoed."""
        f = bytes([self.STX, q[2], q[1], kind, len(data) + 8, q[5], q[6]]) + bytes(data)
        crc = modbus_crc(f[1:])
        return f + bytes([crc & 0xFF, crc >> 8, self.ETX])

    def split(self, buf):
        if buf[0] != self.STX:
            return ('skip', 1)
        if len(buf) < 5:
            return ('wait', 0)
        n = buf[4] + 2
        if n not in (10, 12, 26):
            return ('skip', 1)
        if len(buf) < n:
            return ('wait', 0)
        crc = modbus_crc(buf[1:n - 3])
        if buf[3] != self.ENQ or buf[n - 1] != self.ETX or buf[n - 3] != crc & 0xFF or buf[n - 2] != crc >> 8:
            return ('skip', 1)
        return ('frame', n)

    def answer(self, q):
        device = self.devices.get(q[2])
        if device is None:
            return None
        handler = self.commands.get((q[5], q[6])) or self.commands.get((q[5], None))
        return (handler(device, q) if handler else None) or self.frame(q, self.NACK)

    def identification(self, device, q):
        start, end = self.IDENTIFICATION
        return self.frame(q, self.ACK, device.eeprom[start * 16:end * 16]) if len(q) == 10 else None

    def read_samples(self, device, q):
        scu = device.type == 3
        if device.samples is None or len(q) != 10 or scu != (q[5] == 0x66):
            return None
        return self.frame(q, self.ACK, device.samples)

    def read_block(self, device, q):
        data = device.block(q[6])
        return self.frame(q, self.ACK, data) if data is not None and len(q) == 10 else None

    def write_block(self, device, q):
        n = q[6]
        if not device.service or len(q) != 26 or device.block(n) is None:
            return None
        device.eeprom[n * 16:(n + 1) * 16] = q[7:23]
        return self.frame(q, self.ACK)

    def service_start(self, device, q):
        device.service = True
        return self.frame(q, self.ACK) if len(q) == 10 else None

    def service_stop(self, device, q):
        device.service = False
        return self.frame(q, self.ACK) if len(q) == 10 else None

    def service_code(self, device, q):
        if device.address != self.PCU or len(q) != 12 or q[7] not in (0, 1):
            return None
        if q[7] == 1:
            device.service_code = q[8]
        return self.frame(q, self.ACK, [q[7], device.service_code])

    def auto_detect(self, device, q):
        if device.address != self.PCU or len(q) != 10:
            return None
        table = bytearray(16)
        for d in self.devices.values():
            table[d.address] = d.type
        self.devices[self.PSU].eeprom[self.DEVICE_TABLE:self.DEVICE_TABLE + 16] = table
        return self.frame(q, self.ACK)

    def set_dfdu(self, device, q):
        if device.address != self.PCU or len(q) != 12:
            return None
        self.devices[self.PSU].eeprom[self.DFDU:self.DFDU + 2] = q[7:9]
        return self.frame(q, self.ACK)


def otlike_crc(data):
    """The Ralvinia OT-like CRC: init 0xFFFF, each byte low bit first, shift right, XOR 0x1021
    when the bit shifted out differs from the data bit."""
    crc = 0xFFFF
    for b in data:
        for _ in range(8):
            crc = (crc >> 1) ^ 0x1021 if (crc ^ b) & 1 else crc >> 1
            b >>= 1
    return crc


def datalog_crc(data):
    """The Ralvinia data log CRC: poly 0x8005, init 0, high bit first."""
    crc = 0
    for b in data:
        crc ^= b << 8
        for _ in range(8):
            crc = ((crc << 1) ^ 0x8005 if crc & 0x8000 else crc << 1) & 0xFFFF
    return crc


class Ralvinia:
    """Ralvinia, protocol 5 (9600 8N1). Questions are OT-like frames of 6 bytes: message id, data
    id (command), two data bytes, CRC (otlike_crc of bytes 0..3) high byte first; bit 7 of byte 0
    is the parity bit that makes bytes 0..3 hold an even number of ones. Message ids: 00 read,
    10 write; answers 40 read ack, 50 write ack, 60 data invalid, 70 id unknown, in the same frame.
    The boiler holds 16-bit registers by data id (the identification: 199 boiler code, 203
    parameter type, little endian), of which some are writable; data id 0x96 reads a word of its
    EEPROM (word address = data byte 1 * 256 + data byte 0) and a data log data id answers with a
    data log frame: length 00 2C, 44 bytes, CRC (datalog_crc of the 44 bytes) high byte first."""

    READ_DATA, WRITE_DATA = 0x00, 0x10
    READ_ACK, WRITE_ACK, DATA_INVALID, ID_UNKNOWN = 0x40, 0x50, 0x60, 0x70
    EEPROM = 0x96

    def __init__(self, image):
        self.registers = {num(k): bytearray(v) for k, v in image['registers'].items()}
        self.writable = {num(k) for k in image['writable']}
        self.eeprom = memory(image['eeprom_size'], image['eeprom'], image.get('fill', 0))
        self.datalogs = {num(k): bytes(v) for k, v in image['datalogs'].items()}

    @staticmethod
    def frame(message_id, data_id, data):
        f = bytearray([message_id, data_id]) + bytes(data)
        if sum(bin(b).count('1') for b in f) % 2:
            f[0] ^= 0x80
        crc = otlike_crc(f)
        return bytes(f) + bytes([crc >> 8, crc & 0xFF])

    def split(self, buf):
        if buf[0] & 0x7F not in (self.READ_DATA, self.WRITE_DATA):
            return ('skip', 1)
        if len(buf) < 6:
            return ('wait', 0)
        crc = otlike_crc(buf[:4])
        if buf[4] != crc >> 8 or buf[5] != crc & 0xFF:
            return ('skip', 1)
        return ('frame', 6)

    def answer(self, q):
        message_id, data_id, data = q[0] & 0x7F, q[1], q[2:4]
        if message_id == self.READ_DATA:
            if data_id in self.datalogs:
                log = self.datalogs[data_id]
                crc = datalog_crc(log)
                return bytes([len(log) >> 8, len(log) & 0xFF]) + log + bytes([crc >> 8, crc & 0xFF])
            if data_id == self.EEPROM:
                a = 2 * (data[1] * 256 + data[0])
                if a + 2 > len(self.eeprom):
                    return self.frame(self.DATA_INVALID, data_id, data)
                return self.frame(self.READ_ACK, data_id, self.eeprom[a:a + 2])
            if data_id in self.registers:
                return self.frame(self.READ_ACK, data_id, self.registers[data_id])
        elif data_id in self.writable:
            self.registers[data_id][:] = data
            return self.frame(self.WRITE_ACK, data_id, data)
        elif data_id in self.registers:
            return self.frame(self.DATA_INVALID, data_id, data)
        return self.frame(self.ID_UNKNOWN, data_id, data)


PROTOCOLS = {'mcba': Mcba, 'avanta': Avanta, 'zalsarel': Zalsarel, 'ralvinia': Ralvinia}


def serve(proto, fd, log):
    buf = bytearray()
    while True:
        # A request that stays incomplete for 0.2 s is noise: drop its first byte and resync.
        ready, _, _ = select.select([fd], [], [], 0.2 if buf else None)
        if ready:
            data = os.read(fd, 256)
            if not data:
                return
            buf += data
        elif buf:
            del buf[0]
        while buf:
            what, n = proto.split(buf)
            if what == 'wait':
                break
            q = bytes(buf[:n])
            del buf[:n]
            if what == 'frame':
                a = proto.answer(q)
                log.write('Q %s\nA %s\n' % (q.hex(' '), a.hex(' ') if a else '-'))
                log.flush()
                if a:
                    os.write(fd, a)


def main():
    p = argparse.ArgumentParser(description='Stand-in boiler device on a pty.')
    p.add_argument('--protocol', default='mcba', choices=sorted(PROTOCOLS))
    p.add_argument('--image', help='memory image (default: <protocol>-image.json beside this file)')
    p.add_argument('--port', default='/tmp/galdetor-boiler-pty', help='pty to answer on')
    args = p.parse_args()
    image = args.image or os.path.join(HERE, args.protocol + '-image.json')
    with open(image) as f:
        proto = PROTOCOLS[args.protocol](json.load(f))
    fd = os.open(args.port, os.O_RDWR | os.O_NOCTTY)
    tty.setraw(fd)
    sys.stdout.write('boiler: %s from %s on %s\n' % (args.protocol, image, args.port))
    sys.stdout.flush()
    serve(proto, fd, sys.stdout)


if __name__ == '__main__':
    main()
