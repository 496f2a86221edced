#!/usr/bin/env python3
# Stand-in for the data platform that the system-health core uploads to (053 ApolloClient): it takes
# POST /<container>/<file>, keeps the body as that file under the folder given (./apollo-received by
# default) and answers 200 OK. Started with --refuse it answers 503 to every post, so that the
# client's backlog path runs.
# Usage: python3 stubs/apollo.py [--refuse] [port [folder]]   (8095 by default)
import os, sys
from http.server import BaseHTTPRequestHandler, HTTPServer

args = [a for a in sys.argv[1:] if a != "--refuse"]
REFUSE = "--refuse" in sys.argv
PORT = int(args[0]) if args else 8095
FOLDER = args[1] if len(args) > 1 else "apollo-received"

class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        parts = [p for p in self.path.split("?")[0].split("/") if p]
        if REFUSE or len(parts) != 2 or not self.headers.get("Authorization"):
            self.send_response(503 if REFUSE else 400)
            self.end_headers()
            return
        os.makedirs(os.path.join(FOLDER, parts[0]), exist_ok=True)
        with open(os.path.join(FOLDER, parts[0], os.path.basename(parts[1])), "wb") as f:
            f.write(body)
        self.send_response(200)
        self.send_header("Content-Length", "0")
        self.end_headers()

if __name__ == "__main__":
    HTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
