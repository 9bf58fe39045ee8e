#!/bin/bash
# Installs what is missing, builds the stand-ins and the solution, starts Firebird and runs all tests.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/install.sh
bash scripts/stubs.sh
bash scripts/firebird.sh
export AeneasServer="${AeneasServer:-localhost}"
dotnet build Aeneas.sln
dotnet test Aeneas.sln --no-build
