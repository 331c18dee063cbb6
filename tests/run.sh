#!/usr/bin/env bash
# The one command that builds everything and runs the tests: bash tests/run.sh
set -euo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
dotnet build CALLAZAEFAKTURY.slnx -v q -nologo
RUNNER="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
set +e
# WinForms windows (mapper, dialogs) need a display: a virtual one when there is none
XVFB=""; [ -n "${DISPLAY:-}" ] || XVFB="xvfb-run -a"
$XVFB mono "$RUNNER" tests/bin/CALLAZA.EFAKTURY.Tests.dll -noshadow -parallel none | tee /tmp/xunit.out
rc=${PIPESTATUS[0]}
set -e
total=$(grep -oE 'Total: [0-9]+' /tmp/xunit.out | tail -1 | grep -oE '[0-9]+' || echo 0)
failed=$(grep -oE 'Failed: [0-9]+' /tmp/xunit.out | tail -1 | grep -oE '[0-9]+' || echo 0)
errors=$(grep -oE 'Errors: [0-9]+' /tmp/xunit.out | tail -1 | grep -oE '[0-9]+' || echo 0)
skipped=$(grep -oE 'Skipped: [0-9]+' /tmp/xunit.out | tail -1 | grep -oE '[0-9]+' || echo 0)
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"
[ "$rc" -eq 0 ] && [ "$total" -gt 0 ]
