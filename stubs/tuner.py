"""Stand-in device: the antenna tuner driven by B2019Device (not project code).

The tuner takes single-character commands: inductor keys (on "1234567890-=[]", off
"!@#$%^&*()_+{}"), a/A preamp, p/P pad, W/Q/E impedance and the functions B, U, Z, ~, T, X.
Every character it receives is appended, as is, to the log file. A newline (Refresh) makes it
send its status, the line "Current: 01 2C" and the line-state line "00000001-00000000-11111111";
a function command makes it send "<command> OK", e.g. "T OK". Each line ends in CR.
Start: python3 stubs/tuner.py /dev/ttyUSB99 /tmp/tuner.log
It links the given name (see ptylink.py), prints "ready" and runs until Ctrl-C or SIGTERM.
"""
import os
import signal
import sys

import ptylink

STATUS = b"Current: 01 2C\r00000001-00000000-11111111\r"
FUNCTIONS = b"BUZ~TX"


def main():
    name, log_path = sys.argv[1], sys.argv[2]
    signal.signal(signal.SIGTERM, lambda *args: sys.exit(0))
    fd = ptylink.open_link(name)
    print("ready", flush=True)
    try:
        with open(log_path, "ab", buffering=0) as log:
            while True:
                for ch in os.read(fd, 4096):
                    log.write(bytes([ch]))
                    if ch == 10:
                        os.write(fd, STATUS)
                    elif ch in FUNCTIONS:
                        os.write(fd, bytes([ch]) + b" OK\r")
    except KeyboardInterrupt:
        pass
    finally:
        ptylink.close_link(name)


if __name__ == "__main__":
    main()
