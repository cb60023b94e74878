#!/usr/bin/env python3
"""Stand-in for SQL Server, for running and testing the MSQL service where no SQL Server can be had.

It speaks enough TDS over TCP for Mono's System.Data.SqlClient (clear text, no MARS) and runs the
SQL on sqlite3, one sqlite file per database in the data folder. Beyond plain sqlite it knows only
what the project's SQL needs: CREATE DATABASE, the catalog views sys.databases and sys.schemas
(also as three-part names such as master.sys.databases), SCOPE_IDENTITY(), N'...' literals and
IDENTITY(1,1) columns.

    python3 sqlserver.py PORT DATA_FOLDER LOGIN PASSWORD
"""
import datetime
import os
import re
import socketserver
import sqlite3
import struct
import sys

SYSTEM_DATABASES = ['master', 'model', 'msdb', 'tempdb']
COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])  # Latin1_General_CI_AS
PACKET_SIZE = 4096
DONE_MORE, DONE_ERROR, DONE_COUNT = 0x01, 0x02, 0x10

sqlite3.register_converter('BIT', lambda b: bool(int(b)))


def b_varchar(text):
    data = text.encode('utf-16-le')
    return bytes([len(text)]) + data


def us_varchar(text):
    return struct.pack('<H', len(text)) + text.encode('utf-16-le')


def token(kind, body):
    return bytes([kind]) + struct.pack('<H', len(body)) + body


def done(kind, status, count=0, cur_cmd=0):
    return struct.pack('<BHHQ', kind, status, cur_cmd, count)


def error(number, message, state=1, severity=16):
    body = struct.pack('<iBB', number, state, severity) + us_varchar(message) + b_varchar('sqlserver') + b_varchar('') + struct.pack('<i', 1)
    return token(0xAA, body)


class SqlError(Exception):
    def __init__(self, number, message):
        super().__init__(message)
        self.number = number


class Reader:
    def __init__(self, data, pos=0):
        self.data, self.pos = data, pos

    def take(self, n):
        chunk = self.data[self.pos:self.pos + n]
        self.pos += n
        return chunk

    def unpack(self, fmt):
        return struct.unpack(fmt, self.take(struct.calcsize(fmt)))[0]

    def b_varchar(self):
        return self.take(self.unpack('<B') * 2).decode('utf-16-le')

    def plp(self):
        total = self.unpack('<Q')
        if total == 0xFFFFFFFFFFFFFFFF:
            return None
        chunks = []
        while True:
            size = self.unpack('<I')
            if size == 0:
                return b''.join(chunks)
            chunks.append(self.take(size))

    def value(self):
        """One RPC parameter value, by its TYPE_INFO."""
        kind = self.unpack('<B')
        if kind in (0x26, 0x6D, 0x68, 0x6F):  # INTN, FLTN, BITN, DATETIMN
            self.take(1)
            size = self.unpack('<B')
            raw = self.take(size)
            if size == 0:
                return None
            if kind == 0x26:
                return int.from_bytes(raw, 'little', signed=True)
            if kind == 0x6D:
                return struct.unpack('<d' if size == 8 else '<f', raw)[0]
            if kind == 0x68:
                return raw[0] != 0
            if size == 8:
                days, ticks = struct.unpack('<iI', raw)
                moment = datetime.datetime(1900, 1, 1) + datetime.timedelta(days=days, milliseconds=round(ticks * 10 / 3))
            else:
                days, minutes = struct.unpack('<HH', raw)
                moment = datetime.datetime(1900, 1, 1) + datetime.timedelta(days=days, minutes=minutes)
            return str(moment)
        if kind in (0xE7, 0xEF, 0xA7, 0xAF):  # NVARCHAR, NCHAR, VARCHAR, CHAR
            max_size = self.unpack('<H')
            self.take(5)
            if max_size == 0xFFFF:
                raw = self.plp()
            else:
                size = self.unpack('<H')
                raw = None if size == 0xFFFF else self.take(size)
            return None if raw is None else raw.decode('utf-16-le' if kind in (0xE7, 0xEF) else 'cp1252')
        if kind in (0x6A, 0x6C):  # DECIMALN, NUMERICN
            self.take(2)
            scale = self.unpack('<B')
            size = self.unpack('<B')
            if size == 0:
                return None
            sign = self.unpack('<B')
            magnitude = int.from_bytes(self.take(size - 1), 'little') * (1 if sign else -1)
            return magnitude / 10 ** scale if scale else magnitude
        raise SqlError(206, 'Parameter type 0x%02X is not supported here.' % kind)


def column_kind(values):
    first = next((v for v in values if v is not None), None)
    for kind in (bool, int, float):
        if isinstance(first, kind) and all(v is None or type(v) is kind for v in values):
            return kind
    return str


def result_set(description, rows):
    """COLMETADATA and ROW tokens for one result."""
    kinds = [column_kind([row[i] for row in rows]) for i in range(len(description))]
    out = bytearray(struct.pack('<BH', 0x81, len(description)))
    for (name, *_), kind in zip(description, kinds):
        out += struct.pack('<IH', 0, 0x0001)
        if kind is bool:
            out += bytes([0x68, 1])
        elif kind is int:
            out += bytes([0x26, 8])
        elif kind is float:
            out += bytes([0x6D, 8])
        else:
            out += bytes([0xE7]) + struct.pack('<H', 0xFFFF) + COLLATION
        out += b_varchar(name)
    for row in rows:
        out.append(0xD1)
        for value, kind in zip(row, kinds):
            if value is None:
                out += b'\x00' if kind is not str else struct.pack('<Q', 0xFFFFFFFFFFFFFFFF)
            elif kind is bool:
                out += bytes([1, 1 if value else 0])
            elif kind is int:
                out += b'\x08' + struct.pack('<q', value)
            elif kind is float:
                out += b'\x08' + struct.pack('<d', value)
            else:
                data = (value.hex() if isinstance(value, bytes) else str(value)).encode('utf-16-le')
                out += struct.pack('<Q', len(data)) + (struct.pack('<I', len(data)) + data if data else b'') + struct.pack('<I', 0)
    return bytes(out)


def split_statements(sql):
    statements, start = [], 0
    for match in re.finditer(';', sql):
        if sqlite3.complete_statement(sql[start:match.end()]):
            statements.append(sql[start:match.end()])
            start = match.end()
    statements.append(sql[start:])
    return [s for s in statements if s.strip(' \t\r\n;')]


class Session:
    def __init__(self, server, database):
        self.server, self.database = server, database
        self.db = sqlite3.connect(server.database_file(database), isolation_level=None, timeout=30,
                                  detect_types=sqlite3.PARSE_DECLTYPES, check_same_thread=False)

    def translate(self, sql):
        create = re.match(r'\s*CREATE\s+DATABASE\s+\[?(\w+)\]?\s*;?\s*$', sql, re.I)
        if create:
            sqlite3.connect(self.server.database_file(create.group(1))).close()
            return None
        sql = re.sub(r"(?<![\w'])N'", "'", sql)
        sql = re.sub(r'\bSCOPE_IDENTITY\s*\(\s*\)', 'last_insert_rowid()', sql, flags=re.I)
        sql = re.sub(r'\b(?:BIG)?INT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)(\s+NOT\s+NULL)?(\s+PRIMARY\s+KEY)?',
                     'INTEGER PRIMARY KEY AUTOINCREMENT', sql, flags=re.I)
        views = set(m.lower() for m in re.findall(r'\bsys\.(databases|schemas)\b', sql, re.I))
        sql = re.sub(r'\b(?:\w+\.)?sys\.(databases|schemas)\b', lambda m: 'temp.sys_' + m.group(1).lower(), sql, flags=re.I)
        if 'databases' in views:
            names = SYSTEM_DATABASES + self.server.user_databases()
            self.db.execute('CREATE TEMP TABLE IF NOT EXISTS sys_databases (name NVARCHAR, database_id INT, is_distributor BIT)')
            self.db.execute('DELETE FROM temp.sys_databases')
            self.db.executemany('INSERT INTO temp.sys_databases VALUES (?, ?, 0)', [(n, i + 1) for i, n in enumerate(names)])
        if 'schemas' in views:
            self.db.execute('CREATE TEMP TABLE IF NOT EXISTS sys_schemas (name NVARCHAR, schema_id INT, principal_id INT)')
            self.db.execute('DELETE FROM temp.sys_schemas')
            self.db.executemany('INSERT INTO temp.sys_schemas VALUES (?, ?, 1)', [('dbo', 1), ('guest', 2), ('INFORMATION_SCHEMA', 3), ('sys', 4)])
        return sql

    def run(self, sql, parameters, done_kind):
        """Runs each statement; the reply holds a result or a count per statement."""
        out = bytearray()
        statements = split_statements(sql)
        for index, statement in enumerate(statements):
            more = DONE_MORE if index < len(statements) - 1 or done_kind != 0xFD else 0
            try:
                translated = self.translate(statement)
                if translated is None:
                    out += done(done_kind, more)
                    continue
                cursor = self.db.execute(translated, parameters)
                if cursor.description:
                    rows = cursor.fetchall()
                    out += result_set(cursor.description, rows) + done(done_kind, more | DONE_COUNT, len(rows), 0xC1)
                elif cursor.rowcount >= 0:
                    out += done(done_kind, more | DONE_COUNT, cursor.rowcount)
                else:
                    out += done(done_kind, more)
            except (sqlite3.Error, SqlError) as e:
                out += error(getattr(e, 'number', 50000), str(e)) + done(done_kind, DONE_ERROR)
                return bytes(out)
        return bytes(out) or done(done_kind, 0)

    def batch(self, payload):
        reader = Reader(payload)
        reader.take(reader.unpack('<I') - 4)
        return self.run(reader.take(len(payload)).decode('utf-16-le'), {}, 0xFD)

    def rpc(self, payload):
        reader = Reader(payload)
        reader.take(reader.unpack('<I') - 4)
        if reader.unpack('<H') != 0xFFFF or reader.unpack('<H') != 10:
            return error(2812, 'Only sp_executesql is supported here.') + done(0xFD, DONE_ERROR)
        reader.take(2)
        values = []
        try:
            while reader.pos < len(payload):
                name = reader.b_varchar()
                reader.take(1)
                values.append((name, reader.value()))
        except SqlError as e:
            return error(e.number, str(e)) + done(0xFD, DONE_ERROR)
        parameters = {name.lstrip('@'): value for name, value in values[2:]}
        return self.run(values[0][1], parameters, 0xFF) + b'\x79' + struct.pack('<i', 0) + done(0xFE, 0)


class Connection(socketserver.BaseRequestHandler):
    def receive(self):
        kind, payload = None, bytearray()
        while True:
            header = self.read(8)
            if header is None:
                return None, None
            kind, status, length = header[0], header[1], struct.unpack('>H', header[2:4])[0]
            payload += self.read(length - 8) or b''
            if status & 0x01:
                return kind, bytes(payload)

    def read(self, n):
        data = bytearray()
        while len(data) < n:
            chunk = self.request.recv(n - len(data))
            if not chunk:
                return None
            data += chunk
        return bytes(data)

    def send(self, payload):
        size = PACKET_SIZE - 8
        chunks = [payload[i:i + size] for i in range(0, len(payload), size)] or [b'']
        for number, chunk in enumerate(chunks):
            last = number == len(chunks) - 1
            self.request.sendall(struct.pack('>BBHHBB', 0x04, 1 if last else 0, len(chunk) + 8, 0, (number + 1) % 256, 0) + chunk)

    def prelogin_reply(self):
        options = [(0x00, bytes([15, 0, 0x07, 0xD0, 0, 0])), (0x01, b'\x02'), (0x02, b'\x00'), (0x03, b'\x00' * 4), (0x04, b'\x00')]
        offset, heads, data = len(options) * 5 + 1, b'', b''
        for kind, value in options:
            heads += struct.pack('>BHH', kind, offset + len(data), len(value))
            data += value
        return heads + b'\xFF' + data

    def login(self, payload):
        def field(at):
            offset, length = struct.unpack('<HH', payload[at:at + 4])
            return payload[offset:offset + length * 2]
        user = field(40).decode('utf-16-le')
        password = bytes(((b ^ 0xA5) & 0x0F) << 4 | (b ^ 0xA5) >> 4 for b in field(44)).decode('utf-16-le')
        database = field(68).decode('utf-16-le') or 'master'
        if (user, password) != (self.server.login, self.server.password):
            return None, error(18456, "Login failed for user '%s'." % user, severity=14) + done(0xFD, DONE_ERROR)
        if database.lower() not in SYSTEM_DATABASES and not os.path.exists(self.server.database_file(database)):
            return None, error(4060, 'Cannot open database "%s" requested by the login. The login failed.' % database, severity=11) + done(0xFD, DONE_ERROR)
        reply = token(0xE3, b'\x01' + b_varchar(database) + b_varchar('master'))
        reply += token(0xE3, b'\x07' + bytes([len(COLLATION)]) + COLLATION + b'\x00')
        reply += token(0xAD, b'\x01' + bytes([0x74, 0, 0, 4]) + b_varchar('sqlserver stand-in') + bytes([15, 0, 0, 0]))
        reply += token(0xE3, b'\x04' + b_varchar(str(PACKET_SIZE)) + b_varchar(str(PACKET_SIZE)))
        return Session(self.server, database), reply + done(0xFD, 0)

    def handle(self):
        session = None
        while True:
            kind, payload = self.receive()
            if kind is None:
                return
            if kind == 0x12:
                self.send(self.prelogin_reply())
            elif kind == 0x10:
                session, reply = self.login(payload)
                self.send(reply)
                if session is None:
                    return
            elif kind == 0x01 and session:
                self.send(session.batch(payload))
            elif kind == 0x03 and session:
                self.send(session.rpc(payload))
            elif kind == 0x06:
                self.send(done(0xFD, 0x20))
            else:
                self.send(error(50000, 'Request type %d is not supported here.' % kind) + done(0xFD, DONE_ERROR))


class Server(socketserver.ThreadingTCPServer):
    daemon_threads = True
    allow_reuse_address = True

    def __init__(self, port, folder, login, password):
        super().__init__(('127.0.0.1', port), Connection)
        self.folder, self.login, self.password = folder, login, password

    def database_file(self, name):
        """The file of a database, whose name is matched without regard to letter case."""
        found = [f for f in os.listdir(self.folder) if f.lower() == name.lower() + '.db']
        return os.path.join(self.folder, found[0] if found else name + '.db')

    def user_databases(self):
        names = sorted(f[:-3] for f in os.listdir(self.folder) if f.endswith('.db'))
        return [n for n in names if n.lower() not in SYSTEM_DATABASES]


if __name__ == '__main__':
    port, folder, login, password = int(sys.argv[1]), sys.argv[2], sys.argv[3], sys.argv[4]
    os.makedirs(folder, exist_ok=True)
    with Server(port, folder, login, password) as server:
        print('listening on port %d' % port, flush=True)
        server.serve_forever()
