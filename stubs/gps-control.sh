#!/bin/bash
# Stand-in for the GPS module's AT control port (the card's "GPS Control Interface"). It makes a
# pseudo-terminal with socat, links it as PORT (e.g. COM8) in the working directory and answers
# the commands GpsInitializer sends: "OK" to each; after AT_OGPS=2 (engine start) a SUPL event
# "_OGPSEVT: n" (1 succeeded, 2 failed), taken in turn from SUPL, a list like "2,1" whose last
# value repeats; after AT_OGPS=0 (engine stop) "_OGPSEVT: 5" (engine closed). Every command received is appended to PORT.log in the working directory.
#   gps-control.sh [PORT] [SUPL]   runs until killed (defaults: COM8, 1)
#   gps-control.sh --bios NAME     writes the BIOS manufacturer that RegistryPersister reads
#                                  (HKLM\HARDWARE\DESCRIPTION\System\BIOS) into Mono's registry
# The program that opens the port needs LD_PRELOAD=$(gps-receiver.sh --shim), as for the data port.
if [ "$1" = --bios ]; then
	exec csharp -e "Microsoft.Win32.Registry.SetValue(@\"HKEY_LOCAL_MACHINE\\HARDWARE\\DESCRIPTION\\System\\BIOS\", \"SystemManufacturer\", \"$2\");"
fi

if [ "$1" = --serve ]; then	# runs under socat: stdin and stdout are the pty
	IFS=, read -ra supl <<< "$3"
	while IFS= read -r cmd; do
		cmd=${cmd%$'\r'}
		[ -n "$cmd" ] || continue
		echo "$cmd" >> "$2"
		printf 'OK\r\n'
		case "$cmd" in
		AT_OGPS=2) printf '_OGPSEVT: %s\r\n' "${supl[0]}"; [ ${#supl[@]} -gt 1 ] && supl=("${supl[@]:1}") ;;
		AT_OGPS=0) sleep 0.2; printf '_OGPSEVT: 5\r\n' ;;
		esac
	done
	exit 0
fi

link=$PWD/${1:-COM8}
rm -f "$link" "$link.log"
exec socat pty,raw,echo=0,link="$link" EXEC:"'$0' --serve '$link.log' '${2:-1}'"
