#!/usr/bin/env bash
# "start": installs what is missing, builds the site, starts MariaDB (scripts/mariadb.sh), an SMTP
# server on 127.0.0.1:2525 that writes the mail it receives to .run/smtp.log, and the site on
# http://127.0.0.1:8080/ (fastcgi-mono-server4 behind nginx). "stop" stops them all. Logs: .run/.
set -eu
cd "$(dirname "$0")/.."
run=$PWD/.run
mkdir -p "$run/nginx"
case "${1:-}" in
start)
  need=""
  for p in mono:mono-complete fastcgi-mono-server4:mono-fastcgi-server4 nginx:nginx-light mariadbd:mariadb-server; do
    PATH=$PATH:/usr/sbin command -v "${p%%:*}" > /dev/null || need="$need ${p#*:}"
  done
  ldconfig -p | grep -q libgdiplus || need="$need libgdiplus"
  [ -z "$need" ] || { apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y $need; }
  dotnet build src
  scripts/mariadb.sh start
  python3 -u -m smtpd -n -c DebuggingServer 127.0.0.1:2525 > "$run/smtp.log" 2>&1 &
  echo $! > "$run/smtp.pid"
  fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 > "$run/fastcgi.log" 2>&1 &
  echo $! > "$run/fastcgi.pid"
  cat > "$run/nginx/nginx.conf" <<EOF
pid $run/nginx/nginx.pid;
error_log $run/nginx/error.log;
events {}
http {
  access_log $run/nginx/access.log;
  client_body_temp_path $run/nginx/body;
  fastcgi_temp_path $run/nginx/fastcgi;
  proxy_temp_path $run/nginx/proxy;
  uwsgi_temp_path $run/nginx/uwsgi;
  scgi_temp_path $run/nginx/scgi;
  client_max_body_size 50m;
  server {
    listen 127.0.0.1:8080;
    root $PWD/src;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_pass 127.0.0.1:9000;
    }
  }
}
EOF
  /usr/sbin/nginx -p "$run/nginx" -c "$run/nginx/nginx.conf"
  for _ in $(seq 120); do
    curl -sf -o /dev/null "http://127.0.0.1:8080/Helpers/EncarregadoDeEducacaoExiste?email=x" && { echo "site: http://127.0.0.1:8080/"; exit 0; }
    sleep 1
  done
  echo "the site did not answer; see $run/fastcgi.log" >&2; exit 1 ;;
stop)
  /usr/sbin/nginx -p "$run/nginx" -c "$run/nginx/nginx.conf" -s stop || true
  for p in fastcgi smtp; do [ -f "$run/$p.pid" ] && kill "$(cat "$run/$p.pid")" 2> /dev/null; rm -f "$run/$p.pid"; done
  scripts/mariadb.sh stop ;;
*)
  echo "usage: $0 start|stop" >&2; exit 2 ;;
esac
