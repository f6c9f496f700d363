#!/usr/bin/env python3
"""Stand-in for the update server, which can't be had here.

Serves the files under ROOT by HTTP GET, as the web server of the publish folder does, and answers
the FileServiceX web service's SOAP call DownloadFile at /WebService/fileservicex.asmx with the bytes
of the named file of ROOT. Sign-in is not rebuilt: the user name and password are taken as they come.

    python3 stubs/server.py ROOT [PORT]      (port 9099 when none is given, bound to 127.0.0.1)
"""
import base64, functools, http.server, os, sys
import xml.etree.ElementTree as ET
from xml.sax.saxutils import escape

SERVICE = "/WebService/fileservicex.asmx"
SOAP = "http://schemas.xmlsoap.org/soap/envelope/"
NS = "http://tempuri.org/"


class Handler(http.server.SimpleHTTPRequestHandler):
    def do_POST(self):
        if self.path.split("?")[0].lower() != SERVICE.lower():
            self.send_error(404)
            return
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        try:
            call = {el.tag.split("}")[-1]: el.text or "" for el in ET.fromstring(body).iter()}
            data = read_server_file(self.directory, call["filename"])
            self.answer(200, f'<DownloadFileResponse xmlns="{NS}"><DownloadFileResult>'
                             f'{base64.b64encode(data).decode()}</DownloadFileResult></DownloadFileResponse>')
        except Exception as ex:
            self.answer(500, f"<soap:Fault><faultcode>soap:Server</faultcode>"
                             f"<faultstring>{escape(f'{type(ex).__name__}: {ex}')}</faultstring></soap:Fault>")

    def answer(self, status, content):
        data = (f'<?xml version="1.0" encoding="utf-8"?><soap:Envelope xmlns:soap="{SOAP}">'
                f"<soap:Body>{content}</soap:Body></soap:Envelope>").encode()
        self.send_response(status)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


def read_server_file(root, name):
    """The file of ROOT at the server path name ('\\' or '/' between its parts)."""
    root = os.path.realpath(root)
    full = os.path.realpath(os.path.join(root, name.replace("\\", "/").lstrip("/")))
    if not full.startswith(root + os.sep):
        raise PermissionError(f"{name} is outside the server's folder")
    with open(full, "rb") as f:
        return f.read()


if __name__ == "__main__":
    if len(sys.argv) < 2:
        sys.exit(__doc__)
    port = int(sys.argv[2]) if len(sys.argv) > 2 else 9099
    handler = functools.partial(Handler, directory=sys.argv[1])
    http.server.ThreadingHTTPServer(("127.0.0.1", port), handler).serve_forever()
