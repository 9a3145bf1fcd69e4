#!/usr/bin/env bash
# Host stand-in for a printer (the print tests need one): starts Debian's CUPS scheduler if none
# runs and adds a cups-pdf printer "PDF" (printer-driver-cups-pdf) as the default. Each print lands
# as a PDF file in the printing user's ~/PDF (cups-pdf's "Out ${HOME}/PDF"), where a test reads it back.
set -euo pipefail
if ! lpstat -r 2>/dev/null | grep -q "is running"; then
  mkdir -p /run/cups
  cupsd
  for i in $(seq 50); do lpstat -r 2>/dev/null | grep -q "is running" && break; sleep 0.2; done
fi
lpstat -p PDF >/dev/null 2>&1 || lpadmin -p PDF -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd 2>/dev/null
lpadmin -d PDF
lpstat -d
