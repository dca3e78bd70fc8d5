#!/usr/bin/env bash
# Builds everything and runs all tests, with Azurite serving the Table API on 127.0.0.1:10002 for the run.
set -u
cd "$(dirname "$0")"
stubs/node_modules/.bin/azurite-table --tableHost 127.0.0.1 --tablePort 10002 --inMemoryPersistence --silent &
azurite=$!
for _ in $(seq 100); do (echo > /dev/tcp/127.0.0.1/10002) 2>/dev/null && break; sleep 0.2; done
dotnet test tests/Norrelix.Log.Producer.Tests
status=$?
kill $azurite
exit $status
