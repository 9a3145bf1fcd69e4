#!/usr/bin/env bash
# Builds PdfSigner, starts the stand-in seal web servers and runs the program under Mono (in Xvfb when
# there is no display): usage  scripts/start.sh [file.pdf]
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
dotnet build -nologo -v q "$root/src/PdfSigner.csproj" >/dev/null
bash "$root/scripts/start-servers.sh"
bin="$root/src/bin/Debug/net48"
# The USB-key stand-in reads the user's certificate and key from skf/ beside it.
mkdir -p "$bin/skf"
cp "$root/stubs/SealWebServer/data/certs/user-zhangsan.cer" "$bin/skf/cert.der"
cp "$root/stubs/SealWebServer/data/certs/user-zhangsan.key.pem" "$bin/skf/key.pem"
# The OES stand-in asks the seal server to sign for a remote seal (whose key it does not hold).
export HXOES_REMOTE_URL="${HXOES_REMOTE_URL:-http://127.0.0.1:18080/oes/remoteSign}"
export MONO_IOMAP=all TEMP="${TEMP:-/tmp}"
cd "$bin"
if [ -z "${DISPLAY:-}" ]; then
  exec xvfb-run -a -s "-screen 0 1600x1000x24" mono PdfSigner.exe "$@"
fi
exec mono PdfSigner.exe "$@"
