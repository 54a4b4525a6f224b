#!/usr/bin/env python3
"""Stand-in for SQL Server (the ERP's and the integration's database), for local runs and tests.

A small TDS 7.4 server on a loopback port: it answers PRELOGIN (no encryption) and LOGIN7, takes SQL
batches, the sp_executesql RPC that a SqlCommand with parameters sends and the begin, commit and rollback
of a SqlTransaction (the connection holds the database until it ends), and runs the statements on a
fresh SQLite database, rewriting the T-SQL that the project uses. At start it runs the project's schema
and then stubs/seed.sql. Usage: sqlserver.py [--port 14330]
"""
import argparse
import datetime
import os
import re
import socketserver
import sqlite3
import struct
import threading

HERE = os.path.dirname(os.path.abspath(__file__))
SCHEMA = os.path.join(HERE, '..', 'src', 'KSIntegracaoBridgeLib', 'Data', 'Dortetec', 'Schema.sql')
SEED = os.path.join(HERE, 'seed.sql')
COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])  # SQL_Latin1_General_CP1_CI_AS
PACKET = 4096
DONE_MORE, DONE_ERROR, DONE_COUNT = 0x01, 0x02, 0x10
DONE, DONEPROC, DONEINPROC = 0xFD, 0xFE, 0xFF

sqlite3.register_converter('BIT', lambda b: bool(int(b)))
sqlite3.register_converter('DATETIME', lambda b: datetime.datetime.fromisoformat(b.decode()))
db = sqlite3.connect(':memory:', check_same_thread=False, isolation_level=None,
                     detect_types=sqlite3.PARSE_DECLTYPES)
lock = threading.RLock()

REWRITES = [
    (r'WITH\s*\(\s*NOLOCK\s*\)|\(\s*NOLOCK\s*\)', ''),
    (r'\[dbo\]\.|\bdbo\.', ''),
    (r'\bISNULL\s*\(', 'IFNULL('),
    (r'\bSCOPE_IDENTITY\s*\(\s*\)', 'last_insert_rowid()'),
    (r'\bINT\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)', 'INTEGER'),
    (r'\(\s*MAX\s*\)', ''),
]


def statements(sql):
    """The statements of a batch, rewritten for SQLite: split at ';', and where a SELECT follows
    INSERT ... VALUES (...)."""
    for pattern, repl in REWRITES:
        sql = re.sub(pattern, repl, sql, flags=re.I)
    stmts, cur, depth = [], '', 0
    for t in re.findall(r"'(?:[^']|'')*'|--[^\n]*|\[[^\]]*\]|\w+|\s+|.", sql, re.S):
        if t.startswith('--'):
            continue
        depth += (t == '(') - (t == ')')
        starts_select = t.upper() == 'SELECT' and re.match(r'\s*INSERT\b', cur, re.I) and re.search(r'\bVALUES\b', cur, re.I)
        if depth == 0 and (t == ';' or starts_select):
            stmts.append(cur)
            cur = ''
            if t == ';':
                continue
        cur += t
    return [s for s in stmts + [cur] if s.strip()]


def bvarchar(s):
    return bytes([len(s)]) + s.encode('utf-16-le')


def usvarchar(s):
    return struct.pack('<H', len(s)) + s.encode('utf-16-le')


def token(kind, body):
    return bytes([kind]) + struct.pack('<H', len(body)) + body


def done(kind, status, count=0):
    return struct.pack('<BHHQ', kind, status, 0xC1 if status & DONE_COUNT else 0, count)


def error(message):
    return token(0xAA, struct.pack('<iBB', 50000, 1, 16) + usvarchar(message) + bvarchar('stubs') + bvarchar('') + struct.pack('<i', 1))


def column_kind(values):
    vs = [v for v in values if v is not None]
    if vs and all(isinstance(v, bool) for v in vs):
        return 'bit'
    if vs and all(type(v) is int for v in vs):
        return 'int' if all(-2 ** 31 <= v < 2 ** 31 for v in vs) else 'bigint'
    if vs and all(type(v) in (int, float) for v in vs):
        return 'float'
    if vs and all(isinstance(v, datetime.datetime) for v in vs):
        return 'datetime'
    return 'nmax' if any(len(str(v)) > 4000 for v in vs) else 'nvarchar'


TYPE_INFO = {'int': b'\x26\x04', 'bigint': b'\x26\x08', 'bit': b'\x68\x01', 'float': b'\x6d\x08',
             'datetime': b'\x6f\x08', 'nvarchar': b'\xe7\x40\x1f' + COLLATION, 'nmax': b'\xe7\xff\xff' + COLLATION}


def column_value(kind, v):
    if v is None:
        return {'nvarchar': b'\xff\xff', 'nmax': b'\xff' * 8}.get(kind, b'\x00')
    if kind == 'int':
        return struct.pack('<Bi', 4, v)
    if kind == 'bigint':
        return struct.pack('<Bq', 8, v)
    if kind == 'bit':
        return struct.pack('<BB', 1, v)
    if kind == 'float':
        return struct.pack('<Bd', 8, v)
    if kind == 'datetime':
        midnight = datetime.datetime(v.year, v.month, v.day)
        days = (midnight - datetime.datetime(1900, 1, 1)).days
        return struct.pack('<BiI', 8, days, round((v - midnight).total_seconds() * 300))
    b = str(v).encode('utf-16-le')
    if kind == 'nvarchar':
        return struct.pack('<H', len(b)) + b
    return struct.pack('<Q', len(b)) + (struct.pack('<I', len(b)) + b if b else b'') + struct.pack('<I', 0)


def result_set(description, rows):
    kinds = [column_kind([r[i] for r in rows]) for i in range(len(description))]
    out = b'\x81' + struct.pack('<H', len(kinds))
    for d, kind in zip(description, kinds):
        out += struct.pack('<IH', 0, 0x0001) + TYPE_INFO[kind] + bvarchar(d[0])
    for r in rows:
        out += b'\xd1' + b''.join(column_value(k, v) for k, v in zip(kinds, r))
    return out


def bind(v):
    if isinstance(v, datetime.datetime):
        return v.strftime('%Y-%m-%d %H:%M:%S.%f')[:-3]
    return v


def execute(sql, params, rpc):
    """Runs a batch and returns its tokens: a result set or a row count per statement, or the error."""
    params = {k.lstrip('@'): bind(v) for k, v in params.items()}
    step = DONEINPROC if rpc else DONE
    out = b''
    with lock:
        try:
            stmts = statements(sql)
            for i, st in enumerate(stmts):
                more = DONE_MORE if rpc or i < len(stmts) - 1 else 0
                cur = db.execute(st, params)
                if cur.description:
                    rows = cur.fetchall()
                    out += result_set(cur.description, rows) + done(step, more | DONE_COUNT, len(rows))
                else:
                    out += done(step, more | (DONE_COUNT if cur.rowcount >= 0 else 0), max(cur.rowcount, 0))
        except sqlite3.Error as e:
            return out + error(str(e)) + done(DONEPROC if rpc else DONE, DONE_ERROR)
    return out + (b'\x79' + struct.pack('<i', 0) + done(DONEPROC, 0) if rpc else b'')


class Reader:
    def __init__(self, data, pos=0):
        self.data, self.pos = data, pos

    def take(self, n):
        self.pos += n
        return self.data[self.pos - n:self.pos]

    def unpack(self, fmt):
        return struct.unpack(fmt, self.take(struct.calcsize(fmt)))[0]

    def value(self):
        """A parameter's TYPE_INFO and value, for the types that SqlClient sends."""
        t = self.unpack('<B')
        if t in (0x26, 0x68, 0x6D, 0x6F, 0x6A, 0x6C):
            self.take(1)
            scale = self.take(2)[1] if t in (0x6A, 0x6C) else 0
            raw = self.take(self.unpack('<B'))
            if not raw:
                return None
            if t == 0x26:
                return int.from_bytes(raw, 'little', signed=True)
            if t == 0x68:
                return raw[0] != 0
            if t == 0x6D:
                return struct.unpack('<f' if len(raw) == 4 else '<d', raw)[0]
            if t == 0x6F:
                days, ticks = struct.unpack('<iI' if len(raw) == 8 else '<HH', raw)
                ticks = ticks if len(raw) == 8 else ticks * 60 * 300
                return datetime.datetime(1900, 1, 1) + datetime.timedelta(days=days, seconds=ticks / 300)
            return int.from_bytes(raw[1:], 'little') / 10 ** scale * (1 if raw[0] else -1)
        if t in (0xE7, 0xEF, 0xA7, 0xAF):
            maxlen = self.unpack('<H')
            self.take(5)
            if maxlen == 0xFFFF:
                if self.unpack('<Q') == 0xFFFFFFFFFFFFFFFF:
                    return None
                raw = b''
                while True:
                    n = self.unpack('<I')
                    if n == 0:
                        break
                    raw += self.take(n)
            else:
                n = self.unpack('<H')
                if n == 0xFFFF:
                    return None
                raw = self.take(n)
            return raw.decode('utf-16-le' if t in (0xE7, 0xEF) else 'cp1252')
        raise ValueError('tipo de parametro TDS nao suportado: 0x%02X' % t)


def prelogin_reply():
    options = [(0, bytes([15, 0, 7, 208, 0, 0])), (1, b'\x02'), (2, b'\x00'), (3, b'\x00' * 4), (4, b'\x00')]
    head, body = b'', b''
    for kind, value in options:
        head += struct.pack('>BHH', kind, 5 * len(options) + 1 + len(body), len(value))
        body += value
    return head + b'\xff' + body


def login_reply():
    return (token(0xE3, b'\x01' + bvarchar('KSIntegracao') + bvarchar('master'))
            + token(0xE3, b'\x07\x05' + COLLATION + b'\x00')
            + token(0xE3, b'\x04' + bvarchar(str(PACKET)) + bvarchar(str(PACKET)))
            + token(0xAD, b'\x01' + bytes([0x74, 0, 0, 4]) + bvarchar('Microsoft SQL Server') + bytes([15, 0, 7, 208]))
            + done(DONE, 0))


def rpc(data):
    r = Reader(data, struct.unpack('<I', data[:4])[0])
    n = r.unpack('<H')
    proc = r.unpack('<H') if n == 0xFFFF else r.take(2 * n).decode('utf-16-le')
    r.take(2)
    values = []
    while r.pos < len(data):
        name = r.take(2 * r.unpack('<B')).decode('utf-16-le')
        r.take(1)
        values.append((name, r.value()))
    if proc not in (10, 'sp_executesql'):
        return error('procedimento nao suportado: %s' % proc) + done(DONEPROC, DONE_ERROR)
    return execute(values[0][1], dict(values[2:]), True)


class Handler(socketserver.BaseRequestHandler):
    xact = False

    def recv(self, n):
        buf = b''
        while len(buf) < n:
            part = self.request.recv(n - len(buf))
            if not part:
                raise ConnectionError
            buf += part
        return buf

    def message(self):
        data = b''
        while True:
            kind, status, length = struct.unpack('>BBH4x', self.recv(8))
            data += self.recv(length - 8)
            if status & 1:
                return kind, data

    def send(self, payload):
        size = PACKET - 8
        chunks = [payload[i:i + size] for i in range(0, len(payload), size)] or [b'']
        for i, chunk in enumerate(chunks):
            last = i == len(chunks) - 1
            self.request.sendall(struct.pack('>BBHHBB', 4, 1 if last else 0, len(chunk) + 8, 0, (i + 1) % 256, 0) + chunk)

    def handle(self):
        try:
            while True:
                kind, data = self.message()
                if kind == 0x12:
                    self.send(prelogin_reply())
                elif kind == 0x10:
                    self.send(login_reply())
                elif kind == 0x01:
                    self.send(execute(data[struct.unpack('<I', data[:4])[0]:].decode('utf-16-le'), {}, False))
                elif kind == 0x03:
                    self.send(rpc(data))
                elif kind == 0x06:
                    self.send(done(DONE, 0x20))
                elif kind == 0x0E:
                    self.send(self.transaction(struct.unpack_from('<H', data, struct.unpack('<I', data[:4])[0])[0]))
                else:
                    self.send(error('pacote TDS nao suportado: 0x%02X' % kind) + done(DONE, DONE_ERROR))
        except ConnectionError:
            pass
        finally:
            if self.xact:
                self.transaction(8)

    def transaction(self, request):
        """TM_BEGIN_XACT (5), TM_COMMIT_XACT (7) or TM_ROLLBACK_XACT (8): the ENVCHANGE that tells it."""
        descriptor = struct.pack('<Q', id(self))
        if request == 5 and not self.xact:
            lock.acquire()
            db.execute('BEGIN')
            self.xact = True
            return token(0xE3, b'\x08\x08' + descriptor + b'\x00') + done(DONE, 0)
        if request in (7, 8) and self.xact:
            db.execute('COMMIT' if request == 7 else 'ROLLBACK')
            self.xact = False
            lock.release()
            return token(0xE3, bytes([request + 2, 0, 8]) + descriptor) + done(DONE, 0)
        return error('pedido de transacao nao suportado: %d' % request) + done(DONE, DONE_ERROR)


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument('--port', type=int, default=int(os.environ.get('SQLSERVER_PORT', 14330)))
    args = parser.parse_args()
    for script in (SCHEMA, SEED):
        with open(script, encoding='utf-8') as f:
            for st in statements(f.read()):
                db.execute(st)
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    socketserver.ThreadingTCPServer.daemon_threads = True
    with socketserver.ThreadingTCPServer(('127.0.0.1', args.port), Handler) as server:
        print('SQL Server stand-in on 127.0.0.1:%d' % args.port, flush=True)
        server.serve_forever()


if __name__ == '__main__':
    main()
