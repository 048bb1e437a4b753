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
- Command mode: CR-terminated lines, each answered "\\r\\nOK\\r\\n" (or "\\r\\nERROR\\r\\n") once an
  empty line, the wake-up the download protocols send, has come; before it, in plain text as the
  command-mode driver reads it: "OK\\r\\n" (or "ERROR\\r\\n") in one write. SDnnnnn (DSP loader):
  erase, OK, then nnnnn raw image bytes; the final CR is a wake-up again. XEC (erase channels),
  ELiiiT<label>, PC<channel fields>, ESnAcccc (channel pack; the driver's PR... programs the
  selected channel). IDF: a 20-character record (id, rx, tx) per channel held, then OK. XP1/XP0
  (PTT), XCn (select channel n). SCR/SAR: OK, then after the 0x13 0x11 handshake the standard/ALE
  EEPROM image, raw. SCW/SAW: OK, a ready byte (0x11) once the line is at 115200, then the
  1000-byte blocks until a short one (or a second's silence) become the image. More commands join
  the COMMANDS table.

It keeps what it received in --record (JSON, written when it stops): "sectors" (hex image bytes
per boot sector), "dsp" (hex DSP image), "commands" (command lines) with "rates" (the line rate
each arrived at), "memory" (labels, channels and scan tables the channel commands set), "stray"
(hex bytes that came when none were expected), "ptt", "channel" (the selected one), "eeprom" (hex
images written, per map SC/SA) and "events". --eeprom FILE holds the EEPROM it starts with (the
standard map; FILE.ale the ALE map); the maps written are saved back there when it stops.
--error [N] answers '!' in place of the first data block's acknowledgement (the first N times,
or always). --erase-ms sets how long an erase takes. Stops on SIGTERM or Ctrl+C.

    python3 stubs/radio.py --port /dev/ttyUSB90 --record /tmp/radio.json [--error [N]] [--erase-ms MS]
        [--eeprom FILE]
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
PLAIN_OK, PLAIN_ERROR = b'OK\r\n', b'ERROR\r\n'
XON, XOFF = 0x11, 0x13
EEPROM_BLOCK, EEPROM_RATE = 1000, 115200
MAPS = {'SC': '', 'SA': '.ale'}  # EEPROM map (command prefix) -> suffix of its --eeprom file
BLOCK = 256
WAIT = 6.0  # seconds the radio waits for the rest of a header, block or image
SPEEDS = {getattr(termios, 'B%d' % r): r for r in (1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200)}
CHANNEL = re.compile(r'P(?:C(\d{4}))?R(\d{8})T(\d{8})Z([NSWRY])SNH([LMH])B([ALUFC])L([-\d]\d\d)A([12])')


class Radio:
    def __init__(self, port, errors, erase_ms, eeprom=None):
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
        self.woken, self.ptt, self.selected = False, False, 0
        self.eeprom_file, self.written, self.writing = eeprom, {}, None
        self.eeprom = {m: load(eeprom + s) if eeprom else b'' for m, s in MAPS.items()}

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
            self.woken = True
            return self.reply(OK)
        self.commands.append(text)
        self.rates.append(self.rate())
        names = [p for p in self.COMMANDS if text.startswith(p)]
        handler = self.COMMANDS[max(names, key=len)] if names else None
        answer = handler(self, text) if handler else False
        if answer is not None:
            self.reply(self.answer(answer))

    def answer(self, ok):
        if self.woken:
            return OK if ok else ERROR
        return PLAIN_OK if ok else PLAIN_ERROR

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
            number = int(m.group(1)) if m.group(1) else self.selected
            self.memory['channels'][number] = dict(zip(keys, m.groups()[1:]))
        return bool(m)

    def scan_entry(self, text):
        m = re.fullmatch(r'ES(\d)A(\d{4})', text)
        if m:
            self.memory['scan'].setdefault(int(m.group(1)), []).append(int(m.group(2)))
        return bool(m)

    def idf(self, text):
        if text != 'IDF':
            return False
        channels = sorted(self.memory['channels'].items())
        self.reply(''.join('%04d%s%s' % (n, c['rx'], c['tx']) for n, c in channels).encode() + self.answer(True))

    def set_ptt(self, text):
        if text in ('XP0', 'XP1'):
            self.ptt = text == 'XP1'
        return text in ('XP0', 'XP1')

    def select_channel(self, text):
        if text[2:].isdigit():
            self.selected = int(text[2:])
        return text[2:].isdigit()

    def eeprom_read(self, text):
        if len(text) != 3:
            return False
        self.reply(self.answer(True))
        handshake = self.read(2, WAIT)
        if handshake != bytes([XOFF, XON]):
            return self.event('eeprom: no handshake')
        self.reply(self.eeprom[text[:2]])
        self.event('eeprom: %s sent %d bytes at %d' % (text[:2], len(self.eeprom[text[:2]]), self.rate()))

    def eeprom_write(self, text):
        if len(text) != 3:
            return False
        self.reply(self.answer(True))
        end = time.monotonic() + WAIT
        while self.rate() != EEPROM_RATE and time.monotonic() < end:
            time.sleep(0.01)
        self.reply(bytes([XON]))
        image = self.writing = self.written[text[:2]] = bytearray()
        while True:
            block = self.read(EEPROM_BLOCK, 1.0)
            if block is None:  # a short last block, or none after a full one
                image += self.buf
                del self.buf[:]
                break
            image += block
        self.eeprom[text[:2]], self.writing = bytes(image), None
        self.event('eeprom: %s received %d bytes at %d' % (text[:2], len(image), self.rate()))

    # prefix -> handler(radio, line): True answers OK, False ERROR, None has answered itself.
    COMMANDS = {'SD': dsp_load, 'XEC': erase_channels, 'EL': label, 'P': channel, 'ES': scan_entry,
                'IDF': idf, 'XP': set_ptt, 'XC': select_channel,
                'SCR': eeprom_read, 'SAR': eeprom_read, 'SCW': eeprom_write, 'SAW': eeprom_write}

    def stop(self, record):
        while select.select([self.fd], [], [], 0)[0]:
            self.buf += os.read(self.fd, 4096)
        (self.stray if self.writing is None else self.writing).extend(self.buf)
        with open(record, 'w') as f:
            json.dump({'sectors': {str(k): v.hex() for k, v in self.sectors.items()}, 'dsp': self.dsp.hex(),
                       'commands': self.commands, 'rates': self.rates, 'memory': self.memory,
                       'stray': self.stray.hex(), 'ptt': self.ptt, 'channel': self.selected,
                       'eeprom': {m: v.hex() for m, v in self.written.items()}, 'events': self.events}, f, indent=1)
        for m, image in self.written.items() if self.eeprom_file else ():
            with open(self.eeprom_file + MAPS[m], 'wb') as f:
                f.write(image)
        ptylink.close_link(self.port)


def load(path):
    if not os.path.exists(path):
        return b''
    with open(path, 'rb') as f:
        return f.read()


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
    ap.add_argument('--eeprom', help='EEPROM image it starts with (FILE.ale: the ALE map), saved back on stopping')
    args = ap.parse_args()
    radio = Radio(args.port, args.error, args.erase_ms, args.eeprom)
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
