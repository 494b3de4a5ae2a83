#!/usr/bin/env bash
# Builds, starts MariaDB and the SQL Server stand-in, loads database/, runs the tests, stops both, and prints
# "N passed, N failed" last.
set -u
ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
source "$ROOT/scripts/services.sh"
cd "$ROOT"
dotnet build FiscalLibrary.slnx -nologo -v q || exit 1
trap services_stop EXIT
services_start || exit 1
rm -rf "$RUN/results"
dotnet test tests/FiscalLibrary.Tests --no-build -nologo --logger "trx;LogFileName=results.trx" --results-directory "$RUN/results"
status=$?
counters=$(grep -o '<Counters [^>]*>' "$RUN/results/results.trx" 2>/dev/null)
passed=$(echo "$counters" | grep -o 'passed="[0-9]*"' | grep -o '[0-9]*')
failed=$(echo "$counters" | grep -o 'failed="[0-9]*"' | grep -o '[0-9]*')
echo "${passed:-0} passed, ${failed:-0} failed"
[ "${passed:-0}" -gt 0 ] || exit 1
exit $status
