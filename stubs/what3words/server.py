#!/usr/bin/env python3
# Stand-in for the What3Words lookup server that Mapping.GetWhat3Words asks
# (http://www.lookup-host.example/assets/scripts/What3Words.php?lat=...&lng=...).
# It names the 3 m square at lat/lng with three words worked out from the square's position.
# Runs reach it as an HTTP proxy: http_proxy=http://127.0.0.1:PORT
# Usage: server.py [PORT]   (default 8033)
import hashlib, math, sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import urlsplit, parse_qs

WORDS = ("apple bridge candle dragon eagle forest garden harbour island jacket kettle lantern meadow "
         "needle orange pebble quarry river saddle timber umbrella valley willow yellow anchor basket "
         "copper desert ember falcon glacier hollow ivory jungle kernel ladder marble nectar oyster "
         "parrot quiver rocket silver tunnel utmost velvet walnut zephyr acorn blossom cactus dolphin "
         "feather granite hazel indigo juniper koala lemon mirror").split()
SQUARE = 3.0  # metres
METRES_PER_DEGREE = 111320.0

def three_words(lat, lng):
    row = math.floor(lat * METRES_PER_DEGREE / SQUARE)
    col = math.floor(lng * METRES_PER_DEGREE * math.cos(math.radians(lat)) / SQUARE)
    digest = hashlib.sha256(("%d,%d" % (row, col)).encode()).digest()
    return ".".join(WORDS[b % len(WORDS)] for b in digest[:3])

class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        query = parse_qs(url.query)
        try:
            assert url.path.endswith("/What3Words.php")
            body = three_words(float(query["lat"][0]), float(query["lng"][0])).encode()
            self.send_response(200)
        except (AssertionError, KeyError, ValueError):
            body = b"Bad request"
            self.send_response(400)
        self.send_header("Content-Type", "text/plain")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

if __name__ == "__main__":
    HTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 8033), Handler).serve_forever()
