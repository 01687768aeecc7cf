#!/usr/bin/env python3
"""Stand-in for SQL Server: answers System.Data.SqlClient's TDS messages on 127.0.0.1:1433,
one thread a connection, and runs each statement with its parameters in a SQLite file.
Start: python3 stubs/sqlserver.py DATABASE_FILE SCHEMA_FILE (the schema runs into a new file)."""
import os
import socketserver
import sqlite3
import struct
import sys

COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])


def text(value):
    return value.encode('utf-16-le')


def done(status, count):
    return struct.pack('<BHHQ', 0xFD, status, 0, count)


def prelogin():
    options = [(0, bytes([16, 0, 0, 0, 0, 0])), (1, b'\x02'), (2, b'\x00'), (3, b''), (4, b'\x00')]
    head, data = b'', b''
    for token, value in options:
        head += struct.pack('>BHH', token, 5 * len(options) + 1 + len(data), len(value))
        data += value
    return head + b'\xff' + data


def login():
    collation = struct.pack('<BHBB', 0xE3, 8, 7, 5) + COLLATION + b'\x00'
    name = text('sqlserver.py')
    ack = b'\x01\x74\x00\x00\x04' + bytes([len(name) // 2]) + name + bytes([16, 0, 0, 0])
    return collation + struct.pack('<BH', 0xAD, len(ack)) + ack + done(0, 0)


def parameters(message):
    # ALL_HEADERS, 0xFFFF, proc id 10 (sp_executesql), option flags
    position = struct.unpack_from('<I', message)[0] + 6
    values = []
    while position < len(message):
        length = 2 * message[position]
        name = message[position + 1:position + 1 + length].decode('utf-16-le')
        # name, status, type 0xE7, maximum length, collation
        position += 1 + length + 1 + 1 + 2 + 5
        size = struct.unpack_from('<H', message, position)[0]
        position += 2
        if size == 0xFFFF:
            values.append((name[1:], None))
        else:
            values.append((name[1:], message[position:position + size].decode('utf-16-le')))
            position += size
    return values[0][1], dict(values[2:])


def run(database, statement, values):
    cursor = database.execute(statement, values)
    if cursor.description is None:
        return done(0x10, cursor.rowcount)
    rows = cursor.fetchall()
    reply = struct.pack('<BH', 0x81, len(cursor.description))
    for column in cursor.description:
        name = text(column[0])
        reply += struct.pack('<IHBH', 0, 1, 0xE7, 8000) + COLLATION + bytes([len(name) // 2]) + name
    for row in rows:
        reply += b'\xd1'
        for value in row:
            if value is None:
                reply += b'\xff\xff'
            else:
                encoded = text(str(value))
                reply += struct.pack('<H', len(encoded)) + encoded
    return reply + done(0x10, len(rows))


class Connection(socketserver.BaseRequestHandler):
    def read(self, size):
        data = b''
        while len(data) < size:
            chunk = self.request.recv(size - len(data))
            if not chunk:
                raise EOFError
            data += chunk
        return data

    def receive(self):
        message = b''
        while True:
            kind, status, length = struct.unpack('>BBH', self.read(8)[:4])
            message += self.read(length - 8)
            if status & 0x01:
                return kind, message

    def send(self, payload):
        parts = [payload[start:start + 4088] for start in range(0, len(payload), 4088)]
        for index, part in enumerate(parts):
            last = 1 if index == len(parts) - 1 else 0
            self.request.sendall(struct.pack('>BBHHBB', 4, last, len(part) + 8, 0, (index + 1) % 256, 0) + part)

    def handle(self):
        database = sqlite3.connect(sys.argv[1], isolation_level=None)
        try:
            while True:
                kind, message = self.receive()
                if kind == 0x12:
                    self.send(prelogin())
                elif kind == 0x10:
                    self.send(login())
                elif kind == 0x03:
                    self.send(run(database, *parameters(message)))
        except EOFError:
            pass
        finally:
            database.close()


if __name__ == '__main__':
    if not os.path.exists(sys.argv[1]):
        with open(sys.argv[2]) as schema:
            sqlite3.connect(sys.argv[1]).executescript(schema.read())
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    with socketserver.ThreadingTCPServer(('127.0.0.1', 1433), Connection) as server:
        server.serve_forever()
