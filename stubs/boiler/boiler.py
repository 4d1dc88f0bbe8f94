#!/usr/bin/env python3
"""Stand-in for the boiler device: answers a serial boiler protocol on a pty (the far end of the
socat pair whose near end is /dev/ttyS90) from a memory image held in memory. Reads are computed
from the image, writes change it; nothing is canned.

Usage: boiler.py [--protocol mcba] [--image FILE] [--port PATH]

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


PROTOCOLS = {'mcba': Mcba}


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
