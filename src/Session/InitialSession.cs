/*
 * Root of the session record chain, holding the constant configuration and log storage. Each
 * derived session passes an existing instance to its base constructor, so these two values carry
 * forward unchanged into every later session.
 */
using System.Diagnostics;
using Solribex.Discovery.UdpIPv4.Configuration;
using Solribex.Infrastructure.Diagnostics;

namespace Solribex.Discovery.UdpIPv4.Session
{
    internal record InitialSession
    {
        public InitialSession(
            ConstantUdpDiscoveryConfiguration constantConfiguration,
            LogStorage logStorage)
        {
            this.constantConfiguration = constantConfiguration;
            this.logStorage = logStorage;
        }

        public ConstantUdpDiscoveryConfiguration ConstantConfiguration => constantConfiguration;
        public LogStorage LogStorage => logStorage;

        /// <summary>
        /// Backing fields are hidden from the debugger so that only the public properties appear.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ConstantUdpDiscoveryConfiguration constantConfiguration;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly LogStorage logStorage;
    }
}
