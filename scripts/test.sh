#!/bin/bash
# The one test command: builds everything, starts the servers the tests need
# (scripts/servers.sh), runs the xunit tests under Mono, and stops the servers.
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
export RUN_DIR="${RUN_DIR:-/tmp/hrms-run}"
export MONO_EVENTLOG_TYPE="local:$RUN_DIR/eventlog"
cd "$ROOT"
dotnet build HRMSEmailService.sln
trap '"$ROOT/scripts/servers.sh" stop' EXIT
"$ROOT/scripts/servers.sh" start
dotnet test HRMSEmailService.sln --no-build "$@"
