#!/usr/bin/env bash
# Restores, builds PowerRIP.sln and runs the xunit tests under Mono in a virtual display.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build PowerRIP.sln -nologo -v q
export MONO_IOMAP=all
cd tests/PowerRIP.Tests/bin/Debug/net48
xvfb-run -a mono xunit.console.exe PowerRIP.Tests.dll -parallel none
