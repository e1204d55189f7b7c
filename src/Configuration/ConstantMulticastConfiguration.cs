using System.Net;

namespace Solribex.Discovery.UdpIPv4.Configuration {
    /// <summary>
    /// Serves as a template of something capable to create a concrete instance of
    /// <see cref="MulticastConfiguration"/> containing the constant settings of
    /// the initial multicast discovery.
    /// </summary>
    /// <param name="GroupAddress">
    /// Must be a valid multicast address with a wide or global scope to allow the
    /// discovery to reach other local networks.
    /// </param>
    /// <param name="Port">
    /// The UDP port for sending and receiving messages.
    /// </param>
    /// <param name="HopLimit">
    /// The maximum amount of times a message is send between nodes and broadcasted.
    /// Zero will restricted the broadcast to the local machine, one (default) to
    /// the LAN. Higher values can be achieved by configuring your LAN's external
    /// router to move the messages along and make them escape the local LAN.
    /// </param>
    public sealed record ConstantMulticastConfiguration(
        IPAddress GroupAddress = null,
        ushort Port = Defaults.MulticastPort,
        int HopLimit = Defaults.MulticastHopLimit) {

        /// <summary>
        /// Must be a valid multicast address with a wide or global scope to allow the
        /// discovery to reach other local networks.
        /// </summary>
        public IPAddress GroupAddress { get; } = GroupAddress ?? IPAddressFactory.FromBytes(Defaults.GroupAddress);

        /// <summary>
        /// The UDP port for sending and receiving messages.
        /// </summary>
        public ushort Port { get; } = Port;

        /// <summary>
        /// The maximum amount of times a message is send between nodes and broadcasted.
        /// <code>
        /// | 0 | Only the local machine
        /// | 1 | Only the local network
        /// | 2 | The configured router outside of the network
        /// | 3 | The second router behind the network of the router that was reached first
        /// </code>
        /// </summary>
        public int HopLimit { get; } = HopLimit;
    }
}
