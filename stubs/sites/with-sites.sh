#!/usr/bin/env bash
# Runs CMD... with the stand-in web sites (stubs/sites) answering at the real sites' names:
# makes (once, outside git) a CA and a server certificate for the names, trusts the CA (update-ca-certificates, which
# also refreshes Mono's store), builds and starts the server on 127.0.0.1:80 and :443, runs CMD inside `unshare -m`
# with /etc/hosts bind-mounted from a copy that maps the names to 127.0.0.1 (the machine's hosts file is never
# changed), stops the server and exits with CMD's status. Needs root.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
state=${SITES_STATE:-/var/tmp/shopbase-sites}
names=(
  mobile.yangkeduo.com jinbao.pinduoduo.com gw-api.pinduoduo.com img.pddpic.com api.vip-item-data.invalid
  h5api.m.taobao.com item.taobao.com h5.m.taobao.com login.taobao.com i.taobao.com member1.taobao.com
  buy.m.tmall.com img.alicdn.com pub.alimama.com
  m.1688.com detail.1688.com login.1688.com work.1688.com lift2.m.1688.com trade2.m.1688.com cbu01.alicdn.com
)
mkdir -p "$state"
if [ ! -f "$state/ca.pem" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=ShopBase stand-in sites CA" \
    -keyout "$state/ca.key" -out "$state/ca.pem" 2>/dev/null
fi
if [ ! -f "$state/server.pem" ] || [ "$(cat "$state/names" 2>/dev/null)" != "${names[*]}" ] || ! openssl verify -CAfile "$state/ca.pem" "$state/server.pem" >/dev/null 2>&1; then
  san=$(printf 'DNS:%s,' "${names[@]}")
  printf 'subjectAltName=%s\nbasicConstraints=CA:FALSE\nextendedKeyUsage=serverAuth\n' "${san%,}" > "$state/ext.cnf"
  openssl req -newkey rsa:2048 -nodes -subj "/CN=${names[0]}" -keyout "$state/server.key" -out "$state/server.csr" 2>/dev/null
  openssl x509 -req -days 825 -in "$state/server.csr" -CA "$state/ca.pem" -CAkey "$state/ca.key" -CAcreateserial \
    -extfile "$state/ext.cnf" -out "$state/server.pem" 2>/dev/null
  echo "${names[*]}" > "$state/names"
fi
if ! cmp -s "$state/ca.pem" /usr/local/share/ca-certificates/shopbase-sites.crt; then
  cp "$state/ca.pem" /usr/local/share/ca-certificates/shopbase-sites.crt
  update-ca-certificates >/dev/null 2>&1
fi

dotnet build "$here/Sites.csproj" -c Release -nologo -v q >/dev/null
SITES_CERT="$state/server.pem" SITES_KEY="$state/server.key" dotnet "$here/bin/Release/net10.0/Sites.dll" &
server=$!
trap 'kill $server 2>/dev/null; wait $server 2>/dev/null || true' EXIT
for _ in $(seq 1 150); do
  curl -sf http://127.0.0.1/_admin/ping >/dev/null && break
  kill -0 $server 2>/dev/null || { echo "with-sites: the server did not start" >&2; exit 1; }
  sleep 0.2
done

{ cat /etc/hosts; printf '127.0.0.1 %s\n' "${names[@]}"; } > "$state/hosts"
set +e
unshare -m sh -c 'mount --bind "$0" /etc/hosts && exec "$@"' "$state/hosts" "$@"
status=$?
exit $status
