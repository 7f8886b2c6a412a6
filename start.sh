#!/usr/bin/env bash
# Builds the launcher and the stand-ins, publishes a small content folder with the stand-in update
# server on 127.0.0.1:8765 and starts the launcher against it; the server stops when the launcher exits.
set -e
cd "$(dirname "$0")"
for p in src stubs/Game stubs/UpdateServer; do dotnet build --nologo -v q "$p"; done
content=stubs/UpdateServer/bin/content
mkdir -p "$content/system" "$content/data" "$content/user"
cp -p stubs/Game/bin/Debug/net48/Game.exe "$content/system/"
cp -p README.md "$content/data/readme.txt"
[ -f "$content/user/system.ini" ] || printf '[video]\nwindowed=1\n' > "$content/user/system.ini"
mono stubs/UpdateServer/bin/Debug/net48/UpdateServer.exe "$content" 8765 &
trap 'kill $!' EXIT
LAUNCHER_SERVER_URL=http://127.0.0.1:8765/ MONO_IOMAP=all mono src/bin/Debug/net48/Launcher.exe
