"""Stand-in for the 33120A function generator on a serial port: the bench's generator side.

    python3 stubs/bench/bench.py ... --serial /dev/ttyUSB9

Without --serial there is no generator. With it, the bench (run as root) links the given name to
a serial line that Mono's SerialPort lists (/dev/ttyS*, /dev/ttyUSB*, /dev/ttyACM*) and opens,
and removes the link when the bench ends. It answers *IDN? with a 33120A identity and takes the
commands rem_app's CArb sends (SYST:REM, SYST:LOC, APPL:SIN <Hz>, <Vpp>), logging each. While in
remote its sine output drives the logger's input, flat in frequency:
SPL = 114 dB + 20 log10(Vrms / 1 V), so 1 Vpp (0.354 Vrms) reads 105.0 dB and 119 dB needs 5.03 Vpp.

The line is a file in a small FUSE file system, not a pseudo-terminal: Mono 6.8's SerialPort
asks every port for its modem lines (TIOCMGET), which a pseudo-terminal refuses on Linux 5.13 and
later, so Open fails there. The file accepts the terminal ioctls and polls like a serial line.
"""
import atexit
import ctypes
import math
import os
import signal
import struct
import sys
import tempfile
import threading

IN_HEADER = struct.Struct('<IIQQIIIHH')
OUT_HEADER = struct.Struct('<IiQ')
ATTR = struct.Struct('<QQQQQQIIIIIIIIII')
LOOKUP, FORGET, GETATTR, OPEN, READ, WRITE, RELEASE, FLUSH, INIT, INTERRUPT, IOCTL, POLL, BATCH_FORGET = \
    1, 2, 3, 14, 15, 16, 18, 25, 26, 36, 39, 40, 42
ENOENT, EAGAIN, ENOSYS = 2, 11, 38
POLLIN, POLLOUT = 0x41, 0x104
IDENTITY = 'HEWLETT-PACKARD,33120A,0,7.0-2.0-1.0'


def log(*args):
    print('[generator]', *args, flush=True)


class Generator:
    """The 33120A's state, and the serial line that reaches it."""

    def __init__(self, logger, path):
        self.logger = logger
        self.path = path
        self.name = os.path.basename(path)
        self.freq = 1000.0
        self.vpp = 0.1
        self.received = b''
        self.output = b''
        self.poll_handles = set()

    # --- the instrument -----------------------------------------------------------------------
    def spl(self):
        vrms = self.vpp / (2 * 2 ** 0.5)
        level = 114.0 + 20 * math.log10(vrms)
        return level, level

    def command(self, line):
        log('command:', line)
        words = line.upper().split(None, 1)
        head = words[0] if words else ''
        if head == '*IDN?':
            self.reply(IDENTITY)
        elif head == 'SYST:REM':
            self.logger.level_source = self.spl
            log('remote: output %.6g Hz, %.6g Vpp drives the logger' % (self.freq, self.vpp))
        elif head == 'SYST:LOC':
            self.logger.level_source = None
            log('local: the logger reads its own input again')
        elif head == 'APPL:SIN':
            values = [float(v) for v in words[1].split(',')] if len(words) > 1 else []
            if values:
                self.freq = values[0]
            if len(values) > 1:
                self.vpp = values[1]
            log('sine %.6g Hz, %.6g Vpp = %.2f dB' % (self.freq, self.vpp, self.spl()[0]))
        else:
            log('undefined header:', line)

    def reply(self, text):
        self.output += text.encode('ascii') + b'\n'
        for kh in self.poll_handles:
            self.send(0, 1, struct.pack('<Q', kh))     # FUSE_NOTIFY_POLL wakes a waiting poll
        self.poll_handles.clear()

    # --- the serial line: a file in a FUSE file system ------------------------------------------
    def attr(self, node):
        mode = 0o40755 if node == 1 else 0o100666
        return ATTR.pack(node, 0, 0, 0, 0, 0, 0, 0, 0, mode, 1, 0, 0, 0, 4096, 0)

    def send(self, unique, error, data=b''):
        try:
            os.write(self.fd, OUT_HEADER.pack(OUT_HEADER.size + len(data), error, unique) + data)
        except OSError:
            pass

    def serve(self):
        while True:
            try:
                request = os.read(self.fd, 1 << 17)
            except OSError:
                return
            length, op, unique, node = IN_HEADER.unpack_from(request)[:4]
            body = request[IN_HEADER.size:length]
            if op in (FORGET, BATCH_FORGET, INTERRUPT):
                continue
            if op == INIT:
                self.send(unique, 0, struct.pack('<IIIIHHIIHHI', 7, 31, 0, 0, 0, 0, 4096, 1, 0, 0, 0) + bytes(28))
            elif op == LOOKUP:
                if node == 1 and body.rstrip(b'\0').decode() == self.name:
                    self.send(unique, 0, struct.pack('<QQQQII', 2, 0, 1, 1, 0, 0) + self.attr(2))
                else:
                    self.send(unique, -ENOENT)
            elif op == GETATTR:
                self.send(unique, 0, struct.pack('<QII', 1, 0, 0) + self.attr(node))
            elif op == OPEN:
                self.send(unique, 0, struct.pack('<QIi', 0, 1 | 4, 0))      # direct I/O, not seekable
            elif op == READ:
                size = struct.unpack_from('<QQI', body)[2]
                if not self.output:
                    self.send(unique, -EAGAIN)
                else:
                    data, self.output = self.output[:size], self.output[size:]
                    self.send(unique, 0, data)
            elif op == WRITE:
                size = struct.unpack_from('<QQI', body)[2]
                self.received += body[40:40 + size]
                with self.logger.lock:
                    while b'\n' in self.received:
                        line, self.received = self.received.split(b'\n', 1)
                        if line.strip():
                            self.command(line.decode('ascii', 'replace').strip())
                self.send(unique, 0, struct.pack('<II', size, 0))
            elif op == IOCTL:
                self.send(unique, 0, struct.pack('<iIII', 0, 0, 0, 0))     # termios and modem lines: taken
            elif op == POLL:
                kh, flags = struct.unpack_from('<QQI', body)[1:]
                if not self.output and flags & 1:
                    self.poll_handles.add(kh)
                self.send(unique, 0, struct.pack('<II', POLLOUT | (POLLIN if self.output else 0), 0))
            elif op in (RELEASE, FLUSH):
                self.send(unique, 0)
            else:
                self.send(unique, -ENOSYS)

    def start(self):
        if os.path.lexists(self.path):
            if not os.path.islink(self.path) or os.path.exists(self.path):
                sys.exit('generator: %s is in use' % self.path)
            os.unlink(self.path)        # a link left by a bench that was killed
        self.folder = tempfile.mkdtemp(prefix='generator-')
        self.fd = os.open('/dev/fuse', os.O_RDWR)
        libc = ctypes.CDLL(None, use_errno=True)
        options = 'fd=%d,rootmode=40000,user_id=%d,group_id=%d' % (self.fd, os.getuid(), os.getgid())
        if libc.mount(b'generator', self.folder.encode(), b'fuse', 6, options.encode()) != 0:
            sys.exit('generator: mount: ' + os.strerror(ctypes.get_errno()))
        os.symlink(os.path.join(self.folder, self.name), self.path)
        # A watcher outlives a killed bench just long enough to take the link and the mount away.
        r, w = os.pipe()
        if os.fork() == 0:
            os.close(self.fd)
            os.close(w)
            os.read(r, 1)
            self.stop()
            os._exit(0)
        os.close(r)
        self.watch = w
        atexit.register(self.stop)
        signal.signal(signal.SIGTERM, lambda *a: sys.exit(0))
        threading.Thread(target=self.serve, daemon=True).start()
        log('33120A on %s, local' % self.path)

    def stop(self):
        if os.path.islink(self.path) and os.readlink(self.path).startswith(self.folder):
            os.unlink(self.path)
        ctypes.CDLL(None).umount2(self.folder.encode(), 2)
        try:
            os.rmdir(self.folder)
        except OSError:
            pass


def options(ap):
    ap.add_argument('--serial', help='the serial port name to link the 33120A at, e.g. /dev/ttyUSB9')


def setup(logger):
    if logger.args.serial:
        Generator(logger, logger.args.serial).start()
