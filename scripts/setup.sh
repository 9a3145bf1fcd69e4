#!/usr/bin/env bash
# Installs from Debian what the build, the tests and the start need.
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive
pkgs="mono-complete xvfb xauth libgdiplus gcc make pkg-config libmupdf-dev libmujs-dev libgumbo-dev
 libopenjp2-7-dev libjbig2dec0-dev libjpeg-dev zlib1g-dev libfreetype-dev libharfbuzz-dev
 libcurl4-openssl-dev libssl-dev libsqlite3-0 libreoffice-writer-nogui libreoffice-calc-nogui
 prosody cups printer-driver-cups-pdf fonts-wqy-microhei xdg-utils mupdf"
missing=""
for p in $pkgs; do dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"; done
if [ -n "$missing" ]; then
  apt-get update -qq
  apt-get install -y -qq --no-install-recommends $missing >/dev/null
fi
