#!/usr/bin/env bash
# Builds each native stand-in (stubs/*/Makefile) into the given output folder.
set -euo pipefail
out=$(cd "$1" && pwd)
root=$(cd "$(dirname "$0")/.." && pwd)
for mk in "$root"/stubs/*/Makefile; do
  [ -e "$mk" ] || continue
  make -s -C "$(dirname "$mk")" OUT="$out"
done
