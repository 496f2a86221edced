#!/usr/bin/env python3
# Stand-in for the software lookup service that the PIT controller (040) calls: it answers
# GET /solutions/software?ProductNumber=...&os=... with the entries of swls-catalog.json whose
# ProductNumber matches (and whose OS matches, where an entry names one), as a JSON list.
# Usage: python3 stubs/swls.py [port]   (8093 by default; the web server's setting points there)
import json, os, sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import urlparse, parse_qs

CATALOG = os.path.join(os.path.dirname(os.path.abspath(__file__)), "swls-catalog.json")

class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlparse("http://stub" + self.path)
        if url.path.strip("/").split("/")[-2:] != ["solutions", "software"]:
            self.send_error(404)
            return
        query = {k.lower(): v[0] for k, v in parse_qs(url.query).items()}
        with open(CATALOG) as f:
            catalog = json.load(f)
        found = [e for e in catalog
                 if e.get("ProductNumber", "").lower() == query.get("productnumber", "").lower()
                 and (not e.get("OS") or e["OS"] == query.get("os"))]
        body = json.dumps(found).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

if __name__ == "__main__":
    HTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 8093), Handler).serve_forever()
