#!/usr/bin/env python3
# Stand-in for the warranty web service that the warranty checker (027) calls: it answers
# POST /devices/warranty/v2?CountryCode=..&Locale=.. whose JSON body lists "Devices" (SerialNumber,
# ProductNumber) with one reply per device, built from the entry of warranty-catalog.json for that
# serial number (its entitlements, message codes and countries); a serial number that the catalogue
# lacks, or whose product number differs, gets the state "UN" and no entitlement.
# Usage: python3 stubs/warranty.py [port]   (8094 by default; the checker's setting points there)
import json, os, sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import urlparse

CATALOG = os.path.join(os.path.dirname(os.path.abspath(__file__)), "warranty-catalog.json")

def reply(device, catalog):
    sn, pn = device.get("SerialNumber") or "", device.get("ProductNumber") or ""
    entry = catalog.get(sn.upper())
    if entry is None or entry["ProductNumber"].upper() != pn.split("#")[0].upper():
        return {"SerialNumber": sn, "ProductNumber": pn, "State": "UN",
                "StatusDetail": "Serial number and product number do not match a unit", "Entitlements": []}
    return {"SerialNumber": sn, "ProductNumber": pn, "State": "", "MsgCodes": entry.get("MsgCodes", ""),
            "Countries": entry.get("Countries", ""), "SupportCode": entry.get("SupportCode", []),
            "Entitlements": entry["Entitlements"]}

class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        if urlparse(self.path).path.strip("/") != "devices/warranty/v2":
            self.send_error(404)
            return
        request = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))) or b"{}")
        devices = request.get("Devices") or []
        with open(CATALOG) as f:
            catalog = {sn.upper(): e for sn, e in json.load(f).items()}
        if not devices:
            answer, status = {"FaultItemList": [{"ReturnCode": "FieldValidationError", "DebugStatusText": "No devices"}]}, 400
        else:
            answer, status = {"Devices": [reply(d, catalog) for d in devices], "FaultItemList": []}, 200
        body = json.dumps(answer).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

if __name__ == "__main__":
    HTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 8094), Handler).serve_forever()
