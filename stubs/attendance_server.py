#!/usr/bin/env python3
"""Stand-in for the SOLBENIA Attendance & HRMS web server, for running the launcher on this machine.

Listens on 127.0.0.1:8000, the launcher's fallback address. /login answers 200 to HEAD and GET;
POST /wfh/monitoring/rdp-connect decodes its form body and records one line with the hostname and
device_name it received; anything else is 404. A record is appended to the file named by
SOLBENIA_STUB_LOG, or printed to standard output when that is unset.
"""
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs


def record(line):
    path = os.environ.get("SOLBENIA_STUB_LOG")
    if path:
        with open(path, "a") as log:
            log.write(line + "\n")
    else:
        print(line, flush=True)


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, body=b""):
        self.send_response(status)
        self.send_header("Content-Type", "text/html; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        if self.command != "HEAD":
            self.wfile.write(body)

    def do_HEAD(self):
        self.answer(200 if self.path == "/login" else 404)

    def do_GET(self):
        if self.path == "/login":
            self.answer(200, b"<html><body><h1>SOLBENIA Attendance & HRMS login</h1></body></html>")
        else:
            self.answer(404)

    def do_POST(self):
        length = int(self.headers.get("Content-Length") or 0)
        form = parse_qs(self.rfile.read(length).decode("utf-8"))
        if self.path != "/wfh/monitoring/rdp-connect":
            self.answer(404)
            return
        record("rdp-connect hostname=%s device_name=%s"
               % (form.get("hostname", [""])[0], form.get("device_name", [""])[0]))
        self.answer(200, b"{\"status\": \"ok\"}")


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", 8000), Handler).serve_forever()
