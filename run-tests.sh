#!/usr/bin/env bash
# Installs what a new machine lacks, starts MariaDB, loads db/schema.sql, builds and runs the tests
# under the locale zh_CN.GBK (locale.sh).
set -e
cd "$(dirname "$0")"
need=""
command -v mono >/dev/null || need="$need mono-complete"
command -v mariadbd >/dev/null || need="$need mariadb-server"
command -v gcc >/dev/null || need="$need gcc"
if [ -n "$need" ]; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null
fi
bash db/setup.sh --fresh
dotnet build src/ObviTix.csproj -c Release -nologo -v q
export MONO_IOMAP=all
source ./locale.sh
dotnet test tests/ObviTix.Tests -c Release -nologo -v q --logger "console;verbosity=normal" | tee /tmp/obvitix-test.out
rc=${PIPESTATUS[0]}
awk '/^ *Passed: *[0-9]+/{p=$2} /^ *Failed: *[0-9]+/{f=$2} END{print p+0 " passed, " f+0 " failed"}' /tmp/obvitix-test.out
exit $rc
