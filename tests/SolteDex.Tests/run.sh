#!/usr/bin/env bash
# Builds the net48 tests of SolteDex and MessaggiTrayObridex with the .NET SDK and runs them under
# Mono, inside a virtual X display (Windows Forms needs one), with the xunit 2.9.3 console runner.
# Needs: dotnet SDK, mono-complete, xvfb, libsqlite3-0. Exit code is non-zero on a build or test failure.
set -euo pipefail
cd "$(dirname "$0")"

dotnet build SolteDex.Tests.csproj -c Debug -nologo -v q

runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
risultati="$(mktemp -d)"
stato=0
xvfb-run -a mono "$runner" bin/Debug/net48/SolteDex.Tests.dll -noshadow -xml "$risultati/risultati.xml" "$@" || stato=$?

if [ -f "$risultati/risultati.xml" ]; then
    passati=$(grep -o 'passed="[0-9]*"' "$risultati/risultati.xml" | head -1 | grep -o '[0-9]*')
    falliti=$(grep -o 'failed="[0-9]*"' "$risultati/risultati.xml" | head -1 | grep -o '[0-9]*')
    saltati=$(grep -o 'skipped="[0-9]*"' "$risultati/risultati.xml" | head -1 | grep -o '[0-9]*')
    echo "SolteDex: ${passati} passed, ${falliti} failed, ${saltati} skipped"
fi
rm -rf "$risultati"
exit $stato
