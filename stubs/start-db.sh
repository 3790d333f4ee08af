#!/usr/bin/env bash
# Stand-in for the analysis platform's database server: starts a throwaway PostgreSQL cluster
# on 127.0.0.1 (port STUB_PGPORT, default 55432; user postgres, trust login, so any password
# does), then loads the program's own table (src/app_dmtreport.sql) and the platform's schemas
# for one prefix (stubs/platform.sql, prefix app unless given), with the delivery folder
# stubs/delivery as the source folder. Run again, it starts afresh.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
cd /  # the postgres user may not read the caller's folder
port=${STUB_PGPORT:-55432}
data=${STUB_PGDATA:-/tmp/rescan-stub-pg}
bin=$(dirname "$(command -v initdb || ls /usr/lib/postgresql/*/bin/initdb | tail -n 1)")
as_pg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }

if [ -f "$data/postmaster.pid" ]; then as_pg "$bin/pg_ctl" -D "$data" -m fast -w stop >/dev/null || true; fi
rm -rf "$data" && mkdir -p "$data"
if [ "$(id -u)" = 0 ]; then chown postgres "$data"; fi
as_pg "$bin/initdb" -D "$data" -U postgres --auth=trust >/dev/null
as_pg "$bin/pg_ctl" -D "$data" -l "$data/server.log" -w \
  -o "-c listen_addresses=127.0.0.1 -c port=$port -c unix_socket_directories=$data" start >/dev/null

psql=(psql -X -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -p "$port" -U postgres -d postgres)
"${psql[@]}" -f "$here/../src/app_dmtreport.sql"
"${psql[@]}" -v prefix="${1:-app}" -v delivery="$here/delivery" -f "$here/platform.sql"
echo "stand-in database ready on 127.0.0.1:$port"
