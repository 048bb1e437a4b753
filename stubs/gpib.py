"""Stand-in device: a ProLogix-style GPIB adapter with one instrument behind it (not project code).

Lines end in CR or LF. Lines starting "++" are adapter commands: "++addr n" addresses the
instrument at GPIB address n (the adapter starts at 5, the instrument's address), "++clr" clears
the instrument's unread output, "++read eoi" (or "++read") sends that output to the program,
"++eos n" and "++eoi n" are stored; others are ignored. Any other line goes to the addressed
instrument: "*IDN?" queues "STANDIN,GPIB INSTRUMENT,0,1.0", "VOLT x" sets its value, "VOLT?"
queues the value, "*RST" sets it back to 0 (commands in any case). Output lines end in LF.
Every line received is also appended to the log file, if one is given.
Start: python3 stubs/gpib.py /dev/ttyUSB98 [/tmp/gpib.log]
It links the given name (see ptylink.py), prints "ready" and runs until Ctrl-C or SIGTERM.
"""
import os
import re
import signal
import sys

import ptylink

INSTRUMENT = 5
IDN = "STANDIN,GPIB INSTRUMENT,0,1.0"


class Adapter:
    def __init__(self):
        self.addr = INSTRUMENT
        self.eos = 0
        self.eoi = 1
        self.value = "0"
        self.output = ""

    def line(self, text):
        """Handles one line; returns what to send back."""
        words = text.split()
        if text.startswith("++"):
            cmd, args = words[0][2:], words[1:]
            if cmd == "addr" and args:
                self.addr = int(args[0])
            elif cmd == "eos" and args:
                self.eos = int(args[0])
            elif cmd == "eoi" and args:
                self.eoi = int(args[0])
            elif cmd == "clr":
                self.output = ""
            elif cmd == "read":
                out, self.output = self.output, ""
                return out
            return ""
        if self.addr != INSTRUMENT:
            return ""
        upper = text.upper()
        if upper == "*IDN?":
            self.output += IDN + "\n"
        elif upper == "*RST":
            self.value = "0"
        elif upper == "VOLT?":
            self.output += self.value + "\n"
        elif upper.startswith("VOLT ") and len(words) == 2:
            self.value = words[1]
        return ""


def main():
    name = sys.argv[1]
    log = open(sys.argv[2], "a", buffering=1) if len(sys.argv) > 2 else None
    signal.signal(signal.SIGTERM, lambda *args: sys.exit(0))
    fd = ptylink.open_link(name)
    print("ready", flush=True)
    adapter = Adapter()
    pending = ""
    try:
        while True:
            pending += os.read(fd, 4096).decode("latin-1")
            lines = re.split("[\r\n]", pending)
            pending = lines.pop()
            for text in filter(None, (t.strip() for t in lines)):
                if log:
                    log.write(text + "\n")
                reply = adapter.line(text)
                if reply:
                    os.write(fd, reply.encode("latin-1"))
    except KeyboardInterrupt:
        pass
    finally:
        ptylink.close_link(name)


if __name__ == "__main__":
    main()
