#!/bin/bash
# Builds everything and runs all tests under Mono, on an Xvfb display when none is set.
set -e
cd "$(dirname "$0")"
dotnet build AutoPkg.slnx
if [ -z "$DISPLAY" ]; then
  Xvfb :97 -screen 0 1280x1024x24 >/dev/null 2>&1 &
  trap "kill $! 2>/dev/null" EXIT
  export DISPLAY=:97
  sleep 2
fi
# The runner runs from the tests' folder, which holds the programs' files, as the programs run from theirs.
cp -n "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/* tests/bin/
MONO_IOMAP=all mono tests/bin/xunit.console.exe tests/bin/Tests.dll -parallel none
