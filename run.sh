#!/bin/bash
# ./run.sh install | build | start | test   (PORT, FCGI_PORT: where nginx and fastcgi-mono-server4 listen)
set -e
cd "$(dirname "$0")"
PORT=${PORT:-8080}
FCGI_PORT=${FCGI_PORT:-9000}

psql_uci() { PGPASSWORD=uci psql -h 127.0.0.1 -U uci -d uci -q -v ON_ERROR_STOP=1 "$@"; }

# A new database uci: the SQL Server stand-in's built-ins, the schema, and the files given
new_database() {
    su postgres -c "psql -q -c 'drop database if exists uci' -c 'create database uci owner uci'"
    for f in stubs/sqlserver.sql db/schema.sql "$@"; do psql_uci -f "$f"; done
}

start_database() {
    pg_ctlcluster 15 main start 2>/dev/null || true
    su postgres -c "psql -tc \"select 1 from pg_roles where rolname = 'uci'\"" | grep -q 1 \
        || su postgres -c "psql -q -c \"create role uci login password 'uci'\""
}

start_site() {
    fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:$FCGI_PORT > /tmp/uciupload-fastcgi.log 2>&1 &
    FCGI_PID=$!
    sed -e "s/FCGI_PORT/$FCGI_PORT/; s/PORT;/$PORT;/" nginx.conf > /tmp/uciupload-nginx.conf
    nginx -c /tmp/uciupload-nginx.conf -p "$PWD/src" -g 'daemon off;' &
    NGINX_PID=$!
    trap 'kill $FCGI_PID $NGINX_PID 2>/dev/null' EXIT
    for i in $(seq 60); do (echo > /dev/tcp/127.0.0.1/$FCGI_PORT) 2>/dev/null && break; sleep 1; done
}

case "$1" in
install)
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete mono-fastcgi-server4 nginx-light postgresql ;;
build)
    dotnet build src/UciUpload.csproj ;;
start)
    dotnet build src/UciUpload.csproj
    start_database
    su postgres -c "psql -lqt" | grep -qw uci || new_database db/sample.sql
    start_site
    echo "Sign in at http://127.0.0.1:$PORT/SignIn.axd?userid=1&LastCompany=COR0000001&Segmentname=NSE-CM&UserSegID=1"
    wait ;;
test)
    dotnet build src/UciUpload.csproj
    start_database
    new_database db/sample.sql
    start_site
    SITE=http://127.0.0.1:$PORT dotnet test tests ;;
esac
