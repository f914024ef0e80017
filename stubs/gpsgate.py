#!/usr/bin/env python3
# Stand-in for GpsGate, the GPS data splitter/server that the library reaches with ComPort -1 and
# -2. It listens on GPSGATE_HOST:GPSGATE_PORT (defaults 127.0.0.1:20175, the library's defaults)
# and plays the NMEA sentences of FILE to every client, looping: one cycle (ended by a blank line)
# a second, the first a second after the client connects, as a GPS behind GpsGate sends
# them. What clients send is read and dropped. With GPSGATE_PIDFILE set, it writes its pid
# there. Killing it drops every connection, as a GpsGate that quits does.
#   gpsgate.py [FILE]   runs until killed (default: nmea/gpsgate.nmea beside this script)
import os, socket, sys, threading, time

here = os.path.dirname(os.path.abspath(__file__))
path = sys.argv[1] if len(sys.argv) > 1 else os.path.join(here, 'nmea', 'gpsgate.nmea')
cycles = [[]]
for line in open(path):
    line = line.strip()
    if not line:
        cycles.append([])
    elif not line.startswith('#'):
        cycles[-1].append(line + '\r\n')
cycles = [''.join(c).encode('ascii') for c in cycles if c]

def drain(c):
    try:
        while c.recv(1024):
            pass
    except OSError:
        pass

def play(c):
    threading.Thread(target=drain, args=(c,), daemon=True).start()
    try:
        while True:
            for cycle in cycles:
                time.sleep(1)
                c.sendall(cycle)
    except OSError:
        c.close()

s = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
s.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
s.bind((os.environ.get('GPSGATE_HOST') or '127.0.0.1', int(os.environ.get('GPSGATE_PORT') or 20175)))
s.listen(8)
if os.environ.get('GPSGATE_PIDFILE'):
    with open(os.environ['GPSGATE_PIDFILE'], 'w') as f:
        f.write(str(os.getpid()))
while True:
    c, _ = s.accept()
    threading.Thread(target=play, args=(c,), daemon=True).start()
