#!/usr/bin/env bash
# InquiryManager を起動する: MariaDB（動いていなければ）、SQL Server の代替、ビルド、fastcgi-mono-server4、nginx。
# http://127.0.0.1:8080/Default.aspx で開く。終了すると起動したものを止める。
set -euo pipefail
cd "$(dirname "$0")"
trap 'kill $(jobs -p) 2>/dev/null; wait' EXIT

wait_for() { for _ in $(seq 120); do eval "$1" >/dev/null 2>&1 && return; sleep 0.5; done; echo "timed out: $1" >&2; exit 1; }

if ! mariadb-admin ping >/dev/null 2>&1; then
    mkdir -p /run/mysqld && chown mysql: /run/mysqld
    mariadbd --user=mysql &
    wait_for "mariadb-admin ping"
fi

dotnet build src/InquiryManager.csproj -nologo -v q
dotnet build stubs/SqlServer/SqlServer.csproj -nologo -v q -o stubs/SqlServer/bin

dotnet stubs/SqlServer/bin/SqlServer.dll src/App_Data/CreateDatabase.sql &
wait_for "(: </dev/tcp/127.0.0.1/1433)"
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 &
nginx -p "$PWD" -c nginx.conf &
wait_for "(: </dev/tcp/127.0.0.1/8080)"
echo "InquiryManager: http://127.0.0.1:8080/Default.aspx"
wait
