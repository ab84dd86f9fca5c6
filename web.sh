#!/usr/bin/env bash
# Starts the web client on http://127.0.0.1:8080/: fastcgi-mono-server4 on 127.0.0.1:9000 behind nginx.
# Ctrl+C (or SIGTERM) stops both.
here=$(cd "$(dirname "$0")" && pwd)
run=$(mktemp -d)
fastcgi-mono-server4 /applications=/:"$here/src/RemotingExample/WebCl/" /socket=tcp:127.0.0.1:9000 &
fastcgi=$!
nginx -p "$here/" -c nginx.conf -g "daemon off; pid $run/nginx.pid; error_log $run/error.log;" &
web=$!
trap 'kill $fastcgi $web 2>/dev/null; wait; rm -rf "$run"; exit 0' INT TERM
echo "Web client at http://127.0.0.1:8080/"
wait
