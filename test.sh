#!/bin/bash
# Builds src/ and runs the tests.
set -e
cd "$(dirname "$0")"
dotnet build src
dotnet test tests
