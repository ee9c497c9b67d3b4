#!/usr/bin/env python3
"""Stand-in for the Discord desktop app's local IPC, where the launcher's Rich Presence goes.

It listens on the Unix socket $XDG_RUNTIME_DIR/discord-ipc-0. A frame is a little-endian int32
opcode, an int32 length, then that many bytes of JSON. It answers the handshake with READY, each
SET_ACTIVITY with the activity it received, PING with PONG, and prints each activity's details and
state on a line."""
import json
import os
import socketserver
import struct
import sys

HANDSHAKE, FRAME, CLOSE, PING, PONG = 0, 1, 2, 3, 4


class DiscordHandler(socketserver.StreamRequestHandler):
    def send(self, opcode, payload):
        data = json.dumps(payload).encode("utf-8")
        self.wfile.write(struct.pack("<ii", opcode, len(data)) + data)
        self.wfile.flush()

    def handle(self):
        while True:
            header = self.rfile.read(8)
            if len(header) < 8:
                return
            opcode, length = struct.unpack("<ii", header)
            payload = json.loads(self.rfile.read(length) or b"null")
            if opcode == HANDSHAKE:
                self.send(FRAME, {"cmd": "DISPATCH", "evt": "READY", "data": {
                    "v": 1,
                    "config": {"cdn_host": "localhost", "api_endpoint": "//localhost/api",
                               "environment": "production"},
                    "user": {"id": "1", "username": "discord-stand-in", "discriminator": "0000",
                             "avatar": None}}})
            elif opcode == FRAME:
                activity = None
                if payload.get("cmd") == "SET_ACTIVITY":
                    activity = (payload.get("args") or {}).get("activity")
                    if activity:
                        print(f"presence: {activity.get('details')} | {activity.get('state')}", flush=True)
                    else:
                        print("presence: (cleared)", flush=True)
                self.send(FRAME, {"cmd": payload.get("cmd"), "data": activity, "evt": None,
                                  "nonce": payload.get("nonce")})
            elif opcode == PING:
                self.send(PONG, payload)
            elif opcode == CLOSE:
                return


def main():
    runtime_dir = os.environ.get("XDG_RUNTIME_DIR")
    if not runtime_dir:
        sys.exit("XDG_RUNTIME_DIR is not set")
    path = os.path.join(runtime_dir, "discord-ipc-0")
    if os.path.exists(path):
        os.remove(path)
    with socketserver.ThreadingUnixStreamServer(path, DiscordHandler) as server:
        print(f"listening on {path}", flush=True)
        try:
            server.serve_forever()
        finally:
            os.remove(path)


if __name__ == "__main__":
    main()
