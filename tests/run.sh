#!/usr/bin/env bash
# Builds the solution and the stand-ins, then runs the xunit tests under Mono and Xvfb.
# The failed tests are listed again at the end; the last line printed is "N passed, N failed"; the exit code is non-zero when a test fails.
set -uo pipefail
cd "$(dirname "$0")/.."
export LD_PRELOAD="$PWD/stubs/bin/libptyshim.so" MONO_IOMAP=all LANG=en_US.ISO-8859-1 LC_ALL=en_US.ISO-8859-1
[ -f stubs/build.sh ] && { bash stubs/build.sh || exit 1; }
dotnet build Galvonia.sln -c Release -nologo -v q -clp:ErrorsOnly || exit 1
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
mkdir -p tests/out
# stand-ins left behind by an earlier run that was killed (their parent is gone) would hold their ports
pkill -P 1 -f "$PWD/stubs/" || true
# the tests start once the X server's socket is there (in one run on a busy machine no window could open; its cause is not known, see tests/out/xvfb.log)
xvfb-run -a -e tests/out/xvfb.log sh -c 'for i in $(seq 100); do [ -e /tmp/.X11-unix/X${DISPLAY#:} ] && break; sleep 0.1; done; exec mono "$@"' mono "$runner" tests/bin/Release/net48/Tests.dll -parallel none -noshadow "$@" 2>&1 | tee tests/out/run.log
total=$(grep -aoP 'Total: \K[0-9]+' tests/out/run.log | tail -1)
failed=$(grep -aoP 'Failed: \K[0-9]+' tests/out/run.log | tail -1)
errors=$(grep -aoP 'Errors: \K[0-9]+' tests/out/run.log | tail -1)
skipped=$(grep -aoP 'Skipped: \K[0-9]+' tests/out/run.log | tail -1)
total=${total:-0}; failed=$(( ${failed:-0} + ${errors:-1} )); skipped=${skipped:-0}
passed=$(( total - failed - skipped ))
grep -a -A12 '\[FAIL\]' tests/out/run.log
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ] && [ "$total" -gt 0 ]
