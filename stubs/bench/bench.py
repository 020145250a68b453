#!/usr/bin/env python3
"""Stand-in for the bench: the remote noise logger (and, in generator.py, the 33120A signal
generator). It is not the device: it lets rem_app's code run, computing every answer from its
state.

    python3 stubs/bench/bench.py --password 1234 --folder DIR --level 72.5 [--port 7210]

The logger listens on 127.0.0.1 (TCP control and download), checks the password, sends results
once a second computed from its input level (or the generator's output while that is in remote),
keeps its configuration, clock and sessions, and answers every request rem_app sends.

Frames, little-endian: int32 message id, int32 payload length, payload. Ids and payloads:
  0  logger_config        84: int sample_rate, weighting, time_weighting, log_interval; float calibration; char name[64]
  1  software_version      4: float
  2  logger_state          4: int (0 idle, 1 running, 2 stopping, 3 error)
  7  email_desc         1676     11 trigger_params 72: int enabled; float threshold; int pre, post, min_duration; char prefix[52]
  15 stat download        56: int session, weighting, interval (min), leq_enabled, leq_interval (s), n; float pct[8]
  20 time                188: SYSTEMTIME (16) + TIME_ZONE_INFORMATION (172); sent to set, answered to get_time
  23 logger_oper_cfg       4     38 aux_output_params 172     40 noise_cloud 160     66 noise_cloud_orig 64
  52 warnings              4: int bit mask    57 slm_t_weight 4: int
  58 logger_status         4: byte operation, starting, session state, session error
  70 results             356: float spl_a, spl_c, leq_a, leq_c; int overload; float bands[84]
  74 alarm_desc           48
  75/76 buffer count start/stop (no payload); 77 buffer_status 8: int blocks_buffered, buffer_size
  78 get triggers (none); 79 trigger_status 26600: 50 x (int status, start, end; char file[520])
  80 DOWNLOAD_CANCELLED (none)   81 password (the text)   82 password_response 4: int 1 taken, 0 refused
  83 start_session 32: name   84 stop_session   85 get_config   86 get_time
  87..92 the session list and downloads (sessions.py)
A configuration message sent by rem_app is kept and sent back as the logger now has it.

Sessions are recorded in the on-card form under --folder/<name>/: session.txt, lines
"Tag: value" CRLF (Name, Start "YYYY-MM-DD HH:MM:SS", Duration, Records, Files), and one levels
file an hour, YYYYMMDD_HH.lvl, of 16-byte records: uint16 minute, second, millisecond, flags
(bit 0 overload); float LAeq, LCeq of that second. A name that is empty, 32 characters or more,
or holds other than letters, digits, space, '-' and '_' starts nothing: logger_status reports
session error 1 (bad_name).
"""
import argparse
import math
import os
import socket
import struct
import sys
import threading
import time
import datetime

FRAME = struct.Struct('<ii')
CONFIG_IDS = {0: 84, 7: 1676, 11: 72, 38: 172, 40: 160, 66: 64, 74: 48, 23: 4, 57: 4}
SOFTWARE_VERSION = 10.25


def log(*args):
    print('[bench]', *args, flush=True)


class Logger:
    """The logger's state, shared by every connection and by the modules beside this file."""

    def __init__(self, args):
        self.args = args
        self.lock = threading.RLock()
        self.level = args.level
        self.level_source = None        # a function giving (spl_a, spl_c) while a generator drives the input
        self.clock_offset = 0.0         # the logger's clock less the PC's, in seconds
        self.zone = struct.pack('<i64s', 0, 'Europe/London'.encode('utf-16-le')) + bytes(104)   # TIME_ZONE_INFORMATION: bias, standard name
        self.config = {i: bytes(n) for i, n in CONFIG_IDS.items()}
        self.config[0] = struct.pack('<iiiif64s', 48000, 0, 1, 1, 1.0, b'Bench Logger')
        self.config[11] = struct.pack('<ifiii52s', 1, 80.0, 5, 5, 1, b'TRG')
        self.warnings = 0
        self.session = None             # the running session: name, folder, start, records
        self.session_error = 0
        self.clients = []
        self.handlers = {}
        self.ticks = []                 # functions called once a second
        os.makedirs(args.folder, exist_ok=True)

    def now(self):
        return datetime.datetime.now() + datetime.timedelta(seconds=self.clock_offset)

    def levels(self):
        if self.level_source is not None:
            return self.level_source()
        return self.level, self.level

    def broadcast(self, mid, payload=b''):
        for c in list(self.clients):
            c.send(mid, payload)

    def status_payload(self):
        running = self.session is not None
        return struct.pack('<BBBB', 1 if running else 0, 0, 2 if running else 0, self.session_error)

    # --- sessions -------------------------------------------------------------------------
    def start_session(self, name):
        with self.lock:
            if not 0 < len(name) < 32 or any(not (ch.isascii() and ch.isalnum()) and ch not in ' -_' for ch in name):
                self.session_error = 1      # bad_name: the card keeps no folder of that name
                log('session refused, bad name:', repr(name))
                return
            if self.session is not None:
                self.stop_session()
            folder = os.path.join(self.args.folder, name)
            os.makedirs(folder, exist_ok=True)
            self.session = {'name': name, 'folder': folder, 'start': self.now().replace(microsecond=0), 'records': 0, 'files': set()}
            self.session_error = 0
            self.write_description()
            log('session started:', name)

    def stop_session(self):
        with self.lock:
            if self.session is None:
                return
            self.write_description()
            log('session stopped:', self.session['name'], self.session['records'], 'records')
            self.session = None

    def write_description(self):
        s = self.session
        lines = ['# session description', 'Name: ' + s['name'],
                 'Start: ' + s['start'].strftime('%Y-%m-%d %H:%M:%S'),
                 'Duration: %d' % s['records'], 'Records: %d' % s['records'], 'Files: %d' % len(s['files'])]
        with open(os.path.join(s['folder'], 'session.txt'), 'w', newline='') as f:
            f.write(''.join(l + '\r\n' for l in lines))

    def record(self, when, spl_a, spl_c, overload):
        with self.lock:
            s = self.session
            if s is None:
                return
            name = when.strftime('%Y%m%d_%H') + '.lvl'
            with open(os.path.join(s['folder'], name), 'ab') as f:
                f.write(struct.pack('<HHHHff', when.minute, when.second, 0, 1 if overload else 0, spl_a, spl_c))
            s['files'].add(name)
            s['records'] += 1
            self.write_description()

    # --- the once-a-second loop -------------------------------------------------------------
    def run_ticks(self):
        leq = [0.0, 0.0, 0]
        while True:
            time.sleep(1.0 - (time.time() % 1.0))
            when = self.now().replace(microsecond=0)
            spl_a, spl_c = self.levels()
            overload = spl_a >= 140.0
            with self.lock:
                leq[0] += 10 ** (spl_a / 10)
                leq[1] += 10 ** (spl_c / 10)
                leq[2] += 1
                self.record(when, spl_a, spl_c, overload)
                results = struct.pack('<ffffi', spl_a, spl_c, 10 * math.log10(leq[0] / leq[2]), 10 * math.log10(leq[1] / leq[2]), int(overload)) + bytes(336)
                self.broadcast(70, results)
                self.broadcast(2, struct.pack('<i', 1 if self.session else 0))
                self.broadcast(58, self.status_payload())
                for tick in self.ticks:
                    tick(when)


class Client:
    """One connection from rem_app."""

    def __init__(self, logger, conn):
        self.logger = logger
        self.conn = conn
        self.send_lock = threading.Lock()
        self.authorized = False

    def send(self, mid, payload=b''):
        try:
            with self.send_lock:
                self.conn.sendall(FRAME.pack(mid, len(payload)) + payload)
        except OSError:
            pass

    def recv_exact(self, n):
        data = b''
        while len(data) < n:
            part = self.conn.recv(n - len(data))
            if not part:
                raise ConnectionError('closed')
            data += part
        return data

    def serve(self):
        lg = self.logger
        try:
            while True:
                mid, length = FRAME.unpack(self.recv_exact(8))
                payload = self.recv_exact(length) if length else b''
                if not self.authorized:
                    if mid != 81:
                        continue
                    ok = payload.split(b'\0')[0].decode('latin-1') == lg.args.password
                    self.send(82, struct.pack('<i', int(ok)))
                    log('password', 'taken' if ok else 'refused')
                    if not ok:
                        return
                    self.authorized = True
                    with lg.lock:
                        lg.clients.append(self)
                    self.send(1, struct.pack('<f', SOFTWARE_VERSION))
                    self.send(52, struct.pack('<i', lg.warnings))
                    self.send(58, lg.status_payload())
                    continue
                handler = lg.handlers.get(mid)
                if handler is None:
                    log('ignored message', mid)
                    continue
                with lg.lock:
                    handler(self, payload)
        except (ConnectionError, OSError):
            pass
        finally:
            with lg.lock:
                if self in lg.clients:
                    lg.clients.remove(self)
            self.conn.close()


def core_handlers(lg):
    h = lg.handlers

    def start_session(c, p):
        name = p.split(b'\0')[0].decode('latin-1')
        lg.start_session(name)
        lg.broadcast(58, lg.status_payload())

    def stop_session(c, p):
        lg.stop_session()
        lg.broadcast(58, lg.status_payload())

    def get_config(c, p):
        for mid in sorted(lg.config):
            c.send(mid, lg.config[mid])

    def set_config(mid):
        def handler(c, p):
            if len(p) == CONFIG_IDS[mid]:
                lg.config[mid] = p
                log('configuration', mid, 'set')
                lg.broadcast(mid, p)
        return handler

    def get_time(c, p):
        t = lg.now()
        st = struct.pack('<8H', t.year, t.month, (t.weekday() + 1) % 7, t.day, t.hour, t.minute, t.second, t.microsecond // 1000)
        c.send(20, st + lg.zone)

    def set_time(c, p):
        if len(p) != 188:
            return
        y, mo, _, d, hh, mi, ss, ms = struct.unpack('<8H', p[:16])
        lg.clock_offset = (datetime.datetime(y, mo, d, hh, mi, ss, ms * 1000) - datetime.datetime.now()).total_seconds()
        lg.zone = p[16:]
        bias = struct.unpack('<i', p[16:20])[0]
        name = p[20:84].decode('utf-16-le', 'replace').split('\0')[0]
        log('clock set to %04d-%02d-%02d %02d:%02d:%02d bias %d %s' % (y, mo, d, hh, mi, ss, bias, name))

    h[83] = start_session
    h[84] = stop_session
    h[85] = get_config
    h[86] = get_time
    h[20] = set_time
    for mid in CONFIG_IDS:
        h[mid] = set_config(mid)


def main():
    ap = argparse.ArgumentParser(description=__doc__.split('\n')[0])
    ap.add_argument('--port', type=int, default=7210)
    ap.add_argument('--password', default='1234')
    ap.add_argument('--folder', default='bench_sessions')
    ap.add_argument('--level', type=float, default=72.5)
    for module in MODULES:
        if hasattr(module, 'options'):
            module.options(ap)
    args = ap.parse_args()
    lg = Logger(args)
    core_handlers(lg)
    for module in MODULES:
        module.setup(lg)
    srv = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
    srv.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    srv.bind(('127.0.0.1', args.port))
    srv.listen(5)
    threading.Thread(target=lg.run_ticks, daemon=True).start()
    log('logger listening on 127.0.0.1:%d, level %.1f dB' % (args.port, args.level))
    while True:
        conn, _ = srv.accept()
        threading.Thread(target=Client(lg, conn).serve, daemon=True).start()


sys.path.insert(0, os.path.dirname(os.path.abspath(__file__)))
import sessions, triggers, generator, update
MODULES = [sessions, triggers, generator, update]

if __name__ == '__main__':
    main()
