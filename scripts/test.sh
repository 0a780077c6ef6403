#!/bin/bash
# Installs what is missing, builds, starts the local FTP server and runs all tests under Xvfb.
set -e
cd "$(dirname "$0")/.."
apt-get update -q
DEBIAN_FRONTEND=noninteractive apt-get install -y -q --no-upgrade mono-complete xvfb xauth vsftpd openssl >/dev/null
dotnet build
scripts/ftp-server.sh start
trap 'scripts/ftp-server.sh stop' EXIT
xvfb-run -a dotnet test --no-build
