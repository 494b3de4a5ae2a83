#!/usr/bin/env bash
# Builds, starts MariaDB and the SQL Server stand-in, loads database/, runs the example, and stops both.
set -u
ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
source "$ROOT/scripts/services.sh"
cd "$ROOT"
dotnet build FiscalLibrary.slnx -nologo -v q || exit 1
trap services_stop EXIT
services_start || exit 1
dotnet run --no-build --project examples/Exemplo/Exemplo.csproj
