#!/usr/bin/env bash
# Starts the program the way its users start it, against the stand-ins: builds the solution, starts
# the sync-service stand-in on 127.0.0.1:5080 (it also serves samples/ at /feeds/), then runs the
# program under Mono from its build folder, where AppConfig.xml points it at the stand-in. Without a
# display it runs under Xvfb, on the first free display, with a small window manager; see README.md.
set -euo pipefail
cd "$(dirname "$0")"
root=$(pwd)
dotnet build ZalbeRio.sln -v q -nologo
pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true' EXIT
mkdir -p run/service
dotnet stubs/SyncService/bin/Debug/net10.0/SyncService.dll --urls http://127.0.0.1:5080 \
	--data "$root/run/service" --feeds "$root/samples" > run/service.log 2>&1 &
pids+=($!)
if [ -z "${DISPLAY:-}" ]; then
	rm -f run/display
	Xvfb -displayfd 3 -screen 0 240x320x24 3> run/display 2> run/xvfb.log &
	pids+=($!)
	until [ -s run/display ]; do sleep 0.2; done
	export DISPLAY=:$(cat run/display)
	echo "The program runs on display $DISPLAY"
	matchbox-window-manager -use_titlebar yes > run/wm.log 2>&1 &
	pids+=($!)
fi
until curl -s -o /dev/null http://127.0.0.1:5080/feeds/news.rss; do sleep 0.5; done
cd ZalbeRio.GoPPC/bin/Debug/net48
MONO_IOMAP=all mono ZalbeRio.GoPPC.exe
