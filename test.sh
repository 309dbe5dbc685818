#!/usr/bin/env bash
# Builds the library and runs its tests under Mono, with the PostgreSQL database that the tests'
# "Default" connection string names. Installs what a new machine lacks.
set -euo pipefail
cd "$(dirname "$0")"

if ! command -v mono >/dev/null || ! ldconfig -p | grep -q libgdiplus; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete libgdiplus
fi
if ! command -v pg_ctlcluster >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi

pg_ctlcluster 15 main start 2>/dev/null || true
psql_admin() { su postgres -c "psql -v ON_ERROR_STOP=1 -tAc \"$1\""; }
if [ "$(psql_admin "SELECT 1 FROM pg_roles WHERE rolname = 'galberix'")" != "1" ]; then
    psql_admin "CREATE ROLE galberix LOGIN PASSWORD 'galberix'"
fi
if [ "$(psql_admin "SELECT 1 FROM pg_database WHERE datname = 'galberix'")" != "1" ]; then
    psql_admin "CREATE DATABASE galberix OWNER galberix"
fi

dotnet build examples/ConsoleHost
MONO_IOMAP=all MONO_EVENTLOG_TYPE=local dotnet test tests/GALBERIX.Monitoring.Utility.Tests.csproj "$@"
