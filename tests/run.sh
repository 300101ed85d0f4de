#!/usr/bin/env bash
# Builds the program, the device stand-in and the tests, then runs the tests under mono in a
# virtual X display, with a home folder of their own for user settings and application data.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build tests/t1.Tests.csproj -nologo -v q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
home=$(mktemp -d)
log="$home/xunit.log"
status=0
HOME="$home" MONO_IOMAP=all xvfb-run -a -s '-screen 0 1280x1024x24' \
	mono "$runner" tests/bin/Debug/net48/t1.Tests.dll -noappdomain -noshadow "$@" 2>&1 | tee "$log" || status=$?
summary=$(grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*' "$log" | tail -1)
total=$(echo "$summary" | sed 's/Total: \([0-9]*\).*/\1/')
errors=$(echo "$summary" | sed 's/.*Errors: \([0-9]*\).*/\1/')
failed=$(echo "$summary" | sed 's/.*Failed: \([0-9]*\)/\1/')
if [ -z "$summary" ]; then echo "no test summary"; exit 1; fi
echo "$((total - errors - failed)) passed, $((errors + failed)) failed"
exit $status
