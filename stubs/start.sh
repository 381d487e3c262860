#!/usr/bin/env bash
# Starts the server with the TCF-S stand-in (stubs/TcfsDevice) at /dev/ttyUSB0, on
# http://127.0.0.1:5000 unless --urls says otherwise: bash stubs/start.sh [--urls URL]
# .NET lists only the serial ports that /sys/class/tty shows, so both run in a mount namespace of
# their own where /sys/class/tty holds ttyUSB0 alone. Outside it only the link in /dev changes,
# and the stand-in removes that when it ends. Needs root, for the namespace and /dev.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build TCFSAlpaca.slnx
[ $# -gt 0 ] || set -- --urls http://127.0.0.1:5000
exec unshare -m bash -c '
    set -e
    mount -t tmpfs tmpfs /sys/class/tty
    mkdir -p /sys/class/tty/ttyUSB0/device/tty
    dotnet stubs/TcfsDevice/bin/Debug/net10.0/TcfsDevice.dll /dev/ttyUSB0 &
    trap "kill $! 2>/dev/null; wait" EXIT
    while [ ! -e /dev/ttyUSB0 ]; do sleep 0.2; done
    cd TCFSAlpaca/src
    dotnet bin/Debug/net10.0/TCFSAlpaca.dll "$@"
' start "$@"
