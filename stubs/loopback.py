"""Stand-in device: a serial loopback plug, transmit wired to receive (not project code).

Every byte the program sends to the port comes straight back, in order.
Start: python3 stubs/loopback.py /dev/ttyUSB95
It links the given name (see ptylink.py), prints "ready" and runs until Ctrl-C or SIGTERM.
"""
import os
import signal
import sys

import ptylink


def main():
    name = sys.argv[1]
    signal.signal(signal.SIGTERM, lambda *args: sys.exit(0))
    fd = ptylink.open_link(name)
    print("ready", flush=True)
    try:
        while True:
            os.write(fd, os.read(fd, 4096))
    except KeyboardInterrupt:
        pass
    finally:
        ptylink.close_link(name)


if __name__ == "__main__":
    main()
