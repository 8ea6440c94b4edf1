#!/usr/bin/env bash
# Builds everything and starts the rotator device stand-in behind /dev/ttyUSB47, then
#   ./run.sh test  runs the tests, with the Profile and the trace logs in a temporary folder;
#   ./run.sh       starts the example, which carries out the IRotatorV3 calls typed into it.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build MiroTo.slnx -nologo -v q
mkdir -p stubs/bin
gcc -shared -fPIC -o stubs/bin/modemlines.so stubs/modemlines.c -ldl
data=$(mktemp -d)
export MIROTO_DEVICE_LOG=$data/device.log
socat pty,rawer,ignoreeof,link=/dev/ttyUSB47 EXEC:"mono stubs/Device/bin/Debug/net48/MiroToDevice.exe" 2>"$MIROTO_DEVICE_LOG" &
trap 'kill $!; rm -rf "$data"' EXIT
until [ -e /dev/ttyUSB47 ]; do sleep 0.1; done
mono=(env LD_PRELOAD="$PWD/stubs/bin/modemlines.so" mono)
# Without -noreset, Xvfb resets when its last client leaves, and a window opened during the reset fails.
xvfb=(xvfb-run -a -s "-screen 0 1280x1024x24 -noreset")
if [ "${1:-}" = test ]; then
  XDG_DATA_HOME=$data "${xvfb[@]}" "${mono[@]}" "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/MiroTo.Tests.dll
else
  [ -n "${DISPLAY:-}" ] || mono=("${xvfb[@]}" "${mono[@]}")
  "${mono[@]}" example/bin/Debug/net48/MiroTo.Example.exe
fi
