#!/usr/bin/env bash
# Builds the solution and runs all tests on Mono.
set -euo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all

dotnet build Backend.sln -nologo -clp:ErrorsOnly
dotnet test Backend.sln --no-build -nologo "$@"
