/*
 * Resolves the library's registrations from a container built the same way a caller builds one. It
 * also checks that a null metadata configuration and a null volatile configuration are each
 * rejected with ArgumentNullException.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Solribex.Discovery.UdpIPv4.Configuration;
using Solribex.Discovery.UdpIPv4.DependencyInversion;
using Solribex.Infrastructure.Diagnostics;
using Xunit;

namespace Solribex.Discovery.UdpIPv4.Tests
{
    public class ContainerTests
    {
        [Fact]
        public void RegistrationsGiveAWorkerAndAManagerThatIsTheWorkersConfigurationProvider()
        {
            var services = new ServiceCollection()
                .AddSingleton(new ConstantUdpDiscoveryConfiguration(new ConstantMetadataConfiguration(new Utf8Serializer())))
                .AddSingleton(new LogStorage());
            using var provider = new DiscoveryUdpIPv4ContainerBuilder().AddTo(services).BuildServiceProvider();

            Assert.IsType<SocketUdpDiscoveryWorker>(provider.GetRequiredService<UdpDiscoveryWorker>());
            // The manager and the configuration provider must resolve to one instance, not to two
            // separate singletons.
            Assert.Same(provider.GetRequiredService<UdpDiscoveryManager>(),
                provider.GetRequiredService<UdpDiscoveryConfigurationProvider>());
        }

        [Fact]
        public void MissingMetadataAndANullConfigurationAreRejected()
        {
            Assert.Throws<ArgumentNullException>(() => new ConstantUdpDiscoveryConfiguration(null!));

            using var node = new TestNode();
            // Both checks expect ArgumentNullException, so a null argument is refused at once
            // instead of failing later.
            Assert.Throws<ArgumentNullException>(() => node.Manager.SetConfiguration(null!));
        }
    }
}
