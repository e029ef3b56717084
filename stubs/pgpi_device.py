#!/usr/bin/env python3
"""A stand-in for the PGPI device (hardware), on a pseudo-terminal.

python3 stubs/pgpi_device.py [LINK]   (LINK defaults to /dev/ttyUSB0)

One device with 16 buttons, address 0 and all modes 0 at start. About every 50 ms it sends two GPI
bytes for buttons 1-8; it answers 5566 frames 0x82 (state), 0x84 (modes), stores 0x85 (modes) and
applies 0x86 (toggle buttons). It prints each frame it receives, in hex.
"""
import os, select, signal, sys, termios, time, tty

SOB, EOB, ESC, MAXSRV, SHIFT = 0x05, 0x06, 0x04, 0x0B, 0x08


def frame(data):
    body = [len(data) & 0x7F | 0x80, len(data) >> 7 | 0x80]
    for b in data:
        body += [ESC, b + SHIFT] if ESC <= b <= MAXSRV else [b]
    chs = -sum(body) & 0xFFFF
    return bytes([SOB, SOB] + body + [chs & 0xFF | 0x80, chs >> 7 & 0xFF | 0x80, EOB, EOB])


def unescape(raw):
    out, i = [], 0
    while i < len(raw):
        if raw[i] == ESC and i + 1 < len(raw):
            i += 1
            out.append(raw[i] - SHIFT)
        else:
            out.append(raw[i])
        i += 1
    return bytes(out)


class Device:
    def __init__(self):
        self.pressed = [False] * 16
        self.address = 0
        self.modes = [0] * 16

    def gpi(self):
        # high nibble: GPI address (12: buttons 1-4, 11: buttons 5-8); bit 0 is the last of the
        # four buttons, a cleared bit means pressed
        out = b''
        for addr, first in ((12, 0), (11, 4)):
            bits = sum(1 << i for i in range(4) if not self.pressed[first + 3 - i])
            out += bytes([addr << 4 | bits])
        return out

    def answer(self, data):
        if data[0] == 0x82:
            blocks = [sum(1 << j for j in range(8) if self.pressed[i * 8 + j]) for i in range(2)]
            return frame([0x82, 2] + blocks)
        if data[0] == 0x84:
            return frame([0x84, self.address, 2] + self.modes)
        if data[0] == 0x85 and len(data) == 19:
            self.address, self.modes = data[1], list(data[3:])
        if data[0] == 0x86 and len(data) == 4:
            for k in range(16):
                if data[2 + k // 8] >> (k % 8) & 1:
                    self.pressed[k] = not self.pressed[k]
        return b''


def main():
    link = sys.argv[1] if len(sys.argv) > 1 else '/dev/ttyUSB0'
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    master, slave = os.openpty()
    tty.setraw(slave)
    if os.path.islink(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)
    os.set_blocking(master, False)
    print('PGPI device on', link, flush=True)
    dev, buf, next_gpi = Device(), b'', 0.0

    def send(data):
        try:
            os.write(master, data)
        except BlockingIOError:  # nobody reads the port: drop what waits there
            termios.tcflush(slave, termios.TCIFLUSH)

    try:
        while True:
            if select.select([master], [], [], 0.01)[0]:
                try:
                    buf += os.read(master, 4096)
                except BlockingIOError:
                    pass
            while True:
                start = buf.find(bytes([SOB, SOB]))
                end = buf.find(bytes([EOB, EOB]), start + 2)
                if start < 0 or end < 0:
                    break
                data = unescape(buf[start + 4:end - 2])
                buf = buf[end + 2:]
                if data:
                    print(data.hex(' '), flush=True)
                    send(dev.answer(data))
            if time.monotonic() >= next_gpi:
                send(dev.gpi())
                next_gpi = time.monotonic() + 0.05
    except KeyboardInterrupt:
        pass
    finally:
        os.remove(link)


if __name__ == '__main__':
    main()
