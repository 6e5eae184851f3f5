#!/usr/bin/env bash
# Builds the native stand-ins into stubs/bin.
set -e
cd "$(dirname "$0")"
mkdir -p bin
gcc -shared -fPIC -O2 -o bin/libptyshim.so ptyshim/ptyshim.c -ldl
