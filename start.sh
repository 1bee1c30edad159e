#!/usr/bin/env bash
# Starts myIP as a user would: ./start.sh [m]   (m: start minimized).
here=$(cd "$(dirname "$0")" && pwd)
exe="$here/src/bin/Debug/net48/myIP.exe"

# The registry: a folder of the user's, holding what the handheld's installer and the device held.
export MONO_REGISTRY_PATH="${MONO_REGISTRY_PATH:-$HOME/.myIP/registry}"
app="$MONO_REGISTRY_PATH/LocalMachine/software/evverix.co.uk/myip"
if [ ! -d "$app" ]; then
	mkdir -p "$app"
	# The server setting points at this machine.
	printf '<values>\n<value name="Server"\ntype="string">127.0.0.1</value>\n</values>\n' > "$app/values.xml"
fi
mkdir -p "$MONO_REGISTRY_PATH/LocalMachine/ident"
printf '<values>\n<value name="Name"\ntype="string">%s</value>\n</values>\n' "$(hostname)" \
	> "$MONO_REGISTRY_PATH/LocalMachine/ident/values.xml"

# The startup folder, with the shortcut that the installer left there: length, "#", the exe in quotes.
export MYIP_STARTUP="${MYIP_STARTUP:-$HOME/.myIP/Startup}"
mkdir -p "$MYIP_STARTUP"
if [ ! -e "$MYIP_STARTUP/myIP.lnk" ]; then
	link="\"$exe\""
	printf '%s#%s' "${#link}" "$link" > "$MYIP_STARTUP/myIP.lnk"
fi

# Tahoma, from Debian's fonts-wine, outside fontconfig's folders.
mkdir -p "$HOME/.myIP"
cat > "$HOME/.myIP/fonts.conf" <<CONF
<?xml version="1.0"?>
<!DOCTYPE fontconfig SYSTEM "fonts.dtd">
<fontconfig><include>/etc/fonts/fonts.conf</include><dir>/usr/share/wine/fonts</dir></fontconfig>
CONF
export FONTCONFIG_FILE="$HOME/.myIP/fonts.conf"

# No sound card: the stand-in sound device writes to $MYIP_SOUND_FILE.
if ! grep -qs '^ *[0-9]' /proc/asound/cards; then
	export ALSA_CONFIG_PATH="/usr/share/alsa/alsa.conf:$here/stubs/asound.conf"
fi

export MONO_IOMAP=all
if [ -z "$DISPLAY" ]; then
	# No display: Xvfb with a window manager (Form.Activated, where the licence check runs, needs focus).
	display=99
	while [ -e "/tmp/.X11-unix/X$display" ]; do display=$((display + 1)); done
	Xvfb ":$display" -screen 0 800x600x24 -nolisten tcp &
	xvfb=$!
	export DISPLAY=":$display"
	while [ ! -e "/tmp/.X11-unix/X$display" ]; do sleep 0.1; done
	ready=$(mktemp -u)
	openbox --startup "touch $ready" &
	trap 'kill $xvfb 2>/dev/null; rm -f "$ready"' EXIT
	while [ ! -e "$ready" ]; do sleep 0.1; done
fi
[ -e "$exe" ] || dotnet build "$here/src/myIP.csproj"
mono "$exe" "$@"
