#!/bin/bash
# Starts the web portal: installs what is missing, builds, starts Firebird, makes sure the client
# exists (console start with -create), builds the site folder build/site (markup from
# flWeb/site, bin/ from the flWeb build), starts the mail sender stand-in, the host
# fastcgi-mono-server4 and nginx on 127.0.0.1, and prints the URL.
#   bash scripts/web.sh [start]   start (client: $AeneasMandant, default "Aeneas"; port: $AeneasPort, default 8080)
#   bash scripts/web.sh stop      stop host, nginx and mail sender
set -euo pipefail
cd "$(dirname "$0")/.."
ROOT=$(pwd)
RUN=$ROOT/build/run
PORT=${AeneasPort:-8080}
FCGI=$((PORT + 1))
MANDANT=${AeneasMandant:-Aeneas}
export AeneasServer="${AeneasServer:-localhost}"

stop() {
  for p in nginx fastcgi mailsender; do
    if [ -f "$RUN/$p.pid" ]; then
      pid=$(cat "$RUN/$p.pid")
      kill "$pid" 2>/dev/null || true
      for i in 1 2 3 4 5; do kill -0 "$pid" 2>/dev/null || break; sleep 1; done
      kill -9 "$pid" 2>/dev/null || true
      rm -f "$RUN/$p.pid"
    fi
  done
}

if [ "${1:-start}" = stop ]; then stop; exit 0; fi

bash scripts/install.sh
bash scripts/stubs.sh
bash scripts/firebird.sh
dotnet build Aeneas.sln > build.log || { tail -20 build.log; exit 1; }
mono Start/bin/Debug/net48/Aeneas.exe -s "$AeneasServer" -m "$MANDANT" -create

stop
rm -rf build/site
mkdir -p build/site/bin "$RUN" build/mails
cp -r flWeb/site/. build/site/
cp -r flWeb/bin/Debug/net48/. build/site/bin/

(cd build/mails; nohup mono "$ROOT/stubs/mailsender/bin/Debug/net48/MailSender.exe" "$AeneasServer" . > "$RUN/mailsender.log" 2>&1 & echo $! > "$RUN/mailsender.pid")
(cd build/site; LD_LIBRARY_PATH="$ROOT/build/site/bin" nohup fastcgi-mono-server4 /applications=/:. /socket=tcp:127.0.0.1:$FCGI > "$RUN/fastcgi.log" 2>&1 & echo $! > "$RUN/fastcgi.pid")
cat > "$RUN/nginx.conf" <<CONF
daemon off;
pid $RUN/nginx.nginxpid;
error_log $RUN/nginx.log;
events {}
http {
  access_log off;
  client_body_temp_path $RUN;
  fastcgi_temp_path $RUN;
  server {
    listen 127.0.0.1:$PORT;
    root $ROOT/build/site;
    location / {
      fastcgi_pass 127.0.0.1:$FCGI;
      fastcgi_index Default.aspx;
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
    }
  }
}
CONF
nohup nginx -c "$RUN/nginx.conf" > /dev/null 2>&1 & echo $! > "$RUN/nginx.pid"
for i in $(seq 1 60); do
  curl -sf -o /dev/null "http://127.0.0.1:$PORT/Default.aspx" && break
  sleep 1
done
echo "Aeneas: http://127.0.0.1:$PORT/  (client $MANDANT; mails in build/mails; stop: bash scripts/web.sh stop)"
