#!/usr/bin/env python3
"""Stand-in: the classic radio network on a serial line, for DordaDex (GALVONIA ProtocolLayer).

It plays a router / base station and its children (OMB, OMB_2, OMT, handhelds DON, MAX, LEO_2) on the
master side of a pseudo-terminal pair whose slave is linked at --link (name it /dev/ttyS<n>: Mono lists
only /dev/ttyS*, and EldaTor's ComPort setter takes only listed names; Mono needs stubs/bin/libptyshim.so).
A pty has no baud rate, so the base-station query is answered at whichever rate the host probes.
It prints "ready <link>" once the link exists; everything else goes to radio.log in --dir.

Frames (ProtocolFramer20, TelegramType0Impl): DLE STX, body, DLE ETX, csLo csHi; body = serialLo serialHi
00 number instruction data..., each DLE of the body doubled; cs = (sum of body bytes + 3) XOR 0xFFFF.

Choices where the C# files fix no value (the link layer must use the same):
- ACK: every host telegram to a played serial (or to serial 0) is acknowledged at once by the router with
  instruction 0x40 (TELE_ACK_INSTR = ACK_INSTR), the telegram's own serial and number, data [0x00]
  (ACKInstruction.OKFromBase). That ack is what "acked" means; 0x41 (TELE_ACK_CONF) is never sent.
  Telegrams to an unknown serial get no ack. The host's own auto-ACK (0x40, no data) is never answered.
- Login: HOST_LOGIN 0x60 (= ROUTER_REQU_HOST_LOGIN_INSTR), no data, from the router's serial, 0.2 s after
  the version reply to GET_SOFTWARE_VERSION (0x70 [82]) while not logged in. The router counts itself
  logged in when the host acks that telegram; a new base-station query (0x70 [81] to serial 0) resets it.
- Numbers of the stand-in's telegrams: one counter per host link object, 1..255 wrapping to 1. XMT_ROUTER
  and HOST_LOGIN share the router's counter whatever their serial (ProtocolHandler hands both to the router
  link); every other telegram counts per serial. A host telegram with the number and data of the last one
  kept for that serial is a repeat: acked again, recorded with " repeat", not handled twice (the host's
  base-station queries to serial 0 are never repeats, and they reset the last-kept memory of every serial).
- Router commands (0x70, an OMT's as ASCII_SCREEN 0x10; data[0]): 81 scan -> XMT_ROUTER 0x71 [serials
  LE16: router, then each OMB, OMB_2, OMT powered on]; 82 -> [minor, major]; 83 -> [channel]; 84 ID code -> 23 bytes [serial LE16, 0, 0,
  internal id 12 ASCII digits, 0, 0, 0, demo time 100, 0x20 | max children, channel, demo flag] (an old
  OMB answers only the first 2); 01 ch sets the channel, 0E licence key, 0F demo (data[1] 0 = on), 11 LED:
  ack only. 80 lo hi + 128 bytes (and OMT's ASCII_SCREEN blocks) -> flash block at block*128; the
  one-byte reboot block [00] after them restarts the device 0.5 s later: the router logs in again
  (HOST_LOGIN), an OMT sends its power-on again; each keeps the version it was started with (the
  images carry none the stand-in could read).
- Handhelds: power-on 0x30 [major, minor, type] (type DON 0x80, MAX 0x40, LEO_2 0x20); power-off 0x30
  [0x80, 0, type] (DonPowerOn's power-off event); OMT power-on 0x30 [major, minor, 0, 0, 0] (5 bytes),
  its login: a scan lists an OMT only after it. Powering on, a handheld first sends its status and takes
  the firmware the host pushes; its power-on telegram follows 0.2 s after the host's closing ESC FD, or
  0.5 s after the status if the host has sent it nothing (a handheld the host does not know yet).
  Status 0x91 [FF, 0, 0, setup e1 e0, desktop e1 e0, online e1 e0, font e0 e1, codepage 3 ASCII] (14 bytes,
  DonPowerOn's indexes; e0 is a FirmwareVersion's element 0, the file's byte 0). Key 0x20 [code]. Key
  string 0x21 [0, 0, code, 0, (char, 0)..., 0] (DonHome reads [2], DonFontViewer [4 + 2i]); a touched
  button is sent as such a string, but as key 0x20 [code] after a screen that set transparent key mode
  (ESC 52, until ESC 53 or ESC 55). A screen telegram that ends with ESC 5A (GetKeybordBuffer) is answered
  with an empty key string [0, 0, 0, 0, 0].
- SOL (Hermes over radio, TeleProcessingImpl, RawCommandBlock): power-on 0x30 [major, minor, 0xE0], then
  HERMES_DATA 0x08 [00 mode, blocks] with the power-on block as stubs/sol/sol.py sends it (service 0, address 0:
  01, type 00, version major.minor.0.0, connection 0 RADIO, session, checksums 0, hardware 0). The host's
  HERMES_DATA [mode, blocks [service, 2+n, addrLo, addrHi, n bytes]] go to <serial>-hermes.txt, one line
  "<service> <address> <hex data>" per block; a diagnostics echo (service 0x80, 01 n payload) is answered as
  sol.py does, in one HERMES_DATA telegram.
- Firmware datagrams (MelbeNo FirmwareUpdate): ESC FB raw or RLE batch -> 128 bytes unswapped at the
  address; ESC FC closes the part: its first <blocks> * 4096 bytes go to <serial>-<target hex>.bin,
  checksum checked, versions taken from the image, and 0.5 s later the handheld sends its status again.
  ESC 9A 04 <name> opens a file, ESC 9A 05 n
  <n bytes> appends to <serial>-<name>.bin (DonFontDownload).
- Files (FileCommandBuilder): ESC 9A 07 addr4 n <n bytes> writes at addr; 01 ext / 02 name4 ext delete all / one
  file; reads answer with DATA 0x8F: 06 n -> [9A 06 n' bytes], 08 addr4 n -> [9A 08 addr4 n' bytes] (n' = bytes
  there), 09 -> [9A 09 name4 sizeLE16 positionLE16], 03 -> [9A 03 count (name4 sizeLE16)...] of the opened files.
- Cards (IsoTxpCommandBuilder, LegicCommandBuilder): see cards() and the control command card.

Records in --dir: <serial>.txt, one line per host telegram: "number instruction data-hex[ tag]" (hex,
tag noack or repeat; probes to serial 0 go to the router's file), plus "write <target> <n> bytes checksum
ok|bad" per ESC FC. Start: python3 stubs/radio_network/radio_network.py --link /dev/ttyS50 [--dir D].

Control: lines appended to --control (default control.txt in --dir, created empty), read as they come:
  on S | off S | status S | key S CODE | button S CODE [TEXT] | noack S [N] | ack S | send S INSTR HEX | quit
  resend S  sends S's last telegram again with its number (as when the host's ack was lost)
  card S UID [DATA]  (hex) puts a card on the handheld's reader: LEGIC cash starts at 0, DATA is its data segment
noack withholds the ack (and the handling) of the next N telegrams to S, or of all until "ack S".
Devices: --device TYPE:SERIAL[:MAJOR.MINOR], repeatable; without it OMB:50000 OMT:5000 DON:10001 MAX:10002
LEO_2:10003. They power on once the router is logged in, unless --off.
"""
import argparse
import os
import pty
import select
import time
import tty

DLE, STX, ETX, ESC = 0x10, 0x02, 0x03, 0x1B
SCREEN, KEYB, KEYB_STRING, TAG_DATA, POWER_ON, ACK, NAK = 0x10, 0x20, 0x21, 0x22, 0x30, 0x40, 0x41
HOST_LOGIN, ROUTER_CMD, XMT_ROUTER, DATA, OM_STATUS = 0x60, 0x70, 0x71, 0x8F, 0x91
HANDHELD_TYPE = {'DON': 0x80, 'MAX': 0x40, 'LEO_2': 0x20}
HERMES_DATA, HERMES, DIAGNOSTICS = 0x08, 0xE0, 0x80
NETWORK = ('ROUTER', 'OMB', 'OMB_2', 'OMT')
DEFAULT_DEVICES = ['OMB:50000', 'OMT:5000', 'DON:10001', 'MAX:10002', 'LEO_2:10003']
SIGNATURE = b'\x55\xAA\xA5\x5A'


def checksum(body):
    return ((sum(body) + 3) & 0xFFFF) ^ 0xFFFF


def frame(serial, number, instr, data=b''):
    body = bytes([serial & 0xFF, serial >> 8 & 0xFF, 0, number, instr]) + bytes(data)
    cs = checksum(body)
    return bytes([DLE, STX]) + body.replace(b'\x10', b'\x10\x10') + bytes([DLE, ETX, cs & 0xFF, cs >> 8])


def take_frame(buf):
    """(body, rest) for the first whole frame in buf, body b'' when its checksum is wrong;
    (None, rest) when no whole frame is there yet."""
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
            good = len(body) >= 5 and checksum(body) == buf[i + 2] | buf[i + 3] << 8
            return (bytes(body) if good else b''), buf[i + 4:]
        else:
            body.append(buf[i])
            i += 1
    return None, buf[start:]


def unpack(bits, width, table):
    return bytes(table[byte >> shift & (1 << width) - 1] for byte in bits for shift in range(8 - width, -1, -width))


def datagram_blocks(data):
    """(address, 128 file bytes) of each block in one ESC FB telegram: a raw 135-byte datagram
    (ESC FB addr4 00 + 128 pair-swapped bytes) or an RLE batch (ESC FB addr4, then records 01 v |
    02 v0 v1 bits16 | 03 v0..v3 bits32 | 04 v0..v15 bits64 for consecutive blocks)."""
    address, records, i = int.from_bytes(data[2:6], 'little'), [], 6
    if len(data) == 135 and data[6] == 0:
        records, i = [data[7:]], len(data)
    while i < len(data):
        mode = data[i]
        if mode == 1:
            records.append(bytes([data[i + 1]]) * 128)
            i += 2
        elif mode in (2, 3, 4):
            values, width = (2, 1) if mode == 2 else (4, 2) if mode == 3 else (16, 4)
            end = i + 1 + values + 16 * width
            records.append(unpack(data[i + 1 + values:end], width, data[i + 1:i + 1 + values]))
            i = end
        else:
            raise ValueError('unknown RLE mode %d' % mode)
    for k, swapped in enumerate(records):
        plain = bytearray(128)
        plain[0::2], plain[1::2] = swapped[1::2], swapped[0::2]
        yield address + 128 * k, bytes(plain)


def word_sum(image):
    return sum(image[i] << 8 | image[i + 1] for i in range(0, len(image) - 1, 2)) & 0xFFFF


class Device:
    def __init__(self, kind, serial, version, folder):
        self.kind, self.serial, self.folder = kind, serial, folder
        self.major, self.minor = version
        self.on, self.last, self.noack = False, None, 0
        self.logged, self.booting, self.heard, self.transparent = False, False, 0, False
        self.channel, self.demo, self.led, self.licence = 5, False, 0, b''
        self.fw = {'setup': [1, 0], 'desktop': [1, 0], 'online': [1, 0], 'font': [1, 0]}
        self.codepage, self.part, self.file, self.offset = b'STD', bytearray(), None, 0
        self.files, self.card = set(), None
        self.record = open(self.path('.txt'), 'w', buffering=1)

    def path(self, suffix):
        return os.path.join(self.folder, '%d%s' % (self.serial, suffix))

    def read(self, name):
        return open(self.path(name), 'rb').read() if os.path.exists(self.path(name)) else b''

    def write_at(self, name, offset, data):
        mode = 'r+b' if os.path.exists(self.path(name)) else 'wb'
        with open(self.path(name), mode) as f:
            f.seek(offset)
            f.write(data)


class Network:
    def __init__(self, args, master):
        self.master, self.args, self.buf, self.later, self.numbers, self.sent = master, args, b'', [], {}, {}
        self.log = open(os.path.join(args.dir, 'radio.log'), 'w', buffering=1)
        self.router = Device('ROUTER', args.router, version(args.version), args.dir)
        self.devices = {args.router: self.router}
        for spec in args.device or DEFAULT_DEVICES:
            kind, serial, ver = (spec.split(':') + [args.version])[:3]
            assert kind in NETWORK + tuple(HANDHELD_TYPE) + ('SOL',), 'unknown device type ' + kind
            self.devices[int(serial)] = Device(kind, int(serial), version(ver), args.dir)
            self.devices[int(serial)].on = not args.off
        self.logged_in, self.login_number = False, None

    def send(self, serial, instr, data=b''):
        key = 'router' if instr in (HOST_LOGIN, XMT_ROUTER) else serial
        number = self.numbers.get(key, 0) % 255 + 1
        self.numbers[key] = number
        self.sent[serial] = frame(serial, number, instr, data)
        self.write(self.sent[serial])
        return number

    def write(self, raw):
        self.log.write('%.3f tx %s\n' % (time.time(), raw.hex()))
        os.write(self.master, raw)

    def after(self, seconds, action):
        self.later.append((time.time() + seconds, action))

    def run_due(self):
        now = time.time()
        due = [a for t, a in self.later if t <= now]
        self.later = [(t, a) for t, a in self.later if t > now]
        for action in due:
            action()

    def receive(self, chunk):
        self.buf += chunk
        while True:
            body, self.buf = take_frame(self.buf)
            if body is None:
                return
            if body:
                try:
                    self.telegram(body[0] | body[1] << 8, body[3], body[4], body[5:])
                except (ValueError, IndexError) as e:
                    self.log.write('cannot handle %s: %s\n' % (body.hex(), e))
            else:
                self.log.write('bad frame\n')

    def telegram(self, serial, number, instr, data):
        self.log.write('%.3f rx %d %d %02x %s\n' % (time.time(), serial, number, instr, data.hex()))
        if instr in (ACK, NAK):
            if serial == self.router.serial and number == self.login_number and not self.logged_in:
                self.logged_in = True
                self.after(0.3, self.power_on_children)
            return
        dev = self.router if serial == 0 else self.devices.get(serial)
        if dev is None:
            return
        line = '%d %02x %s' % (number, instr, data.hex())
        if dev.noack:
            if dev.noack > 0:
                dev.noack -= 1
            dev.record.write(line + ' noack\n')
            return
        self.write(frame(serial, number, ACK, [0x00]))
        if serial and dev.last == (number, data):
            dev.record.write(line + ' repeat\n')
            return
        dev.last, dev.heard = (number, data), time.time()
        dev.record.write(line + '\n')
        if dev.kind in NETWORK:
            self.network_command(dev, serial, instr, data)
        elif instr == SCREEN:
            self.screen(dev, data)
        elif instr == HERMES_DATA and dev.kind == 'SOL':
            self.hermes_received(dev, data)

    def network_command(self, dev, serial, instr, data):
        if len(data) == 131 and data[0] == 0x80 and instr in (ROUTER_CMD, SCREEN):
            dev.write_at('-flash.bin', (data[1] | data[2] << 8) * 128, data[3:])
        if data == b'\0' and instr in (ROUTER_CMD, SCREEN) and os.path.exists(dev.path('-flash.bin')):
            self.after(0.5, lambda: self.restart(dev))
        if instr not in (ROUTER_CMD, SCREEN) or not data:  # an OMT takes its commands as screen telegrams
            return
        sub = data[0]
        if sub == 0x81:
            if serial == 0:  # the host searches anew: a new link, numbers start again
                self.logged_in = False
                for d in self.devices.values():
                    d.last, d.logged = None, False
            # an OMT is listed once it has logged in with its power-on
            on = [d.serial for d in self.devices.values() if d.kind in NETWORK[1:] and d.on and (d.kind != 'OMT' or d.logged)]
            self.send(self.router.serial, XMT_ROUTER, b''.join(s.to_bytes(2, 'little') for s in [self.router.serial] + on))
        elif sub == 0x82:
            self.send(dev.serial, XMT_ROUTER, [dev.minor, dev.major])
            if dev is self.router and not self.logged_in:
                self.after(0.2, self.login)
        elif sub == 0x83:
            self.send(dev.serial, XMT_ROUTER, [dev.channel])
        elif sub == 0x84:
            code = dev.serial.to_bytes(2, 'little') + bytes(2) + b'%012d' % dev.serial + bytes(3)
            code += bytes([100, 0x20 | self.args.max_children, dev.channel, dev.demo])
            self.send(dev.serial, XMT_ROUTER, code[:2] if dev.kind == 'OMB' else code)
        elif sub == 0x01 and len(data) == 2:
            dev.channel = data[1]
        elif sub == 0x0E:
            dev.licence = data[1:]
        elif sub == 0x0F and len(data) > 1:
            dev.demo = data[1] == 0
        elif sub == 0x11 and len(data) > 1:
            dev.led = data[1]

    def restart(self, dev):
        """A network device restarts from its new flash and logs in again: the router with its host
        login, an OMT with its power-on; it answers with the version it was started with."""
        if dev is self.router:
            self.logged_in = False
            self.login()
        elif dev.kind == 'OMT':
            self.power(dev, True)

    def login(self):
        if not self.logged_in:
            self.login_number = self.send(self.router.serial, HOST_LOGIN)

    def power_on_children(self):
        for dev in self.devices.values():
            if dev.on and dev.kind not in ('ROUTER', 'OMB', 'OMB_2'):
                self.power(dev, True)

    def power(self, dev, on):
        if dev.kind == 'OMT':
            if on:
                self.send(dev.serial, POWER_ON, [dev.major, dev.minor, 0, 0, 0])
                dev.logged = True
        elif dev.kind in HANDHELD_TYPE and on:
            # powering on, a handheld reports its versions first and takes what the host pushes
            dev.booting = time.time()
            self.status(dev)
            self.after(0.5, lambda: self.boot(dev))
        elif dev.kind in HANDHELD_TYPE:
            dev.booting = False
            self.send(dev.serial, POWER_ON, [0x80, 0, HANDHELD_TYPE[dev.kind]])
        elif dev.kind == 'SOL' and on:
            self.send(dev.serial, POWER_ON, [dev.major, dev.minor, HERMES])
            block = bytes([1, 0, dev.major, dev.minor, 0, 0, 0]) + int(time.time()).to_bytes(4, 'little') + bytes(12)
            self.send(dev.serial, HERMES_DATA, bytes([0, 0, len(block) + 2, 0, 0]) + block)

    def boot(self, dev, now=False):
        """Ends a handheld's power-on with its power-on telegram when the host has closed its firmware
        update (ESC FD), or 0.5 s after the status if the host has sent it nothing since."""
        if dev.booting and (now or dev.heard < dev.booting):
            dev.booting = False
            self.send(dev.serial, POWER_ON, [dev.major, dev.minor, HANDHELD_TYPE[dev.kind]])

    def hermes_received(self, dev, data):
        replies, i = b'', 1
        with open(dev.path('-hermes.txt'), 'a') as record:
            while i + 4 <= len(data):
                sid, end, addr = data[i], i + 2 + data[i + 1], data[i + 2] | data[i + 3] << 8
                record.write('%d %d %s\n' % (sid, addr, data[i + 4:end].hex()))
                j = i + 4
                while sid == DIAGNOSTICS and j + 1 < end and data[j] == 0x01:
                    echo = data[j:j + 2 + data[j + 1]]
                    replies += bytes([DIAGNOSTICS, len(echo) + 2, 0, 0]) + echo
                    j += len(echo)
                i = end
        if replies:
            self.send(dev.serial, HERMES_DATA, b'\0' + replies)

    def status(self, dev):
        fw = dev.fw
        self.send(dev.serial, OM_STATUS, bytes([0xFF, 0, 0, fw['setup'][1], fw['setup'][0], fw['desktop'][1],
                                                fw['desktop'][0], fw['online'][1], fw['online'][0],
                                                fw['font'][0], fw['font'][1]]) + dev.codepage)

    def screen(self, dev, data):
        if data[:2] == bytes([ESC, 0xFB]):
            for address, block in datagram_blocks(data):
                dev.part.extend(bytes(max(0, address + 128 - len(dev.part))))
                dev.part[address:address + 128] = block
        elif data[:2] == bytes([ESC, 0xFC]) and len(data) >= 8:
            target, image = data[6] * 2048, bytes(dev.part[:(data[2] | data[3] << 8) * 4096])
            dev.part = bytearray()
            with open(dev.path('-%05x.bin' % target), 'wb') as f:
                f.write(image)
            good = word_sum(image) == data[4] | data[5] << 8
            dev.record.write('write %05x %d bytes checksum %s\n' % (target, len(image), 'ok' if good else 'bad'))
            part = {0x08000: 'desktop', 0x28000: 'online'}.get(target)
            if part and image[2:6] == SIGNATURE:
                dev.fw[part] = [image[0], image[1]]
            if target == 0x14000 and len(image) >= 5:
                dev.fw['font'], dev.codepage = [image[-1], image[-2]], image[-5:-2]
            self.after(0.5, lambda: self.status(dev))
        elif data[:2] == bytes([ESC, 0xFD]):
            self.after(0.2, lambda: self.boot(dev, True))
        else:
            # keys: sent one by one in transparent key mode (ESC 52), else as a string (ESC 53, ESC 55)
            mode = max((data.rfind(bytes([ESC, c])), c) for c in (0x52, 0x53, 0x55))
            if mode[0] >= 0:
                dev.transparent = mode[1] == 0x52
            self.files(dev, data)
            self.cards(dev, data)
            if data[-2:] == bytes([ESC, 0x5A]):
                self.send(dev.serial, KEYB_STRING, bytes(5))

    def files(self, dev, data):
        i = data.find(bytes([ESC, 0x9A]))
        while 0 <= i < len(data) - 2:
            sub, name = data[i + 2], '-%s.bin' % (dev.file or 'file')
            if sub == 0x04:
                end = i + 3
                while end < len(data) and 0x20 < data[end] < 0x7F:
                    end += 1
                dev.file, dev.offset, i = data[i + 3:end].decode(), 0, end
                dev.files.add(dev.file)
            elif sub in (0x05, 0x07):
                at = i + (4 if sub == 0x05 else 8)
                address = dev.offset if sub == 0x05 else int.from_bytes(data[i + 3:i + 7], 'little')
                chunk = data[at:at + data[at - 1]]
                dev.write_at(name, address, chunk)
                dev.offset, i = address + len(chunk), at + len(chunk)
            elif sub in (0x06, 0x08):  # read: DATA [9A sub (address4) n bytes]
                at = i + (4 if sub == 0x06 else 8)
                address = dev.offset if sub == 0x06 else int.from_bytes(data[i + 3:i + 7], 'little')
                chunk = dev.read(name)[address:address + data[at - 1]]
                self.send(dev.serial, DATA, data[i + 1:at - 1] + bytes([len(chunk)]) + chunk)
                dev.offset, i = address + len(chunk), at
            elif sub == 0x09:  # status: DATA [9A 09 name4 sizeLE16 positionLE16]
                self.send(dev.serial, DATA, bytes([0x9A, 9]) + (dev.file or '').encode()[:4].ljust(4) +
                          len(dev.read(name)).to_bytes(2, 'little') + dev.offset.to_bytes(2, 'little'))
                i += 3
            elif sub == 0x03:  # directory: DATA [9A 03 count (name4 sizeLE16)...]
                names = sorted(dev.files)
                self.send(dev.serial, DATA, bytes([0x9A, 3, len(names)]) + b''.join(
                    n.encode()[:4].ljust(4) + len(dev.read('-%s.bin' % n)).to_bytes(2, 'little') for n in names))
                i += 3
            elif sub in (0x01, 0x02):  # delete one file by name, or all files
                gone = [data[i + 3:i + 7].decode()] if sub == 0x02 else list(dev.files)
                for n in gone:
                    dev.files.discard(n)
                    if os.path.exists(dev.path('-%s.bin' % n)):
                        os.remove(dev.path('-%s.bin' % n))
                i += 8 if sub == 0x02 else 4
            else:
                i += 2
            i = data.find(bytes([ESC, 0x9A]), i)

    def cards(self, dev, data):
        """ISO transponder (ESC B7) and LEGIC (ESC B6) reader commands, answered as TAG_DATA [B7|B6, code, ...]
        from the card that "card S UID [DATA]" put on the reader (none: no answer; another UID searched: FF)."""
        i = data.find(bytes([ESC]))
        while 0 <= i < len(data) - 4:
            kind, code = data[i + 1], data[i + 2]
            if kind not in (0xB6, 0xB7):
                i = data.find(bytes([ESC]), i + 1)
                continue
            body, card = data[i + 4:i + 4 + data[i + 3]], dev.card
            i += 4 + data[i + 3]
            if card is None:
                continue
            search = {5: 9, 4: 1, 3: 8}.get(code) if kind == 0xB6 else None
            if search is not None and body[search] and body[search + 1:search + 1 + body[search]] != card['uid']:
                answer = b'\xff'
            elif code in (1, 2):
                answer = bytes([len(card['uid'])]) + card['uid']
            elif kind == 0xB6 and code == 5:
                card['cash'] += int.from_bytes(body[3:6], 'big') * (1 if body[2] == 0xF1 else -1)
                answer = card['cash'].to_bytes(3, 'big')
            elif kind == 0xB6 and code == 4:
                answer = card['cash'].to_bytes(3, 'big')
            elif kind == 0xB6 and code == 3:
                address = int.from_bytes(body[5:7], 'big')
                answer = card['data'][address:address + body[7]]
            else:
                continue
            self.send(dev.serial, TAG_DATA, bytes([kind, code]) + answer)

    def command(self, line):
        self.log.write('command %s\n' % line)
        words = line.split()
        if not words or words[0] == 'quit':
            return bool(words)
        dev = self.devices.get(int(words[1])) if len(words) > 1 else None
        if dev is None:
            return False
        if words[0] in ('on', 'off'):
            dev.on = words[0] == 'on'
            if self.logged_in:
                self.power(dev, dev.on)
        elif words[0] == 'status':
            self.status(dev)
        elif words[0] == 'key':
            self.send(dev.serial, KEYB, [int(words[2])])
        elif words[0] == 'button' and dev.transparent:
            self.send(dev.serial, KEYB, [int(words[2])])
        elif words[0] == 'button':
            text = ' '.join(words[3:]).encode('latin-1')
            self.send(dev.serial, KEYB_STRING, bytes([0, 0, int(words[2]), 0]) + bytes(b for c in text for b in (c, 0)) + b'\0')
        elif words[0] == 'card':
            dev.card = {'uid': bytes.fromhex(words[2]), 'cash': 0, 'data': bytes.fromhex(''.join(words[3:]))}
        elif words[0] == 'noack':
            dev.noack = int(words[2]) if len(words) > 2 else -1
        elif words[0] == 'ack':
            dev.noack = 0
        elif words[0] == 'resend' and dev.serial in self.sent:
            self.write(self.sent[dev.serial])
        elif words[0] == 'send':
            self.send(dev.serial, int(words[2], 16), bytes.fromhex(''.join(words[3:])))
        return False


def version(text):
    major, minor = text.split('.')
    return int(major), int(minor)


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument('--link', required=True, help='path at which the serial port appears, e.g. /dev/ttyS50')
    parser.add_argument('--router', type=int, default=60000, help='router serial (60000-60999)')
    parser.add_argument('--version', default='1.5', help='MAJOR.MINOR of every device without its own')
    parser.add_argument('--device', action='append', help='TYPE:SERIAL[:MAJOR.MINOR], TYPE one of '
                        'OMB OMB_2 OMT DON MAX LEO_2 SOL')
    parser.add_argument('--off', action='store_true', help='children stay off until "on SERIAL"')
    parser.add_argument('--max-children', type=int, default=16)
    parser.add_argument('--dir', default='.', help='folder of the records, images and radio.log')
    parser.add_argument('--control', default=None, help='command file (default DIR/control.txt)')
    args = parser.parse_args()

    master, slave = pty.openpty()
    tty.setraw(slave)
    net = Network(args, master)
    control_path = args.control or os.path.join(args.dir, 'control.txt')
    open(control_path, 'w').close()
    control, pending = open(control_path), ''
    if os.path.lexists(args.link):
        os.remove(args.link)
    os.symlink(os.ttyname(slave), args.link)
    print('ready', args.link, flush=True)
    try:
        while True:
            if select.select([master], [], [], 0.05)[0]:
                net.receive(os.read(master, 4096))
            net.run_due()
            pending += control.read()
            while '\n' in pending:
                line, pending = pending.split('\n', 1)
                try:
                    if net.command(line.strip()):
                        return
                except (ValueError, IndexError) as e:
                    net.log.write('bad command %r: %s\n' % (line, e))
    except KeyboardInterrupt:
        pass
    finally:
        os.remove(args.link)


if __name__ == '__main__':
    main()
