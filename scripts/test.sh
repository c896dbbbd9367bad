#!/usr/bin/env bash
# Installs what a clean machine lacks, builds everything and runs the tests under Mono as the unprivileged user
# (PostgreSQL refuses to run as root). Prints "N passed, N failed" and fails when a test fails.
set -euo pipefail
cd "$(dirname "$0")/.."
command -v mono-service >/dev/null || { apt-get update -qq; DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete >/dev/null; }
id occounter >/dev/null 2>&1 || useradd --create-home --shell /bin/bash occounter
dotnet build Program.sln -nologo -v q
run=/tmp/octests
rm -rf "$run" && cp -r tests/OCTests/bin/Debug/net48 "$run"
cp -r "$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net472" "$run/runner"
chown -R occounter "$run"
status=0
runuser -u occounter -- env PATH="/usr/lib/postgresql/15/bin:$PATH" HOME=/home/occounter \
  mono "$run/runner/xunit.console.exe" "$run/OCTests.dll" -noshadow -parallel none -xml "$run/result.xml" || status=$?
passed=$(grep -o 'passed="[0-9]*"' "$run/result.xml" | head -1 | tr -dc 0-9)
failed=$(grep -o 'failed="[0-9]*"' "$run/result.xml" | head -1 | tr -dc 0-9)
echo "${passed:-0} passed, ${failed:-0} failed"
exit $status
