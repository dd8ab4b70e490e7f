#!/usr/bin/env bash
# Builds the solution and runs every test under Mono with xunit's console runner.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build prirenix.slnx -nologo -v q
runner=$(find "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48" -name xunit.console.exe | head -n 1)
MONO_IOMAP=all mono "$runner" tests/bin/Debug/net48/prirenix.Tests.dll -noappdomain -parallel none "$@"
