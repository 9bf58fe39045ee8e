#!/bin/bash
# Installs what is missing, builds the solution and runs all tests.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/install.sh
dotnet build Aeneas.sln
dotnet test Aeneas.sln --no-build
