#!/usr/bin/env bash
# The site's MariaDB: "start" runs it as root on 127.0.0.1:3307 with its data under .run/mariadb
# and creates the adc database anew from src/App_Data/adc.sql (the CMS stand-in, whose member ids
# the database keeps, also starts anew each run); "stop" shuts it down.
set -eu
cd "$(dirname "$0")/.."
dir=$PWD/.run/mariadb
sock=$dir/mariadb.sock
case "${1:-}" in
start)
  mkdir -p "$dir"
  [ -d "$dir/data" ] || mariadb-install-db --user=root --datadir="$dir/data" --auth-root-authentication-method=normal --skip-test-db > "$dir/install.log" 2>&1
  mariadbd --no-defaults --user=root --datadir="$dir/data" --bind-address=127.0.0.1 --port=3307 \
    --socket="$sock" --pid-file="$dir/mariadb.pid" > "$dir/mariadb.log" 2>&1 &
  for _ in $(seq 60); do mariadb-admin --socket="$sock" -uroot ping > /dev/null 2>&1 && break; sleep 0.5; done
  mariadb --socket="$sock" -uroot -e "DROP DATABASE IF EXISTS adc"
  mariadb --socket="$sock" -uroot < src/App_Data/adc.sql ;;
stop)
  mariadb-admin --socket="$sock" -uroot shutdown ;;
*)
  echo "usage: $0 start|stop" >&2; exit 2 ;;
esac
