#!/usr/bin/env bash
# Serves the example site: builds src into the site's bin, then runs fastcgi-mono-server4 and nginx
# on 127.0.0.1 until stopped (Ctrl+C or a signal), and stops both.
# Usage: example/start.sh [port] [site folder]    (defaults: 8080 and this folder; FastCGI uses port+1)
set -euo pipefail
aqui=$(cd "$(dirname "$0")" && pwd)
porta=${1:-8080}
site=$(cd "${2:-$aqui}" && pwd)
run="$site/.run"
mkdir -p "$run" "$site/bin"

dotnet build "$aqui/../src/IXTEREN.Navigation.csproj" --nologo -v q >"$run/build.log"
cp "$aqui/../src/bin/Debug/net48/"*.dll "$site/bin/"

cat >"$run/nginx.conf" <<CONF
daemon off;
worker_processes 1;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events { worker_connections 64; }
http {
    access_log off;
    client_body_temp_path $run/body;
    fastcgi_temp_path $run/fastcgi;
    proxy_temp_path $run/proxy;
    uwsgi_temp_path $run/uwsgi;
    scgi_temp_path $run/scgi;
    server {
        listen 127.0.0.1:$porta;
        root $site;
        location /.run/ { deny all; }
        location = /favicon.ico { try_files \$uri =404; }
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_pass 127.0.0.1:$((porta + 1));
        }
    }
}
CONF

fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:$((porta + 1)) >"$run/fastcgi.log" 2>&1 &
fcgi=$!
nginx -e "$run/nginx-error.log" -c "$run/nginx.conf" -p "$run" &
ngx=$!
trap 'kill $fcgi $ngx 2>/dev/null; wait' EXIT
trap 'exit 0' INT TERM

echo "http://127.0.0.1:$porta/"
wait -n $fcgi $ngx
