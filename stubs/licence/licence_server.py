"""Stand-in for the licence server, which cannot be had here.

It always refuses: every POST to /licence answers 403 with {"message": "..."}, whatever the
email, key and action. It makes no key and never answers 200.
Start: python3 licence_server.py PORT   (5080 matches Setup's App.config)
"""
import json
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        self.rfile.read(int(self.headers.get("Content-Length") or 0))
        if self.path.rstrip("/") != "/licence":
            self.send_error(404)
            return
        body = json.dumps({"message": "The licence key is not valid."}).encode("utf-8")
        self.send_response(403)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    server = HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler)
    print("listening on port %d" % server.server_port, flush=True)
    server.serve_forever()
