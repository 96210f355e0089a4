#!/usr/bin/env bash
# Builds the site and serves it on http://localhost:8080/ with its stand-ins until Ctrl-C.
# `./run.sh test` starts the same, runs the tests against it, stops all and exits with their status.
set -e
cd "$(dirname "$0")"
mkdir -p .run
dotnet build src -nologo -v q
dotnet build stubs/SqlServer -nologo -v q -o .run/SqlServer
pids=()
trap 'kill "${pids[@]}" 2>/dev/null; wait' EXIT
trap 'exit 130' INT TERM
/usr/bin/python3 -m aiosmtpd -n -l localhost:2525 -c aiosmtpd.handlers.Mailbox "$PWD/Maildir" & pids+=($!)
dotnet .run/SqlServer/SqlServer.dll > .run/sqlserver.log & pids+=($!)
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 > .run/fastcgi.log 2>&1 & pids+=($!)
nginx -p "$PWD/" -c nginx.conf -e .run/nginx-error.log & pids+=($!)
for i in $(seq 120); do curl -sf -o /dev/null http://localhost:8080/ && break; sleep 1; done
if [ "$1" = test ]; then
    MAILDIR="$PWD/Maildir" dotnet test tests
else
    echo "Serving http://localhost:8080/ (Ctrl-C stops); mails land in Maildir/new"
    wait
fi
