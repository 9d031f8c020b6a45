#!/usr/bin/env python3
"""Stand-in for the station's SQL Server: speaks TDS 7.4 (no encryption) on --port and keeps each
catalog (database) in its own SQLite file under --data. The catalogs and tables are created from the
schema file the code ships (src/Database/Station.sql), then filled from --seed.

It executes what the station sends: plain SELECTs (SQL batch or sp_executesql with parameters),
MAX(...), the last-update query on sys.dm_db_index_usage_stats (answered from its own record of the
last write to each table) and the T-SQL batch of Insert_new_test (TRY/CATCH, one transaction,
DECLARE (with initial values), SET @v = @@IDENTITY, INSERTs, SET @v = ERROR_MESSAGE() or a number
in the CATCH, and the final SELECT of @variables, @@TRANCOUNT and ERROR_MESSAGE(), which is NULL
outside a CATCH). A text longer than its nvarchar(n) column fails the INSERT, as SQL Server's
"would be truncated" error does. Any login is accepted.
"""
import argparse, datetime, os, re, socketserver, sqlite3, struct, sys, threading

ROOT = os.path.dirname(os.path.dirname(os.path.dirname(os.path.abspath(__file__))))
PRELOGIN, LOGIN7, SQL_BATCH, RPC, ATTENTION, REPLY = 0x12, 0x10, 0x01, 0x03, 0x06, 0x04
COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])
SP_EXECUTESQL = 10
lock = threading.Lock()


# ---------------------------------------------------------------- catalogs (SQLite)

def sqlite_type(sql_type):
    sql_type = sql_type.strip()
    if "IDENTITY" in sql_type.upper():
        return "INTEGER PRIMARY KEY AUTOINCREMENT"
    return re.sub(r"\(.*", "", sql_type).upper()


def create_catalogs(data_dir, schema_path, seed_path):
    """Creates one SQLite file per catalog from the schema, then runs the seed."""
    os.makedirs(data_dir, exist_ok=True)
    for name in os.listdir(data_dir):
        if name.endswith(".db"):
            os.remove(os.path.join(data_dir, name))
    catalog = None
    for statement in re.split(r"^GO\s*$", open(schema_path).read(), flags=re.M):
        statement = re.sub(r"--[^\n]*", "", statement).strip()
        if not statement:
            continue
        for part in [p.strip() for p in statement.split(";") if p.strip()]:
            m = re.match(r"(CREATE DATABASE|USE)\s+(\w+)", part, re.I)
            if m:
                catalog = m.group(2)
                connect(data_dir, catalog).close()
                continue
            m = re.match(r"CREATE TABLE\s+(\[[^\]]+\]|\w+)\s*\((.*)\)\s*$", part, re.S | re.I)
            columns = []
            for column in re.findall(r"(\[[^\]]+\])\s+([^,\n]+)", m.group(2)):
                length = re.match(r"nvarchar\((\d+)\)", column[1].strip(), re.I)
                check = " CHECK (length(%s) <= %s)" % (column[0], length.group(1)) if length else ""
                columns.append(column[0] + " " + sqlite_type(column[1]) + check)
            db = connect(data_dir, catalog)
            db.execute("CREATE TABLE %s (%s)" % (m.group(1), ", ".join(columns)))
            touch(db, m.group(1))
            db.commit()
            db.close()
    if seed_path:
        for block in re.split(r"^USE\s+", open(seed_path).read(), flags=re.M)[1:]:
            catalog, _, statements = block.partition("\n")
            db = connect(data_dir, catalog.strip().rstrip(";"))
            db.executescript(statements)
            for (table,) in db.execute("SELECT name FROM sqlite_master WHERE type='table' AND name NOT LIKE '\\_%' ESCAPE '\\' AND name NOT LIKE 'sqlite%'"):
                touch(db, "[" + table + "]")
            db.commit()
            db.close()


def connect(data_dir, catalog):
    db = sqlite3.connect(os.path.join(data_dir, catalog + ".db"), isolation_level=None, check_same_thread=False)
    db.execute("CREATE TABLE IF NOT EXISTS _last_update (table_name TEXT PRIMARY KEY, time TEXT)")
    return db


def touch(db, table):
    name = table.strip("[]").lower()
    db.execute("INSERT OR REPLACE INTO _last_update VALUES (?, ?)", (name, datetime.datetime.now().isoformat(sep=" ", timespec="milliseconds")))


def declared_types(db):
    """Column name (lower case) -> declared type, per table and over all tables."""
    per_table, every = {}, {}
    for (table,) in db.execute("SELECT name FROM sqlite_master WHERE type='table'"):
        columns = {row[1].lower(): row[2].upper() for row in db.execute("PRAGMA table_info([%s])" % table)}
        per_table[table.lower()] = columns
        every.update(columns)
    return per_table, every


# ---------------------------------------------------------------- T-SQL subset

STATEMENT_START = re.compile(r"\b(INSERT\s+INTO|declare\s+@|set\s+@)", re.I)


def split_outside_quotes(text, pattern):
    """Positions where pattern matches outside '...' literals."""
    positions, in_quote, i = [], False, 0
    while i < len(text):
        if text[i] == "'":
            in_quote = not in_quote
        elif not in_quote:
            m = pattern.match(text, i)
            if m:
                positions.append(i)
                i = m.end()
                continue
        i += 1
    return positions


def substitute_variables(statement, variables):
    out, in_quote, i = [], False, 0
    while i < len(statement):
        c = statement[i]
        if c == "'":
            in_quote = not in_quote
        if not in_quote and c == "@":
            m = re.match(r"@(\w+)", statement[i:])
            value = variables.get(m.group(1).lower())
            out.append("NULL" if value is None else repr(value))
            i += len(m.group(0))
            continue
        out.append(c)
        i += 1
    return "".join(out)


def run_try_batch(db, sql):
    """BEGIN TRY BEGIN TRANSACTION ... COMMIT TRAN END TRY BEGIN CATCH ... END CATCH SELECT ..."""
    m = re.match(r"\s*BEGIN TRY\s+BEGIN TRANSACTION\s+(.*?)COMMIT TRAN\s+END TRY\s+BEGIN CATCH(.*?)END CATCH\s+(SELECT\s+.*?);?\s*$", sql, re.S | re.I)
    body, catch, select = m.group(1), m.group(2), m.group(3)
    variables, identity = {}, None
    starts = split_outside_quotes(body, STATEMENT_START) + [len(body)]
    db.execute("BEGIN")
    try:
        for start, end in zip(starts, starts[1:]):
            statement = body[start:end].strip()
            declare = re.match(r"declare\s+@(\w+)", statement, re.I)
            assign = re.match(r"set\s+@(\w+)\s*=\s*@@IDENTITY", statement, re.I)
            if declare:
                for name, value in re.findall(r"@(\w+)\s+(?:as\s+)?\w+(?:\(\w+\))?(?:\s*=\s*(-?\d+))?", statement, re.I):
                    variables[name.lower()] = int(value) if value else None
            elif assign:
                variables[assign.group(1).lower()] = identity
            else:
                cursor = db.execute(substitute_variables(statement, variables))
                identity = cursor.lastrowid
                touch(db, re.match(r"INSERT\s+INTO\s+(\[[^\]]+\]|\w+)", statement, re.I).group(1))
        db.execute("COMMIT")
    except sqlite3.Error as e:
        db.execute("ROLLBACK")
        for name, value in re.findall(r"set\s+@(\w+)\s*=\s*(ERROR_MESSAGE\(\)|-?\d+)", catch, re.I):
            variables[name.lower()] = str(e) if value.upper() == "ERROR_MESSAGE()" else int(value)
    names, row = [], []
    for item in re.sub(r"^SELECT\s+", "", select, flags=re.I).split(","):
        expression, _, name = re.split(r"\s+As\s+", item.strip(), flags=re.I)[0], None, re.split(r"\s+As\s+", item.strip(), flags=re.I)[-1]
        names.append(name)
        if expression.upper() == "@@TRANCOUNT":
            row.append(0)
        elif expression.upper() == "ERROR_MESSAGE()":
            row.append(None)
        else:
            row.append(variables.get(expression.lstrip("@").lower()))
    return names, [row], {}


def run_query(db, sql, parameters):
    """Returns (column names, rows, declared types by column name)."""
    if re.search(r"\bBEGIN TRY\b", sql, re.I):
        return run_try_batch(db, sql)
    if "dm_db_index_usage_stats" in sql:
        table = list(parameters.values())[0].strip("[]").lower()
        row = db.execute("SELECT time FROM _last_update WHERE table_name = ?", (table,)).fetchone()
        return ["last_user_update"], [[row[0] if row else None]], {"last_user_update": "DATETIME"}
    cursor = db.execute(sql, parameters)
    names = [d[0] for d in cursor.description] if cursor.description else []
    rows = cursor.fetchall()
    per_table, every = declared_types(db)
    m = re.search(r"\bFROM\s+(\[[^\]]+\]|\w+)", sql, re.I)
    table_types = per_table.get(m.group(1).strip("[]").lower(), {}) if m else {}
    types = {}
    for name in names:
        types[name] = table_types.get(name.lower()) or every.get(name.lower())
    if re.match(r"\s*SELECT\s+MAX\(", sql, re.I):
        types = {}
    return names, rows, types


# ---------------------------------------------------------------- TDS encoding

def us_varchar(text):
    data = text.encode("utf-16-le")
    return struct.pack("<H", len(text)) + data


def b_varchar(text):
    return struct.pack("<B", len(text)) + text.encode("utf-16-le")


def column_kind(declared, values):
    declared = (declared or "").upper()
    if declared.startswith("INT"):
        return "int"
    if declared == "BIT":
        return "bit"
    if declared == "TIME":
        return "time"
    if declared == "DATETIME":
        return "datetime"
    if "CHAR" in declared or "TEXT" in declared:
        return "str"
    sample = next((v for v in values if v is not None), None)
    if isinstance(sample, bool) or isinstance(sample, int):
        return "int"
    if isinstance(sample, float):
        return "float"
    return "str"


def colmetadata(names, kinds):
    out = bytearray([0x81]) + struct.pack("<H", len(names))
    for name, kind in zip(names, kinds):
        out += struct.pack("<IH", 0, 0x0009)  # user type, flags: nullable, updatable unknown
        if kind == "int":
            out += bytes([0x26, 4])
        elif kind == "bit":
            out += bytes([0x68, 1])
        elif kind == "float":
            out += bytes([0x6D, 8])
        elif kind == "time":
            out += bytes([0x29, 7])
        elif kind == "datetime":
            out += bytes([0x6F, 8])
        else:
            out += bytes([0xE7]) + struct.pack("<H", 8000) + COLLATION
        out += b_varchar(name)
    return bytes(out)


def encode_value(kind, value):
    if value is None:
        return b"\xff\xff" if kind == "str" else b"\x00"
    if kind == "int":
        return bytes([4]) + struct.pack("<i", int(value))
    if kind == "bit":
        return bytes([1, 1 if str(value).strip().lower() in ("1", "true") else 0])
    if kind == "float":
        return bytes([8]) + struct.pack("<d", float(value))
    if kind == "time":
        h, m, s = str(value).split(":")
        ticks = int(round((int(h) * 3600 + int(m) * 60 + float(s)) * 10 ** 7))
        return bytes([5]) + ticks.to_bytes(5, "little")
    if kind == "datetime":
        moment = datetime.datetime.fromisoformat(str(value))
        days = (moment.date() - datetime.date(1900, 1, 1)).days
        seconds = moment.hour * 3600 + moment.minute * 60 + moment.second + moment.microsecond / 1e6
        return bytes([8]) + struct.pack("<iI", days, int(round(seconds * 300)))
    data = str(value).encode("utf-16-le")
    return struct.pack("<H", len(data)) + data


def done(status=0, count=0):
    return bytes([0xFD]) + struct.pack("<HHQ", status, 0xC1, count)


def error_token(message, number=50000):
    body = struct.pack("<iBB", number, 1, 16) + us_varchar(message) + b_varchar("stand-in") + b_varchar("") + struct.pack("<i", 1)
    return bytes([0xAA]) + struct.pack("<H", len(body)) + body


def result_tokens(names, rows, types):
    if not names:
        return done(0x10, 0)
    kinds = [column_kind(types.get(n), [r[i] for r in rows]) for i, n in enumerate(names)]
    out = bytearray(colmetadata(names, kinds))
    for row in rows:
        out += b"\xd1" + b"".join(encode_value(k, v) for k, v in zip(kinds, row))
    return bytes(out) + done(0x10, len(rows))


def env_change(kind, new, old):
    body = bytes([kind]) + b_varchar(new) + b_varchar(old)
    return bytes([0xE3]) + struct.pack("<H", len(body)) + body


# ---------------------------------------------------------------- connection

class Session(socketserver.BaseRequestHandler):
    def read_message(self):
        data, kind = bytearray(), None
        while True:
            header = self.read_exact(8)
            if header is None:
                return None, None
            kind, status, length = header[0], header[1], struct.unpack(">H", header[2:4])[0]
            data += self.read_exact(length - 8)
            if status & 0x01:
                return kind, bytes(data)

    def read_exact(self, count):
        data = bytearray()
        while len(data) < count:
            chunk = self.request.recv(count - len(data))
            if not chunk:
                return None
            data += chunk
        return bytes(data)

    def send(self, payload):
        size, packet_id = 4096 - 8, 1
        chunks = [payload[i:i + size] for i in range(0, len(payload), size)] or [b""]
        for index, chunk in enumerate(chunks):
            status = 0x01 if index == len(chunks) - 1 else 0x00
            self.request.sendall(struct.pack(">BBHHBB", REPLY, status, len(chunk) + 8, 0, packet_id & 0xFF, 0) + chunk)
            packet_id += 1

    def handle(self):
        self.catalog = "master"
        while True:
            kind, data = self.read_message()
            if kind is None:
                return
            if kind == PRELOGIN:
                self.send(prelogin_reply())
            elif kind == LOGIN7:
                self.login(data)
            elif kind in (SQL_BATCH, RPC):
                self.execute(kind, data)
            elif kind == ATTENTION:
                self.send(done(0x20))

    def login(self, data):
        offset, length = struct.unpack("<HH", data[68:72])
        catalog = data[offset:offset + 2 * length].decode("utf-16-le") or "master"
        self.catalog = catalog
        version = data[4:8][::-1]
        ack_body = bytes([1]) + version + b_varchar("Microsoft SQL Server") + bytes([15, 0, 7, 208])
        payload = env_change(1, catalog, "master") + bytes([0xAD]) + struct.pack("<H", len(ack_body)) + ack_body
        collation = bytes([7, len(COLLATION)]) + COLLATION + b"\x00"
        payload += bytes([0xE3]) + struct.pack("<H", len(collation)) + collation
        payload += env_change(4, "4096", "4096") + done()
        self.send(payload)

    def execute(self, kind, data):
        headers = struct.unpack("<I", data[:4])[0]
        body = data[headers:]
        parameters = {}
        if kind == SQL_BATCH:
            sql = body.decode("utf-16-le")
        else:
            sql, parameters = parse_rpc(body)
        with lock:
            db = connect(self.server.data_dir, self.catalog)
            try:
                names, rows, types = run_query(db, sql, parameters)
                payload = result_tokens(names, rows, types)
            except Exception as e:
                payload = error_token(str(e)) + done(0x02)
            finally:
                db.close()
        self.send(payload)


def prelogin_reply():
    options = [(0x00, bytes([15, 0, 7, 208, 0, 0])), (0x01, bytes([0x02])), (0x02, b"\x00"), (0x03, b""), (0x04, b"\x00")]
    offset = len(options) * 5 + 1
    head, tail = bytearray(), bytearray()
    for token, value in options:
        head += struct.pack(">BHH", token, offset + len(tail), len(value))
        tail += value
    return bytes(head) + b"\xff" + bytes(tail)


def parse_rpc(body):
    """sp_executesql: @stmt, @params, then the statement's parameters (NVARCHAR or INT)."""
    position = 0
    name_length = struct.unpack("<H", body[position:position + 2])[0]
    position += 2
    if name_length == 0xFFFF:
        position += 2
    else:
        position += 2 * name_length
    position += 2  # option flags
    values = []
    while position < len(body):
        name_length = body[position]
        name = body[position + 1:position + 1 + 2 * name_length].decode("utf-16-le")
        position += 1 + 2 * name_length + 1
        kind = body[position]
        position += 1
        if kind in (0xE7, 0xEF):
            max_length = struct.unpack("<H", body[position:position + 2])[0]
            position += 2 + 5
            if max_length == 0xFFFF:
                total = struct.unpack("<Q", body[position:position + 8])[0]
                position += 8
                data = bytearray()
                if total != 0xFFFFFFFFFFFFFFFF:
                    while True:
                        chunk = struct.unpack("<I", body[position:position + 4])[0]
                        position += 4
                        if chunk == 0:
                            break
                        data += body[position:position + chunk]
                        position += chunk
                    value = data.decode("utf-16-le")
                else:
                    value = None
            else:
                length = struct.unpack("<H", body[position:position + 2])[0]
                position += 2
                value = None if length == 0xFFFF else body[position:position + length].decode("utf-16-le")
                position += 0 if length == 0xFFFF else length
        elif kind == 0x26:
            position += 1
            length = body[position]
            position += 1
            value = int.from_bytes(body[position:position + length], "little", signed=True) if length else None
            position += length
        else:
            raise ValueError("parameter type %#x" % kind)
        values.append((name, value))
    statement = values[0][1]
    return statement, {name.lstrip("@"): value for name, value in values[2:]}


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, default=1010)
    parser.add_argument("--data", default="/tmp/sqlserver-stand-in")
    parser.add_argument("--schema", default=os.path.join(ROOT, "src", "Database", "Station.sql"))
    parser.add_argument("--seed", default=os.path.join(os.path.dirname(os.path.abspath(__file__)), "seed.sql"))
    parser.add_argument("--keep", action="store_true", help="keep the catalogs of an earlier run")
    parser.add_argument("--link", help="unused; accepted like the other stand-ins")
    args = parser.parse_args()
    if not args.keep or not os.path.isdir(args.data):
        create_catalogs(args.data, args.schema, args.seed)
    server = Server(("0.0.0.0", args.port), Session)
    server.data_dir = args.data
    print("sql server stand-in on port %d, catalogs in %s" % (args.port, args.data), flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
