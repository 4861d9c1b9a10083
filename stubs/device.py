#!/usr/bin/env python3
"""Stand-in for the serial devices VWC drives (a screen wall or a video matrix; no hardware here).

Holds a pseudo-terminal and links its other end to PATH, the port name to give the wall or matrix.
  device.py PATH LOG --wall RxC [--protocol FILE] [--mute CODES]
                                                    a wall of R rows and C columns (addresses 11..RC)
  device.py PATH LOG --matrix                       a matrix
As a wall it reads the frames laid out by line 1 of the protocol file ({0} mode, {1} first address,
{2} last address, {3} command code, {4} value; line 2: read, write, number mode codes). Each screen in
the FROM..TO rectangle keeps the value of a write or number command and answers a read with
[address][code][kept value][AE], except reads of the --mute codes (hex, comma-separated), which
go unanswered. Each frame is appended to LOG as dash-separated hex, one a line.
As a matrix it appends the ASCII it receives to LOG and answers nothing.
"""
import argparse
import os
import select
import tty

ap = argparse.ArgumentParser()
ap.add_argument('path')
ap.add_argument('log')
ap.add_argument('--wall')
ap.add_argument('--matrix', action='store_true')
ap.add_argument('--mute', default='')
ap.add_argument('--protocol', default=os.path.join(os.path.dirname(__file__), '..', 'src', 'protocol', 'Screen.protocol'))
args = ap.parse_args()

master, slave = os.openpty()
tty.setraw(slave)
if os.path.lexists(args.path):
    os.remove(args.path)
os.symlink(os.ttyname(slave), args.path)

with open(args.protocol, encoding='utf-8') as f:
    template = f.readline().strip().split('-')
    read_mode, write_mode, num_mode = [int(m, 16) for m in f.readline().strip().split(',')[:3]]
if args.wall:
    rows, cols = [int(n) for n in args.wall.split('x')]
values = {}  # (address, code) -> value
mute = [int(c, 16) for c in args.mute.split(',') if c]


def log(text):
    with open(args.log, 'a', encoding='utf-8') as f:
        f.write(text)


def frame(buf):
    """The fields of a frame at the start of buf, or None when the literal bytes don't match."""
    fields = {}
    for token, byte in zip(template, buf):
        if token.startswith('{'):
            fields[int(token[1:-1])] = byte
        elif int(token, 16) != byte:
            return None
    return fields


def answer(f):
    mode, first, last, code, value = (f[i] for i in range(5))
    reply = b''
    for row in range(first >> 4, min(last >> 4, rows) + 1):
        for col in range(first & 15, min(last & 15, cols) + 1):
            addr = row << 4 | col
            if mode == read_mode and code not in mute:
                reply += bytes([addr, code, values.get((addr, code), 0), 0xAE])
            elif mode in (write_mode, num_mode):
                values[(addr, code)] = value
    return reply


buf = b''
while True:
    select.select([master], [], [])
    data = os.read(master, 4096)
    if args.matrix:
        log(data.decode('ascii', 'replace'))
        continue
    buf += data
    while len(buf) >= len(template):
        f = frame(buf)
        if f is None:
            buf = buf[1:]
            continue
        log('-'.join('%02X' % b for b in buf[:len(template)]) + '\n')
        buf = buf[len(template):]
        os.write(master, answer(f))
