#!/usr/bin/env bash
# Builds the solution, starts the private MariaDB (scripts/db.sh), runs all tests on Mono, stops the database.
# The tests find the database through CYVIVAN_TEST_DB (a MySqlConnector connection string without a database).
set -euo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all

dotnet build Backend.sln -nologo -clp:ErrorsOnly
trap 'scripts/db.sh stop' EXIT
CYVIVAN_TEST_DB="$(scripts/db.sh start)"
export CYVIVAN_TEST_DB
dotnet test Backend.sln --no-build -nologo "$@"
