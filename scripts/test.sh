#!/bin/bash
# Installs what is missing, builds, starts Firebird and the web portal (scripts/web.sh) and runs all
# tests; the portal is stopped afterwards.
set -euo pipefail
cd "$(dirname "$0")/.."
export AeneasServer="${AeneasServer:-localhost}"
bash scripts/web.sh
rc=0
dotnet test Aeneas.sln --no-build || rc=$?
bash scripts/web.sh stop
exit $rc
