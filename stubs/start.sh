#!/bin/sh
# Starts the built Camera Mouse under X (DISPLAY) with what it needs from stubs/: the sample camera
# (unless DSHOW_CAMERAS names another folder of cameras) and, where it is absent, the Mono registry
# value HKCU\Control Panel\Mouse\SwapMouseButtons = "0" (stubs/registry/values.xml) and, where the
# machine has no sound card (no /dev/snd), ALSA's null device (stubs/alsa/null.conf).
here=$(cd "$(dirname "$0")/.." && pwd)
reg="$HOME/.mono/registry/CurrentUser/control panel/mouse"
if [ ! -f "$reg/values.xml" ]; then
	mkdir -p "$reg" && cp "$here/stubs/registry/values.xml" "$reg/values.xml"
fi
if [ ! -e /dev/snd ]; then
	export ALSA_CONFIG_PATH="$here/stubs/alsa/null.conf"
fi
export DSHOW_CAMERAS="${DSHOW_CAMERAS-$here/stubs/cameras}"
exec mono "$here/bin/Debug/CameraMouse.exe" "$@"
