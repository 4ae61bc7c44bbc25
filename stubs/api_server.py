#!/usr/bin/env python3
"""Stand-in for the connection check, the launcher API and its payload host, reached as the agent's proxy.
Usage: api_server.py PORT LAUNCHER_FOLDER (served as it is at each request; 404 while it is missing)."""
import hashlib, io, json, os, sys, zipfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit

FOLDER = sys.argv[2]
PAYLOAD = "/payloads/launcher.zip"


def files(folder):
    for top, _, names in os.walk(folder):
        for name in names:
            yield os.path.relpath(os.path.join(top, name), folder).replace(os.sep, "/")


def folder_hash(folder):
    listing = ""
    for rel in sorted(files(folder)):
        with open(os.path.join(folder, rel), "rb") as f:
            listing += rel + "\n" + hashlib.sha256(f.read()).hexdigest() + "\n"
    return hashlib.sha256(listing.encode("utf-8")).hexdigest()


def payload(folder):
    data = io.BytesIO()
    with zipfile.ZipFile(data, "w", zipfile.ZIP_DEFLATED) as z:
        for rel in sorted(files(folder)):
            z.write(os.path.join(folder, rel), rel)
    return data.getvalue()


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        path = urlsplit(self.path).path
        if path == "/generate_204":
            return self.answer(204, b"")
        if not os.path.isdir(FOLDER) or path not in ("/api/versions", "/api/payloads", PAYLOAD):
            return self.answer(404, b"not found")
        if path == "/api/versions":
            body = {"launcher": {"hash": folder_hash(FOLDER)}}
        elif path == "/api/payloads":
            body = {"launcher": "http://" + self.headers["Host"] + PAYLOAD}
        else:
            return self.answer(200, payload(FOLDER), "application/zip")
        self.answer(200, json.dumps(body).encode(), "application/json")

    def answer(self, code, body, kind="text/plain"):
        self.send_response(code)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
