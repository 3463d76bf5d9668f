#!/usr/bin/env bash
# Restores, builds PowerRIP.sln and runs the xunit tests under Mono in a virtual display,
# one process per test class (the program's forms and worker threads of one class don't outlive it).
set -uo pipefail
cd "$(dirname "$0")"
dotnet build PowerRIP.sln -nologo -v q || exit 1
export MONO_IOMAP=all
cd tests/PowerRIP.Tests/bin/Debug/net48
failed=0; passed=0
for cls in $(grep -ho "public class [A-Za-z]*Tests" ../../../*.cs | awk '{print $3}' | sort); do
  out=$(xvfb-run -a timeout 600 mono xunit.console.exe PowerRIP.Tests.dll -parallel none -class "PowerRIP.Tests.$cls" 2>&1); rc=$?
  echo "$out"
  total=$(echo "$out" | sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\).*/\1 \2 \3/p' | tail -1)
  if [ -z "$total" ]; then echo "$cls: test process failed (exit $rc)"; failed=$((failed+1)); continue; fi
  set -- $total; passed=$((passed+$1-$2-$3)); failed=$((failed+$2+$3))
  if [ $rc -ne 0 ] && [ $(($2+$3)) -eq 0 ]; then echo "$cls: test process failed (exit $rc)"; failed=$((failed+1)); fi
done
echo "$passed passed, $failed failed"
[ $failed -eq 0 ]
