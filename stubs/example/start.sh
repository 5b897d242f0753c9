#!/usr/bin/env bash
# Example start: does ProjectWise Explorer's part (datasource, working folder, copies out the drawing and
# the workspace files) and opens the drawing "Plan 1" in the MicroStation stand-in with the add-in loaded.
# Usage: bash stubs/example/start.sh [-k "key-in"]...
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
repo=$(cd "$here/../.." && pwd)
bin=$repo/src/bin/Debug/net48
[ -f "$bin/ustation.exe" ] || (cd "$repo" && dotnet build PW_ZALLERA.sln)

work=${TMPDIR:-/tmp}; work=${work%/}/pw_zallera_work
ds=$here/ds/Exempel/files
mkdir -p "$work/dms00042" "$work/dms00043" "$work/prefs"
cp "$ds/42/plan1.dgn" "$work/dms00042/"
cp "$ds/43/"* "$work/dms00043/"

export PW_DATASOURCES=$here/ds PW_DATASOURCE=Exempel
export PW_WORKDIR=$(echo "$work/" | tr / '\\') PW_ZALLERA_BIN=$bin/
export MONO_IOMAP=all
exec mono "$bin/ustation.exe" -c "$here/example.cfg" "${PW_WORKDIR}dms00042\\plan1.dgn" "$@"
