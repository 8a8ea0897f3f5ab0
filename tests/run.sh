#!/bin/bash
# Installs what is missing (Mono, Xvfb), builds the solution and runs all tests under Mono inside Xvfb.
set -e
cd "$(dirname "$0")/.."
if ! dpkg -s mono-complete xvfb xauth >/dev/null 2>&1; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete xvfb xauth
fi
dotnet build lordetra.slnx -c Release -v q -nologo
PACKAGES=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
export MONO_IOMAP=all
export MONO_REGISTRY_PATH="${MONO_REGISTRY_PATH:-$(mktemp -d)}"
xvfb-run -a mono "$PACKAGES/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
  tests/bin/Release/net48/lordetra.tests.dll -noappdomain
