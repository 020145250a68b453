"""Stand-in for the logger's trigger buffers and its internal buffer chain (loaded by bench.py).

While a session runs the chain of 540 blocks moves one block a second. It holds the pre-trigger
blocks and the blocks of the trigger being recorded. A trigger starts when the level passes the
trigger threshold (trigger_params, id 11) and ends post_trigger blocks after it falls back.

  75 remote_get_buffer_count: send 77 buffer_status to this client once a second, from now on
  76 remote_get_buffer_count_stop: stop that
  77 buffer_status 8: int blocks_buffered (where the buffered blocks end, the write position),
     int buffer_size (where they start); both positions in the chain
  78 remote_get_triggers -> 79 trigger_status 26600: 50 x (int status 0 empty, 1 recording,
     2 complete; int start, end (positions in the chain); char file_name[520])

--level-file FILE: each second a number written in FILE becomes the input level, so the level
can be raised past the threshold while the bench runs (echo 90 > FILE).
"""
import struct

CHAIN = 540
EMPTY, RECORDING, COMPLETE = 0, 1, 2


def options(ap):
    ap.add_argument('--level-file', help='a file whose number becomes the input level each second')


def setup(lg):
    state = {'head': 0, 'run': 0, 'active': None, 'below': 0, 'count': 0, 'watchers': set()}
    slots = [[EMPTY, 0, 0, b''] for _ in range(50)]

    def start_of_buffer():
        t = state['active']
        if t is not None:
            return t[1]
        pre = struct.unpack_from('<ifiii', lg.config[11])[2]
        return (state['head'] - min(pre, state['run'])) % CHAIN

    def buffer_status():
        return struct.pack('<ii', state['head'], start_of_buffer())

    def end_trigger():
        state['active'][0] = COMPLETE
        state['active'] = None

    def tick(when):
        path = lg.args.level_file
        if path:
            try:
                with open(path) as f:
                    lg.level = float(f.read().split()[0])
            except (OSError, ValueError, IndexError):
                pass
        if lg.session is None:
            state['run'] = 0
            if state['active'] is not None:
                end_trigger()
        else:
            state['head'] = (state['head'] + 1) % CHAIN
            state['run'] += 1
            enabled, threshold, pre, post, _, prefix = struct.unpack('<ifiii52s', lg.config[11])
            above = lg.levels()[0] > threshold
            t = state['active']
            if t is not None:
                t[2] = state['head']
                state['below'] = 0 if above else state['below'] + 1
                if state['below'] > post or (state['head'] - t[1]) % CHAIN >= CHAIN - 1:
                    end_trigger()
            elif enabled and above:
                name = prefix.split(b'\0')[0] + when.strftime('%Y%m%d_%H%M%S.wav').encode()
                t = [RECORDING, start_of_buffer(), state['head'], name]
                slots[state['count'] % 50] = t
                state['count'] += 1
                state['active'] = t
                state['below'] = 0
        for c in list(state['watchers']):
            if c in lg.clients:
                c.send(77, buffer_status())
            else:
                state['watchers'].discard(c)

    def get_buffer_count(c, p):
        state['watchers'].add(c)
        print('[bench] buffer status updates started', flush=True)
        c.send(77, buffer_status())

    def stop_buffer_count(c, p):
        state['watchers'].discard(c)
        print('[bench] buffer status updates stopped', flush=True)

    def get_triggers(c, p):
        c.send(79, b''.join(struct.pack('<iii520s', *t) for t in slots))

    lg.handlers[75] = get_buffer_count
    lg.handlers[76] = stop_buffer_count
    lg.handlers[78] = get_triggers
    lg.ticks.append(tick)
