# Stand-in helper for SQL Server, used only because the real server cannot be had here: turns the T-SQL that the
# program, its schema file, bcp and osql hand over into SQLite statements, and opens the SQLite file that holds the
# database. Shared by sqlserver.py, bcp and osql. Only the T-SQL the program actually sends is translated.
import os
import re
import sqlite3

TOKEN = re.compile(r"""(?P<ws>\s+)|(?P<comment>--[^\n]*|/\*.*?\*/)|(?P<str>[Nn]?'(?:[^']|'')*')
    |(?P<brk>\[[^\]]*\])|(?P<dq>"[^"]*")|(?P<param>@\w+)|(?P<word>[A-Za-z_#][\w$#]*)
    |(?P<num>\d+(?:\.\d*)?(?:[eE][-+]?\d+)?)|(?P<op>.)""", re.S | re.X)

TEXT_TYPES = {'CHAR', 'VARCHAR', 'NCHAR', 'NVARCHAR', 'TEXT', 'NTEXT', 'SYSNAME'}
INT_TYPES = {'INT', 'INTEGER', 'BIGINT', 'SMALLINT', 'TINYINT', 'BIT'}
REAL_TYPES = {'FLOAT', 'REAL', 'DECIMAL', 'NUMERIC', 'MONEY'}
DATE_TYPES = {'DATETIME', 'SMALLDATETIME', 'DATE'}


class Tok:
    def __init__(self, kind, text):
        self.kind, self.text = kind, text

    @property
    def up(self):
        return self.text.upper() if self.kind == 'word' else None


def tokenize(sql):
    out = []
    for m in TOKEN.finditer(sql):
        kind, text = m.lastgroup, m.group()
        if kind == 'str' and text[0] in 'Nn':
            text = text[1:]                      # N'...' is a plain string in SQLite
        elif kind == 'brk':
            text = '"' + text[1:-1] + '"'        # [name] -> "name"
        elif kind == 'param':
            text = text.lower()                  # T-SQL parameter names ignore case
        out.append(Tok(kind, text))
    return out


def sig(toks):
    """Indexes of the tokens that are not whitespace or comments."""
    return [i for i, t in enumerate(toks) if t.kind not in ('ws', 'comment')]


def map_type(word):
    w = word.upper()
    if w in TEXT_TYPES:
        return 'TEXT COLLATE NOCASE'             # SQL Server compares text without case
    if w in INT_TYPES:
        return 'INT'                             # INT, not INTEGER: "int PRIMARY KEY" must not become the rowid
    if w in REAL_TYPES:
        return 'REAL'
    if w in DATE_TYPES:
        return 'TEXT'
    return None


def fix_create_table(toks):
    """Map the column types of CREATE TABLE (... ) to SQLite types, dropping (n) / (max) / (p,s)."""
    s = sig(toks)
    depth, expect, drop = 0, None, set()
    k = 0
    while k < len(s):
        t = toks[s[k]]
        if t.text == '(':
            depth += 1
            if depth == 1:
                expect = 'name'
        elif t.text == ')':
            depth -= 1
        elif t.text == ',' and depth == 1:
            expect = 'name'
        elif depth == 1 and expect == 'name':
            expect = None if t.up in ('CONSTRAINT', 'PRIMARY', 'UNIQUE', 'FOREIGN', 'CHECK') else 'type'
        elif depth == 1 and expect == 'type':
            expect = None
            new = map_type(t.text) if t.kind == 'word' else None
            if new:
                t.text = new
                if k + 1 < len(s) and toks[s[k + 1]].text == '(':      # drop the (n) that follows
                    j = k + 1
                    while toks[s[j]].text != ')':
                        drop.add(s[j])
                        j += 1
                    drop.add(s[j])
                    k = j
        k += 1
    return [t for i, t in enumerate(toks) if i not in drop]


def fix_statement(toks):
    """Translate one statement; returns SQLite text or '' when there is nothing for SQLite to do."""
    s = sig(toks)
    if not s:
        return ''
    words = [toks[i].up for i in s]
    # sagedb..T, sagedb.dbo.T, dbo.T -> T
    drop = set()
    for n, i in enumerate(s):
        if words[n] in ('SAGEDB', 'DBO') and n + 1 < len(s) and toks[s[n + 1]].text == '.':
            drop.update(s[n:n + 2])
            if n + 2 < len(s) and toks[s[n + 2]].text == '.':
                drop.add(s[n + 2])
    # CLUSTERED / NONCLUSTERED and the filegroup clause ON [PRIMARY] mean nothing to SQLite
    for n, i in enumerate(s):
        if words[n] in ('CLUSTERED', 'NONCLUSTERED'):
            drop.add(i)
        if words[n] == 'ON' and n + 1 < len(s) and toks[s[n + 1]].text.upper() == '"PRIMARY"':
            drop.update((i, s[n + 1]))
    toks = [t for i, t in enumerate(toks) if i not in drop]
    s = sig(toks)
    words = [toks[i].up for i in s]
    if words[:2] == ['CREATE', 'TABLE']:
        toks = fix_create_table(toks)
    elif words[:2] == ['ALTER', 'TABLE'] and len(words) > 4 and words[3:5] == ['ALTER', 'COLUMN']:
        return ''                                # SQLite does not enforce column types or lengths
    elif words[:2] == ['DROP', 'INDEX'] and len(s) >= 5 and toks[s[3]].text == '.':
        return 'DROP INDEX ' + toks[s[4]].text    # DROP INDEX table.index -> DROP INDEX index
    return ''.join(t.text for t in toks).strip()


def translate(sql):
    """Translate a T-SQL batch into a list of SQLite statements."""
    stmts, cur = [], []
    for t in tokenize(sql) + [Tok('op', ';')]:
        if t.text == ';' and t.kind == 'op':
            text = fix_statement(cur)
            if text:
                stmts.append(text)
            cur = []
        else:
            cur.append(t)
    return stmts


def split_go(script):
    """Split a T-SQL script at lines holding only GO."""
    return re.split(r'(?im)^\s*GO\s*$', script)


def t_len(x):
    # T-SQL LEN: characters, leaving out trailing blanks
    return None if x is None else len(str(x).rstrip(' '))


def connect(path, schema=None):
    """Open the database file (autocommit, WAL, busy timeout); create it from the schema if missing. The busy timeout
    stays under SqlClient's default 30 s command timeout: Mono's client drops the connection when that expires."""
    path = os.path.abspath(path)
    fresh = not os.path.exists(path)
    if fresh and not (schema and os.path.exists(schema)):
        raise RuntimeError('database %s does not exist and no schema file to create it from' % path)
    conn = sqlite3.connect(path, timeout=25, isolation_level=None, check_same_thread=False)
    conn.create_function('len', 1, t_len, deterministic=True)
    conn.execute('PRAGMA journal_mode=WAL')
    if fresh:
        try:
            conn.execute('BEGIN')
            with open(schema, encoding='utf-8-sig') as f:
                for chunk in split_go(f.read()):
                    for st in translate(chunk):
                        conn.execute(st)
            conn.execute('COMMIT')
        except Exception:
            conn.close()
            os.remove(path)
            raise
    return conn
