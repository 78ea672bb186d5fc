#!/usr/bin/env bash
# Builds the library, the other stand-ins, the tests and the example.
# "./build.sh test" then runs the tests under Mono in a virtual X server.
set -euo pipefail
cd "$(dirname "$0")"

dotnet build tests/WebAppDotNetHook.Tests -c Release --nologo -v q

if [ "${1:-}" = test ]; then
    packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
    xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
        tests/WebAppDotNetHook.Tests/bin/Release/net48/WebAppDotNetHook.Tests.dll -appdomains denied -parallel none
fi
