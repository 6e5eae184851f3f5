#!/usr/bin/env python3
"""Stand-in: a network device (OMB, router, OMT) sitting in its boot loader on a serial line.

It plays the device on the master side of a pseudo-terminal pair whose slave is linked at --link, so
AllaVik opens the link as its serial port (Mono needs stubs/bin/libptyshim.so preloaded for that).
It sends its boot request (instruction 0x63, data = the boot parameter) from its serial number once a
second until the host acks it, dropping first what the host has not read of the pty (a serial line
keeps nothing for a port not yet open), acks the boot ack and then every firmware telegram
(instruction 0x70) with the telegram's own number, and keeps what it received: the flash image
(sector s at offset s*128 of --flash) and one line per command in --record (erase, sector, reboot).
With --silent-after N it stops answering after N firmware telegrams and records each one it leaves
unanswered ("silent" and its number); with --reboot-after N it falls back into its boot loader once,
after N. In its boot loader it records each telegram other than the boot ack that it ignores ("ignored"
and its number). Frames: DLE STX, serial low/high, type, telegram number, instruction, data, DLE ETX,
CRC-16 (poly 0x8408, init 0) low byte first; every DLE between STX and the closing DLE is doubled.
"""
import argparse
import os
import pty
import select
import sys
import termios
import time
import tty

DLE, STX, ETX = 0x10, 0x02, 0x03
BOOT_REQ, ACK, ROUTER_CMD = 0x63, 0x40, 0x70


def crc(data):
    value = 0
    for byte in data:
        value ^= byte
        for _ in range(8):
            value = (value >> 1) ^ 0x8408 if value & 1 else value >> 1
    return value


def frame(serial, telnr, instr, data=b''):
    body = bytes([serial & 0xFF, serial >> 8, 0, telnr, instr]) + bytes(data)
    cs = crc(body + bytes([ETX]))
    return bytes([DLE, STX]) + body.replace(b'\x10', b'\x10\x10') + bytes([DLE, ETX, cs & 0xFF, cs >> 8])


def take_frame(buf):
    """Returns (body, rest) for the first whole frame in buf, body None when its checksum is wrong;
    (None, buf) when no whole frame is there yet."""
    start = buf.find(bytes([DLE, STX]))
    if start < 0:
        return None, buf[-1:]
    body, i = bytearray(), start + 2
    while i + 1 < len(buf):
        if buf[i] == DLE and buf[i + 1] == DLE:
            body.append(DLE)
            i += 2
        elif buf[i] == DLE and buf[i + 1] == ETX:
            if i + 3 >= len(buf):
                break
            good = crc(bytes(body) + bytes([ETX])) == buf[i + 2] | buf[i + 3] << 8
            return (bytes(body) if good else b''), buf[i + 4:]
        else:
            body.append(buf[i])
            i += 1
    return None, buf[start:]


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument('--link', required=True, help='path at which the serial port appears')
    parser.add_argument('--serial', type=int, required=True)
    parser.add_argument('--boot-param', default='02', help='data of the boot request, hex')
    parser.add_argument('--silent-after', type=int, default=-1)
    parser.add_argument('--reboot-after', type=int, default=-1)
    parser.add_argument('--flash', default='flash.bin')
    parser.add_argument('--record', default='record.txt')
    args = parser.parse_args()

    master, slave = pty.openpty()
    tty.setraw(slave)
    if os.path.lexists(args.link):
        os.remove(args.link)
    os.symlink(os.ttyname(slave), args.link)
    open(args.flash, 'wb').close()
    record = open(args.record, 'w', buffering=1)
    print('ready', args.link, flush=True)

    booted, answered, buf, last_request = False, 0, b'', 0.0
    try:
        while True:
            if not booted and time.time() - last_request >= 1.0:
                termios.tcflush(slave, termios.TCIFLUSH)
                os.write(master, frame(args.serial, 0, BOOT_REQ, bytes.fromhex(args.boot_param)))
                last_request = time.time()
            if select.select([master], [], [], 0.1)[0]:
                buf += os.read(master, 4096)
            while True:
                body, buf = take_frame(buf)
                if body is None:
                    break
                if len(body) < 5 or body[0] | body[1] << 8 != args.serial or body[4] != ROUTER_CMD:
                    continue
                telnr, data = body[3], body[5:]
                if not booted:
                    booted = data == bytes([ACK])
                    if booted:
                        record.write('boot ack\n')
                        os.write(master, frame(args.serial, telnr, ACK))
                    else:
                        record.write('ignored %d\n' % telnr)
                    continue
                if answered == args.silent_after:
                    record.write('silent %d\n' % telnr)
                    continue
                if len(data) == 131 and data[0] in (0x80, 0x8D):
                    sector = data[1] | data[2] << 8
                    with open(args.flash, 'r+b') as flash:
                        flash.seek(sector * 128)
                        flash.write(data[3:])
                    record.write('sector %d\n' % sector)
                elif len(data) == 3:
                    record.write('erase %s\n' % data.hex())
                else:
                    record.write('reboot %s\n' % data.hex())
                answered += 1
                os.write(master, frame(args.serial, telnr, ACK))
                if answered == args.reboot_after:
                    booted = False
    finally:
        os.remove(args.link)


if __name__ == '__main__':
    main()
