#!/bin/bash
# Starts or stops what the jobs and tests talk to, all on 127.0.0.1:
#   PostgreSQL 15 (as the postgres user), the SQL Server stand-in (stubs/SqlServerStandIn) that
#   loads src/Database/HRMSSchema.sql, and Debian's aiosmtpd writing received mail to a Maildir.
# Usage: scripts/servers.sh start|stop   (build the solution first: dotnet build)
# Settings: RUN_DIR (default /tmp/hrms-run), PG_PORT (54329), SQL_PORT (14330), SMTP_PORT (2525).
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
RUN_DIR="${RUN_DIR:-/tmp/hrms-run}"
PG_PORT="${PG_PORT:-54329}"
SQL_PORT="${SQL_PORT:-14330}"
SMTP_PORT="${SMTP_PORT:-2525}"
PG_BIN="$(ls -d /usr/lib/postgresql/15/bin)"
as_postgres() { if [ "$(id -u)" = 0 ]; then su postgres -s /bin/bash -c "$1"; else bash -c "$1"; fi; }

stop() {
    for name in standin smtp; do
        [ -f "$RUN_DIR/$name.pid" ] && kill "$(cat "$RUN_DIR/$name.pid")" 2>/dev/null || true
        rm -f "$RUN_DIR/$name.pid"
    done
    [ -d "$RUN_DIR/pg" ] && as_postgres "$PG_BIN/pg_ctl -D '$RUN_DIR/pg' -m fast stop" >/dev/null 2>&1 || true
}

wait_port() {
    for _ in $(seq 1 100); do
        (echo >"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0
        sleep 0.2
    done
    echo "nothing listens on port $1" >&2; cat "$RUN_DIR"/*.log >&2; return 1
}

start() {
    stop
    rm -rf "$RUN_DIR"
    mkdir -p "$RUN_DIR"
    chmod 777 "$RUN_DIR"
    as_postgres "$PG_BIN/initdb -D '$RUN_DIR/pg' -A trust -U postgres >'$RUN_DIR/initdb.log'"
    # No autovacuum: the tables stay unanalyzed, so PostgreSQL keeps one plan, and one row order,
    # for the reminder query (which has no ORDER BY) through a test run.
    as_postgres "$PG_BIN/pg_ctl -D '$RUN_DIR/pg' -l '$RUN_DIR/pg.log' -w -o '-p $PG_PORT -k $RUN_DIR -c listen_addresses=127.0.0.1 -c autovacuum=off' start >/dev/null"
    as_postgres "$PG_BIN/createdb -h 127.0.0.1 -p $PG_PORT -U postgres hrms"
    dotnet "$ROOT/stubs/SqlServerStandIn/bin/Debug/net10.0/SqlServerStandIn.dll" "$SQL_PORT" \
        "Host=127.0.0.1;Port=$PG_PORT;Username=postgres;Database=hrms" "$ROOT/src/Database/HRMSSchema.sql" \
        >"$RUN_DIR/standin.log" 2>&1 &
    echo $! >"$RUN_DIR/standin.pid"
    # The queued HTML bodies are one long line: raise aiosmtpd's line limit (1001) so it takes them.
    /usr/bin/python3 -c 'import sys, aiosmtpd.smtp, aiosmtpd.main
aiosmtpd.smtp.SMTP.line_length_limit = 1 << 20
aiosmtpd.main.main(sys.argv[1:])' -n -l "127.0.0.1:$SMTP_PORT" -c aiosmtpd.handlers.Mailbox "$RUN_DIR/mail" \
        >"$RUN_DIR/smtp.log" 2>&1 &
    echo $! >"$RUN_DIR/smtp.pid"
    wait_port "$SQL_PORT"
    wait_port "$SMTP_PORT"
    echo "PostgreSQL :$PG_PORT, SQL Server stand-in :$SQL_PORT, SMTP :$SMTP_PORT (mail in $RUN_DIR/mail/new)"
}

"$1"
