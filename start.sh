#!/usr/bin/env bash
# Starts the site in web/: fastcgi-mono-server4 on 127.0.0.1:$FASTCGI_PORT (default $PORT + 1)
# behind nginx on 127.0.0.1:$PORT (default 8080), in the foreground; Ctrl-C stops both.
# Builds first where web/bin has no build yet, and makes web/App_Data/security.sqlite from the
# shipped schema where it is absent.
set -euo pipefail
cd "$(dirname "$0")"
top=$(pwd)
port=${PORT:-8080}
fastcgi_port=${FASTCGI_PORT:-$((port + 1))}
[ -f web/bin/Security.dll ] || dotnet build Security.csproj
[ -f web/App_Data/security.sqlite ] || sqlite3 web/App_Data/security.sqlite < web/App_Data/security.sql

run=$(mktemp -d)
cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
error_log stderr;
events {}
http {
    access_log off;
    client_body_temp_path $run;
    fastcgi_temp_path $run;
    proxy_temp_path $run;
    uwsgi_temp_path $run;
    scgi_temp_path $run;
    server {
        listen 127.0.0.1:$port;
        root $top/web;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:$fastcgi_port;
        }
    }
}
CONF

fastcgi-mono-server4 /applications=/:"$top/web" /socket=tcp:127.0.0.1:$fastcgi_port &
fastcgi=$!
nginx -c "$run/nginx.conf" &
web=$!
trap 'kill $fastcgi $web 2>/dev/null; wait; rm -rf "$run"' EXIT INT TERM
echo "Serving http://127.0.0.1:$port/"
wait -n $fastcgi $web
