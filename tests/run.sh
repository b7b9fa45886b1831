#!/usr/bin/env bash
# Builds the program and its tests and runs the tests under Mono (see the README).
set -euo pipefail
cd "$(dirname "$0")/.."
if ! command -v mono >/dev/null || [ ! -e /usr/lib/libgdiplus.so ] || ! command -v ffmpeg >/dev/null || ! command -v xvfb-run >/dev/null; then
    apt-get update && apt-get install -y --no-install-recommends mono-complete libgdiplus ffmpeg xvfb xauth
fi
command -v npm >/dev/null || apt-get install -y --no-install-recommends nodejs npm
(cd stubs/FIT2LanvaVanCSV && npm ci --no-audit --no-fund)
dotnet build tests/WelriRa.Tests
# MONO_IOMAP lets the program's backslash paths work; xvfb-run gives the WinForms chart control a display.
MONO_IOMAP=all xvfb-run -a mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/WelriRa.Tests/bin/Debug/net48/WelriRa.Tests.dll "$@"
