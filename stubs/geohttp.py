#!/usr/bin/python3
"""Stand-in for NCBI GEO's web server (www.ncbi.nlm.nih.gov) and for the files of its FTP server (ftp.ncbi.nih.gov),
used only because the real hosts cannot be reached here. It answers, from files under --root (default: the geo folder
beside this script), the addresses the program builds:
  /geo/query/acc.cgi?targ=gpl&form=text&view=full&acc=GPLn     -> http/GPLn.txt        (platform, full SOFT text)
  /geo/query/acc.cgi?targ=self&form=text&view=brief&acc=GSEn   -> http/GSEn.brief.txt  (series, brief SOFT text)
  /geo/gds/gds_browse.cgi?gds=n                                -> http/GDSn.html       (dataset browse page)
Any other address, or an accession without a file, answers 404.

At start, before it listens, it builds the FTP tree into <root>/ftp (git ignores it) as <root>/ftp.list says: each
.gz there is the gzip of a plain SOFT file kept in <root>/src, and the extra accessions of the folder listings are
empty folders. The FTP side is Debian's pyftpdlib (python3-pyftpdlib), anonymous and read-only, serving that tree;
start it after this server listens (the tree exists from then on):
  /usr/bin/python3 stubs/geohttp.py --root stubs/geo --port 80 &
  /usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 21 -d stubs/geo/ftp &
Both bind 127.0.0.1 only; the runner maps ftp.ncbi.nih.gov and www.ncbi.nlm.nih.gov to 127.0.0.1.
"""
import argparse
import gzip
import os
import re
import shutil
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit


def build_ftp(root):
    """Writes the tree listed in <root>/ftp.list into <root>/ftp, replacing any earlier one."""
    ftp = os.path.join(root, "ftp")
    new = ftp + ".new"
    shutil.rmtree(new, ignore_errors=True)
    with open(os.path.join(root, "ftp.list")) as listing:
        for line in listing:
            fields = line.split()
            if not fields or fields[0].startswith("#"):
                continue
            path = os.path.join(new, fields[0])
            if fields[0].endswith("/"):
                os.makedirs(path, exist_ok=True)
                continue
            os.makedirs(os.path.dirname(path), exist_ok=True)
            with open(os.path.join(root, fields[1]), "rb") as src:
                data = gzip.compress(src.read(), mtime=0)
            with open(path, "wb") as out:
                out.write(data)
    shutil.rmtree(ftp, ignore_errors=True)
    os.rename(new, ftp)


ACCESSION = re.compile(r"(GPL|GSE|GDS|GSM)[0-9]+")


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        query = {k: v[0] for k, v in parse_qs(url.query).items()}
        name = None
        if url.path == "/geo/query/acc.cgi" and query.get("form") == "text":
            acc = query.get("acc", "").upper()
            if ACCESSION.fullmatch(acc):
                view, targ = query.get("view"), query.get("targ")
                if view == "full" and targ == "gpl" and acc.startswith("GPL"):
                    name = acc + ".txt"
                elif view == "brief" and targ == "self":
                    name = acc + ".brief.txt"
        elif url.path == "/geo/gds/gds_browse.cgi":
            number = query.get("gds", "")
            if re.fullmatch(r"[0-9]+", number):
                name = "GDS" + number + ".html"
        path = os.path.join(self.server.http_dir, name) if name else None
        if path is None or not os.path.isfile(path):
            self.send_error(404)
            return
        with open(path, "rb") as f:
            body = f.read()
        self.send_response(200)
        self.send_header("Content-Type", "text/html" if name.endswith(".html") else "text/plain")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


def main():
    parser = argparse.ArgumentParser(description="Stand-in for NCBI GEO's web server (loopback only).")
    parser.add_argument("--port", type=int, default=80)
    parser.add_argument("--root", default=os.path.join(os.path.dirname(os.path.abspath(__file__)), "geo"))
    args = parser.parse_args()
    root = os.path.abspath(args.root)
    build_ftp(root)
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.http_dir = os.path.join(root, "http")
    server.serve_forever()


if __name__ == "__main__":
    main()
