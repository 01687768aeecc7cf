#!/bin/bash
# Builds src/ and runs the tests, with the SQL Server stand-in on a fresh database file.
set -e
cd "$(dirname "$0")"
dotnet build src
rm -f test.db
python3 stubs/sqlserver.py test.db src/Login/USERS.sql &
trap "kill $!" EXIT
dotnet test tests
