#!/usr/bin/env bash
# Storage server stand-in: installs s3rver, starts it on 127.0.0.1:9000 with an empty bucket "dash",
# runs the given command, stops the server and exits with the command's code.
set -u
here=$(cd "$(dirname "$0")" && pwd)
(cd "$here" && npm ci --silent --no-audit --no-fund) || exit 1
data=$(mktemp -d)
"$here/node_modules/.bin/s3rver" -d "$data" -a 127.0.0.1 -p 9000 --silent --configure-bucket dash &
server=$!
trap 'kill $server; rm -rf "$data"' EXIT
for _ in $(seq 150); do
  (echo > /dev/tcp/127.0.0.1/9000) 2>/dev/null && break
  sleep 0.2
done
"$@"
