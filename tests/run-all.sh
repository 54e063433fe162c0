#!/usr/bin/env bash
# Builds the solution and runs every test project: net10.0 ones with dotnet test,
# net48 ones with xunit's console runner under Mono inside Xvfb.
set -euo pipefail
cd "$(dirname "$0")/.."

dotnet build Program.sln -c Debug
for p in tests/Common.Tests tests/Fiscali.Tests; do
  [ -d "$p" ] && dotnet test "$p" --no-build -c Debug
done
bash tests/SolteDex.Tests/run.sh
echo "all tests passed"
