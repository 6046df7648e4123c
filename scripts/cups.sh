#!/usr/bin/env bash
# Private CUPS scheduler for the report tests: List & Label prints through an installed printer, which Mono lists
# (PrinterSettings.InstalledPrinters) from the CUPS server named by CUPS_SERVER. Its socket, spool, logs and one raw
# queue LLPrinter (file:///dev/null) live under .run/cups (git-ignored); no network port.
#   scripts/cups.sh start   fresh folder, start, add LLPrinter; prints the socket path (the CUPS_SERVER value)
#   scripts/cups.sh stop    stop the scheduler
#   scripts/cups.sh url     prints the socket path of the running instance
set -euo pipefail
cd "$(dirname "$0")/.."
D="$PWD/.run/cups"

case "${1:-}" in
start)
    "$0" stop >/dev/null 2>&1 || true
    rm -rf "$D"
    mkdir -p "$D/spool" "$D/cache" "$D/state" "$D/log" "$D/tmp"
    cat > "$D/cupsd.conf" <<EOF
Listen $D/cups.sock
LogLevel warn
WebInterface No
Browsing Off
DefaultAuthType None
<Location />
  Order allow,deny
  Allow all
</Location>
<Policy default>
  <Limit All>
    Order allow,deny
    Allow all
  </Limit>
</Policy>
EOF
    cat > "$D/cups-files.conf" <<EOF
ServerRoot $D
RequestRoot $D/spool
CacheDir $D/cache
StateDir $D/state
TempDir $D/tmp
AccessLog $D/log/access_log
ErrorLog $D/log/error_log
PageLog $D/log/page_log
Printcap $D/printcap
FileDevice Yes
EOF
    cupsd -f -c "$D/cupsd.conf" -s "$D/cups-files.conf" >"$D/server.log" 2>&1 &
    echo $! > "$D/pid"
    for _ in $(seq 1 60); do
        if CUPS_SERVER="$D/cups.sock" lpstat -r >/dev/null 2>&1; then
            CUPS_SERVER="$D/cups.sock" lpadmin -p LLPrinter -E -v file:///dev/null -m raw >"$D/lpadmin.log" 2>&1
            echo "$D/cups.sock"
            exit 0
        fi
        sleep 0.5
    done
    echo "CUPS did not start; see $D/server.log and $D/log/error_log" >&2
    exit 1
    ;;
stop)
    [ -f "$D/pid" ] || exit 0
    kill "$(cat "$D/pid")" 2>/dev/null || true
    rm -f "$D/pid"
    ;;
url)
    echo "$D/cups.sock"
    ;;
*)
    echo "usage: $0 start|stop|url" >&2
    exit 2
    ;;
esac
