"""Stand-in for the logger's session store (part of the bench): lists the sessions under --folder
and sends one as its records or as statistics worked out from its per-second levels.

  87 get_session_list    88 session_list: int n; n x (char name[32], int16 files_done, files; float MB)
  89 download_session 4: int session (index in the list)
  90 session_record: int records of the session; uint16 year, month, day, hour; <= 640 card records
  15 REQUEST_STAT_DOWNLOAD 56: int session, weighting (0 A, 1 C), interval (min, 60 or 0 an hour),
     leq_enabled, leq_interval (s, 60 or 0 a minute), n; float percentiles[8] (percent)
  91 stat_line: int file (0 stat, 1 leq), percent done; the CSV line's text
  92 download_done 8: int status (0 all sent, 1 cancelled, 2 no such session), records or lines sent
  80 DOWNLOAD_CANCELLED stops the download; always answered with download_done status 1

Stat lines: date, time, Leq, Lmin, Lmax, percentiles, overload; leq lines: date, time, Leq,
overload. Intervals start where rem_app's conversion starts them. Lx is the level exceeded more
than x% of the time in the 0.1 dB bins of src/Module1.Containers.cs's meter (SlmAddSample,
SlmCumulateHistogram, SlmGetPercentiles). Each line sent is logged. The card gives CHUNK records every PACE seconds.
"""
import math
import os
import struct
import threading
import time
import datetime

CHUNK = 640
PACE = 0.1


def log(*args):
    print('[bench]', *args, flush=True)


class Meter:
    """One interval of the sound level meter: the 0.1 dB histogram, min, max, energy, overload."""

    def __init__(self, start):
        self.start, self.n, self.bins, self.energy = start, 0, [0.0] * 2800, 0.0
        self.min = self.max = None
        self.over = False

    def add(self, level, over):
        self.energy += 10 ** (level * 0.1)
        self.over |= over
        if level != 0 and (self.min is None or self.min > level):
            self.min = level
        if self.max is None or self.max < level:
            self.max = level
        self.bins[min(int((level + 0.05) * 10 + 1400), 2799)] += 1
        self.n += 1

    def leq(self):
        return math.log10(self.energy / self.n) * 10

    def percentiles(self, requested):
        cum, count = [0.0] * 2800, 0
        for i in range(2799, -1, -1):
            count += self.bins[i]
            cum[i] = count / self.n
        idx, out = 2799, []
        for p in requested:
            p = p / 100.0
            while idx > 0 and not cum[idx] > p:
                idx -= 1
            out.append(idx * 0.1 - 140)
        return out


def session_names(lg):
    folder = lg.args.folder
    return sorted(n for n in os.listdir(folder) if os.path.isfile(os.path.join(folder, n, 'session.txt')))


def level_files(folder):
    return sorted(n for n in os.listdir(folder) if n.endswith('.lvl'))


def read_card(folder):
    """(date and hour, records) of each levels file, in time order."""
    for name in level_files(folder):
        with open(os.path.join(folder, name), 'rb') as f:
            data = f.read()
        yield (int(name[0:4]), int(name[4:6]), int(name[6:8]), int(name[9:11])), data[:len(data) // 16 * 16]


def count_records(folder):
    return sum(os.path.getsize(os.path.join(folder, n)) // 16 for n in level_files(folder))


def session_entry(lg, name):
    folder = os.path.join(lg.args.folder, name)
    files = len(level_files(folder))
    running = lg.session is not None and lg.session['name'] == name
    size = sum(os.path.getsize(os.path.join(folder, n)) for n in os.listdir(folder))
    return struct.pack('<32shhf', name.encode('latin-1')[:32], files - 1 if running and files else files, files, size / 1048576.0)


def send_records(c, folder, state):
    total = count_records(folder)
    for hour, data in read_card(folder):
        for i in range(0, len(data), CHUNK * 16):
            if state['stop'].is_set():
                return
            part = data[i:i + CHUNK * 16]
            c.send(90, struct.pack('<i4H', total, *hour) + part)
            state['sent'] += len(part) // 16
            time.sleep(PACE)


def send_stats(c, folder, req, state):
    _, weighting, interval, leq_on, leq_interval, n = struct.unpack('<6i', req[:24])
    pct = struct.unpack('<8f', req[24:56])[:n]
    total, done = max(count_records(folder), 1), 0
    stat = short = None

    def line(kind, m, values):
        text = m.start.strftime('%Y-%m-%d,%H:%M:%S') + ''.join(',%.1f' % v for v in values) + ',%d' % m.over
        c.send(91, struct.pack('<ii', kind, done * 100 // total) + text.encode('latin-1'))
        log('stat line', kind, text)
        state['sent'] += 1

    def stat_line():
        line(0, stat, [stat.leq(), stat.min or 0.0, stat.max] + stat.percentiles(pct))

    for hour, data in read_card(folder):
        base = datetime.datetime(*hour)
        for minute, second, ms, flags, la, lc in struct.iter_unpack('<HHHHff', data):
            if state['stop'].is_set():
                return
            t = base + datetime.timedelta(minutes=minute, seconds=second, milliseconds=ms)
            level, over = la if weighting == 0 else lc, bool(flags & 1)
            if stat is None or (t.second == 0 and ms == 0 and (t.minute == 0 if interval == 0 else t.minute % interval == 0)):
                if stat is not None:
                    stat_line()
                stat = Meter(t)
            stat.add(level, over)
            if leq_on:
                of_day = (t.hour * 60 + t.minute) * 60 + t.second
                if short is None or (ms == 0 and (t.second == 0 if leq_interval == 0 else of_day % leq_interval == 0)):
                    if short is not None:
                        line(1, short, [short.leq()])
                    short = Meter(t)
                short.add(level, over)
            done += 1
            if done % CHUNK == 0:
                time.sleep(PACE)
    if stat is not None:
        stat_line()
    if short is not None:
        line(1, short, [short.leq()])


def setup(lg):
    def get_list(c, p):
        names = session_names(lg)
        c.send(88, struct.pack('<i', len(names)) + b''.join(session_entry(lg, n) for n in names))

    def start(c, work, index, *args):
        names = session_names(lg)
        if not 0 <= index < len(names):
            c.send(92, struct.pack('<ii', 2, 0))
            return
        folder = os.path.join(lg.args.folder, names[index])
        state = {'stop': threading.Event(), 'sent': 0}

        def run():
            work(c, folder, *args, state)
            if not state['stop'].is_set():
                c.send(92, struct.pack('<ii', 0, state['sent']))
                log('download of', names[index], 'done:', state['sent'], 'sent')
        state['thread'] = threading.Thread(target=run, daemon=True)
        c.download = state
        log('download of', names[index], 'started')
        state['thread'].start()

    def download(c, p):
        if len(p) == 4:
            start(c, send_records, struct.unpack('<i', p)[0])

    def stats(c, p):
        if len(p) == 56:
            start(c, send_stats, struct.unpack('<i', p[:4])[0], p)

    def cancel(c, p):
        state = getattr(c, 'download', None)
        sent = 0
        if state is not None:
            state['stop'].set()
            state['thread'].join()
            sent = state['sent']
            c.download = None
        c.send(92, struct.pack('<ii', 1, sent))
        log('download cancelled after', sent, 'sent')

    lg.handlers[87] = get_list
    lg.handlers[89] = download
    lg.handlers[15] = stats
    lg.handlers[80] = cancel
