/*
 * Builds the discovery container by handing the base builder a fixed list of two singleton
 * registrations: the configuration service with its abstractions, and SocketUdpDiscoveryWorker for
 * UdpDiscoveryWorker.
 */
using System.Collections.Generic;
using Solribex.Discovery.UdpIPv4.Configuration;
using Solribex.Infrastructure.DependencyInversion;

namespace Solribex.Discovery.UdpIPv4.DependencyInversion {
    public sealed class DiscoveryUdpIPv4ContainerBuilder : ImmutableContainerBuilder {
        public DiscoveryUdpIPv4ContainerBuilder() : base(GetRegistrations()) {}

        /// <summary>
        /// Must be static because it runs inside the base constructor call, before this instance
        /// exists.
        /// </summary>
        private static IEnumerable<ContainerRegistration> GetRegistrations() {
            return new[] {
                CreateSingleton<UdpDiscoveryConfigurationService>().WithAbstractions(),
                CreateSingleton<UdpDiscoveryWorker, SocketUdpDiscoveryWorker>()
            };
        }
    }
}
