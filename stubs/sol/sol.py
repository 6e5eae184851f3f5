#!/usr/bin/env python3
"""Stand-in: a SOL handheld (Hermes device) that reaches DordaDex over Ethernet on 127.0.0.1.

Handshake (GALVONIA/Ethernet/UdpEndpoint.cs, Client.cs): from a UDP socket it sends
"HELLO_HOST\\nName=<serial>\\nProtocols=HERMESTCP\\n\\n" to the host's port (--host-port) once a second until
the host answers "HELLO_CLIENT ... Protocol=HERMESTCP", then "GO\\nProtocol=HERMESTCP\\nPort=<p>\\n\\n", where p is
its own TCP server, which the host connects to. Both ways a TCP frame is [01 HERMES_DATA, 00, lenLo, lenHi] and
command blocks [service, 2+n, addrLo, addrHi, n data bytes] (TcpEndpoint.cs, RawCommandBlock.cs); the host merges
consecutive commands for the same service and address into one block, so each block is split into its commands.
On the link it first sends the power-on block (service 0, address 0: 01, type 00 SOL, version a.b.c.d, connection
1 IP / 0 RADIO, session, resource and data checksum, hardware options; DevicePowerOnEvent.cs), then answers:
diagnostics echo (DiagnosticsService.cs), file IO (File.cs, FileIO.cs) over the folder --folder, which is its
file system root ("/logs/", "system/hermes_setup.ini"; "/config/status" is read as key=value lines): open, read,
write, seek, close, directory listing (a directory opened with the LsDirMode columns), status, checksum (CRC-32,
of a folder: over its files in name order); maintenance (MaintenanceService.cs): update download start, progress,
finish (reads om_version from the named tgz in its folder), abort, restart (drops the link, comes back with a new
session and, after a finished update, the new version), UID, setup dialog shown, messaging (enable, messages
from the host logged); with --beltprinter a Bluetooth belt printer (hardware option 1, service list with one
printer, subsystem 1; BluetoothService.cs, BeltPrinter*.cs): its commands fill the paper, a print-out appends it
to --printout and answers the job result (OKAY, COMMAND_ERROR after an unknown command byte); macros (Macros.cs):
resource paths, a run macro or printer macro executes the command blocks of the file "<path>/NNNN" (decimal id,
5 header bytes, as Macro.Write stores them; the screen macros' default path res/macros is a guess), a form load
is logged. Every received command block is written to --record
as one line "<service> <address> <hex data>" (service and address in decimal). If --folder is empty, plain sample
files are made first. It prints "ready tcp=<port> control=<port>" once it listens.

Control channel: TCP on 127.0.0.1:--control, plain text lines, each answered by one line "ok ..." or "error ...":
  off | on                       power off (POWER_STATE_CHANGED POWEROFF if the host enabled it, link dropped) / on
  mute | unmute                  stop / resume answering (blocks are still recorded)
  power-state N | flip-state N   device service event (only once the host enabled it)
  event NAME|CODE WIDGET [HEX]   frontend event to widget id WIDGET, HEX = further data bytes; NAME: clicked, changed,
                                 message-button, popup-cancelled, cell, collapsed, expanded, tab-selected, text,
                                 postback-complete, fax (HermesFrontendEvent.cs)
  setup-exit MODE                the setup dialog the host showed exits (0 cancelled, 1 accepted)
  message TEXT                   the user sends TEXT (only once the host enabled messaging)
  state                          "ok on|off connected|waiting version=... session=... muted=0|1"
"""
import argparse
import os
import posixpath
import random
import socket
import struct
import sys
import tarfile
import threading
import time
import zlib

DEVICE, FILE_IO, FRONTEND, MAINTENANCE, BLUETOOTH, DIAGNOSTICS, MACROS = 0x00, 0x01, 0x02, 0x0F, 0x10, 0x80, 0x81
PRINTER = 1  # the belt printer's Bluetooth subsystem id (its device info in the service list)
# belt printer command byte -> its argument length, None: a length-prefixed text (BeltPrinterCommands.cs)
PRINTER_ARGS = {1: 0, 2: 0, 3: None, 5: 9, 9: 2, 22: 1, 25: 6, 27: 2, 131: -1}
OKAY, COMMAND_ERROR = 0xAAFF, 0xFC80
HERMES_DATA, MAX_PAYLOAD = 1, 4096
READ_DATA, CHECKSUM = 0x21, 0x81
EVENTS = {'clicked': 0x01, 'changed': 0x02, 'message-button': 0x10, 'popup-cancelled': 0x11, 'cell': 0x20,
          'collapsed': 0x21, 'expanded': 0x22, 'tab-selected': 0x30, 'text': 0x41, 'postback-complete': 0x50,
          'fax': 0x61}


def text(value):
    data = value.encode('utf-8')
    return bytes([len(data)]) + data


def get_text(data, i):
    return data[i + 1:i + 1 + data[i]].decode('utf-8', 'replace'), i + 1 + data[i]


def checksum(path):
    if os.path.isfile(path):
        with open(path, 'rb') as f:
            return zlib.crc32(f.read())
    value = 0
    for root, dirs, files in sorted(os.walk(path)):
        for name in sorted(files):
            with open(os.path.join(root, name), 'rb') as f:
                value = zlib.crc32(f.read(), value)
    return value


class Handle:
    def __init__(self, path, stream=None):
        self.path, self.stream, self.pos = path, stream, 0

    def read(self, n):
        if self.stream is None:
            with open(self.path, 'rb') as f:
                f.seek(self.pos)
                chunk = f.read(n)
        else:
            chunk = self.stream[self.pos:self.pos + n]
        self.pos += len(chunk)
        return chunk


class Sol:
    def __init__(self, args):
        self.args, self.folder = args, os.path.abspath(args.folder)
        self.version = [int(p) for p in args.version.split('.')]
        os.makedirs(os.path.dirname(os.path.abspath(args.record)), exist_ok=True)
        self.record = open(args.record, 'w', buffering=1)
        self.lock = threading.RLock()
        self.powered = threading.Event()
        self.powered.set()
        self.conn, self.session, self.muted, self.restarting = None, 0, False, False
        self.events, self.files, self.pending, self.setup = set(), {}, None, None
        self.paper, self.printer_error = [], False
        self.macro_paths = {0x01: 'res/macros', 0x03: 'res/forms', 0x05: 'data/printer'}
        self.uid = struct.pack('<I', args.serial) + bytes(8)
        self.server = socket.create_server(('127.0.0.1', args.tcp_port))
        self.server.settimeout(5)

    def log(self, message):
        print('sol %d: %s' % (self.args.serial, message), file=sys.stderr, flush=True)

    def resolve(self, path):
        rel = posixpath.normpath('/' + path.replace('\\', '/')).lstrip('/')
        return rel, os.path.join(self.folder, rel) if rel not in ('', '.') else self.folder

    def sample_files(self):
        os.makedirs(self.folder, exist_ok=True)
        if os.listdir(self.folder):
            return
        now = time.strftime('%Y-%m-%d %H:%M:%S')
        files = {'logs/messages.log': '%s sol: started, serial %d\n%s sol: connected to host\n' % (now, self.args.serial, now),
                 'logs/hermes.log': '%s hermes: session opened\n%s hermes: form shown\n' % (now, now),
                 'system/hermes_setup.ini': 'ip-address=127.0.0.1\nsubnetmask=255.0.0.0\nchannels=11\nHostname=sol%d\n'
                                            'DHCP=no\nPort=%d\nLogLevel=2\nLogSourceMask=0\n' % (self.args.serial, self.args.host_port),
                 'config/status': 'serial=%d\nversion=%s\nbattery=87\nwlan=connected\n' % (self.args.serial, self.args.version)}
        for name, content in files.items():
            os.makedirs(os.path.dirname(os.path.join(self.folder, name)), exist_ok=True)
            with open(os.path.join(self.folder, name), 'w') as f:
                f.write(content)

    # ---- link ----
    def handshake(self):
        host = ('127.0.0.1', self.args.host_port)
        with socket.socket(socket.AF_INET, socket.SOCK_DGRAM) as udp:
            udp.bind(('127.0.0.1', 0))
            udp.settimeout(1.0)
            while self.powered.is_set():
                try:
                    udp.sendto(b'HELLO_HOST\nName=%d\nProtocols=HERMESTCP\n\n' % self.args.serial, host)
                    lines = udp.recvfrom(4096)[0].decode('ascii', 'replace').split('\n')
                except OSError:  # timeout, or the host's port is not open yet
                    time.sleep(0.5)
                    continue
                if lines[0] != 'HELLO_CLIENT' or 'Protocol=HERMESTCP' not in lines:
                    continue
                udp.sendto(b'GO\nProtocol=HERMESTCP\nPort=%d\n\n' % self.server.getsockname()[1], host)
                try:
                    return self.server.accept()[0]
                except socket.timeout:
                    self.log('host did not connect after GO, saying hello again')
        return None

    def send(self, blocks):
        """Sends the blocks, as many to a frame as fit in MAX_PAYLOAD."""
        payloads = [b'']
        for sid, addr, data in blocks:
            block = bytes([sid, len(data) + 2, addr & 0xFF, addr >> 8]) + data
            if len(payloads[-1]) + len(block) > MAX_PAYLOAD:
                payloads.append(b'')
            payloads[-1] += block
        try:
            for payload in payloads:
                self.conn.sendall(bytes([HERMES_DATA, 0, len(payload) & 0xFF, len(payload) >> 8]) + payload)
        except OSError as e:
            self.log('send failed: %s' % e)

    def power_on_data(self):
        res, data = (checksum(p) if os.path.exists(p) else 0 for p in (self.resolve('res')[1], self.resolve('data')[1]))
        conn = 0 if self.args.connection == 'radio' else 1
        return bytes([0x01, 0x00] + self.version + [conn]) + struct.pack('<IIII', self.session, res, data,
                                                                          1 if self.args.beltprinter else 0)

    def run(self):
        while True:
            self.powered.wait()
            conn = self.handshake()
            if conn is None:
                continue
            with self.lock:
                self.conn, self.events, self.files = conn, set(), {}
                self.session = (self.session + random.randint(1, 0xFFFF)) & 0xFFFFFFFF
                self.log('powered on, version %s, session %d' % ('.'.join(map(str, self.version)), self.session))
                self.send([(DEVICE, 0, self.power_on_data())])
            self.receive(conn)
            with self.lock:
                self.conn = None
                conn.close()
                if self.restarting:
                    self.restarting = False
                    if self.pending:
                        self.version, self.pending = self.pending, None
            time.sleep(1)

    def receive(self, conn):
        f = conn.makefile('rb')
        while True:
            head = f.read(4)
            if len(head) < 4:
                self.log('link closed')
                return
            payload = f.read(head[2] | head[3] << 8)
            with self.lock:
                replies, i = [], 0
                while head[0] == HERMES_DATA and i + 4 <= len(payload):
                    sid, length, addr = payload[i], payload[i + 1], payload[i + 2] | payload[i + 3] << 8
                    data = payload[i + 4:i + 2 + length]
                    self.record.write('%d %d %s\n' % (sid, addr, data.hex()))
                    self.handle(sid, addr, data, replies)
                    i += 2 + length
                if replies and not self.muted:
                    self.send(replies)
                if self.restarting:
                    self.log('restarting')
                    return

    # ---- services ----
    def handle(self, sid, addr, data, replies):
        """Splits a block into its commands; an unknown command ends the block (it stays in the record)."""
        service = {DEVICE: self.device, FILE_IO: self.file_io, DIAGNOSTICS: self.diagnostics,
                   MAINTENANCE: self.maintenance, MACROS: self.macros}.get(sid)
        if sid == BLUETOOTH and self.args.beltprinter:
            service = self.bluetooth
        i = 0
        try:
            while service and i < len(data):
                i = service(addr, data, i, replies)
        except (IndexError, KeyError, OSError, struct.error) as e:
            self.log('service %d address %d: %s' % (sid, addr, e))

    def device(self, addr, data, i, replies):
        if data[i] == 0x01:
            self.log('host started session %d' % struct.unpack_from('<I', data, i + 1))
            return i + 9
        if data[i] in (0x02, 0x03):
            self.events.add(data[i])
            return i + 1
        return len(data)

    def diagnostics(self, addr, data, i, replies):
        if data[i] != 0x01:
            return len(data)
        end = i + 2 + data[i + 1]
        replies.append((DIAGNOSTICS, 0, bytes([0x01]) + data[i + 1:end]))
        return end

    def file_io(self, addr, data, i, replies):
        cmd = data[i]
        if addr == 0 and cmd == 0x01:
            fid = data[i + 1] | data[i + 2] << 8
            path, i = get_text(data, i + 3)
            self.open(fid, path, data[i])
            return i + 1
        if addr == 0 and cmd == CHECKSUM:
            path, end = get_text(data, i + 1)
            real = self.resolve(path)[1]
            if os.path.exists(real):
                replies.append((FILE_IO, 0, bytes([CHECKSUM]) + text(path) + struct.pack('<I', checksum(real))))
            return end
        handle = self.files.get(addr)
        if cmd == 0x02:
            self.files.pop(addr, None)
            return i + 1
        if cmd == 0x10:
            offset, kind = struct.unpack_from('<iB', data, i + 1)
            if handle:
                size = os.path.getsize(handle.path) if handle.stream is None else len(handle.stream)
                base = {1: 0, 2: handle.pos, 3: handle.pos, 4: size}[kind]
                handle.pos = max(0, base - offset if kind in (2, 4) else base + offset)
            return i + 6
        if cmd == 0x11:
            if handle:
                chunk = handle.read(data[i + 1] | data[i + 2] << 8)
                replies.append((FILE_IO, addr, bytes([READ_DATA, 0, len(chunk)]) + chunk))
            else:
                self.log('read on file id %d, which is not open' % addr)
            return i + 3
        if cmd == 0x12:
            end = i + 2 + data[i + 1]
            if handle and handle.stream is None:
                with open(handle.path, 'r+b') as f:
                    f.seek(handle.pos)
                    f.write(data[i + 2:end])
                handle.pos += end - i - 2
            return end
        return len(data)

    def open(self, fid, path, mode):
        rel, real = self.resolve(path)
        self.files.pop(fid, None)
        if rel == 'config/status':
            entries = {}
            if os.path.isfile(real):
                with open(real, encoding='utf-8', errors='replace') as f:
                    entries = dict(line.rstrip('\n').split('=', 1) for line in f if '=' in line)
            entries['version'] = '.'.join(map(str, self.version))
            stream = bytes([len(entries)]) + b''.join(text(k) + text(v) for k, v in entries.items())
            self.files[fid] = Handle(real, stream)
        elif os.path.isdir(real):
            names = sorted(os.listdir(real))[:255]
            stream = bytes([len(names)])
            for name in names:
                full = os.path.join(real, name)
                isdir = os.path.isdir(full)
                stream += text(name) + bytes([2 if isdir else 1])
                stream += struct.pack('<I', 0 if isdir else os.path.getsize(full)) if mode & 1 else b''
                stream += struct.pack('<I', checksum(full)) if mode & 2 else b''
                stream += bytes([7 if isdir else 6]) if mode & 4 else b''
            self.files[fid] = Handle(real, stream)
        elif mode & 0x02 and not path.endswith('/'):
            os.makedirs(os.path.dirname(real), exist_ok=True)
            with open(real, 'wb' if mode & 0x04 else 'ab'):
                pass
            self.files[fid] = Handle(real)
        elif os.path.isfile(real):
            self.files[fid] = Handle(real)
        else:
            self.log('cannot open %s (mode %d)' % (path, mode))

    def maintenance(self, addr, data, i, replies):
        cmd = data[i]
        if addr == 0 and cmd == 0xFE:
            path, end = get_text(data, i + 1)
            self.update_finished(path)
            return end
        if addr == 0 and cmd == 0xFF:
            self.log('update download started')
        elif addr == 0 and cmd == 0xFC:
            self.log('update download at %d%%' % data[i + 1])
            return i + 2
        elif addr == 0 and cmd == 0xFD:
            self.log('update download aborted, reason %d' % data[i + 1])
            self.pending = None
            return i + 2
        elif addr == 0 and cmd == 0xF0:
            self.restarting = True
        elif addr == 1 and cmd == 0xEF:
            self.uid = data[i + 2:i + 2 + data[i + 1]]
            return i + 2 + data[i + 1]
        elif addr == 1 and cmd == 0xEE:
            replies.append((MAINTENANCE, 1, bytes([0xEE, len(self.uid)]) + self.uid))
        elif addr == 2 and cmd == 0x01:
            self.setup = data[i + 1:i + 3]
            return i + 3
        elif addr == 3 and cmd == 0xD1:
            self.events.add('messaging')
        elif addr == 3 and cmd == 0xD0:
            message, end = get_text(data, i + 1)
            self.log('message from %s: %s' % (get_text(data, end)[0], message))
            return get_text(data, end)[1]
        else:
            return len(data)
        return i + 1

    def bluetooth(self, addr, data, i, replies):
        if addr == 0 and data[i] == 0x01:
            replies.append((BLUETOOTH, 0, bytes([0x02, 1]) + struct.pack('<HH', PRINTER, 0)))
            return i + 1
        if addr != PRINTER or data[i] != 0x01:
            return len(data)
        end, j = i + 2 + data[i + 1], i + 2
        while j < end:
            cmd, n = data[j], PRINTER_ARGS.get(data[j], 0)
            n = data[j + 1] + 1 if n is None or n < 0 else n
            if cmd not in PRINTER_ARGS:
                self.printer_error = True
            elif cmd == 1:
                self.paper = []
            elif cmd == 3:
                self.paper.append(data[j + 2:j + 1 + n].decode('utf-8', 'replace'))
            elif cmd in (22, 27):
                self.paper.append('')
            elif cmd == 2:
                code = COMMAND_ERROR if self.printer_error else OKAY
                with open(self.args.printout, 'a') as f:
                    f.write(''.join(line if line else '\n' for line in self.paper) + '\f\n')
                self.paper, self.printer_error = [], False
                replies.append((BLUETOOTH, PRINTER, bytes([0x02, 0x02]) + struct.pack('>H', code)))
            j += 1 + n
        return end

    def macros(self, addr, data, i, replies):
        cmd = data[i]
        if cmd in (0x01, 0x03, 0x05):
            path, end = get_text(data, i + 1)
            self.macro_paths[cmd] = path
            return end
        number = data[i + 1] | data[i + 2] << 8
        if cmd in (0x02, 0x06):
            real = self.resolve('%s/%04d' % (self.macro_paths[cmd - 1], number))[1]
            with open(real, 'rb') as f:
                macro = f.read()[5:]
            self.log('running macro %s' % real)
            j = 0
            while j + 4 <= len(macro):
                self.handle(macro[j], macro[j + 2] | macro[j + 3] << 8, macro[j + 4:j + 2 + macro[j + 1]], replies)
                j += 2 + macro[j + 1]
        elif cmd == 0x04:
            self.log('load form %d from %s' % (number, self.macro_paths[0x03]))
        return i + 3

    def update_finished(self, path):
        rel = self.resolve(path)[0]
        for candidate in (rel, rel[4:] if rel.startswith('var/') else rel):
            real = os.path.join(self.folder, candidate)
            if os.path.isfile(real):
                break
        try:
            with tarfile.open(real, 'r:*') as tar:
                member = next(m for m in tar.getmembers() if posixpath.normpath(m.name) == 'om_version')
                version = [int(p) for p in tar.extractfile(member).read().decode('ascii').split()[0].split('.')]
            if len(version) != 4 or not all(0 <= p <= 255 for p in version):
                raise ValueError('om_version is not a.b.c.d')
            self.pending = version
            self.log('update %s holds version %s' % (path, '.'.join(map(str, version))))
        except (OSError, tarfile.TarError, StopIteration, ValueError, IndexError) as e:
            self.log('update %s not usable: %r' % (path, e))

    # ---- control channel ----
    def command(self, words):
        name, rest = words[0], words[1:]
        with self.lock:
            if name == 'state':
                return 'ok %s %s version=%s session=%d muted=%d' % (
                    'on' if self.powered.is_set() else 'off', 'connected' if self.conn else 'waiting',
                    '.'.join(map(str, self.version)), self.session, self.muted)
            if name in ('mute', 'unmute'):
                self.muted = name == 'mute'
                return 'ok'
            if name == 'on':
                self.powered.set()
                return 'ok'
            if name == 'off':
                self.powered.clear()
                if self.conn:
                    if 0x02 in self.events:
                        self.send([(DEVICE, 0, bytes([0x03, 0x00]))])
                    self.conn.shutdown(socket.SHUT_RDWR)
                return 'ok'
            if not self.conn:
                return 'error not connected'
            if name in ('power-state', 'flip-state'):
                enable, event = (0x02, 0x03) if name == 'power-state' else (0x03, 0x04)
                if enable not in self.events:
                    return 'error the host has not enabled %s events' % name
                self.send([(DEVICE, 0, bytes([event, int(rest[0])]))])
                return 'ok'
            if name == 'setup-exit':
                if self.setup is None:
                    return 'error no setup dialog shown'
                self.send([(MAINTENANCE, 2, bytes([0x01, int(rest[0])]))])
                self.setup = None
                return 'ok'
            if name == 'message':
                if 'messaging' not in self.events:
                    return 'error the host has not enabled messaging'
                self.send([(MAINTENANCE, 3, bytes([0xD0]) + text(' '.join(rest)))])
                return 'ok'
            if name == 'event':
                code = EVENTS[rest[0]] if rest[0] in EVENTS else int(rest[0], 0)
                self.send([(FRONTEND, int(rest[1]), bytes([code]) + bytes.fromhex(''.join(rest[2:])))])
                return 'ok'
        return 'error unknown command ' + name

    def control_client(self, conn):
        with conn, conn.makefile('rb') as lines:
            for line in lines:
                words = line.decode('utf-8', 'replace').split()
                try:
                    answer = self.command(words) if words else 'error empty line'
                except (KeyError, IndexError, ValueError, OSError) as e:
                    answer = 'error %r' % e
                conn.sendall(answer.encode() + b'\n')

    def control(self, server):
        while True:
            conn = server.accept()[0]
            threading.Thread(target=self.control_client, args=(conn,), daemon=True).start()


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument('--serial', type=int, default=7001)
    parser.add_argument('--version', default='1.2.0.0', help='firmware version a.b.c.d of the power-on block')
    parser.add_argument('--connection', choices=('ip', 'radio'), default='ip', help='connection type of the power-on block')
    parser.add_argument('--host-port', type=int, default=25000, help="the host's UDP port")
    parser.add_argument('--tcp-port', type=int, default=0, help='own TCP server port (0: any free one)')
    parser.add_argument('--control', type=int, default=25001, help='control channel port on 127.0.0.1')
    parser.add_argument('--folder', default='files', help='the SOL file system')
    parser.add_argument('--record', default='record.txt')
    parser.add_argument('--beltprinter', action='store_true', help='a Bluetooth belt printer is attached')
    parser.add_argument('--printout', default='printout.txt', help="where the belt printer's paper goes")
    args = parser.parse_args()
    if len(args.version.split('.')) != 4 or not all(p.isdigit() and int(p) < 256 for p in args.version.split('.')):
        parser.error('--version must be a.b.c.d with parts 0..255')

    sol = Sol(args)
    sol.sample_files()
    control = socket.create_server(('127.0.0.1', args.control))
    threading.Thread(target=sol.control, args=(control,), daemon=True).start()
    print('ready tcp=%d control=%d' % (sol.server.getsockname()[1], control.getsockname()[1]), flush=True)
    sol.run()


if __name__ == '__main__':
    main()
