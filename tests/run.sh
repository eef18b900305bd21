#!/usr/bin/env bash
# Builds the launcher and its tests, then runs every test under mono with the web API stand-in.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build tests/LauncherBase.Tests.csproj -nologo -v q -clp:ErrorsOnly
out=tests/bin/Debug/net48
gcc -shared -fPIC -o "$out/libuser32.so" stubs/libuser32.c
python3 -m http.server 8000 --bind 127.0.0.1 --directory stubs/webapi >/dev/null 2>&1 &
server=$!
log=$(mktemp)
trap 'kill $server; rm -f "$log"' EXIT
sleep 1
rc=0
(cd "$out" && MONO_IOMAP=all mono xunit.console.exe LauncherBase.Tests.dll -noappdomain -parallel none) | tee "$log" || rc=$?
read -r total errors failed skipped < <(grep -oE 'Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+' "$log" | tr -dc '0-9 \n')
echo "tests: $((total - failed - skipped)) passed, $((failed + errors)) failed, $skipped skipped"
exit $rc
