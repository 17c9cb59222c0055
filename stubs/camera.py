#!/usr/bin/python3
# Stand-in for an IP camera, written from what Camera asks of it; not a camera's own firmware.
#   python3 stubs/camera.py ADDRESS PORT LOGIN PASSWORD PICTURE.jpg
# Serves HTTP at ADDRESS:PORT, asks for Basic credentials and answers each GET with the JPEG file.
import base64, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

address, port, login, password, picture = sys.argv[1:6]
expected = "Basic " + base64.b64encode((login + ":" + password).encode()).decode()

class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        if self.headers.get("Authorization") != expected:
            self.send_response(401)
            self.send_header("WWW-Authenticate", 'Basic realm="camera"')
            self.send_header("Content-Length", "0")
            self.end_headers()
            return
        with open(picture, "rb") as f:
            data = f.read()
        self.send_response(200)
        self.send_header("Content-Type", "image/jpeg")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

print("camera %s:%s ready" % (address, port), flush=True)
ThreadingHTTPServer((address, int(port)), Handler).serve_forever()
