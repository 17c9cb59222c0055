#!/usr/bin/python3
# Stand-in for one GRX controller (a Raspberry Pi with card readers), written from what
# ScannerSocket and Scanner send and read; not the device's own program.
#   /usr/bin/python3 stubs/controller.py ADDRESS [--hang] [--password PASSWORD]
# Port 15001 (events), 15002 (manager) and SSH on 22 at ADDRESS; each line typed on standard
# input is queued as an event (e.g. 20261211081500,c:1A2B3C,b:26,r:1). --hang keeps 15001 closed,
# as a controller that answers ping but whose program hangs; SSH takes user pi with PASSWORD
# (by default Settings.mScannerPassword's). Every command given is printed.
import socket, sys, threading
import paramiko

address = sys.argv[1]
ssh_password = sys.argv[sys.argv.index("--password") + 1] if "--password" in sys.argv else "<ssh-password>"
version = "1.0.0"
events = []
state = {"datetime": "", "readcards": "off", "cards": {}, "timezones": {}, "timezonecards": {}}
lock = threading.Lock()

def say(text):
    print(text, flush=True)

def command(conn, line):
    global version
    word, _, rest = line.partition(" ")
    with lock:
        if word == "getevent":
            return events[0] if events else "empty"
        if word == "getnextevent":
            if events:
                events.pop(0)
            return events[0] if events else "empty"
        if word == "setdatetime":
            state["datetime"] = rest
        elif word == "readcards":
            state["readcards"] = rest
        elif word == "setcard":
            number, reader = rest.split(" ")
            state["cards"][number] = reader
        elif word == "settimezone":
            reader, day, data = rest.split(" ")
            state["timezones"][(reader, day)] = data
        elif word == "settimezonecard":
            name, day, data = rest.split(" ")
            state["timezonecards"][(name, day)] = data
        elif word == "removetimezonecard":
            state["timezonecards"] = {k: v for k, v in state["timezonecards"].items() if k[0] != rest}
        elif word == "update":
            new, size = rest.split(" ")
            conn.sendall(b"update\n")
            data = b""
            while len(data) < int(size):
                data += conn.recv(int(size) - len(data))
            say("update received %d bytes" % len(data))
            version = new
            return "done"
        else:
            return "error"
    return "ok"

def client(conn):
    with conn:
        conn.sendall(("GRXControl %s ready\n" % version).encode())
        buffer = b""
        while True:
            data = conn.recv(1024)
            if not data:
                return
            buffer += data
            while b"\n" in buffer:
                line, buffer = buffer.split(b"\n", 1)
                line = line.decode()
                say(line)
                conn.sendall((command(conn, line) + "\n").encode())

def listen(port, serve):
    server = socket.socket()
    server.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    server.bind((address, port))
    server.listen()
    threading.Thread(target=accept, args=(server, serve), daemon=True).start()

def accept(server, serve):
    while True:
        conn, _ = server.accept()
        threading.Thread(target=serve, args=(conn,), daemon=True).start()

class Ssh(paramiko.ServerInterface):
    def check_auth_password(self, username, password):
        return paramiko.AUTH_SUCCESSFUL if (username, password) == ("pi", ssh_password) else paramiko.AUTH_FAILED
    def get_allowed_auths(self, username):
        return "password"
    def check_channel_request(self, kind, chanid):
        return paramiko.OPEN_SUCCEEDED if kind == "session" else paramiko.OPEN_FAILED_ADMINISTRATIVELY_PROHIBITED
    def check_channel_exec_request(self, channel, text):
        say("ssh: " + text.decode())
        threading.Timer(0.2, exit, (channel, 0 if text == b"sudo shutdown -r +1" else 1)).start()
        return True

def exit(channel, status):
    channel.send_exit_status(status)
    channel.close()

host_key = paramiko.RSAKey.generate(2048)

def ssh(conn):
    transport = paramiko.Transport(conn)
    transport.add_server_key(host_key)
    transport.start_server(server=Ssh())
    channel = transport.accept(20)
    if channel is not None:
        transport.join(20)

if "--hang" not in sys.argv:
    listen(15001, client)
listen(15002, client)
listen(22, ssh)
say("controller %s ready" % address)
for line in sys.stdin:
    if line.strip():
        with lock:
            events.append(line.strip())
threading.Event().wait()
