#!/usr/bin/env bash
# Starts the built SOLBENIA launcher on this machine with the stand-ins in this folder:
#   stubs/run.sh [--app|--rdp]
# Starts the attendance server stand-in unless 127.0.0.1:8000 already answers, puts the Edge
# stand-in where Mono looks for it, writes SOLBENIA_Config.ini beside the exe (pointing at this
# machine) when there is none, and runs the launcher from this folder, where mstsc.exe is found.
set -euo pipefail
stubs=$(cd "$(dirname "$0")" && pwd)
bin="$stubs/../src/TempProj/bin/Debug/net48"

if ! (exec 3<>/dev/tcp/127.0.0.1/8000) 2>/dev/null; then
  python3 "$stubs/attendance_server.py" &
  server=$!
  trap 'kill $server' EXIT
  for _ in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/8000) 2>/dev/null && break; sleep 0.1; done
fi

# Mono's File.Exists takes the launcher's Windows path as a file name in the current folder;
# Process.Start runs it as /Program Files (x86)/...
edge='/Program Files (x86)/Microsoft/Edge/Application'
mkdir -p "$edge"
ln -sf "$stubs/msedge.exe" "$edge/msedge.exe"
ln -sf "$stubs/msedge.exe" "$stubs/C:\\Program Files (x86)\\Microsoft\\Edge\\Application\\msedge.exe"

if [ ! -f "$bin/SOLBENIA_Config.ini" ]; then
  printf 'SERVER_URL=http://127.0.0.1:8000\r\nRDP_HOST=127.0.0.1\r\nDIRECT_LAUNCH=0\r\nAUTO_RDP=0\r\n' > "$bin/SOLBENIA_Config.ini"
fi

cd "$stubs"
if [ -n "${DISPLAY:-}" ]; then
  mono "$bin/SOLBENIALauncher.exe" "$@"
else
  xvfb-run -a mono "$bin/SOLBENIALauncher.exe" "$@"
fi
