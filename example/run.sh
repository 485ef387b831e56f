#!/usr/bin/env bash
# Starts a robot stand-in (stubs/Devices) on a pty at /dev/ttyUSB30 and runs the example on it.
# Usage: bash example/run.sh [RS|RC|RX|RT|RK]   (as root: the link is made under /dev)
set -euo pipefail
cd "$(dirname "$0")/.."
type=${1:-RX}
tty=/dev/ttyUSB30
out=$(mktemp -d)

gcc -shared -fPIC -O2 -o "$out/ptyshim.so" stubs/ptyshim/ptyshim.c -ldl
dotnet build example/Example.csproj -o "$out" -v q -nologo >/dev/null

python3 stubs/Devices/devices.py robot --type "$type" --port 5300 --control 5301 > "$out/device.log" &
device=$!
trap 'kill $device ${link:-} 2>/dev/null; rm -rf "$out"' EXIT
until grep -q ready "$out/device.log"; do sleep 0.1; done
socat tcp:127.0.0.1:5300 pty,link=$tty,raw,echo=0 &
link=$!
until [ -e $tty ]; do sleep 0.1; done

MONO_IOMAP=all LD_PRELOAD="$out/ptyshim.so" mono "$out/Example.exe" $tty
