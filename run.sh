#!/usr/bin/env bash
# posttracker's two commands (see README.md):
#   bash run.sh test    installs what is missing, builds, starts the stand-ins and the site, runs every test, stops them
#   bash run.sh start   builds and starts the stand-ins and the site on http://127.0.0.1:8080/ until Ctrl-C
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
RUN=$ROOT/.run
SITE=http://127.0.0.1:8080/

install() {
    local missing=""
    for package in mono-complete mono-fastcgi-server4 nginx-light; do
        dpkg -s "$package" >/dev/null 2>&1 || missing="$missing $package"
    done
    if [ -n "$missing" ]; then
        apt-get update
        DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
    fi
}

wait_for() {
    for _ in $(seq 1 120); do
        curl -s -o /dev/null "$1" && return 0
        sleep 1
    done
    echo "run.sh: $1 did not answer" >&2
    return 1
}

start() {
    stop
    mkdir -p "$RUN/tmp"
    (cd stubs && exec mono bin/Debug/net48/Stubs.exe data) >"$RUN/stubs.log" 2>&1 &
    echo $! >"$RUN/stubs.pid"
    fastcgi-mono-server4 /applications=/:"$ROOT/posttracker/src/" /socket=tcp:127.0.0.1:9000 >"$RUN/fastcgi.log" 2>&1 &
    echo $! >"$RUN/fastcgi.pid"
    cat >"$RUN/nginx.conf" <<CONF
worker_processes 1;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events { worker_connections 64; }
http {
    access_log $RUN/nginx-access.log;
    client_body_temp_path $RUN/tmp;
    fastcgi_temp_path $RUN/tmp;
    include /etc/nginx/mime.types;
    server {
        listen 127.0.0.1:8080;
        charset utf-8;
        root $ROOT/posttracker/src;
        location / {
            index Default.aspx;
            fastcgi_index Default.aspx;
            fastcgi_pass 127.0.0.1:9000;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
    nginx -p "$RUN" -c "$RUN/nginx.conf"
    wait_for http://127.0.0.1:5080/
    wait_for "$SITE"
}

stop() {
    [ -f "$RUN/nginx.pid" ] && nginx -p "$RUN" -c "$RUN/nginx.conf" -s stop 2>/dev/null || true
    for name in fastcgi stubs; do
        [ -f "$RUN/$name.pid" ] && kill "$(cat "$RUN/$name.pid")" 2>/dev/null || true
        rm -f "$RUN/$name.pid"
    done
}

case "${1:-}" in
    test)
        install
        dotnet build posttracker.slnx -nologo
        start
        status=0
        dotnet test posttracker.slnx --no-build -nologo || status=$?
        stop
        exit $status
        ;;
    start)
        install
        dotnet build posttracker.slnx -nologo
        start
        trap stop EXIT
        trap 'exit 0' INT TERM
        echo "posttracker is up: open $SITE (Ctrl-C stops it)"
        sleep infinity &
        wait $!
        ;;
    *)
        echo "usage: bash run.sh test|start" >&2
        exit 2
        ;;
esac
