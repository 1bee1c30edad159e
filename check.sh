#!/usr/bin/env bash
# Installs what myIP needs (Debian packages), builds it and runs its tests under Xvfb with a
# window manager, in a network namespace of their own (loopback only, 127.0.0.2 unreachable). Run as root.
set -e
cd "$(dirname "$0")"
need=""
for p in mono-complete xvfb xauth openbox fonts-wine gcc libx11-dev iproute2; do
	dpkg -s "$p" >/dev/null 2>&1 || need="$need $p"
done
if [ -n "$need" ]; then
	apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q $need
fi

dotnet build tests/myIP.Tests.csproj
runner="$(dotnet nuget locals global-packages -l | sed 's/^[^/]*//')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
export MONO_REGISTRY_PATH=$(mktemp -d) MYIP_STARTUP=$(mktemp -d) MONO_IOMAP=all
export ALSA_CONFIG_PATH="/usr/share/alsa/alsa.conf:$PWD/stubs/asound.conf"
ready=$(mktemp -u)
unshare -n sh -c 'ip link set lo up && ip route add unreachable 127.0.0.2/32 table local && exec xvfb-run -a -s "-screen 0 800x600x24" sh -c "openbox --startup \"touch $1\" & until [ -e $1 ]; do sleep 0.1; done; mono \"$0\" src/bin/Debug/net48/myIP.Tests.dll -noshadow"' "$runner" "$ready"
