#!/usr/bin/env bash
# The start command: builds everything, starts the web service replacement on 127.0.0.1 and runs
# the app on the console host with http_proxy pointing at it. Commands come from standard input.
set -eu
cd "$(dirname "$0")/.."
if ! command -v espeak-ng >/dev/null; then
    apt-get update -qq && apt-get install -y -qq espeak-ng >/dev/null
fi
dotnet build RennoTro.sln -nologo -v q >&2
port=${WEBSERVICE_PORT:-5080}
dotnet stubs/WebService/bin/Debug/net10.0/WebService.dll --urls "http://127.0.0.1:$port" >&2 &
service=$!
trap 'kill $service 2>/dev/null' EXIT
until (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do sleep 0.2; done
http_proxy="http://127.0.0.1:$port" dotnet example/bin/Debug/net10.0/Example.dll
