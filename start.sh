#!/usr/bin/env bash
# Builds the site and the stand-ins, then serves the site on http://127.0.0.1:8080 until stopped:
# sign-in stand-in :8092, IDS stand-in :8093, mono fastcgi :9000 behind nginx :8080.
set -euo pipefail
ROOT=$(cd "$(dirname "$0")" && pwd)
SRC="$ROOT/src"
RUN=$(mktemp -d /tmp/jaltanex.XXXXXX)
export MONO_IOMAP=all

dotnet build "$SRC/JaltaNex.Web.csproj" -nologo -v q
dotnet build "$ROOT/stubs/SignIn/SignIn.csproj" -nologo -v q
dotnet build "$ROOT/stubs/Ids/Ids.csproj" -nologo -v q
mkdir -p "$SRC/Scripts"
[ -e "$SRC/Scripts/layui" ] || ln -s "$ROOT/node_modules/layui/dist" "$SRC/Scripts/layui"

pids=()
stop() {
  trap - EXIT INT TERM
  for pid in "${pids[@]}"; do kill "$pid" 2>/dev/null || true; done
  wait 2>/dev/null || true
  rm -rf "$RUN"
}
trap stop EXIT
trap 'exit 0' INT TERM

mono "$ROOT/stubs/SignIn/bin/SignIn.exe" 8092 http://127.0.0.1:8080 & pids+=($!)
mono "$ROOT/stubs/Ids/bin/Ids.exe" 8093 & pids+=($!)
fastcgi-mono-server4 /applications=/:"$SRC" /socket=tcp:127.0.0.1:9000 & pids+=($!)
until (exec 3<>/dev/tcp/127.0.0.1/9000) 2>/dev/null; do sleep 0.5; done

cat > "$RUN/nginx.conf" <<CONF
worker_processes 1;
daemon off;
pid $RUN/nginx.pid;
error_log $RUN/error.log;
events { worker_connections 256; }
http {
  access_log off;
  client_max_body_size 20m;
  client_body_temp_path $RUN/body;
  fastcgi_temp_path $RUN/fastcgi;
  proxy_temp_path $RUN/proxy;
  uwsgi_temp_path $RUN/uwsgi;
  scgi_temp_path $RUN/scgi;
  server {
    listen 127.0.0.1:8080;
    location / {
      root $SRC;
      fastcgi_pass 127.0.0.1:9000;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF
nginx -c "$RUN/nginx.conf" -p "$RUN" & pids+=($!)
echo "JaltaNex: http://127.0.0.1:8080 (Ctrl-C stops it)"
wait
