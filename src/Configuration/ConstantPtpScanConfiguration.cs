namespace Solribex.Discovery.UdpIPv4.Configuration {
    /// <summary>
    /// Serves as a template of something capable to create a concrete instance of
    /// <see cref="PtpScanConfiguration"/> containing the constant settings of
    /// the PTP scan.
    /// </summary>
    /// <param name="Port">
    /// The UDP port for sending and receiving messages.
    /// </param>
    public sealed record ConstantPtpScanConfiguration(
        ushort Port = Defaults.PtpPort) {

        /// <summary>
        /// The UDP port for sending and receiving messages.
        /// </summary>
        public ushort Port { get; } = Port;
    }
}
