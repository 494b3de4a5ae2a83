#!/usr/bin/env bash
# Starts and stops what the tests and the example need: MariaDB on its own data folder and a loopback port,
# with the database/ scripts loaded into the database dbo, and the SQL Server stand-in (stubs/SqlServer) in
# front of it. Source it, then call services_start / services_stop.
ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
RUN="$ROOT/.run"
MARIADB_PORT="${MARIADB_PORT:-13306}"
SQLSERVER_PORT="${SQLSERVER_PORT:-14330}"

services_install() {
  command -v mariadbd >/dev/null 2>&1 || [ -x /usr/sbin/mariadbd ] && return 0
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
}

services_start() {
  services_install || return 1
  mkdir -p "$RUN"
  local data="$RUN/mariadb" sock="$RUN/mariadb.sock"
  rm -rf "$data" && mkdir -p "$data"
  mariadb-install-db --no-defaults --datadir="$data" --user=root --lower-case-table-names=1 >"$RUN/mariadb-install.log" 2>&1 || { cat "$RUN/mariadb-install.log"; return 1; }
  /usr/sbin/mariadbd --no-defaults --datadir="$data" --user=root --socket="$sock" --port="$MARIADB_PORT" \
    --bind-address=127.0.0.1 --lower-case-table-names=1 --skip-log-bin --pid-file="$RUN/mariadb.pid" \
    --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci >"$RUN/mariadb.log" 2>&1 &
  for _ in $(seq 1 60); do mariadb --no-defaults -S "$sock" -uroot -e "SELECT 1" >/dev/null 2>&1 && break; sleep 0.5; done
  mariadb --no-defaults -S "$sock" -uroot -e "CREATE DATABASE dbo; CREATE USER 'fiscal'@'127.0.0.1' IDENTIFIED BY 'fiscal'; GRANT ALL ON *.* TO 'fiscal'@'127.0.0.1';" || return 1
  for f in "$ROOT"/database/*.sql; do
    [ -e "$f" ] || continue
    mariadb --no-defaults -S "$sock" -uroot dbo <"$f" || { echo "failed to load $f"; return 1; }
  done
  export SQLSERVER_STANDIN_MARIADB="Server=127.0.0.1;Port=$MARIADB_PORT;User ID=fiscal;Password=fiscal;Database=dbo"
  dotnet run --no-build --project "$ROOT/stubs/SqlServer/SqlServer.csproj" -- --port "$SQLSERVER_PORT" >"$RUN/sqlserver.log" 2>&1 &
  echo $! >"$RUN/sqlserver.pid"
  for _ in $(seq 1 60); do grep -q "listening" "$RUN/sqlserver.log" 2>/dev/null && break; sleep 0.5; done
  grep -q "listening" "$RUN/sqlserver.log" || { cat "$RUN/sqlserver.log"; return 1; }
  export FISCAL_PRINCIPAL_CONNECTION="Data Source=127.0.0.1,$SQLSERVER_PORT;Initial Catalog=dbo;User ID=sa;Password=x;Encrypt=false;Pooling=true"
}

services_stop() {
  [ -f "$RUN/sqlserver.pid" ] && { pkill -P "$(cat "$RUN/sqlserver.pid")" 2>/dev/null; kill "$(cat "$RUN/sqlserver.pid")" 2>/dev/null; rm -f "$RUN/sqlserver.pid"; }
  [ -f "$RUN/mariadb.pid" ] && { kill "$(cat "$RUN/mariadb.pid")" 2>/dev/null; for _ in $(seq 1 40); do [ -f "$RUN/mariadb.pid" ] || break; sleep 0.25; done; }
  return 0
}
