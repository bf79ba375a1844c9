#!/usr/bin/env bash
# Builds the program with its stand-ins (stubs/) and starts it; under xvfb-run where there is no display.
set -e
cd "$(dirname "$0")"
dotnet build HardwareTool.csproj -nologo -v q
export MONO_IOMAP=all
export XILINX="$PWD/stubs/xilinx"
# The COM port of the simulated Teltarex cable, as the Windows driver install would register it.
export MONO_REGISTRY_PATH="$PWD/stubs/registry"
if [ -z "${DISPLAY:-}" ]; then
	exec xvfb-run -a mono bin/Debug/net48/HardwareTool.exe "$@"
fi
exec mono bin/Debug/net48/HardwareTool.exe "$@"
