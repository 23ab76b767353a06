#!/usr/bin/env python3
"""Stand-in for SQL Server (which cannot be had here): a small TDS 7.4 server on 127.0.0.1 that hands every
statement to SQLite, speaking only as much of the protocol as the program's calls through SqlClient need:
PRELOGIN without encryption, LOGIN7 with one SQL Server login, SQL batches, sp_executesql RPCs and the
transaction-manager requests. At each start a fresh database file is loaded from wem.sql beside this file.

    python3 tds_server.py --port 14330 --user wem --password secret --database WEM --file wem.db
"""
import argparse
import itertools
import os
import re
import socketserver
import sqlite3
import struct

COLLATION = bytes.fromhex("0904d00034")  # SQL_Latin1_General_CP1_CI_AS
REWRITES = [(re.compile(r"SCOPE_IDENTITY\s*\(\s*\)", re.I), "last_insert_rowid()"),
            (re.compile(r"GETDATE\s*\(\s*\)", re.I), "CURRENT_TIMESTAMP")]
transaction_ids = itertools.count(1)


class SqlError(Exception):
    def __init__(self, number, message):
        super().__init__(message)
        self.number = number


def b_varchar(text):
    return bytes([len(text)]) + text.encode("utf-16-le")


def b_varbyte(data):
    return bytes([len(data)]) + data


def b_ushort(data):
    return struct.pack("<H", len(data)) + data


def token(kind, body):
    return bytes([kind]) + struct.pack("<H", len(body)) + body


def envchange(kind, new, old):
    return token(0xE3, bytes([kind]) + new + old)


def done(status=0, count=None):
    return b"\xFD" + struct.pack("<HHQ", status | (0x10 if count is not None else 0), 0, count or 0)


def error(number, message, severity=16):
    body = (struct.pack("<iBB", number, 1, severity) + struct.pack("<H", len(message)) + message.encode("utf-16-le")
            + b_varchar("WEMSTUB") + b_varchar("") + struct.pack("<i", 1))
    return token(0xAA, body)


def result_set(cursor):
    """COLMETADATA and ROW tokens: whole-number columns as bigint, everything else as nvarchar."""
    rows = cursor.fetchall()
    numeric = [all(row[i] is None or isinstance(row[i], int) for row in rows) and any(row[i] is not None for row in rows)
               for i in range(len(cursor.description))]
    out = b"\x81" + struct.pack("<H", len(numeric))
    for is_int, column in zip(numeric, cursor.description):
        type_info = b"\x26\x08" if is_int else b"\xE7" + struct.pack("<H", 8000) + COLLATION
        out += struct.pack("<IH", 0, 1) + type_info + b_varchar(column[0])
    for row in rows:
        out += b"\xD1"
        for is_int, value in zip(numeric, row):
            if is_int:
                out += b"\x00" if value is None else b"\x08" + struct.pack("<q", value)
            else:
                out += b"\xFF\xFF" if value is None else b_ushort(str(value).encode("utf-16-le"))
    return out, len(rows)


def split_statements(sql):
    for pattern, replacement in REWRITES:
        sql = pattern.sub(replacement, sql)
    statements, current = [], ""
    for part in sql.split(";"):
        current += part + ";"
        if sqlite3.complete_statement(current):
            statements.append(current)
            current = ""
    return [s for s in statements + [current] if s.strip(" ;\r\n\t")]


def read_param(data, pos):
    """One RPC parameter: (name, value, next position). Types: intn, bitn, nvarchar (also max) and nulls."""
    length = data[pos]
    name = data[pos + 1:pos + 1 + 2 * length].decode("utf-16-le")
    pos += 2 + 2 * length  # name, status flags
    kind = data[pos]
    pos += 1
    if kind in (0x26, 0x68):  # INTN, BITN
        size = data[pos + 1]
        raw = data[pos + 2:pos + 2 + size]
        value = int.from_bytes(raw, "little", signed=kind == 0x26) if size else None
        return name, value, pos + 2 + size
    if kind != 0xE7:
        raise SqlError(8016, "Parameter %s: type 0x%02X is not supported by the stand-in." % (name, kind))
    max_length = struct.unpack_from("<H", data, pos)[0]
    pos += 7  # max length, collation
    if max_length != 0xFFFF:
        size = struct.unpack_from("<H", data, pos)[0]
        if size == 0xFFFF:
            return name, None, pos + 2
        return name, data[pos + 2:pos + 2 + size].decode("utf-16-le"), pos + 2 + size
    total = struct.unpack_from("<Q", data, pos)[0]
    pos += 8
    if total == 0xFFFFFFFFFFFFFFFF:
        return name, None, pos
    raw = b""
    while True:
        chunk = struct.unpack_from("<I", data, pos)[0]
        raw += data[pos + 4:pos + 4 + chunk]
        pos += 4 + chunk
        if chunk == 0:
            return name, raw.decode("utf-16-le"), pos


class Handler(socketserver.BaseRequestHandler):
    def handle(self):
        self.packet_size = 4096
        self.db = None
        self.transaction = b""
        try:
            while True:
                kind, data = self.receive()
                if kind is None:
                    return
                if kind == 0x12:
                    self.send(self.prelogin())
                elif kind == 0x10:
                    reply, ok = self.login(data)
                    self.send(reply)
                    if not ok:
                        return
                elif kind in (0x01, 0x03, 0x0E):
                    body = data[struct.unpack_from("<I", data)[0]:]  # skips ALL_HEADERS
                    self.send({0x01: self.batch, 0x03: self.rpc, 0x0E: self.transaction_request}[kind](body))
        except (ConnectionError, OSError):
            pass
        finally:
            if self.db is not None:
                self.db.close()

    def receive(self):
        kind, message = None, b""
        while True:
            header = self.read(8)
            if header is None:
                return None, None
            kind, status, length = header[0], header[1], struct.unpack(">H", header[2:4])[0]
            message += self.read(length - 8) or b""
            if status & 0x01:
                return kind, message

    def read(self, count):
        data = b""
        while len(data) < count:
            chunk = self.request.recv(count - len(data))
            if not chunk:
                return None
            data += chunk
        return data

    def send(self, payload):
        size = self.packet_size - 8
        chunks = [payload[i:i + size] for i in range(0, len(payload), size)] or [b""]
        for number, chunk in enumerate(chunks, 1):
            last = number == len(chunks)
            self.request.sendall(struct.pack(">BBHHBB", 0x04, 1 if last else 0, len(chunk) + 8, 0, number % 256, 0) + chunk)

    def prelogin(self):
        # VERSION, ENCRYPTION (2: not supported), INSTOPT, THREADID, MARS
        options = [(0, bytes([15, 0, 0x07, 0xD0, 0, 0])), (1, b"\x02"), (2, b"\x00"), (3, b""), (4, b"\x00")]
        offset, head, body = len(options) * 5 + 1, b"", b""
        for option, value in options:
            head += struct.pack(">BHH", option, offset + len(body), len(value))
            body += value
        return head + b"\xFF" + body

    def login(self, data):
        def field(offset):
            start, chars = struct.unpack_from("<HH", data, offset)
            return data[start:start + 2 * chars]
        user = field(40).decode("utf-16-le")
        password = bytes((((b ^ 0xA5) & 0x0F) << 4) | ((b ^ 0xA5) >> 4) for b in field(44)).decode("utf-16-le")
        if user != ARGS.user or password != ARGS.password:
            return error(18456, "Login failed for user '%s'." % user, 14) + done(0x02), False
        self.packet_size = max(512, min(struct.unpack_from("<I", data, 8)[0] or 4096, 32767))
        self.db = sqlite3.connect(ARGS.file, timeout=15, isolation_level=None, check_same_thread=False)
        login_ack = b"\x01" + bytes([0x74, 0, 0, 0x04]) + b_varchar("WEM SQL stand-in") + bytes([15, 0, 0x07, 0xD0])
        return (token(0xAD, login_ack)
                + envchange(1, b_varchar(ARGS.database), b_varchar("master"))
                + envchange(7, b_varbyte(COLLATION), b_varbyte(b""))
                + envchange(4, b_varchar(str(self.packet_size)), b_varchar("4096"))
                + done()), True

    def batch(self, body):
        return self.execute(body.decode("utf-16-le"), {})

    def rpc(self, body):
        pos = 2
        if struct.unpack_from("<H", body)[0] == 0xFFFF:
            if struct.unpack_from("<H", body, 2)[0] != 10:
                return error(2812, "Only sp_executesql is supported by the stand-in.") + done(0x02)
            pos = 4
        else:
            length = struct.unpack_from("<H", body)[0]
            if body[2:2 + 2 * length].decode("utf-16-le").lower() != "sp_executesql":
                return error(2812, "Only sp_executesql is supported by the stand-in.") + done(0x02)
            pos = 2 + 2 * length
        pos += 2  # option flags
        values = []
        try:
            while pos < len(body):
                name, value, pos = read_param(body, pos)
                values.append((name, value))
        except SqlError as ex:
            return error(ex.number, str(ex)) + done(0x02)
        return self.execute(values[0][1], {name.lstrip("@"): value for name, value in values[2:]})

    def execute(self, sql, params):
        out, statements = b"", split_statements(sql)
        for index, statement in enumerate(statements):
            more = 0x01 if index < len(statements) - 1 else 0
            try:
                cursor = self.db.execute(statement, params)
            except sqlite3.Error as ex:
                return out + error(50000, str(ex)) + done(0x02)
            if cursor.description:
                rows, count = result_set(cursor)
                out += rows + done(more, count)
            else:
                out += done(more, max(cursor.rowcount, 0))
        return out or done()

    def transaction_request(self, body):
        request = struct.unpack_from("<H", body)[0]
        try:
            if request == 5:  # TM_BEGIN_XACT
                self.db.execute("BEGIN")
                self.transaction = struct.pack("<Q", next(transaction_ids))
                return envchange(8, b_varbyte(self.transaction), b_varbyte(b"")) + done()
            if request in (7, 8):  # TM_COMMIT_XACT, TM_ROLLBACK_XACT
                if self.db.in_transaction:
                    self.db.execute("COMMIT" if request == 7 else "ROLLBACK")
                old, self.transaction = self.transaction, b""
                return envchange(request + 2, b_varbyte(b""), b_varbyte(old)) + done()
        except sqlite3.Error as ex:
            return error(50000, str(ex)) + done(0x02)
        return error(50000, "Transaction request %d is not supported by the stand-in." % request) + done(0x02)


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


if __name__ == "__main__":
    parser = argparse.ArgumentParser(description="SQL Server stand-in on SQLite")
    for option in ("port", "user", "password", "database", "file"):
        parser.add_argument("--" + option, required=True)
    ARGS = parser.parse_args()
    if os.path.exists(ARGS.file):
        os.remove(ARGS.file)
    with sqlite3.connect(ARGS.file) as setup:
        setup.execute("PRAGMA journal_mode=WAL")
        with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "wem.sql")) as schema:
            setup.executescript(schema.read())
    with Server(("127.0.0.1", int(ARGS.port)), Handler) as server:
        server.serve_forever()
