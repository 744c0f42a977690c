#!/usr/bin/env bash
# Installs what is missing, builds, then runs the tests (./run.sh test) or the stand-in game on this
# folder as the mod folder (./run.sh start [click]).
set -euo pipefail
cd "$(dirname "$0")"

install() {
    [ -n "${updated:-}" ] || { apt-get update -q; updated=1; }
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q "$@"
}

[ -d /usr/lib/mono/4.5/Facades ] || install mono-runtime mono-devel

# DoDetour writes x86-64 code: on any other CPU an x86-64 Mono runs under qemu's user-mode emulation.
if [ "$(uname -m)" = x86_64 ]; then
    mono=(mono)
else
    R=$PWD/.mono-x64
    if [ ! -x "$R/usr/bin/mono-sgen" ]; then
        dpkg --add-architecture amd64 && apt-get update -q && updated=1
        command -v qemu-x86_64-static >/dev/null || install qemu-user-static
        rm -rf "$R.debs" && mkdir -p "$R.debs"
        (cd "$R.debs" && apt-get download mono-runtime-sgen:amd64 mono-runtime-common:amd64 libc6:amd64 \
            libgcc-s1:amd64 zlib1g:amd64 libgssapi-krb5-2:amd64 libkrb5-3:amd64 libk5crypto3:amd64 \
            libcom-err2:amd64 libkrb5support0:amd64 libkeyutils1:amd64 libssl3:amd64)
        for deb in "$R.debs"/*.deb; do dpkg -x "$deb" "$R"; done
        rm -rf "$R.debs"
    fi
    # -L with -B keeps the emulated JIT's code chunks within a 32-bit call of each other; -R keeps
    # that layout the same from run to run.
    mono=(setarch -L -R qemu-x86_64-static -B 0x3FC000000000 -L "$R" "$R/lib/x86_64-linux-gnu/ld-linux-x86-64.so.2"
        --library-path "$R/lib/x86_64-linux-gnu:$R/usr/lib/x86_64-linux-gnu" "$R/usr/bin/mono-sgen")
fi

case "${1:-}" in
    test)
        dotnet build -v q tests
        "${mono[@]}" "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
            tests/bin/Debug/net48/Tests.dll
        ;;
    start)
        dotnet build -v q src
        "${mono[@]}" stubs/bin/Debug/net35/Stubs.exe . "${@:2}"
        ;;
    *)
        echo "usage: ./run.sh test | start [click]" >&2
        exit 2
        ;;
esac
