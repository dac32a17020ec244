#!/usr/bin/python3
# Stand-in for SQL Server (named instance <machine name>\SAGEDB, database sagedb), used only because the real server
# cannot be had here. It answers the SQL Server Browser lookup of the instance on UDP 127.0.0.1:1434, speaks enough of
# TDS 7.4 on TCP 127.0.0.1 for System.Data.SqlClient (pre-login, login, SQL batches, sp_executesql, transactions)
# and hands each statement, translated by tsql.py, to SQLite on one database file.
#   usage: sqlserver.py [--db FILE] [--schema FILE] [--port N]
import argparse
import datetime
import os
import socket
import socketserver
import struct
import sys
import threading

sys.path.insert(0, os.path.dirname(os.path.abspath(__file__)))
sys.dont_write_bytecode = True                  # leave no __pycache__ in stubs/
import tsql  # noqa: E402

SERVER = 'SAGEDB'
COLLATION = bytes.fromhex('0904d00034')          # Latin1_General, case-insensitive
DONE, DONEPROC, DONEINPROC = 0xFD, 0xFE, 0xFF
MORE, ERROR, COUNT, ATTN = 0x01, 0x02, 0x10, 0x20
SELECT_CMD = 0xC1


def ucs2(s):
    return s.encode('utf-16-le')


def b_varchar(s):
    b = ucs2(s)
    return bytes([len(b) // 2]) + b


def us_varchar(s):
    b = ucs2(s)
    return struct.pack('<H', len(b) // 2) + b


def token(kind, body):
    return bytes([kind]) + struct.pack('<H', len(body)) + body


def envchange(kind, new, old):
    return token(0xE3, bytes([kind]) + new + old)


def done(status=0, rows=None, kind=DONE, curcmd=0):
    if rows is not None:
        status |= COUNT
    return struct.pack('<BHHQ', kind, status, curcmd, rows or 0)


def error(msg, number=50000):
    body = struct.pack('<iBB', number, 1, 16) + us_varchar(msg[:2000]) + b_varchar(SERVER) + b_varchar('') \
        + struct.pack('<i', 1)
    return token(0xAA, body)


# ---- result sets -----------------------------------------------------------------------------------------------

def as_text(v):
    if isinstance(v, bytes):
        return v.decode('utf-8', 'replace')
    return v if isinstance(v, str) else str(v)


def plp(b):
    return struct.pack('<Q', len(b)) + (struct.pack('<I', len(b)) + b if b else b'') + b'\0\0\0\0'


def column(values):
    """TYPE_INFO and value encoder for one result column, chosen from the values it holds (SQLite has no column
    types in results): ints as INTN(4) when all fit, else INTN(8); numbers as FLTN(8); anything else NVARCHAR;
    a column of only NULLs as INTN(4)."""
    vals = [v for v in values if v is not None]
    if all(isinstance(v, int) for v in vals):
        n = 4 if all(-2 ** 31 <= v < 2 ** 31 for v in vals) else 8
        return bytes([0x26, n]), lambda v: b'\0' if v is None else bytes([n]) + v.to_bytes(n, 'little', signed=True)
    if all(isinstance(v, (int, float)) for v in vals):
        return b'\x6d\x08', lambda v: b'\0' if v is None else b'\x08' + struct.pack('<d', v)
    if any(len(ucs2(as_text(v))) > 8000 for v in vals):             # NVARCHAR(MAX), values as PLP
        return b'\xe7\xff\xff' + COLLATION, \
            lambda v: b'\xff' * 8 if v is None else plp(ucs2(as_text(v)))
    return b'\xe7\x40\x1f' + COLLATION, \
        lambda v: b'\xff\xff' if v is None else struct.pack('<H', len(ucs2(as_text(v)))) + ucs2(as_text(v))


def result_set(description, rows):
    cols = [column([r[i] for r in rows]) for i in range(len(description))]
    out = [b'\x81' + struct.pack('<H', len(cols))]
    for (info, _), d in zip(cols, description):
        out.append(struct.pack('<IH', 0, 0x0001) + info + b_varchar(d[0][:128]))
    for r in rows:
        out.append(b'\xd1' + b''.join(enc(v) for (_, enc), v in zip(cols, r)))
    return b''.join(out)


# ---- request parsing -------------------------------------------------------------------------------------------

def skip_headers(d):
    return struct.unpack_from('<I', d, 0)[0]       # ALL_HEADERS starts with its own total length


def read_plp(d, pos):
    total = struct.unpack_from('<Q', d, pos)[0]
    pos += 8
    if total == 0xFFFFFFFFFFFFFFFF:
        return None, pos
    data = b''
    while True:
        n = struct.unpack_from('<I', d, pos)[0]
        pos += 4
        if n == 0:
            return data, pos
        data += d[pos:pos + n]
        pos += n


def read_value(d, pos):
    """One RPC parameter value (TYPE_INFO + data) -> (python value, new position)."""
    t = d[pos]
    pos += 1
    if t in (0xE7, 0xEF, 0xA7, 0xAF):                # NVARCHAR, NCHAR, VARCHAR, CHAR
        maxlen = struct.unpack_from('<H', d, pos)[0]
        pos += 7                                     # maxlen + collation
        if maxlen == 0xFFFF:
            raw, pos = read_plp(d, pos)
        else:
            n = struct.unpack_from('<H', d, pos)[0]
            raw = None if n == 0xFFFF else d[pos + 2:pos + 2 + n]
            pos += 2 + (0 if n == 0xFFFF else n)
        if raw is None:
            return None, pos
        return raw.decode('utf-16-le' if t in (0xE7, 0xEF) else 'cp1252'), pos
    if t in (0x26, 0x6D, 0x68, 0x6F):                # INTN, FLTN, BITN, DATETIMEN
        n = d[pos + 1]
        raw = d[pos + 2:pos + 2 + n]
        pos += 2 + n
        if n == 0:
            return None, pos
        if t == 0x26:
            return int.from_bytes(raw, 'little', signed=True), pos
        if t == 0x6D:
            return struct.unpack('<d' if n == 8 else '<f', raw)[0], pos
        if t == 0x68:
            return raw[0], pos
        if n == 8:
            days, ticks = struct.unpack('<iI', raw)
            when = datetime.datetime(1900, 1, 1) + datetime.timedelta(days=days, milliseconds=ticks * 10 / 3)
        else:
            days, minutes = struct.unpack('<HH', raw)
            when = datetime.datetime(1900, 1, 1) + datetime.timedelta(days=days, minutes=minutes)
        return when.isoformat(' ', 'milliseconds'), pos
    raise ValueError('parameter type 0x%02X is not supported by this stand-in' % t)


def parse_rpc(d):
    """sp_executesql request -> (statement, {parameter name: value})."""
    pos = skip_headers(d)
    if struct.unpack_from('<H', d, pos)[0] != 0xFFFF or struct.unpack_from('<H', d, pos + 2)[0] != 10:
        raise ValueError('only sp_executesql is supported by this stand-in')
    pos += 6                                         # FFFF, proc id, option flags
    params = []
    while pos < len(d):
        n = d[pos]
        name = d[pos + 1:pos + 1 + 2 * n].decode('utf-16-le')
        pos += 2 + 2 * n                             # name + status byte
        value, pos = read_value(d, pos)
        params.append((name, value))
    # first the statement, then the declarations, then the user parameters
    return params[0][1], {name.lstrip('@').lower(): v for name, v in params[2:]}


# ---- one client connection -------------------------------------------------------------------------------------

class Session(socketserver.BaseRequestHandler):
    def setup(self):
        self.db = tsql.connect(DB_FILE)
        self.packet_size = 4096
        self.xact = 0

    def finish(self):
        if self.db.in_transaction:
            self.db.execute('ROLLBACK')
        self.db.close()

    def recv_exact(self, n):
        buf = b''
        while len(buf) < n:
            chunk = self.request.recv(n - len(buf))
            if not chunk:
                return None
            buf += chunk
        return buf

    def read_message(self):
        """Reassemble packets until end of message -> (type, status of first packet, payload)."""
        data, first = b'', None
        while True:
            head = self.recv_exact(8)
            if head is None:
                return None
            kind, status, length = struct.unpack('>BBH', head[:4])
            body = self.recv_exact(length - 8)
            if body is None:
                return None
            first = status if first is None else first
            data += body
            if status & 0x01:
                return kind, first, data

    def send(self, payload):
        size, pid = self.packet_size - 8, 1
        chunks = [payload[i:i + size] for i in range(0, len(payload), size)] or [b'']
        out = []
        for i, c in enumerate(chunks):
            last = i == len(chunks) - 1
            out.append(struct.pack('>BBHHBB', 4, 1 if last else 0, len(c) + 8, 0x34, pid, 0) + c)
            pid = (pid + 1) % 256
        self.request.sendall(b''.join(out))

    def handle(self):
        try:
            self.serve()
        except OSError:                                      # the client went away
            pass

    def serve(self):
        while True:
            msg = self.read_message()
            if msg is None:
                return
            kind, status, data = msg
            if status & 0x08 and self.db.in_transaction:     # connection reset after pool reuse
                self.db.execute('ROLLBACK')
            if kind == 0x12:
                self.send(self.prelogin())
            elif kind == 0x10:
                self.send(self.login(data))
            elif kind == 0x01:
                self.send(self.execute(data[skip_headers(data):].decode('utf-16-le'), None))
            elif kind == 0x03:
                try:
                    sql, params = parse_rpc(data)
                except Exception as e:
                    self.send(error(str(e)) + done(ERROR, kind=DONEPROC))
                    continue
                self.send(self.execute(sql, params))
            elif kind == 0x0E:
                self.send(self.transaction(struct.unpack_from('<H', data, skip_headers(data))[0]))
            elif kind == 0x06:                               # attention: the work is already done
                self.send(done(ATTN))
            else:
                self.send(error('request type 0x%02X is not supported by this stand-in' % kind) + done(ERROR))

    def prelogin(self):
        opts = [(0, bytes([12, 0, 0x07, 0xD0, 0, 0])), (1, b'\x02'), (2, b'\x00'), (4, b'\x00')]
        head, body, off = b'', b'', 5 * len(opts) + 1
        for code, val in opts:
            head += struct.pack('>BHH', code, off + len(body), len(val))
            body += val
        return head + b'\xff' + body

    def login(self, data):
        self.packet_size = min(max(struct.unpack_from('<I', data, 8)[0], 512), 32767)
        size = b_varchar(str(self.packet_size))
        ack = b'\x01' + bytes.fromhex('74000004') + b_varchar('SQL Server stand-in') + bytes([12, 0, 0x07, 0xD0])
        return envchange(1, b_varchar('sagedb'), b_varchar('master')) \
            + envchange(7, b'\x05' + COLLATION, b'\x00') + envchange(4, size, size) + token(0xAD, ack) + done()

    def execute(self, sql, params):
        """Run a batch (params None) or an sp_executesql call; returns the reply tokens."""
        rpc = params is not None
        parts = []                                           # (tokens, done status, rows, curcmd)
        try:
            for st in tsql.translate(sql):
                cur = self.db.execute(st, params) if rpc else self.db.execute(st)
                if cur.description:
                    rows = cur.fetchall()
                    parts.append((result_set(cur.description, rows), 0, len(rows), SELECT_CMD))
                else:
                    parts.append((b'', 0, cur.rowcount if cur.rowcount >= 0 else None, 0))
        except Exception as e:
            parts.append((error(str(e)), ERROR, None, 0))
        if rpc:
            status = ERROR if parts and parts[-1][1] else 0
            return b''.join(t + done(s | MORE, n, DONEINPROC, c) for t, s, n, c in parts) \
                + b'\x79\0\0\0\0' + done(status, None, DONEPROC)
        parts = parts or [(b'', 0, None, 0)]
        return b''.join(t + done(s | (MORE if i < len(parts) - 1 else 0), n, DONE, c)
                        for i, (t, s, n, c) in enumerate(parts))

    def transaction(self, request):
        """Transaction manager request: 5 begin, 7 commit, 8 rollback."""
        desc = b'\x08' + struct.pack('<Q', self.xact)
        try:
            if request == 5:
                if not self.db.in_transaction:
                    self.db.execute('BEGIN IMMEDIATE')
                self.xact += 1
                return envchange(8, b'\x08' + struct.pack('<Q', self.xact), b'\x00') + done()
            if request == 7:
                if self.db.in_transaction:
                    self.db.execute('COMMIT')
                return envchange(9, b'\x00', desc) + done()
            if request == 8:
                if self.db.in_transaction:
                    self.db.execute('ROLLBACK')
                return envchange(10, b'\x00', desc) + done()
            return error('transaction request %d is not supported by this stand-in' % request) + done(ERROR)
        except Exception as e:
            return error(str(e)) + done(ERROR)


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


def browser(sock, port):
    """SQL Server Browser (SSRP): tell clients on which TCP port instance SAGEDB listens."""
    reply = 'ServerName;%s;InstanceName;%s;IsClustered;No;Version;12.0.2000.8;tcp;%d;;' \
        % (socket.gethostname(), SERVER, port)
    reply = b'\x05' + struct.pack('<H', len(reply)) + reply.encode('ascii')
    while True:
        data, addr = sock.recvfrom(1024)
        name = data[1:].rstrip(b'\0').decode('ascii', 'replace').upper()
        if data[:1] in (b'\x02', b'\x03') or (data[:1] == b'\x04' and name == SERVER):
            sock.sendto(reply, addr)


def main():
    global DB_FILE
    root = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
    ap = argparse.ArgumentParser(description='SQL Server stand-in (TDS 7.4 over SQLite)')
    ap.add_argument('--db', default=os.environ.get('SAGEDB_FILE'))
    ap.add_argument('--schema', default=os.path.join(root, 'sql', 'sagedb.sql'))
    ap.add_argument('--port', type=int, default=14330)
    args = ap.parse_args()
    if not args.db:
        ap.error('no database file: give --db or set SAGEDB_FILE')
    DB_FILE = os.path.abspath(args.db)
    try:
        tsql.connect(DB_FILE, args.schema).close()     # creates the file from the schema when missing
    except Exception as e:
        sys.exit('sqlserver stand-in: %s' % e)
    server = Server(('127.0.0.1', args.port), Session)
    udp = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    udp.bind(('127.0.0.1', 1434))
    threading.Thread(target=browser, args=(udp, args.port), daemon=True).start()
    print('sqlserver stand-in: %s on 127.0.0.1:%d' % (DB_FILE, args.port), flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
