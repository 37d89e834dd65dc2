#!/bin/bash
# Starts the backend stand-in and the app together: host/run.sh <edition 0|1> [white label] [-i]
# (port BACKEND_PORT, default 5080; the phone's files in DORVENO_DATA_DIR). Stops the backend when the app ends.
set -e
cd "$(dirname "$0")/.."
PORT=${BACKEND_PORT:-5080}
LOG=${TMPDIR:-/tmp}/dorveno-backend-$PORT.log
for p in stubs/Backend/DorveNo.Backend.csproj host/DorveNo.Host.csproj; do
  out=$(dotnet build "$p" -v q -nologo 2>&1) || { echo "$out" | grep -E "error" | sort -u; exit 1; }
done
dotnet stubs/Backend/bin/Debug/net10.0/DorveNo.Backend.dll --port "$PORT" >"$LOG" 2>&1 &
BACKEND=$!
trap 'kill $BACKEND 2>/dev/null' EXIT
for i in $(seq 100); do grep -q "Backend stand-in on" "$LOG" 2>/dev/null && break; kill -0 $BACKEND 2>/dev/null || { cat "$LOG"; exit 1; }; sleep 0.2; done
export HTTPS_PROXY=http://127.0.0.1:$PORT HTTP_PROXY=http://127.0.0.1:$PORT SSL_CERT_FILE=$PWD/stubs/Backend/ca.pem
dotnet host/bin/Debug/net10.0/DorveNo.Host.dll "$@"
