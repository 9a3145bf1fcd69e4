#!/usr/bin/env bash
# Stops the stand-in for the seal web servers started by scripts/start-servers.sh.
set -euo pipefail
pidf="$(cd "$(dirname "$0")/.." && pwd)/stubs/SealWebServer/state/server.pid"
if [ -f "$pidf" ] && kill -0 "$(cat "$pidf")" 2>/dev/null; then
  kill "$(cat "$pidf")" && echo "stopped pid $(cat "$pidf")"
fi
rm -f "$pidf"
