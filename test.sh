#!/usr/bin/env bash
# Builds, then runs the tests inside a network namespace that it makes and removes, so that
# nothing they send leaves this machine. Needs root, for ip netns.
set -euo pipefail
cd "$(dirname "$0")"
if [ "$(id -u)" != 0 ]; then
    echo "test.sh needs root: it makes a network namespace for the tests" >&2
    exit 1
fi

dotnet build
ns="discovery-test-$$"
ip netns add "$ns"
trap 'ip netns del "$ns"' EXIT
in_ns() { ip netns exec "$ns" "$@"; }
in_ns ip link set lo up
in_ns ip link add va type veth peer name vb
in_ns ip addr add 10.231.0.1/24 dev va
in_ns ip addr add 10.231.0.2/24 dev vb
in_ns ip link set va up
in_ns ip link set vb up
# Without a route, joining the multicast group fails.
in_ns ip route add default dev va
DISCOVERY_TEST_SCAN_PEER=10.231.0.2 in_ns dotnet test --no-build
