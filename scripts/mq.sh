#!/usr/bin/env bash
# Private RabbitMQ broker for the tests (the far side of the MQ jobs is played by the tests):
# 127.0.0.1 only, free ports, its own epmd, node, data and logs under .run/rabbitmq (git-ignored);
# guest/guest, which RabbitMQ lets in from loopback only.
#   scripts/mq.sh start   fresh data dir, start, wait; prints the AMQP address
#   scripts/mq.sh stop    stop the node and its epmd
#   scripts/mq.sh url     prints the AMQP address of the running instance
# As root the Debian wrappers run the broker as the rabbitmq user, so the folder belongs to it.
set -euo pipefail
cd "$(dirname "$0")/.."
D="$PWD/.run/rabbitmq"

free_port() { python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])'; }
url() { echo "amqp://guest:guest@127.0.0.1:$(cat "$D/port")/"; }
node_env() {
    export RABBITMQ_NODENAME="cyvivan$(cat "$D/port")@localhost" ERL_EPMD_PORT="$(cat "$D/epmd_port")"
    export RABBITMQ_NODE_IP_ADDRESS=127.0.0.1 RABBITMQ_NODE_PORT="$(cat "$D/port")"
    export RABBITMQ_DIST_PORT="$(cat "$D/dist_port")" RABBITMQ_MNESIA_BASE="$D/mnesia" RABBITMQ_LOG_BASE="$D/log"
    export RABBITMQ_FEATURE_FLAGS_FILE="$D/feature_flags" RABBITMQ_ENABLED_PLUGINS_FILE="$D/enabled_plugins"
    export ERL_EPMD_ADDRESS=127.0.0.1 RABBITMQ_SERVER_ADDITIONAL_ERL_ARGS="-kernel inet_dist_use_interface {127,0,0,1}"
}

case "${1:-}" in
start)
    "$0" stop >/dev/null 2>&1 || true
    rm -rf "$D"
    mkdir -p "$D/mnesia" "$D/log"
    free_port > "$D/port"; free_port > "$D/dist_port"; free_port > "$D/epmd_port"
    echo '[].' > "$D/enabled_plugins"
    chown -R rabbitmq:rabbitmq "$D"
    node_env
    rabbitmq-server >"$D/server.log" 2>&1 &
    # await_startup fails at once until the node has registered with epmd
    for _ in $(seq 1 120); do
        if rabbitmqctl -n "$RABBITMQ_NODENAME" await_startup >"$D/await.log" 2>&1; then url; exit 0; fi
        sleep 1
    done
    echo "RabbitMQ did not start; see $D/server.log and $D/log" >&2
    exit 1
    ;;
stop)
    [ -f "$D/port" ] || exit 0
    node_env
    timeout 60 rabbitmqctl -n "$RABBITMQ_NODENAME" stop >/dev/null 2>&1 || true
    epmd -port "$ERL_EPMD_PORT" -kill >/dev/null 2>&1 || true
    rm -f "$D/port"
    ;;
url)
    url
    ;;
*)
    echo "usage: $0 start|stop|url" >&2
    exit 2
    ;;
esac
