#!/bin/sh
# Builds the client, starts the stand-in server unless it is running, and starts one client.
# Run it again for a second client.
cd "$(dirname "$0")" || exit 1
dotnet build src/ZaldeNex.csproj -nologo -v q >/dev/null || exit 1
out=src/bin/Debug/net48
[ -f "$out/property.txt" ] || cp stubs/property.txt "$out/"
if ! python3 -c 'import socket; socket.create_connection(("127.0.0.1", 5004), 1)' 2>/dev/null; then
	mkdir -p stubs/records
	python3 stubs/server.py >>stubs/records/server.log 2>&1 &
	sleep 1
fi
export PATH="$PWD/stubs:$PATH" http_proxy=http://127.0.0.1:8008 MONO_IOMAP=all
cd "$out" && exec mono ZaldeNex.exe
