#!/usr/bin/env python3
"""Stand-in for the station's pin pad (a device), for the task service's CapturePinPadInfo task.

Opens a pseudo-terminal, keeps it open for its whole life and links its slave side at the path
given, which is the port that [Devices] DebitPad|z.com.port|s.com.port names. It acknowledges each
packet (STX text ETX LRC, the LRC being the XOR of the bytes after STX through ETX) with ACK, or
NAK when the LRC is wrong, and answers unit data (07.), the SMID (29.00000810) and the
configuration (08.) from its device file (stubs/pinpad.json). A reply that gets no ACK is sent
three more times, a second apart. The service needs bin/libmodemlines.so (LD_PRELOAD) to open it.

    python3 stubs/pinpad.py <port path> <device file>
"""
import json
import os
import pty
import select
import signal
import sys
import time
import tty

STX, ETX, ACK, NAK, FS = 0x02, 0x03, 0x06, 0x15, "\x1c"
RESENDS, RESEND_SECONDS = 3, 1.0


def lrc(data):
    value = 0
    for byte in data:
        value ^= byte
    return value


def packet(text):
    body = text.encode("latin-1") + bytes([ETX])
    return bytes([STX]) + body + bytes([lrc(body)])


def main():
    link, device_file = sys.argv[1], sys.argv[2]
    with open(device_file) as f:
        device = json.load(f)
    replies = {
        "07.": "07." + FS.join(device["unit"].values()),
        "29.00000810": "29.20000810" + device["smid"] + "\n",
        "08.": "08." + FS.join(device["configuration"]),
    }

    master, slave = pty.openpty()
    tty.setraw(slave)
    if os.path.lexists(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    print("pinpad: port at %s (%s)" % (link, os.ttyname(slave)), flush=True)

    received, pending, resends, resend_at = b"", None, 0, 0.0
    try:
        while True:
            timeout = max(0.0, resend_at - time.monotonic()) if pending else None
            if not select.select([master], [], [], timeout)[0]:
                if resends:
                    os.write(master, pending)
                    resends, resend_at = resends - 1, time.monotonic() + RESEND_SECONDS
                else:
                    pending = None
                continue
            received += os.read(master, 1024)
            while received:
                if received[0] == ACK:
                    pending, received = None, received[1:]
                    continue
                start = received.find(bytes([STX]))
                end = received.find(bytes([ETX]), start + 1)
                if start < 0:
                    received = b""
                elif end < 0 or len(received) < end + 2:
                    received = received[start:]
                    break
                else:
                    body, check, received = received[start + 1:end + 1], received[end + 1], received[end + 2:]
                    if lrc(body) != check:
                        os.write(master, bytes([NAK]))
                        continue
                    os.write(master, bytes([ACK]))
                    text = body[:-1].decode("latin-1")
                    print("pinpad: received %r" % text, flush=True)
                    if text in replies:
                        pending, resends = packet(replies[text]), RESENDS
                        os.write(master, pending)
                        resend_at = time.monotonic() + RESEND_SECONDS
    finally:
        os.remove(link)


if __name__ == "__main__":
    main()
