#!/usr/bin/env bash
# Builds and starts the server on this machine: the SQL Server stand-in (stubs/SqlServer) and the
# licence-server stand-in (stubs/LicenceServer) on 127.0.0.1, then the hosting service (part 008)
# under mono-service in the foreground. Ctrl+C or SIGTERM stops the service (OnStop) and the stand-ins.
#   ./start.sh [dataFolder]     dataFolder: the SQL stand-in's data, one "<procedure>.txt" per procedure or SQL text
# Settings of the run (environment): SQL_PORT (14330), LICENCE_PORT (18080), WCF_PORT (8733),
# INMOBILUS_RC4KEY (the device protocol's RC4 key for this run; a random one when unset).
set -euo pipefail
cd "$(dirname "$0")"
SQL_PORT=${SQL_PORT:-14330}
LICENCE_PORT=${LICENCE_PORT:-18080}
WCF_PORT=${WCF_PORT:-8733}
RC4_KEY=${INMOBILUS_RC4KEY:-$(od -An -N12 -tx1 /dev/urandom | tr -d ' \n')}
DATA=${1:+$(cd "$1" && pwd)}

for p in stubs/SqlServer/SqlServer.csproj stubs/LicenceServer/LicenceServer.csproj inMobilusHostingService/inMobilusHostingService.csproj; do
    dotnet build "$p" -nologo -v q
done

BIN=inMobilusHostingService/bin/Debug/net48
CONFIG=$BIN/inMobilusHostingService.exe.config
cp inMobilusHostingService/App.config "$CONFIG"
sed -i -e "s/127\.0\.0\.1,14330/127.0.0.1,$SQL_PORT/" \
       -e "s#http://127\.0\.0\.1:18080/#http://127.0.0.1:$LICENCE_PORT/#" \
       -e "s#http://127\.0\.0\.1:8733/#http://127.0.0.1:$WCF_PORT/#" \
       -e "s#key=\"RC4Key\" value=\"\"#key=\"RC4Key\" value=\"$RC4_KEY\"#" "$CONFIG"

mono stubs/SqlServer/bin/Debug/net48/SqlServer.exe "$SQL_PORT" ${DATA:+"$DATA"} & SQL_PID=$!
mono stubs/LicenceServer/bin/Debug/net48/LicenceServer.exe "$LICENCE_PORT" & LICENCE_PID=$!
SERVICE_PID=
stop() { [ -n "$SERVICE_PID" ] && kill -TERM "$SERVICE_PID" 2>/dev/null || true; }
trap stop INT TERM
trap 'kill "$SQL_PID" "$LICENCE_PID" 2>/dev/null || true' EXIT
for port in "$SQL_PORT" "$LICENCE_PORT"; do
    for i in $(seq 50); do (echo > "/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.2; done
done

echo "inMobilus service on http://127.0.0.1:$WCF_PORT/ (RC4Key of this run: $RC4_KEY)"
LOCK=/tmp/inMobilusHostingService.$$.lock
cd "$BIN"
# The Polish culture of the host the program is made for: Mono takes it from LANG, on every
# thread; LC_ALL would override LANG.
env -u LC_ALL LANG=pl_PL.UTF-8 MONO_IOMAP=all mono-service --no-daemon -l:"$LOCK" inMobilusHostingService.exe & SERVICE_PID=$!
wait "$SERVICE_PID" || wait "$SERVICE_PID" || true
rm -f "$LOCK"
