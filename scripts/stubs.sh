#!/bin/bash
# Builds the native stand-ins in stubs/ (see README).
set -euo pipefail
cd "$(dirname "$0")/.."
cmake -S stubs/hedbcon -B stubs/hedbcon/build -DCMAKE_BUILD_TYPE=Release > /dev/null
cmake --build stubs/hedbcon/build > /dev/null
cmake -S stubs/dbdes -B stubs/dbdes/build -DCMAKE_BUILD_TYPE=Release > /dev/null
cmake --build stubs/dbdes/build > /dev/null
