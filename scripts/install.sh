#!/bin/bash
# Installs what this project needs from Debian's packages (skips what is already there).
set -euo pipefail
PAKETE="mono-devel mono-fastcgi-server4 nginx-light curl libmono-2.0-dev libgtk2.0-cil libglib2.0-cil firebird3.0-server firebird-dev libfbclient2 cmake gcc pkg-config zlib1g-dev poppler-utils fonts-dejavu-core"
fehlt=""
for p in $PAKETE; do
  dpkg -s "$p" >/dev/null 2>&1 || fehlt="$fehlt $p"
done
if [ -n "$fehlt" ]; then
  export DEBIAN_FRONTEND=noninteractive
  apt-get update
  apt-get install -y --no-install-recommends $fehlt
fi
