#!/bin/bash
# Stand-in for the GPS receiver hardware. It makes a pseudo-terminal with socat, links it as
# PORT (e.g. COM7) in the working directory, where Mono's SerialPort opens "COM7", and plays the
# NMEA sentences of FILE at a receiver's pace, looping: one cycle (ended by a blank line) every
# PACE seconds. While the port's speed differs from BAUD, the receiver sends garbage, as a real
# one does.
#   gps-receiver.sh [PORT] [FILE] [BAUD] [PACE]   runs until killed (defaults: COM7, sample.nmea, 4800, 1)
#   gps-receiver.sh --shim                        builds the pty shim and prints its path
# Mono's SerialPort sets DTR/RTS, which a pty refuses: the program that opens the port needs
# LD_PRELOAD=$(gps-receiver.sh --shim).
dir=$(cd "$(dirname "$0")" && pwd)

if [ "$1" = --shim ]; then
	so=/tmp/ptyshim-$(id -u).so
	[ "$so" -nt "$dir/ptyshim.c" ] || cc -shared -fPIC -o "$so" "$dir/ptyshim.c" -ldl || exit 1
	echo "$so"
	exit 0
fi

if [ "$1" = --play ]; then	# runs under socat: stdout is the pty
	shift
	while true; do
		while IFS= read -r line; do
			case "$line" in
			'#'*) ;;
			'') sleep "$4" ;;
			*)  if [ "$(stty -F "$1" speed 2>/dev/null)" = "$3" ]; then
				    printf '%s\r\n' "$line"
			    else
				    printf '%s\r\n' "$line" | LC_ALL=C tr '\041-\176' '\201-\376'
			    fi || exit 0 ;;
			esac
		done < "$2"
		sleep "$4"
	done
fi

port=${1:-COM7}
file=$(realpath "${2:-$dir/nmea/sample.nmea}")
link=$PWD/$port
"$0" --shim > /dev/null || exit 1
rm -f "$link"
exec socat pty,raw,echo=0,link="$link" EXEC:"'$0' --play '$link' '$file' '${3:-4800}' '${4:-1}'"
