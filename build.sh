#!/usr/bin/env bash
# Builds the Windows API stand-in, the library, the other stand-ins, the tests and the example.
# "./build.sh test" then runs the tests under Mono in a virtual X server.
set -euo pipefail
cd "$(dirname "$0")"

gcc -shared -fPIC -O2 -Wall -o stubs/win32/libuser32.so stubs/win32/user32.c -lX11 -lXRes
gcc -shared -fPIC -O2 -Wall -o stubs/win32/libkernel32.so stubs/win32/kernel32.c

dotnet build tests/WebAppDotNetHook.Tests -c Release --nologo -v q
dotnet build example -c Release --nologo -v q

if [ "${1:-}" = test ]; then
    packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
    xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
        tests/WebAppDotNetHook.Tests/bin/Release/net48/WebAppDotNetHook.Tests.dll -appdomains denied -parallel none
fi
