#!/usr/bin/env python3
"""Stand-in for the radio (a device, not project code; Python 3, stdlib only).

Links a pseudo-terminal under --port (stubs/ptylink.py; the program opens it with
LD_PRELOAD=stubs/ptyshim.so) and answers there as the radio answers the download protocols:

- Boot loader (LegacyProtocol): a '*' wakes it; it answers '!' then CR, reads the 6-byte header
  (sector byte, block count high and low, then the three inverted) and acknowledges it with CR. An
  application (sector other than 0) is erased first (CR when done); then come the 256-byte blocks,
  each acknowledged with CR. An application image must hold its length header (length - 1, most
  significant byte first), the data, "GMH!" and zeros; a core image is followed by two more CRs
  (erased, written). A bad header or image is answered with '!'.
- Command mode: CR-terminated lines, each answered "\\r\\nOK\\r\\n" (or "\\r\\nERROR\\r\\n"). An
  empty line is the wake-up. SDnnnnn (DSP loader): erase, OK, then nnnnn raw image bytes; the
  final CR is a wake-up again. XEC (erase channels), ELiiiT<label>, PC<channel fields>,
  ESnAcccc (channel pack). More commands join the COMMANDS table.

It keeps what it received in --record (JSON, written when it stops): "sectors" (hex image bytes
per boot sector), "dsp" (hex DSP image), "commands" (command lines) with "rates" (the line rate
each arrived at), "memory" (labels, channels and scan tables the channel commands set), "stray"
(hex bytes that came when none were expected) and "events".
--error [N] answers '!' in place of the first data block's acknowledgement (the first N times,
or always). --erase-ms sets how long an erase takes. Stops on SIGTERM or Ctrl+C.

    python3 stubs/radio.py --port /dev/ttyUSB90 --record /tmp/radio.json [--error [N]] [--erase-ms MS]
"""
import argparse
import json
import os
import re
import select
import signal
import sys
import termios
import time

sys.path.insert(0, os.path.dirname(os.path.abspath(__file__)))
import ptylink  # noqa: E402

CR, STAR, SHRIEK = b'\r', 0x2A, b'!'
OK, ERROR = b'\r\nOK\r\n', b'\r\nERROR\r\n'
BLOCK = 256
WAIT = 6.0  # seconds the radio waits for the rest of a header, block or image
SPEEDS = {getattr(termios, 'B%d' % r): r for r in (1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200)}
CHANNEL = re.compile(r'PC(\d{4})R(\d{8})T(\d{8})Z([NSWR])SNH([LMH])B([ALUFC])L([-\d]\d\d)A([12])')


class Radio:
    def __init__(self, port, errors, erase_ms):
        self.port = port
        self.fd = ptylink.open_link(port)
        # The program's end of the pty; its settings hold the line rate the program set.
        self.slave = os.open(os.readlink(port), os.O_RDWR | os.O_NOCTTY)
        self.buf = bytearray()
        self.errors = errors
        self.erase_s = erase_ms / 1000.0
        self.sectors, self.dsp, self.stray, self.events = {}, b'', bytearray(), []
        self.commands, self.rates = [], []
        self.memory = {'labels': {}, 'channels': {}, 'scan': {}}

    # --- the line ---
    def read(self, n, timeout=None):
        """n bytes, or None when they do not all come within timeout seconds."""
        end = None if timeout is None else time.monotonic() + timeout
        while len(self.buf) < n:
            left = None if end is None else end - time.monotonic()
            if left is not None and left <= 0:
                return None
            if select.select([self.fd], [], [], left)[0]:
                self.buf += os.read(self.fd, 4096)
        data = bytes(self.buf[:n])
        del self.buf[:n]
        return data

    def reply(self, data):
        os.write(self.fd, data)

    def rate(self):
        speed = termios.tcgetattr(self.slave)[5]
        return SPEEDS.get(speed, speed)

    def event(self, text):
        self.events.append(text)
        print('radio: ' + text, flush=True)

    def erase(self):
        time.sleep(self.erase_s)

    # --- idle: wake-up bytes and command lines ---
    def run(self):
        line = bytearray()
        while True:
            b = self.read(1)[0]
            if b == STAR and not line:
                self.boot_loader()
            elif b == CR[0]:
                self.command(line.decode('ascii'))
                line = bytearray()
            elif 0x20 <= b < 0x7F:
                line.append(b)
            else:
                self.stray.append(b)

    # --- boot loader (LegacyProtocol) ---
    def boot_loader(self):
        self.reply(SHRIEK + CR)
        first = self.read(1, WAIT)
        while first == bytes([STAR]):  # wake-up bytes sent before the program heard the answer
            first = self.read(1, WAIT)
        rest = first and self.read(5, WAIT)
        if not rest:
            return self.event('boot: no header')
        h = first + rest
        if any(h[i] ^ h[i + 3] != 0xFF for i in range(3)):
            self.event('boot: bad header ' + h.hex())
            return self.reply(SHRIEK)
        sector, blocks = h[0] & 0x0F, h[1] << 8 | h[2]
        self.event('boot: header sector %d, %d blocks at %d' % (sector, blocks, self.rate()))
        self.reply(CR)
        if sector:
            self.erase()
            self.reply(CR)
        image = bytearray()
        for i in range(blocks):
            block = self.read(BLOCK, WAIT)
            if block is None:
                return self.event('boot: block %d did not come' % (i + 1))
            image += block
            if i == 0 and self.errors:
                self.errors -= 1
                self.event('boot: error answer')
                return self.reply(SHRIEK)
            if i == blocks - 1:
                if sector and not framed(image):
                    self.event('boot: bad application image')
                    return self.reply(SHRIEK)
                self.sectors[sector] = bytes(image)
                self.event('boot: sector %d holds %d bytes' % (sector, len(image)))
            self.reply(CR)
        if not sector:
            self.erase()
            self.reply(CR)  # erased
            self.reply(CR)  # written

    # --- command mode ---
    def command(self, text):
        if not text:
            return self.reply(OK)
        self.commands.append(text)
        self.rates.append(self.rate())
        names = [p for p in self.COMMANDS if text.startswith(p)]
        handler = self.COMMANDS[max(names, key=len)] if names else None
        answer = handler(self, text) if handler else False
        if answer is not None:
            self.reply(OK if answer else ERROR)

    def dsp_load(self, text):
        if not text[2:].isdigit():
            return False
        self.erase()
        self.reply(OK)
        image = bytearray()
        while len(image) < int(text[2:]):
            part = self.read(1, WAIT)
            if part is None:
                self.event('dsp: image stopped after %d bytes' % len(image))
                return None
            image += part
        self.dsp = bytes(image)
        self.event('dsp: %d bytes' % len(image))
        return None

    def erase_channels(self, text):
        self.memory = {'labels': {}, 'channels': {}, 'scan': {}}
        return text == 'XEC'

    def label(self, text):
        m = re.fullmatch(r'EL(\d{3})T(.{0,20})', text)
        if m:
            self.memory['labels'][int(m.group(1))] = m.group(2)
        return bool(m)

    def channel(self, text):
        m = CHANNEL.fullmatch(text)
        if m:
            keys = ('rx', 'tx', 'selcall', 'power', 'mode', 'label', 'antenna')
            self.memory['channels'][int(m.group(1))] = dict(zip(keys, m.groups()[1:]))
        return bool(m)

    def scan_entry(self, text):
        m = re.fullmatch(r'ES(\d)A(\d{4})', text)
        if m:
            self.memory['scan'].setdefault(int(m.group(1)), []).append(int(m.group(2)))
        return bool(m)

    # prefix -> handler(radio, line): True answers OK, False ERROR, None has answered itself.
    COMMANDS = {'SD': dsp_load, 'XEC': erase_channels, 'EL': label, 'PC': channel, 'ES': scan_entry}

    def stop(self, record):
        while select.select([self.fd], [], [], 0)[0]:
            self.buf += os.read(self.fd, 4096)
        self.stray += self.buf
        with open(record, 'w') as f:
            json.dump({'sectors': {str(k): v.hex() for k, v in self.sectors.items()}, 'dsp': self.dsp.hex(),
                       'commands': self.commands, 'rates': self.rates, 'memory': self.memory,
                       'stray': self.stray.hex(), 'events': self.events}, f, indent=1)
        ptylink.close_link(self.port)


def framed(image):
    """Length header, data, "GMH!", then only zeros."""
    n = int.from_bytes(image[:4], 'big') + 1
    return len(image) >= n + 8 and image[n + 4:n + 8] == b'GMH!' and not any(image[n + 8:])


def main():
    ap = argparse.ArgumentParser(description='Stand-in for the radio on a pseudo-terminal.')
    ap.add_argument('--port', required=True, help='link to make, e.g. /dev/ttyUSB90')
    ap.add_argument('--record', required=True, help='JSON file for what the radio received')
    ap.add_argument('--error', nargs='?', type=int, const=-1, default=0, metavar='N',
                    help="answer '!' to the first data block (the first N times; always without N)")
    ap.add_argument('--erase-ms', type=int, default=0, help='time an erase takes')
    args = ap.parse_args()
    radio = Radio(args.port, args.error, args.erase_ms)
    signal.signal(signal.SIGTERM, lambda *a: sys.exit(0))
    print('radio: ready on ' + args.port, flush=True)
    try:
        radio.run()
    except KeyboardInterrupt:
        pass
    finally:
        radio.stop(args.record)


if __name__ == '__main__':
    main()
