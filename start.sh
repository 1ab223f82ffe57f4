#!/usr/bin/env bash
# Builds the program, the stand-in radio and the pseudo-terminal library, starts the stand-in radio
# at /tmp/dotlcd-radio on the memory file radio.bin, then the program under the library.
set -e
cd "$(dirname "$0")"
gcc -shared -fPIC -o stubs/ptymodem.so stubs/ptymodem.c -ldl
dotnet build src
dotnet build stubs/Radio
mono stubs/Radio/bin/Debug/net48/Radio.exe /tmp/dotlcd-radio radio.bin &
radio=$!
trap 'kill $radio' EXIT
LD_PRELOAD=$PWD/stubs/ptymodem.so mono src/bin/Debug/net48/DOTLCD_DEBUG.exe
