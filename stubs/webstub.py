#!/usr/bin/env python3
"""Stand-in for the vendor's web servers (www.update-server.example and www.vendor.example).

Run LayerView with http_proxy=http://127.0.0.1:PORT so its web requests come here.
A GET http://HOST/PATH is served from stubs/HOST/PATH; a POST to the problem-report address
http://www.vendor.example/support/errorreport.php is stored in REPORTS/<timestamp>.txt and
answered 200; anything else gets 404.
Usage: python3 stubs/webstub.py [PORT (8642)] [REPORTS folder (stubs/reports)]
The update check reads stubs/www.update-server.example/version.txt; its ver= is the release in hex
(this build is 010B03EB, 1.11.1003). Set ver=010B0000 or lower for "this is the latest version".
"""
import datetime, os, sys, urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

ROOT = os.path.dirname(os.path.realpath(__file__))
PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 8642
REPORTS = os.path.realpath(sys.argv[2] if len(sys.argv) > 2 else os.path.join(ROOT, "reports"))
REPORT_URL = ("www.vendor.example", "/support/errorreport.php")


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def target(self):
        # Proxy form "GET http://host/path" or plain form with a Host header.
        url = urllib.parse.urlsplit(self.path)
        host = url.hostname if url.scheme else (self.headers.get("Host") or "").split(":")[0]
        return (host or "").lower(), urllib.parse.unquote(url.path)

    def reply(self, code, body=b"", ctype="text/plain"):
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        if self.command != "HEAD":
            self.wfile.write(body)

    def do_GET(self):
        host, path = self.target()
        hostdir = os.path.realpath(os.path.join(ROOT, host))
        name = os.path.realpath(os.path.join(hostdir, path.lstrip("/")))
        if (host and os.path.dirname(hostdir) == ROOT and hostdir != REPORTS
                and name.startswith(hostdir + os.sep) and os.path.isfile(name)):
            with open(name, "rb") as f:
                return self.reply(200, f.read())
        self.reply(404)

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        if self.target() != REPORT_URL:
            return self.reply(404)
        os.makedirs(REPORTS, exist_ok=True)
        stamp = datetime.datetime.now().strftime("%Y%m%d-%H%M%S-%f")
        with open(os.path.join(REPORTS, stamp + ".txt"), "wb") as f:
            f.write(body)
        self.reply(200, b"OK\n")

    def do_other(self):
        self.reply(404)

    do_HEAD = do_PUT = do_DELETE = do_CONNECT = do_OPTIONS = do_PATCH = do_other


if __name__ == "__main__":
    print("webstub: http://127.0.0.1:%d, reports in %s" % (PORT, REPORTS), file=sys.stderr)
    ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
