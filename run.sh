#!/usr/bin/env bash
# Builds the program and the stand-in server (stubs/Server, its sample data), starts the server unless one already listens on PORT,
# then MelnoDor pointed at it through http_proxy. Usage: ./run.sh [LINK...]
#   RATE=<KB/s> slows the serving of files so that a transfer can be stopped by hand; PORT (default 18080).
set -e
cd "$(dirname "$0")"
PORT=${PORT:-18080}
dotnet build -nologo -v q stubs/Server/Server.csproj >/dev/null
dotnet build -nologo -v q src/MelnoDor.csproj >/dev/null
if ! (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null; then
    dotnet stubs/Server/bin/Debug/net10.0/MelnoDorServer.dll --port "$PORT" --rate "${RATE:-0}" >"${TMPDIR:-/tmp}/melnodor-server.log" 2>&1 &
    server=$!
    trap 'kill $server 2>/dev/null' EXIT
    until (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null; do sleep 0.2; done
fi
http_proxy="http://127.0.0.1:$PORT" dotnet src/bin/Debug/net10.0/MelnoDor.dll "$@"
