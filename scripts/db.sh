#!/usr/bin/env bash
# Private MariaDB for the tests, the stand-in for the SQL Server/Oracle course database:
# 127.0.0.1 only, a free port, data under .run/mariadb (git-ignored), lower_case_table_names=1.
#   scripts/db.sh start   fresh data dir, start, wait; prints the connection string
#   scripts/db.sh stop    shut it down
#   scripts/db.sh url     prints the connection string of the running instance
#   scripts/db.sh create lissy|privoria [database]
#                         a fresh course database (LISSY: dbo, sql_mode MSSQL; Privoria: default privoria, ORACLE) from
#                         the plug-in's Schema/ script, migrated by SqlMigrationRunner (needs the build); prints its
#                         connection string
set -euo pipefail
cd "$(dirname "$0")/.."
D="$PWD/.run/mariadb"

url() { echo "Server=127.0.0.1;Port=$(cat "$D/port");User ID=root;Password=;"; }

case "${1:-}" in
start)
    "$0" stop >/dev/null 2>&1 || true
    rm -rf "$D"
    mkdir -p "$D"
    port=$(python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
    echo "$port" > "$D/port"
    mariadb-install-db --user=root --datadir="$D/data" --auth-root-authentication-method=normal \
        --lower-case-table-names=1 --skip-test-db >"$D/install.log" 2>&1
    mariadbd --no-defaults --user=root --datadir="$D/data" --socket="$D/m.sock" --pid-file="$D/m.pid" \
        --port="$port" --bind-address=127.0.0.1 --lower-case-table-names=1 \
        --log-error="$D/error.log" --skip-log-bin >/dev/null 2>&1 &
    for _ in $(seq 1 60); do
        if mariadb-admin -uroot -h127.0.0.1 -P"$port" ping >/dev/null 2>&1; then url; exit 0; fi
        sleep 0.5
    done
    echo "MariaDB did not start; see $D/error.log" >&2
    exit 1
    ;;
stop)
    [ -f "$D/port" ] || exit 0
    mariadb-admin -uroot -h127.0.0.1 -P"$(cat "$D/port")" shutdown >/dev/null 2>&1 || true
    if [ -f "$D/m.pid" ]; then
        pid=$(cat "$D/m.pid")
        for _ in $(seq 1 60); do kill -0 "$pid" 2>/dev/null || break; sleep 0.5; done
    fi
    rm -f "$D/port"
    ;;
url)
    url
    ;;
create)
    case "${2:-}" in
    lissy) db=dbo mode=MSSQL dbtype=MSSQL target=LISSY schema=005_cyvivanConnectLISSY/Schema/lissy.sql ;;
    privoria) db=${3:-privoria} mode=ORACLE dbtype=Oracle target=Privoria schema=004_cyvivanConnectPrivoria/Schema/privoria.sql ;;
    *) echo "usage: $0 create lissy|privoria [database]" >&2; exit 2 ;;
    esac
    port=$(cat "$D/port")
    mariadb -uroot -h127.0.0.1 -P"$port" \
        -e "DROP DATABASE IF EXISTS $db; CREATE DATABASE $db CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci"
    # One batch, as TestDatabases sends it: the client splits at no delimiter, so function bodies keep their ';'.
    mariadb -uroot -h127.0.0.1 -P"$port" --init-command="SET SESSION sql_mode='$mode'" --delimiter='/*no delimiter*/' "$db" < "$schema"
    bin="$PWD/006_cyvivanConnect/bin/Release"
    # csharp (Mono's C# shell) exits with 0 even where the code throws: success is the line it prints. RabbitMQ.Client
    # is named first, or Mono binds the older one of its GAC.
    out=$(MONO_PATH="$bin" csharp -r:"$bin/RabbitMQ.Client.dll" -r:"$bin/cyvivan.Connect.ServiceInterface.dll" -r:"$bin/cyvivan.Connect.ServiceModel.dll" -e "
        var info = cyvivan.Connect.ServiceInterface.Migrations.SqlMigrationRunner.MigrateToLatest(new cyvivan.Connect.ServiceModel.TargetSystemConfig {
            ConnectionString = \"$(url)Database=$db;\", DbType = cyvivan.Connect.ServiceModel.DbTypeEnum.$dbtype,
            TargetType = cyvivan.Connect.ServiceModel.TargetSystemEnum.$target });
        System.Console.WriteLine(\"$db migrated from version \" + info.OldVersion + \" to \" + info.TargetVersion);" 2>&1)
    echo "$out" >&2
    grep -q "^$db migrated from version" <<<"$out" || exit 1
    echo "$(url)Database=$db;"
    ;;
*)
    echo "usage: $0 start|stop|url|create" >&2
    exit 2
    ;;
esac
