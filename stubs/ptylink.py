"""Stand-in part: a pseudo-terminal pair in place of a serial cable (not project code).

open_link(name) opens a pty, puts its program end in raw mode, links `name` (for example
/dev/ttyUSB90, a name Mono's SerialPort.GetPortNames lists) to that end and returns the device
end's file descriptor, which the stand-ins read and write. The program opens `name` with the
LD_PRELOAD shim stubs/ptyshim.so, since a pty has no modem lines.
"""
import os
import tty


def open_link(name):
    master, slave = os.openpty()
    tty.setraw(slave)
    tty.setraw(master)
    if os.path.lexists(name):
        os.unlink(name)
    os.symlink(os.ttyname(slave), name)
    # The program end stays open here as well, so the pty lives across the program's opens and
    # closes.
    return master


def close_link(name):
    if os.path.islink(name):
        os.unlink(name)
