#!/bin/sh
# Builds ZenlaRel and starts it under Mono with the stand-ins from stubs/ (see README.md): the
# browser stand-in at the per-user Chrome path (removed instead when NO_BROWSER is set), a desktop
# folder, MONO_IOMAP=all, and Xvfb when no display is set. Arguments such as --check or --silent
# are passed on, and the exit code is the program's.
set -e
here=$(cd "$(dirname "$0")" && pwd)
dotnet build "$here/src" -nologo -v q >&2
chrome="${XDG_DATA_HOME:-$HOME/.local/share}/Google/Chrome/Application"
if [ -n "$NO_BROWSER" ]; then
    rm -f "$chrome/chrome.exe"
else
    mkdir -p "$chrome"
    ln -sf "$here/stubs/chrome.exe" "$chrome/chrome.exe"
fi
mkdir -p "$HOME/Desktop"
export MONO_IOMAP=all
exe="$here/src/bin/Debug/net48/ZenlaRel.exe"
if [ -z "$DISPLAY" ]; then
    exec xvfb-run -a mono "$exe" "$@"
fi
exec mono "$exe" "$@"
