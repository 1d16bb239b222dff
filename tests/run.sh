#!/usr/bin/env bash
# Builds everything and runs the tests. Starts the servers the tests need first (tests/servers.sh).
set -euo pipefail
cd "$(dirname "$0")/.."
bash tests/servers.sh
dotnet build CalritixBackup.sln
dotnet test CalritixBackup.sln --no-build
