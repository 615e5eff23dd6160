#!/usr/bin/env python3
"""Stand-in for the SWR / power meter device, which these machines lack.

Opens a pseudo-terminal, links its slave end at PORT (default COM1 in the current directory) and
every 50 ms writes one line in the device's fixed columns, e.g.
FW0150.0RF0004.0MT0SF1SR0PI0PT0HP0HT05SS10PS0 and CR LF. Forward and reflected watts come from the
command line, and a line "FWD REFL" on standard input changes them. Command lines the program writes
(MTn HPn HTnn SSnn PTn SFn SRn PIn, one or more in a line) change the state it reports; each line
received is printed. Mono needs ptyioctl.so preloaded to open the port (see README.md).
"""
import argparse
import os
import re
import select
import sys
import time
import tty

COMMAND = re.compile(r"(MT|HP|PT|SF|SR|PI)(\d)|(HT|SS)(\d\d)")


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("fwd", type=float, nargs="?", default=0.0, help="forward watts")
    parser.add_argument("refl", type=float, nargs="?", default=0.0, help="reflected watts")
    parser.add_argument("--port", default="COM1", help="path of the link to the slave end")
    for name, default in (("MT", 0), ("SF", 1), ("SR", 1), ("PI", 0), ("PT", 0),
                          ("HP", 0), ("HT", 5), ("SS", 10), ("PS", 0)):
        parser.add_argument("--" + name.lower(), dest=name, type=int, default=default)
    args = parser.parse_args()
    state = {name: getattr(args, name) for name in ("MT", "SF", "SR", "PI", "PT", "HP", "HT", "SS", "PS")}
    watts = [args.fwd, args.refl]

    master, slave = os.openpty()
    tty.setraw(slave)
    os.set_blocking(master, False)
    if os.path.islink(args.port):
        os.remove(args.port)
    os.symlink(os.ttyname(slave), args.port)
    print("device on", args.port, "->", os.ttyname(slave), flush=True)

    received = b""
    next_line = time.monotonic()
    inputs = [master, sys.stdin]
    try:
        while True:
            ready, _, _ = select.select(inputs, [], [], max(0, next_line - time.monotonic()))
            if sys.stdin in ready:
                typed = sys.stdin.readline()
                if typed:
                    watts = [float(value) for value in typed.split()[:2]]
                else:
                    inputs.remove(sys.stdin)
            if master in ready:
                received += os.read(master, 1024)
                *lines, received = re.split(rb"[\r\n]", received)
                for line in filter(None, lines):
                    print("received", line.decode("ascii", "replace"), flush=True)
                    for tag, digit, tag2, digits in COMMAND.findall(line.decode("ascii", "replace")):
                        state[tag or tag2] = int(digit or digits)
            if time.monotonic() >= next_line:
                next_line += 0.05
                fwd, refl = (min(value, 9999.9) for value in watts)
                line = ("FW%06.1fRF%06.1fMT%dSF%dSR%dPI%dPT%dHP%dHT%02dSS%02dPS%d\r\n"
                        % (fwd, refl, state["MT"], state["SF"], state["SR"], state["PI"], state["PT"],
                           state["HP"], state["HT"], state["SS"], state["PS"]))
                try:
                    os.write(master, line.encode("ascii"))
                except BlockingIOError:
                    pass  # nobody reads the port: the line is dropped, as on a real line
    except KeyboardInterrupt:
        pass
    finally:
        os.remove(args.port)


if __name__ == "__main__":
    main()
