#!/usr/bin/env bash
# Starts MariaDB, the stand-ins from stubs/ and the program (Ctrl+C stops all), under the locale
# zh_CN.GBK (locale.sh).
set -e
cd "$(dirname "$0")"
bash db/setup.sh
dotnet build src/ObviTix.csproj -c Release -nologo -v q
dotnet build stubs/Servers/Servers.csproj -c Release -nologo -v q
export MONO_IOMAP=all
source ./locale.sh
# the cmd.exe and adb stand-ins (Send_AndroidMessage) are found on PATH
export PATH="$PWD/stubs/Servers/bin/Release/net48/stubbin:$PATH"
mono stubs/Servers/bin/Release/net48/ObviTix.Stubs.exe &
trap 'kill $!' EXIT
cd src/bin/Release/net48
mono ObviTix.exe
