/*
 * Extends a prepared session with the volatile discovery configuration. The sockets, constant
 * configuration and log storage are carried over from the given session through the record's base
 * constructor.
 */
using System.Diagnostics;
using Solribex.Discovery.UdpIPv4.Configuration;

namespace Solribex.Discovery.UdpIPv4.Session
{
    internal record FullSession : PreparedSession
    {
        public FullSession(PreparedSession preparedSession, VolatileUdpDiscoveryConfiguration volatileConfiguration) :
            base(preparedSession) =>
            this.volatileConfiguration = volatileConfiguration;

        public VolatileUdpDiscoveryConfiguration VolatileConfiguration => volatileConfiguration;
        public static FullSession Create(PreparedSession preparedSession, VolatileUdpDiscoveryConfiguration volatileConfiguration)
            => new FullSession(preparedSession, volatileConfiguration);

        /// <summary>
        /// Hidden from the debugger so that only the property shows.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly VolatileUdpDiscoveryConfiguration volatileConfiguration;
    }
}
