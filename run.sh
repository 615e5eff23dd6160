#!/usr/bin/env bash
# Builds the program, its tests and the stand-in's ioctl shim, then runs the tests (./run.sh test)
# or starts the program (./run.sh start) in this folder, where the device stand-in links COM1.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build -v q -nologo "tests/SWR Power Meter.Tests.csproj"
gcc -shared -fPIC -o stubs/ptyioctl.so stubs/ptyioctl.c -ldl
shim="LD_PRELOAD=$PWD/stubs/ptyioctl.so"
case "${1:-}" in
  test) exec xvfb-run -a env "$shim" mono "tests/bin/Debug/net48/SWR Power Meter.Tests.exe" ;;
  start) exec env "$shim" mono "src/bin/Debug/net48/SWR Power Meter.exe" ;;
  *) echo "usage: ./run.sh test|start" >&2; exit 2 ;;
esac
