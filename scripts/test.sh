#!/usr/bin/env bash
# Builds and runs the tests: the stand-in seal web servers run meanwhile, the program's windows in Xvfb.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
bash "$root/scripts/start-servers.sh"
bash "$root/scripts/start-printer.sh"
trap 'bash "$root/scripts/stop-servers.sh"' EXIT
MONO_IOMAP=all TEMP="${TEMP:-/tmp}" xvfb-run -a -s "-screen 0 1600x1000x24" dotnet test "$root/tests/PdfSigner.Tests"
