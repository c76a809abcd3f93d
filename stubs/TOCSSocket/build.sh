#!/usr/bin/env bash
# Stand-in build for TOCSSocket.dll and kernel32's SetLocalTime: builds libTOCSSocket.so and libKernel32.so
# (the names Mono probes for DllImport("TOCSSocket.dll") / DllImport("Kernel32.dll")) into the given folder,
# with devices.txt beside them.
set -e
here="$(cd "$(dirname "$0")" && pwd)"
out="${1:?usage: build.sh OUTPUT_DIR}"
mkdir -p "$out"
gcc -shared -fPIC -O2 -Wall -pthread -o "$out/libTOCSSocket.so" "$here/TOCSSocket.c"
gcc -shared -fPIC -O2 -Wall -o "$out/libKernel32.so" "$here/kernel32.c"
cp "$here/devices.txt" "$out/devices.txt"
