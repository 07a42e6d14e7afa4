#!/bin/bash
# Builds everything and runs all tests under Mono, on an Xvfb display when none is set.
set -e
cd "$(dirname "$0")"
dotnet build AutoPkg.slnx
if [ -z "$DISPLAY" ]; then
  # Xvfb takes a free display and writes its number once it is ready.
  displayfile=$(mktemp)
  Xvfb -displayfd 3 -screen 0 1280x1024x24 3>"$displayfile" &
  trap "kill $! 2>/dev/null; rm -f $displayfile" EXIT
  while [ ! -s "$displayfile" ]; do kill -0 $!; sleep 0.1; done
  export DISPLAY=:$(cat "$displayfile")
fi
# The runner runs from the tests' folder, which holds the programs' files, as the programs run from theirs.
cp -n "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/* tests/bin/
MONO_IOMAP=all mono tests/bin/xunit.console.exe tests/bin/Tests.dll -parallel none
