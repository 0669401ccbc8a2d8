#!/usr/bin/env bash
# Builds and starts the whole program: the SQL Server stand-in (stubs/SqlServer) with both databases
# on localhost:1433, the server site (Data.asmx) on localhost:4153 and the client site (Index.aspx) on
# localhost:8080, each site through fastcgi-mono-server4 behind nginx (nginx.conf).
#   ./run.sh        serves until ended (Ctrl-C), then stops what it started
#   ./run.sh test   runs the tests against them, then stops what it started
set -euo pipefail
cd "$(dirname "$0")"
root=$PWD
pids=()

stop() {
    [ -f .run/nginx.pid ] && nginx -p "$root/" -c nginx.conf -e .run/nginx-error.log -s stop 2>/dev/null || true
    [ ${#pids[@]} -eq 0 ] || kill "${pids[@]}" 2>/dev/null || true
    wait 2>/dev/null || true
}
trap stop EXIT
trap 'exit 130' INT TERM

for project in stubs/SqlServer Client/src Server/src tests; do
    dotnet build "$project" -nologo -v quiet
done

rm -rf .run && mkdir -p .run
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll 1433 ClientDB=Client/ClientDB.sql ServerDB=Server/ServerDB.sql > .run/sqlserver.log 2>&1 &
pids+=($!)
fastcgi-mono-server4 /applications=/:"$root/Server/src" /socket=tcp:127.0.0.1:9153 > .run/server.log 2>&1 &
pids+=($!)
fastcgi-mono-server4 /applications=/:"$root/Client/src" /socket=tcp:127.0.0.1:9080 > .run/client.log 2>&1 &
pids+=($!)
nginx -p "$root/" -c nginx.conf -e .run/nginx-error.log

for url in http://localhost:4153/Data.asmx http://localhost:8080/Index.aspx; do
    for i in $(seq 120); do
        curl -sf -o /dev/null "$url" && break
        [ "$i" -lt 120 ] || { echo "$url does not answer" >&2; exit 1; }
        sleep 1
    done
done

if [ "${1:-}" = test ]; then
    dotnet test tests --no-build -nologo
else
    echo "Open http://localhost:8080/Index.aspx (Ctrl-C stops)"
    wait
fi
