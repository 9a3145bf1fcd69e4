#!/usr/bin/env bash
# Builds and starts the stand-in for the seal web servers (stubs/SealWebServer) on 127.0.0.1 in the
# background: usage  scripts/start-servers.sh [port]   (default 18080, or $SEALSVR_PORT).
# Log: stubs/SealWebServer/state/server.log; pid: stubs/SealWebServer/state/server.pid.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
dir="$root/stubs/SealWebServer"
port="${1:-${SEALSVR_PORT:-18080}}"
mkdir -p "$dir/state"
if curl -s -o /dev/null "http://127.0.0.1:$port/admin/paths"; then
  echo "a seal web server stand-in already answers on 127.0.0.1:$port"
  exit 0
fi
if [ -f "$dir/state/server.pid" ] && kill -0 "$(cat "$dir/state/server.pid")" 2>/dev/null; then
  echo "seal web server stand-in already running (pid $(cat "$dir/state/server.pid"))"
  exit 0
fi
dotnet build -nologo -v q "$dir/SealWebServer.csproj" >"$dir/state/build.log" 2>&1 || { cat "$dir/state/build.log"; exit 1; }
exe="$dir/bin/Debug/net48/SealWebServer.exe"
mono "$exe" --generate --data "$dir/data" >>"$dir/state/build.log"
nohup mono "$exe" --port "$port" --data "$dir/data" --state "$dir/state" >>"$dir/state/server.log" 2>&1 &
echo $! >"$dir/state/server.pid"
for _ in $(seq 1 50); do
  if curl -s -o /dev/null "http://127.0.0.1:$port/admin/paths"; then
    echo "seal web server stand-in on http://127.0.0.1:$port (pid $(cat "$dir/state/server.pid"), log $dir/state/server.log)"
    exit 0
  fi
  sleep 0.2
done
echo "seal web server stand-in did not start; see $dir/state/server.log" >&2
exit 1
