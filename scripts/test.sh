#!/usr/bin/env bash
# Builds the solution (Release: Debug builds of the updater only ping the local service), starts the private MariaDB
# (scripts/db.sh), RabbitMQ (scripts/mq.sh), CUPS (scripts/cups.sh) and an X display (Xvfb), runs all tests on Mono, stops
# them. The tests find the database through CYVIVAN_TEST_DB (a MySqlConnector connection string without a database), the
# broker through CYVIVAN_TEST_MQ (an amqp:// address), the printer queue through CUPS_SERVER (its socket) and the display
# for the settings editor's window through DISPLAY.
set -euo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all

dotnet build Backend.sln -c Release -nologo -clp:ErrorsOnly
mkdir -p .run
Xvfb -displayfd 3 -nolisten tcp -screen 0 1280x1024x24 3>.run/xvfb.display 2>.run/xvfb.log &
XVFB_PID=$!
trap 'kill $XVFB_PID; scripts/cups.sh stop; scripts/mq.sh stop; scripts/db.sh stop' EXIT
for _ in $(seq 1 50); do [ -s .run/xvfb.display ] && break; sleep 0.2; done
export DISPLAY=":$(cat .run/xvfb.display)"
CYVIVAN_TEST_DB="$(scripts/db.sh start)"
CYVIVAN_TEST_MQ="$(scripts/mq.sh start)"
CUPS_SERVER="$(scripts/cups.sh start)"
export CYVIVAN_TEST_DB CYVIVAN_TEST_MQ CUPS_SERVER
dotnet test Backend.sln -c Release --no-build -nologo "$@"
