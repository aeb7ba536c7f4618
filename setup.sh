#!/usr/bin/env bash
# One-time setup for building the game's content on Linux. dotnet-mgcb compiles the HLSL effects
# only through Wine, by running a Windows-side compiler command inside the Wine prefix that
# MGFXC_WINE_PATH names (default: ~/.winemonogame). This installs Wine and the UI font, makes that
# prefix, and puts into it the stand-in compiler from stubs/fxccs (as dotnet.exe) with Microsoft's
# d3dcompiler_47.dll from NuGet. Needs root (or sudo) for apt-get.
set -euo pipefail
cd "$(dirname "$0")"

prefix="${MGFXC_WINE_PATH:-$HOME/.winemonogame}"
sudo=""; [ "$(id -u)" = 0 ] || sudo="sudo"

$sudo apt-get update -q
DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y -q --no-install-recommends wine wine64 fonts-spleen fontconfig

export WINEPREFIX="$prefix" WINEARCH=win64 WINEDEBUG=-all
WINEDLLOVERRIDES="mscoree,mshtml=" wineboot -i
wineserver -w

out="$(mktemp -d)"
dotnet publish stubs/fxccs -c Release -o "$out"
system32="$prefix/drive_c/windows/system32"
cp "$out/fxccs.exe" "$system32/dotnet.exe"
cp "$out/d3dcompiler_47.dll" "$system32/d3dcompiler_47.dll"
rm -rf "$out"

echo "Effect compiler ready. Build with: export MGFXC_WINE_PATH=$prefix"
