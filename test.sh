#!/bin/bash
# Builds everything, starts the stub web services server for the tests, runs them and stops it.
set -euo pipefail
cd "$(dirname "$0")"

dotnet build PelriVan.slnx
Logging__LogLevel__Default=Warning dotnet stubs/WebServiceStub/bin/Debug/net10.0/WebServiceStub.dll &
server=$!
trap 'kill $server 2>/dev/null || true' EXIT
for i in $(seq 60); do
    (echo > /dev/tcp/127.0.0.1/5085) 2>/dev/null && break
    sleep 1
done
# Under Mono, once a web service proxy has run, ConfigurationManager no longer reads the test
# App.config, so the tests that read it run in a process of their own.
dotnet test tests/PelriVan.Tests --no-build --filter "FullyQualifiedName!~WebServiceTests"
dotnet test tests/PelriVan.Tests --no-build --filter "FullyQualifiedName~WebServiceTests"
