using Solribex.Infrastructure.Serialization;

namespace Solribex.Discovery.UdpIPv4.Configuration {
    /// <summary>
    /// Serves as a template of something capable to create a concrete instance of
    /// <see cref="NetworkScanConfiguration"/> containing the constant settings of
    /// the network scan.
    /// </summary>
    /// <param name="Port">
    /// The UDP port for sending and receiving messages.
    /// </param>
    /// <param name="MaximumNodesPerNetwork">
    /// To support all set bits indictaed inside a byte array of metadata, create
    /// a buffer that is always this size. This is purely a runtime-option that can
    /// be configured without a network restart.
    /// </param>
    public sealed record ConstantNetworkScanConfiguration(
        ushort Port = Defaults.ScanPort,
        int MaximumNodesPerNetwork = Defaults.MaximumNodesPerNetworkScan) {

        /// <summary>
        /// The UDP port for sending and receiving messages.
        /// </summary>
        public ushort Port { get; } = Port;

        /// <summary>
        /// The size of the buffer that holds the set bits indicated inside the metadata.
        /// </summary>
        public int MaximumNodesPerNetwork { get; } = MaximumNodesPerNetwork;
    }
}
