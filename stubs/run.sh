#!/bin/bash
# Runner: starts the stand-ins for SQL Server (stubs/sqlserver.py, with stubs/bcp and stubs/osql on PATH) and for
# NCBI GEO's FTP and web servers, runs the command it is given beside them, and stops them when it ends.
# Everything runs in a private network namespace that has only loopback, with a private hosts file that maps this
# machine's name and GEO's host names to 127.0.0.1, so that nothing leaves the machine.
# Settings (environment): SAGEDB_FILE, the SQLite file that holds the database (default ~/.geodbadmin/sagedb.db;
# created from sql/sagedb.sql when missing).
# For the program under Mono it exports MONO_IOMAP=all (paths with backslashes) and MONO_MWF_SCALING=disable (no font
# scaling of the forms, which puts right-anchored buttons outside the window).
#   usage: bash stubs/run.sh COMMAND [ARGS...]
set -u
stubs=$(cd "$(dirname "$0")" && pwd)
export SAGEDB_FILE="${SAGEDB_FILE:-$HOME/.geodbadmin/sagedb.db}"
mkdir -p "$(dirname "$SAGEDB_FILE")"

if [ -z "${GEODBADMIN_INSIDE:-}" ]; then
  hosts=$(mktemp)
  echo "127.0.0.1 localhost $(hostname) ftp.ncbi.nih.gov www.ncbi.nlm.nih.gov" > "$hosts"
  GEODBADMIN_INSIDE=1 GEODBADMIN_HOSTS="$hosts" unshare -m -n bash -c \
    'ip link set lo up && mount --bind "$GEODBADMIN_HOSTS" /etc/hosts && exec bash "$0" "$@"' "$0" "$@"
  rc=$?
  rm -f "$hosts"
  exit $rc
fi

export PATH="$stubs:$PATH" MONO_IOMAP=all MONO_MWF_SCALING=disable
pids=()
trap 'kill "${pids[@]}" 2>/dev/null; wait 2>/dev/null' EXIT
listening() { for i in $(seq 100); do (exec 3<>/dev/tcp/127.0.0.1/$1) 2>/dev/null && return; sleep 0.2; done; }
/usr/bin/python3 "$stubs/sqlserver.py" --db "$SAGEDB_FILE" & pids+=($!)
/usr/bin/python3 "$stubs/geohttp.py" --root "$stubs/geo" --port 80 2>/dev/null & pids+=($!)
listening 80
/usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 21 -d "$stubs/geo/ftp" >/dev/null 2>&1 & pids+=($!)
listening 21
listening 14330
"$@"
