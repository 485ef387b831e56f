#!/usr/bin/env python3
"""Stand-in for the remote-access HTTP relay that the Server library's HttpClientDevice uses.

A loopback HTTP server that passes robot API bytes between the client and a robot reached at a
station (here: a robot stand-in's data port). The client opens a session for a robot serial
number at a station, posts the bytes it sends, and pulls the bytes the robot sent since its
last pull:

    GET  <prefix>/open?serial=S&station=T&session=N&start=1  -> "Session=<id>" (N is reused
         when it is open for the same robot; a new one is made only with start=1)
    POST <prefix>/send?session=N      (body: bytes to the robot)
    GET  <prefix>/receive?session=N   -> the robot's bytes since the last pull
    GET  <prefix>/close?session=N

An unknown station or session answers 404 with "ErrorMsg=<why>".

    python3 relay.py --port 5400 --station BENCH1=127.0.0.1:5100
"""
import argparse
import http.server
import itertools
import socket
import threading
import urllib.parse

lock = threading.Lock()
sessions = {}            # id -> Session
next_id = itertools.count(1001)


class Session:
    def __init__(self, serial, station, address):
        self.serial, self.station = serial, station
        self.socket = socket.create_connection(address, timeout=5)
        self.socket.settimeout(None)
        self.received = bytearray()
        threading.Thread(target=self.read, daemon=True).start()

    def read(self):
        while True:
            try:
                data = self.socket.recv(4096)
            except OSError:
                data = b""
            if not data:
                return
            with lock:
                self.received += data

    def close(self):
        try:
            self.socket.close()
        except OSError:
            pass


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, required=True)
    parser.add_argument("--station", action="append", default=[], help="NAME=HOST:PORT of the robot at that station")
    options = parser.parse_args()
    stations = {}
    for item in options.station:
        name, address = item.split("=", 1)
        host, port = address.rsplit(":", 1)
        stations[name] = (host, int(port))

    class Handler(http.server.BaseHTTPRequestHandler):
        def reply(self, code, body):
            self.send_response(code)
            self.send_header("Content-Type", "application/octet-stream")
            self.send_header("Content-Length", str(len(body)))
            self.end_headers()
            self.wfile.write(body)

        def call(self):
            url = urllib.parse.urlsplit(self.path)
            args = {k: v[0] for k, v in urllib.parse.parse_qs(url.query).items()}
            command = url.path.rstrip("/").rsplit("/", 1)[-1]
            session_id = int(args.get("session", "0") or 0)
            with lock:
                session = sessions.get(session_id)
            if command == "open":
                serial, station = args.get("serial", ""), args.get("station", "")
                if station not in stations:
                    return self.reply(404, b"ErrorMsg=Unknown station")
                if session and (session.serial, session.station) == (serial, station):
                    return self.reply(200, b"Session=%d" % session_id)
                if args.get("start") != "1":
                    return self.reply(404, b"ErrorMsg=No open session")
                try:
                    session = Session(serial, station, stations[station])
                except OSError as error:
                    return self.reply(404, ("ErrorMsg=" + str(error)).encode())
                with lock:
                    session_id = next(next_id)
                    sessions[session_id] = session
                return self.reply(200, b"Session=%d" % session_id)
            if session is None:
                return self.reply(404, b"ErrorMsg=Unknown session")
            if command == "send":
                session.socket.sendall(self.rfile.read(int(self.headers.get("Content-Length", "0"))))
                return self.reply(200, b"")
            if command == "receive":
                with lock:
                    data, session.received = bytes(session.received), bytearray()
                return self.reply(200, data)
            if command == "close":
                with lock:
                    sessions.pop(session_id, None)
                session.close()
                return self.reply(200, b"")
            return self.reply(404, b"ErrorMsg=Unknown command")

        do_GET = call
        do_POST = call

        def log_message(self, *args):
            pass

    http.server.ThreadingHTTPServer(("127.0.0.1", options.port), Handler).serve_forever()


if __name__ == "__main__":
    main()
