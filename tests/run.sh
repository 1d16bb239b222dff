#!/usr/bin/env bash
# Builds everything and runs the tests. Starts the servers the tests need first.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet test CalritixBackup.sln
