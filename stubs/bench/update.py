"""The bench's software update side, standing for the logger's boot loader: a TFTP server
(RFC 1350, octet writes) on 127.0.0.1 that receives boot.bin into the bench's --folder byte
for byte, and, with --announce, the announcement rem_app's Software Update waits for: one UDP
datagram a second to 127.0.0.1:7211 holding the logger's address as text ("127.0.0.1").
"""
import os
import socket
import struct
import threading

ANNOUNCE_PORT = 7211            # update_ui.ANNOUNCE_PORT
BLOCK = 512


def log(*args):
    print('[bench]', *args, flush=True)


def options(ap):
    ap.add_argument('--announce', action='store_true', help='announce the logger to 127.0.0.1:%d every second' % ANNOUNCE_PORT)
    ap.add_argument('--tftp-port', type=int, default=980, help='the TFTP server\'s port (980; below 1024 needs root)')


def receive(folder, name, peer):
    """One write: ACK the WRQ from a port of its own, then each DATA block, until a short one."""
    sock = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    sock.bind(('127.0.0.1', 0))
    sock.settimeout(1.0)
    path = os.path.join(folder, os.path.basename(name))
    data, block, tries = bytearray(), 0, 0
    ack = struct.pack('>HH', 4, 0)
    try:
        while True:
            sock.sendto(ack, peer)
            try:
                packet = sock.recv(4 + BLOCK)
            except socket.timeout:
                tries += 1
                if tries == 5:
                    log('tftp: %s abandoned after block %d' % (name, block))
                    return
                continue
            number = struct.unpack('>H', packet[2:4])[0]
            tries = 0
            if number == (block + 1) & 0xFFFF:
                block += 1
                data += packet[4:]
                ack = struct.pack('>HH', 4, number)
                if len(packet) - 4 < BLOCK:
                    sock.sendto(ack, peer)
                    with open(path, 'wb') as f:
                        f.write(data)
                    log('tftp: received %s, %d bytes' % (path, len(data)))
                    return
    finally:
        sock.close()


def serve(folder, port):
    srv = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    srv.bind(('127.0.0.1', port))
    log('tftp listening on 127.0.0.1:%d' % port)
    while True:
        packet, peer = srv.recvfrom(4 + BLOCK)
        name = packet[2:].split(b'\0')[0].decode('latin-1')
        threading.Thread(target=receive, args=(folder, name, peer), daemon=True).start()


def setup(logger):
    threading.Thread(target=serve, args=(logger.args.folder, logger.args.tftp_port), daemon=True).start()
    if logger.args.announce:
        udp = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)

        def announce(when):
            udp.sendto(b'127.0.0.1\0', ('127.0.0.1', ANNOUNCE_PORT))
        logger.ticks.append(announce)
