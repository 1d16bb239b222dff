#!/usr/bin/env bash
# Installs (on a fresh machine) and starts the servers the tests use, all on 127.0.0.1:
# MariaDB 13306, PostgreSQL 15432, Firebird 3050, Azurite blob 10000, s3rver 14568, SMTP 10025.
# The tests read the same addresses (tests/Calritix.Backup.Tests/TestServers.cs).
set -euo pipefail
STATE=/tmp/calritix-test-servers
PASSWORD=Calritix.Test1
mkdir -p "$STATE"

need_apt=()
command -v mariadbd >/dev/null || need_apt+=(mariadb-server)
[ -x /usr/lib/postgresql/15/bin/initdb ] || need_apt+=(postgresql)
[ -x /usr/sbin/firebird ] || need_apt+=(firebird3.0-server)
/usr/bin/python3 -c "import aiosmtpd" 2>/dev/null || need_apt+=(python3-aiosmtpd)
if [ ${#need_apt[@]} -gt 0 ]; then
  apt-get update -q >/dev/null
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q "${need_apt[@]}" >/dev/null
fi
need_npm=()
command -v azurite >/dev/null || need_npm+=(azurite)
command -v s3rver >/dev/null || need_npm+=(s3rver)
if [ ${#need_npm[@]} -gt 0 ]; then
  npm install -g --silent "${need_npm[@]}" >/dev/null
fi

wait_port() { # port name
  for _ in $(seq 1 60); do
    if (exec 3<>/dev/tcp/127.0.0.1/"$1") 2>/dev/null; then return 0; fi
    sleep 0.5
  done
  echo "$2 did not start on port $1" >&2
  return 1
}
running() { (exec 3<>/dev/tcp/127.0.0.1/"$1") 2>/dev/null; }

# MariaDB
if ! running 13306; then
  if [ ! -d "$STATE/mysql/mysql" ]; then
    mariadb-install-db --user=root --datadir="$STATE/mysql" --auth-root-authentication-method=normal >/dev/null
  fi
  mariadbd --user=root --datadir="$STATE/mysql" --socket="$STATE/mysql.sock" --port=13306 \
    --bind-address=127.0.0.1 --pid-file="$STATE/mysql.pid" >"$STATE/mysql.log" 2>&1 &
  wait_port 13306 MariaDB
  mariadb --socket="$STATE/mysql.sock" -uroot -e \
    "DELETE FROM mysql.global_priv WHERE User=''; FLUSH PRIVILEGES; CREATE USER IF NOT EXISTS 'calritix'@'%' IDENTIFIED BY '$PASSWORD'; GRANT ALL ON *.* TO 'calritix'@'%' WITH GRANT OPTION; FLUSH PRIVILEGES;"
fi

# PostgreSQL (runs as the postgres user)
if ! running 15432; then
  PG=/usr/lib/postgresql/15/bin
  if [ ! -f "$STATE/pg/PG_VERSION" ]; then
    mkdir -p "$STATE/pg"; chown postgres "$STATE/pg"
    echo "$PASSWORD" >"$STATE/pgpass"; chown postgres "$STATE/pgpass"
    runuser -u postgres -- "$PG/initdb" -D "$STATE/pg" -U calritix --pwfile="$STATE/pgpass" \
      --auth=scram-sha-256 >/dev/null
  fi
  runuser -u postgres -- "$PG/pg_ctl" -D "$STATE/pg" -l "$STATE/pg/server.log" -w \
    -o "-p 15432 -k $STATE/pg -c listen_addresses=127.0.0.1" start >/dev/null
  wait_port 15432 PostgreSQL
fi

# Firebird 3 (SYSDBA's password set through the embedded security database)
if ! running 3050; then
  echo "create or alter user SYSDBA password '$PASSWORD' using plugin Srp; commit;" | \
    isql-fb -user SYSDBA /var/lib/firebird/3.0/system/security3.fdb >/dev/null
  chown -R firebird:firebird /var/lib/firebird
  mkdir -p "$STATE/firebird"; chown firebird:firebird "$STATE/firebird"; chmod 777 "$STATE/firebird"
  runuser -u firebird -- /usr/sbin/firebird >"$STATE/firebird.log" 2>&1 &
  wait_port 3050 Firebird
fi

# Azurite (blob service only)
if ! running 10000; then
  azurite-blob --silent --blobHost 127.0.0.1 --blobPort 10000 --location "$STATE/azurite" \
    --skipApiVersionCheck >"$STATE/azurite.log" 2>&1 &
  wait_port 10000 Azurite
fi

# s3rver (S3-compatible)
if ! running 14568; then
  mkdir -p "$STATE/s3"
  s3rver --silent --address 127.0.0.1 --port 14568 --directory "$STATE/s3" >"$STATE/s3rver.log" 2>&1 &
  wait_port 14568 s3rver
fi

# SMTP sink: each message is written to $STATE/mail as an .eml file
if ! running 10025; then
  mkdir -p "$STATE/mail"
  /usr/bin/python3 - "$STATE/mail" >"$STATE/smtp.log" 2>&1 <<'PY' &
import asyncio, sys, time, uuid, pathlib
from aiosmtpd.controller import Controller
folder = pathlib.Path(sys.argv[1])
class Sink:
    async def handle_DATA(self, server, session, envelope):
        (folder / f"{time.time_ns()}-{uuid.uuid4().hex}.eml").write_bytes(envelope.original_content)
        return "250 OK"
controller = Controller(Sink(), hostname="127.0.0.1", port=10025)
controller.start()
while True:
    time.sleep(3600)
PY
  wait_port 10025 SMTP
fi
echo "test servers ready in $STATE"
