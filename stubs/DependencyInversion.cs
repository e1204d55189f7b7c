// Stand-in for the maker's Solribex.Infrastructure.DependencyInversion library: only what the
// discovery library calls, handing on to Microsoft.Extensions.DependencyInjection.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;

namespace Solribex.Infrastructure.DependencyInversion
{
    /// <summary>
    /// A fixed set of registrations that a caller adds to its own container.
    /// </summary>
    public abstract class ImmutableContainerBuilder
    {
        protected ImmutableContainerBuilder(IEnumerable<ContainerRegistration> registrations)
        {
            this.registrations = registrations.ToArray();
        }

        public IServiceCollection AddTo(IServiceCollection services)
        {
            foreach (var registration in registrations)
            {
                registration.AddTo(services);
            }

            return services;
        }

        protected static ContainerRegistration CreateSingleton<TImplementation>()
            where TImplementation : class
        {
            return new ContainerRegistration(typeof(TImplementation));
        }

        protected static ContainerRegistration CreateSingleton<TAbstraction, TImplementation>()
            where TAbstraction : class
            where TImplementation : class, TAbstraction
        {
            return new ContainerRegistration(typeof(TImplementation), typeof(TAbstraction));
        }

        private readonly ContainerRegistration[] registrations;
    }

    /// <summary>
    /// One singleton, resolved as itself and as each of its abstractions.
    /// </summary>
    public sealed class ContainerRegistration
    {
        internal ContainerRegistration(Type implementation, params Type[] abstractions)
        {
            this.implementation = implementation;
            this.abstractions = abstractions;
        }

        public ContainerRegistration WithAbstractions()
        {
            return new ContainerRegistration(implementation, implementation.GetInterfaces());
        }

        internal void AddTo(IServiceCollection services)
        {
            services.AddSingleton(implementation);

            foreach (var abstraction in abstractions)
            {
                services.AddSingleton(abstraction, provider => provider.GetRequiredService(implementation));
            }
        }

        private readonly Type implementation;
        private readonly Type[] abstractions;
    }
}
