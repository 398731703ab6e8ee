#!/usr/bin/env python3
"""Stand-in for the messenger's servers, which can't be had here; for local runs and tests only.

One process serves, on 127.0.0.1:
  5004  the login server (PVER, AUTH, REQS), the port the client has built in
  5005  the main server: login, friend and group lists, presence, nick, memos, chat rooms
  5006  the chat server: rooms opened by RESS
  5007  the file relay: pairs FRIN and ATHC connections by cookie and passes bytes both ways
  8008  the SMS web pages, as an HTTP proxy (the client reaches it through http_proxy)
Accounts come from accounts.json beside this file (or the first argument). Sent SMS are
appended to sms.txt in the records folder: $STUB_RECORDS, else records/ beside this file.
"""
import hashlib
import http.server
import json
import os
import socket
import socketserver
import sys
import threading
import urllib.parse
import uuid

HOST = "127.0.0.1"
LOGIN_PORT, MAIN_PORT, CHAT_PORT, RELAY_PORT, WEB_PORT = 5004, 5005, 5006, 5007, 8008
HERE = os.path.dirname(os.path.abspath(__file__))
RECORDS = os.environ.get("STUB_RECORDS") or os.path.join(HERE, "records")

accounts = {}
sessions = {}       # id -> Session of the user logged in now
tickets = {}        # login ticket -> id
sms_sessions = {}   # SMS cookie -> id
rooms = {}          # room key -> list of ChatMember
relay_waiting = {}  # relay cookie -> socket of the receiving side
lock = threading.RLock()


def enc(text):
    """A field in the protocol's form; %00 stands for an empty one."""
    if text == "":
        return "%00"
    return text.replace("%", "%25").replace(" ", "%20").replace("\n", "%0A").replace("\r", "%0D")


def dec(text):
    return text.replace("%20", " ").replace("%0A", "\n").replace("%0D", "\r").replace("%25", "%")


class Conn:
    """A socket read by lines or by byte counts, written whole under a lock."""

    def __init__(self, sock):
        self.sock = sock
        self.buf = b""
        self.wlock = threading.Lock()

    def _fill(self):
        data = self.sock.recv(65536)
        if not data:
            raise EOFError
        self.buf += data

    def readline(self):
        while b"\n" not in self.buf:
            self._fill()
        line, self.buf = self.buf.split(b"\n", 1)
        return line.rstrip(b"\r").decode("utf-8", "replace")

    def read(self, count):
        while len(self.buf) < count:
            self._fill()
        data, self.buf = self.buf[:count], self.buf[count:]
        return data

    def send(self, data):
        if isinstance(data, str):
            data = data.encode("utf-8")
        with self.wlock:
            try:
                self.sock.sendall(data)
            except OSError:
                pass

    def close(self):
        try:
            self.sock.shutdown(socket.SHUT_RDWR)
        except OSError:
            pass
        self.sock.close()


def friends_of(uid):
    return [m for g in accounts[uid]["groups"] for m in g["members"]]


def watchers(uid):
    """Sessions of the online users whose friend list holds uid."""
    with lock:
        return [s for s in sessions.values() if uid in friends_of(s.id)]


def presence(status):
    return "F" if status == "X" else status


class LoginHandler(socketserver.BaseRequestHandler):
    def handle(self):
        conn = Conn(self.request)
        try:
            while True:
                words = conn.readline().split(" ")
                if words[0] in ("PVER", "AUTH"):
                    conn.send(" ".join(words[:3]) + "\r\n")
                elif words[0] == "REQS":
                    conn.send("REQS %s DES %s %d\r\n" % (words[1], HOST, MAIN_PORT))
        except (EOFError, OSError):
            pass


class Session(socketserver.BaseRequestHandler):
    """One logged-in (or logging-in) client on the main server."""

    def handle(self):
        self.conn = Conn(self.request)
        self.id = None
        self.status = "X"
        self.killed = False
        try:
            while True:
                line = self.conn.readline()
                words = line.split(" ")
                handler = getattr(self, "do_" + words[0], None)
                if handler:
                    handler(words)
        except (EOFError, OSError):
            pass
        finally:
            self.finish_session()

    def send(self, text):
        self.conn.send(text)

    def notify(self, text):
        for s in watchers(self.id):
            s.send(text)

    def do_LSIN(self, w):
        # The client hashes the lower-cased password and the whole id for these accounts.
        uid, digest = w[2], w[3]
        account = accounts.get(uid)
        if account is None or digest.lower() != hashlib.md5(
                (account["password"].lower() + uid).encode()).hexdigest():
            self.send("301 %s\r\n" % w[1])
            return
        with lock:
            old = sessions.get(uid)
            if old is not None:
                old.killed = True
                old.send("KILL 0\r\n")
                old.conn.close()
            self.id = uid
            sessions[uid] = self
            ticket = uuid.uuid4().hex
            tickets[ticket] = uid
        a = account
        self.send("LSIN %s %s %s %s %s %s %s %s 0 0 0 N 0 %s 0\r\n" % (
            w[1], a["uid"], a["name"], enc(a["nick"]), enc(a["phone"]), enc(uid), ticket,
            enc(a["homepage"]), uid))

    def do_CONF(self, w):
        body = b"mobile=1\r\n"
        self.send(b"CONF %s 0 %d\r\n" % (w[1].encode(), len(body)) + body)

    def do_LIST(self, w):
        ids = friends_of(self.id)
        out = []
        for i, fid in enumerate(ids):
            f = accounts[fid]
            out.append("LIST %s %d %d B00 %s %s %s %s %s %s %s %s %s 0\r\n" % (
                w[1], i, len(ids), fid, f["uid"], f["name"], enc(f["nick"]), enc(f["phone"]),
                enc(fid), enc(f["birthday"]), enc(f["homepage"]), f["lunar"]))
        if not ids:
            out.append("LIST %s 0 0\r\n" % w[1])
        with lock:
            for fid in ids:
                s = sessions.get(fid)
                if s is not None and s.status != "X":
                    out.append("INFY 0 %s %s\r\n" % (fid, s.status))
        self.send("".join(out))

    def do_GLST(self, w):
        items = []
        for g in accounts[self.id]["groups"]:
            items.append("Y %s %s 0" % (g["gid"], enc(g["name"])))
            items += ["N %s %s" % (accounts[m]["uid"], g["gid"]) for m in g["members"]]
        out = ["GLST %s %d\r\n" % (w[1], len(items))]
        out += ["GLST %s %d %d %s\r\n" % (w[1], i, len(items), it) for i, it in enumerate(items)]
        self.send("".join(out))

    def do_ONST(self, w):
        self.status = w[2]
        self.send("ONST %s %s 0\r\n" % (w[1], w[2]))
        self.notify("NTFY 0 %s %s\r\n" % (self.id, presence(self.status)))

    def do_CNIK(self, w):
        accounts[self.id]["nick"] = dec(w[2])
        self.notify("NNIK 0 %s %s\r\n" % (self.id, enc(accounts[self.id]["nick"])))

    def do_RESS(self, w):
        key = uuid.uuid4().hex
        with lock:
            rooms[key] = []
        self.send("RESS %s %s %d %s\r\n" % (w[1], HOST, CHAT_PORT, key))

    def do_CTOC(self, w):
        payload = self.conn.read(int(w[4]))
        with lock:
            target = sessions.get(w[2])
        if target is not None:
            target.send(("CTOC %s %s N %s\r\n" % (w[1], self.id, w[4])).encode() + payload)

    def do_REFR(self, w):
        self.send("REFR %s %s %d %s\r\n" % (w[1], HOST, RELAY_PORT, uuid.uuid4().hex))

    def do_WHSP(self, w):
        """A WHSP on the main connection goes into a chat room that the two users share."""
        with lock:
            for members in rooms.values():
                ids = [m.id for m in members]
                if self.id in ids and w[2] in ids:
                    members[ids.index(w[2])].conn.send(
                        "WHSP %s %s %s\r\n" % (w[1], self.id, " ".join(w[3:])))
                    break

    def finish_session(self):
        if self.id is None:
            return
        with lock:
            if sessions.get(self.id) is self:
                del sessions[self.id]
        if not self.killed:
            self.notify("NTFY 0 %s F\r\n" % self.id)


class ChatMember(socketserver.BaseRequestHandler):
    def handle(self):
        self.conn = Conn(self.request)
        self.id = None
        self.room = None
        try:
            while True:
                w = self.conn.readline().split(" ")
                if w[0] == "ENTR":
                    self.enter(w)
                elif w[0] == "MESG" and self.room is not None:
                    self.to_others("MESG %s %s %s\r\n" % (w[1], self.id, " ".join(w[2:])))
                elif w[0] == "WHSP" and self.room is not None:
                    with lock:
                        members = [m for m in rooms[self.room] if m.id == w[2]]
                    for m in members:
                        m.conn.send("WHSP %s %s %s\r\n" % (w[1], self.id, " ".join(w[3:])))
        except (EOFError, OSError):
            pass
        finally:
            if self.room is not None:
                with lock:
                    rooms[self.room].remove(self)
                self.to_others("QUIT 0 %s\r\n" % self.id)

    def enter(self, w):
        # ENTR <TrId> <IMid> <Nick> <Name> <RoomKey> UTF8 P
        with lock:
            members = rooms.get(w[5])
            if members is None:
                self.conn.send("270 %s\r\n" % w[1])
                return
            others = list(members)
            self.id, self.nick, self.name, self.room = w[2], w[3], w[4], w[5]
            members.append(self)
        self.conn.send("ENTR %s 200 OK\r\n" % w[1])
        for i, m in enumerate(others):
            self.conn.send("USER %s %d %d %s %s %s\r\n" % (w[1], i, len(others), m.id, m.nick, m.name))
        self.to_others("JOIN 0 %s %s %s\r\n" % (self.id, self.nick, self.name))

    def to_others(self, text):
        with lock:
            others = [m for m in rooms.get(self.room, []) if m is not self]
        for m in others:
            m.conn.send(text)


def pipe(src, dst):
    try:
        while True:
            data = src.recv(65536)
            if not data:
                break
            dst.sendall(data)
    except OSError:
        pass
    for s in (src, dst):
        try:
            s.shutdown(socket.SHUT_RDWR)
        except OSError:
            pass


class RelayHandler(socketserver.BaseRequestHandler):
    def handle(self):
        conn = Conn(self.request)
        try:
            line = conn.readline()
        except (EOFError, OSError):
            return
        w = line.split(" ")
        if w[0] == "FRIN" and len(w) > 3:
            # FRIN 0 <friend> <cookie>: the receiving side waits for its sender
            done = threading.Event()
            with lock:
                relay_waiting[w[3]] = (conn, done)
            conn.send("FRIN 0 %s\r\n" % w[3])
            done.wait()
        elif w[0] == "ATHC" and len(w) > 5:
            # ATHC 0 <from> <to> <dpcookie> <cookie> 6004 0: the sending side
            with lock:
                peer = relay_waiting.pop(w[5], None)
            if peer is None:
                return
            other, done = peer
            other.send(line + "\r\n")
            if other.buf:
                conn.send(other.buf)
            if conn.buf:
                other.send(conn.buf)
            t = threading.Thread(target=pipe, args=(other.sock, conn.sock), daemon=True)
            t.start()
            pipe(conn.sock, other.sock)
            t.join()
            done.set()


def record_sms(to, sender, text):
    os.makedirs(RECORDS, exist_ok=True)
    with open(os.path.join(RECORDS, "sms.txt"), "a", encoding="utf-8") as f:
        f.write(json.dumps({"to": to, "from": sender, "text": text}, ensure_ascii=False) + "\n")


def decode_message(raw):
    data = urllib.parse.unquote_to_bytes(raw)
    for codec in ("utf-8", "cp949"):
        try:
            return data.decode(codec)
        except UnicodeDecodeError:
            pass
    return data.decode("utf-8", "replace")


class WebHandler(http.server.BaseHTTPRequestHandler):
    """The SMS pages, reached as a proxy: the request line holds the whole URL."""

    def log_message(self, *args):
        pass

    def reply(self, body, cookies=()):
        data = body.encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "text/html; charset=utf-8")
        for c in cookies:
            self.send_header("Set-Cookie", c)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def sms_user(self):
        for part in self.headers.get("Cookie", "").split(";"):
            name, _, value = part.strip().partition("=")
            if name == "SMSSESSION" and value in sms_sessions:
                return sms_sessions[value]
        return None

    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        q = urllib.parse.parse_qs(url.query, keep_blank_values=True)
        if "TICKET" in q:
            uid = q.get("ID", [""])[0]
            with lock:
                ok = tickets.get(q["TICKET"][0]) == uid and uid in sessions
            if not ok:
                return self.reply("login required")
            key = uuid.uuid4().hex
            sms_sessions[key] = uid
            return self.reply("ok", ["SMSSESSION=%s; path=/" % key, "SMSID=%s; path=/" % uid])
        user = self.sms_user()
        if url.path == "/sms/sent" and user is not None:
            return self.reply('<span class="PopOrn">%d</span>' % accounts[user]["sms"])
        self.reply("")

    def do_POST(self):
        body = urllib.parse.parse_qs(self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8", "replace"))
        url = urllib.parse.urlsplit(self.path)
        user = self.sms_user()
        if user is None:
            return self.reply("login required")
        q = {}
        for part in url.query.split("&"):
            name, _, value = part.partition("=")
            q[name] = value
        if "receivenum" not in q:
            # The free count page takes the login ticket as a field of the form body.
            if tickets.get(body.get("ticket", [""])[0]) != user:
                return self.reply("login required")
            return self.reply('<script>var freeAmount = "%d";</script>' % accounts[user]["sms"])
        with lock:
            if accounts[user]["sms"] <= 0:
                return self.reply("no free messages")
            accounts[user]["sms"] -= 1
        record_sms(q["receivenum"], q.get("sendnum", ""), decode_message(q.get("v_message", "")))
        self.reply("<script>window.open('/sms/sent','result');</script>")


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


def main():
    path = sys.argv[1] if len(sys.argv) > 1 else os.path.join(HERE, "accounts.json")
    with open(path, encoding="utf-8") as f:
        accounts.update(json.load(f))
    servers = [Server((HOST, LOGIN_PORT), LoginHandler), Server((HOST, MAIN_PORT), Session),
               Server((HOST, CHAT_PORT), ChatMember), Server((HOST, RELAY_PORT), RelayHandler),
               http.server.ThreadingHTTPServer((HOST, WEB_PORT), WebHandler)]
    for s in servers[1:]:
        threading.Thread(target=s.serve_forever, daemon=True).start()
    print("stand-in server ready", flush=True)
    servers[0].serve_forever()


if __name__ == "__main__":
    main()
