#!/usr/bin/env bash
# Runs Debian's prosody as a normal process for the agsXMPP stand-in (plain SASL, no TLS, 127.0.0.1).
#   prosody.sh start <data dir> <port> [user:password ...]   registers the users, starts, waits for the port
#   prosody.sh stop <data dir>
set -euo pipefail
cmd=$1 dir=$2
cfg="$(cd "$(dirname "$0")" && pwd)/prosody.cfg.lua"
case "$cmd" in
start)
  export PROSODY_DATA="$(mkdir -p "$dir" && cd "$dir" && pwd)" PROSODY_PORT=$3 PROSODY_HOST=${PROSODY_HOST:-127.0.0.1}
  shift 3
  for up in "$@"; do
    prosodyctl --config "$cfg" register "${up%%:*}" "$PROSODY_HOST" "${up#*:}" >/dev/null 2>&1
  done
  prosody -F --config "$cfg" >"$PROSODY_DATA/prosody.out" 2>&1 &
  echo $! >"$PROSODY_DATA/prosody.run.pid"
  for _ in $(seq 50); do
    (exec 3<>"/dev/tcp/127.0.0.1/$PROSODY_PORT") 2>/dev/null && exit 0
    sleep 0.2
  done
  echo "prosody did not open port $PROSODY_PORT" >&2; cat "$PROSODY_DATA/prosody.out" >&2; exit 1 ;;
stop)
  pid=$(cat "$dir/prosody.run.pid") && kill "$pid" && rm -f "$dir/prosody.run.pid" ;;
esac
