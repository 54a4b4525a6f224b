#!/usr/bin/env bash
# Starts the two stand-ins (SQL Server on 127.0.0.1:14330, Dortetec on 127.0.0.1:18088), runs the
# command it is given, then stops them. Usage: stubs/run.sh dotnet test
here=$(cd "$(dirname "$0")" && pwd)
python3 "$here/sqlserver.py" --port 14330 & sql=$!
python3 "$here/dortetec.py" --port 18088 & soap=$!
trap 'kill $sql $soap 2>/dev/null' EXIT
for port in 14330 18088; do
  for _ in $(seq 50); do (echo > /dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.2; done
done
"$@"
