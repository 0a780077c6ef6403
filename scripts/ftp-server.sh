#!/bin/bash
# Starts (or stops) the local FTP server the tests and the example use: vsftpd on 127.0.0.1 with
# a local user whose folder is the server root; plain FTP and explicit TLS on FTP_PORT, implicit
# TLS on FTP_IMPLICIT_PORT. Usage: scripts/ftp-server.sh start|stop
set -e
: "${FTP_ROOT:=/tmp/priraftp/root}" "${FTP_USER:=priraftp}" "${FTP_PASSWORD:=priraftp-pass}"
: "${FTP_PORT:=2121}" "${FTP_IMPLICIT_PORT:=2990}"
STATE=/tmp/priraftp/state

if [ "$1" = stop ]; then
  for pid in "$STATE"/*.pid; do [ -f "$pid" ] && kill "$(cat "$pid")" 2>/dev/null || true; rm -f "$pid"; done
  exit 0
fi

mkdir -p "$STATE" "$FTP_ROOT" /var/run/vsftpd/empty
id "$FTP_USER" >/dev/null 2>&1 || useradd -M -d "$FTP_ROOT" -s /bin/bash "$FTP_USER"
echo "$FTP_USER:$FTP_PASSWORD" | chpasswd
chown "$FTP_USER" "$FTP_ROOT"
[ -f "$STATE/cert.pem" ] || openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj /CN=localhost \
  -keyout "$STATE/key.pem" -out "$STATE/cert.pem" 2>/dev/null

for mode in explicit implicit; do
  port=$FTP_PORT implicit=NO pasv=40000
  [ $mode = implicit ] && port=$FTP_IMPLICIT_PORT implicit=YES pasv=40100
  cat > "$STATE/$mode.conf" <<CONF
listen=YES
listen_ipv6=NO
listen_address=127.0.0.1
listen_port=$port
background=NO
anonymous_enable=NO
local_enable=YES
write_enable=YES
local_umask=000
chroot_local_user=YES
allow_writeable_chroot=YES
local_root=$FTP_ROOT
connect_from_port_20=NO
port_enable=YES
pasv_enable=YES
pasv_address=127.0.0.1
pasv_min_port=$pasv
pasv_max_port=$((pasv + 99))
seccomp_sandbox=NO
isolate=NO
isolate_network=NO
secure_chroot_dir=/var/run/vsftpd/empty
pam_service_name=vsftpd
ssl_enable=YES
implicit_ssl=$implicit
allow_anon_ssl=NO
force_local_data_ssl=NO
force_local_logins_ssl=NO
require_ssl_reuse=NO
strict_ssl_read_eof=NO
ssl_ciphers=HIGH
rsa_cert_file=$STATE/cert.pem
rsa_private_key_file=$STATE/key.pem
CONF
  [ -f "$STATE/$mode.pid" ] && kill "$(cat "$STATE/$mode.pid")" 2>/dev/null || true
  vsftpd "$STATE/$mode.conf" >"$STATE/$mode.log" 2>&1 &
  echo $! > "$STATE/$mode.pid"
done
sleep 1
for mode in explicit implicit; do
  kill -0 "$(cat "$STATE/$mode.pid")" 2>/dev/null || { cat "$STATE/$mode.log"; exit 1; }
done
echo "FTP server: 127.0.0.1:$FTP_PORT (plain/explicit TLS), 127.0.0.1:$FTP_IMPLICIT_PORT (implicit TLS), user $FTP_USER, root $FTP_ROOT"
