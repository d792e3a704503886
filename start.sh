#!/usr/bin/env bash
# Starts the app: the server stand-in on 127.0.0.1, then the launcher (the phone) pointed at it, reading
# commands from stdin. The server stops when the launcher ends; its log goes to backend.log.
set -e
cd "$(dirname "$0")"
dotnet build -nologo -v q stubs/Launcher/Launcher.csproj >/dev/null
dotnet build -nologo -v q stubs/Backend/Backend.csproj >/dev/null
port=${PORT:-5080}
dotnet stubs/Backend/bin/Debug/net10.0/Backend.dll --urls "http://127.0.0.1:$port" >backend.log 2>&1 &
backend=$!
trap 'kill $backend 2>/dev/null' EXIT
for _ in $(seq 50); do
    curl -s -o /dev/null "http://127.0.0.1:$port/" && break
    sleep 0.2
done
ABFALLKALENDER_SERVER="http://127.0.0.1:$port/" LANG="${APP_LANG:-de_DE.UTF-8}" dotnet stubs/Launcher/bin/Debug/net10.0/Launcher.dll
