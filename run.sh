#!/usr/bin/env bash
# Starts the program against the server stand-in on this machine.
#   bash run.sh              run on $DISPLAY, or under Xvfb when there is none
#   bash run.sh --shot N     (or SHOT=N) take shot.png of the screen after N seconds, then quit
#   bash run.sh --proxy ...  (or PROXY=1) the stand-in answers a socks address: the program reaches
#                            https://portal.example through its v2ray and a second v2ray, the far end
set -euo pipefail
cd "$(dirname "$0")"
[ "${1:-}" = --proxy ] && PROXY=1 && shift
[ "${1:-}" = --shot ] && SHOT=$2
SHOT=${SHOT:-} PROXY=${PROXY:-} farend=
sudo=; [ "$(id -u)" = 0 ] || sudo=sudo

# What the run needs from Debian, installed when missing.
pkgs=()
[ -n "${DISPLAY:-}" ] || command -v xvfb-run >/dev/null || pkgs+=(xvfb)
[ -z "$SHOT" ] || command -v import >/dev/null || pkgs+=(imagemagick)
command -v openssl >/dev/null || pkgs+=(openssl)
command -v update-ca-certificates >/dev/null || pkgs+=(ca-certificates)
command -v v2ray >/dev/null || pkgs+=(v2ray)
fc-list 2>/dev/null | grep -qi wqy || pkgs+=(fonts-wqy-zenhei)
if [ ${#pkgs[@]} -gt 0 ]; then
  $sudo apt-get update
  DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y --no-install-recommends "${pkgs[@]}"
fi

# The stand-in serves https://127.0.0.1 and https://portal.example with a certificate made here once
# and trusted by the system.
mkdir -p .run
if ! openssl x509 -in .run/cert.pem -noout -checkhost portal.example 2>/dev/null | grep -q 'does match'; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=127.0.0.1" \
    -addext "subjectAltName=IP:127.0.0.1,DNS:portal.example" -keyout .run/key.pem -out .run/cert.pem
fi
trusted=/usr/local/share/ca-certificates/velmenix-127.0.0.1.crt
if ! cmp -s .run/cert.pem "$trusted"; then
  $sudo cp .run/cert.pem "$trusted"
  $sudo update-ca-certificates
fi

dotnet build -v q -clp:ErrorsOnly stubs/VelmenixServer/VelmenixServer.csproj
dotnet build -v q -clp:ErrorsOnly VELMENIX.Desktop/VELMENIX.Desktop.csproj
app=VELMENIX.Desktop/bin/Debug/net10.0
[ -f $app/config.json ] || cat > $app/config.json <<'EOF'
{
  "IsForcedLogin": true,
  "RememberMe": true,
  "UserName": "alice",
  "Password": "alice-password",
  "SoftwareId": 1,
  "ServerUri": "https://127.0.0.1"
}
EOF

if [ -n "$PROXY" ]; then
  # The stand-in's data with a socks address for the server; the far end, a second v2ray, listens there
  # and resolves portal.example to this machine.
  sed 's|"serverUri": "127.0.0.1"|"serverUri": "socks://127.0.0.1:10808"|' stubs/VelmenixServer/data.json > .run/data-proxy.json
  export Data=$PWD/.run/data-proxy.json
  cat > .run/far-end.json <<'EOF'
{
  "dns": { "hosts": { "portal.example": "127.0.0.1" } },
  "inbounds": [{ "listen": "127.0.0.1", "port": 10808, "protocol": "socks" }],
  "outbounds": [{ "protocol": "freedom", "settings": { "domainStrategy": "UseIP" } }]
}
EOF
  v2ray -c .run/far-end.json > .run/far-end.log 2>&1 &
  farend=$!
fi
dotnet stubs/VelmenixServer/bin/Debug/net10.0/VelmenixServer.dll --Cert="$PWD/.run/cert.pem" --Key="$PWD/.run/key.pem" > .run/server.log 2>&1 &
server=$!
trap 'kill $server $farend' EXIT
for _ in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/443) 2>/dev/null && break; sleep 0.2; done

on_display() {
  if [ -n "${DISPLAY:-}" ]; then "$@"; else xvfb-run -a -s "-screen 0 1280x800x24" "$@"; fi
}
if [ -n "$SHOT" ]; then
  # A signal skips the program's own stop of its proxy, so its children are ended with it.
  on_display bash -c '"$1" & sleep "$2"; import -window root "$3"; kill $(ps -o pid= --ppid $!) $!' - "$app/VELMENIX.Desktop" "$SHOT" "$PWD/shot.png"
  echo "screenshot: $PWD/shot.png"
else
  on_display "$app/VELMENIX.Desktop"
fi
