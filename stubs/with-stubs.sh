#!/usr/bin/env bash
# Starts the stand-ins of stubs/ (slapd for Active Directory, tds_server.py for SQL Server) in a scratch
# folder, runs the command given (under Xvfb when there is no display), and stops them again.
# Ports and login are settings, with these defaults.
set -u
stubs=$(cd "$(dirname "$0")" && pwd)
export AD_STUB_LDAP=${AD_STUB_LDAP:-127.0.0.1:3890}
export WEM_STUB_PORT=${WEM_STUB_PORT:-14330} WEM_STUB_DATABASE=${WEM_STUB_DATABASE:-WEM}
export WEM_STUB_USER=${WEM_STUB_USER:-wem} WEM_STUB_PASSWORD=${WEM_STUB_PASSWORD:-Wem-Stub-2026}
export MONO_IOMAP=all
run=$(mktemp -d)
trap 'kill $(cat "$run"/slapd.pid 2>/dev/null) ${tds:-} 2>/dev/null; rm -rf "$run"' EXIT
mkdir "$run/ldap"
sed -e "s#@AD@#$stubs/ad#g" -e "s#@RUN@#$run#g" "$stubs/ad/slapd.conf" > "$run/slapd.conf"
slapadd -q -f "$run/slapd.conf" -l "$stubs/ad/seed.ldif" || exit 1
slapd -f "$run/slapd.conf" -h "ldap://$AD_STUB_LDAP/" || exit 1
python3 "$stubs/sqlserver/tds_server.py" --port "$WEM_STUB_PORT" --user "$WEM_STUB_USER" \
  --password "$WEM_STUB_PASSWORD" --database "$WEM_STUB_DATABASE" --file "$run/wem.db" &
tds=$!
for _ in $(seq 50); do
  (exec 3<>"/dev/tcp/127.0.0.1/$WEM_STUB_PORT") 2>/dev/null && [ -s "$run/slapd.pid" ] && break
  sleep 0.2
done
[ -n "${DISPLAY:-}" ] || set -- xvfb-run -a "$@"
"$@"
