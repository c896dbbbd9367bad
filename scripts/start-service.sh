#!/usr/bin/env bash
# Builds OCService and starts it in the foreground under mono-service as the unprivileged user "occounter",
# with PostgreSQL's bin folder on PATH and the VideoXpert stand-in file set. Ctrl+C stops it.
set -euo pipefail
cd "$(dirname "$0")/.."
command -v mono-service >/dev/null || { apt-get update -qq; DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete >/dev/null; }
id occounter >/dev/null 2>&1 || useradd --create-home --shell /bin/bash occounter
dotnet build OCService/OCService.csproj -nologo -v q
dir=/home/occounter/ocservice
mkdir -p "$dir" && cp -r OCService/bin/Debug/net48/. "$dir" && chown -R occounter "$dir"
exec runuser -u occounter -- env PATH="/usr/lib/postgresql/15/bin:$PATH" HOME=/home/occounter \
  VXSDK_STANDIN_FILE="${VXSDK_STANDIN_FILE:-$dir/vx-standin.json}" VXSDK_EVENTS_FILE="${VXSDK_EVENTS_FILE:-$dir/vx-events.jsonl}" \
  mono-service --no-daemon -d:"$dir" -l:"$dir/ocservice.lock" OCService.exe
