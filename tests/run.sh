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
# Mono may hang unloading the test domain while a window thread of the UI is still going down: once
# the runner has said "Finished", it gets a minute to print its summary, then the per-test lines count
# (the whole run gets 30 minutes; it takes about two)
$XVFB mono "$RUNNER" tests/bin/CALLAZA.EFAKTURY.Tests.dll -noshadow -parallel none -verbose > /tmp/xunit.out 2>&1 &
pid=$!
tail -f /tmp/xunit.out --pid=$pid &
waited=0; elapsed=0
while kill -0 $pid 2>/dev/null; do
  sleep 2; elapsed=$((elapsed + 2))
  if grep -q '^  Finished:' /tmp/xunit.out; then waited=$((waited + 2)); fi
  if [ $waited -ge 60 ] || [ $elapsed -ge 1800 ]; then pkill -KILL -P $pid 2>/dev/null; kill -KILL $pid 2>/dev/null; pkill -KILL -f "xunit.console.exe tests/bin/CALLAZA.EFAKTURY.Tests.dll" 2>/dev/null; break; fi
done
wait $pid; rc=$?
set -e
if grep -q 'Total: [0-9]' /tmp/xunit.out; then
  total=$(grep -oE 'Total: [0-9]+' /tmp/xunit.out | tail -1 | grep -oE '[0-9]+')
  failed=$(( $(grep -oE 'Failed: [0-9]+' /tmp/xunit.out | tail -1 | grep -oE '[0-9]+') + $(grep -oE 'Errors: [0-9]+' /tmp/xunit.out | tail -1 | grep -oE '[0-9]+') ))
  skipped=$(grep -oE 'Skipped: [0-9]+' /tmp/xunit.out | tail -1 | grep -oE '[0-9]+')
  passed=$((total - failed - skipped))
elif grep -q '^  Finished:' /tmp/xunit.out; then
  failed=$(grep -c '\[FAIL\]$' /tmp/xunit.out || true)
  passed=$(( $(grep -c '\[FINISHED\]' /tmp/xunit.out || true) - failed ))
  rc=$([ "$failed" -eq 0 ] && echo 0 || echo 1)
else
  passed=0; failed=1
fi
echo "$passed passed, $failed failed"
[ "$rc" -eq 0 ] && [ "$failed" -eq 0 ] && [ "$passed" -gt 0 ]
