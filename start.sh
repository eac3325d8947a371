#!/usr/bin/env bash
# Starts the server stand-in on loopback, then the host pointed at it; stops the server on exit.
set -u
cd "$(dirname "$0")"
url=${WEB_SERVER_URL:-http://127.0.0.1:5080}
dotnet build stubs/Server -v q -nologo >/dev/null && dotnet build host -v q -nologo >/dev/null || exit 1
dotnet run --no-build --project stubs/Server -- --urls "$url" >/dev/null 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
until curl -s -o /dev/null -I "$url/"; do sleep 0.2; done
WEB_SERVER_URL=$url dotnet run --no-build --project host
