using System;
using Solribex.Infrastructure.Serialization;

namespace Solribex.Discovery.UdpIPv4.Configuration {
    /// <summary>
    /// Serves as a template of something capable to create a concrete instance of
    /// <see cref="MetadataConfiguration"/> containing the constant settings of
    /// the metadata transmission.
    /// </summary>
    /// <param name="Serializer">
    /// Serializer capable of serializing and deserializing metadata send between
    /// multiple instances of the service.
    /// </param>
    /// <param name="BufferSize">
    /// A buffer of this size is allocated once when the host is started.
    /// It is checked to be large enough to store your serializer's biggest output.
    /// See <see cref="ISerializer.SerializationOutputSize"/>
    /// </param>
    /// <param name="MetadataType">
    /// A <see cref="Type"/> that is purely checked for type equality with incoming
    /// metadata to detect clashes of different services. This still means transmitting
    /// the type information over the network. If you are absolutely sure that all
    /// instances will use the same type, you can specify a dummy placeholder type to
    /// reduce the amount of bytes transmitted as most serializers don't require any
    /// type information.
    /// </param>
    public sealed record ConstantMetadataConfiguration(Serializer Serializer, int BufferSize = Defaults.BufferSize,
                                                       Type MetadataType = null) {

        /// <summary>
        /// Serializer capable of serializing and deserializing metadata send between
        /// multiple instances of the service.
        /// </summary>
        public Serializer Serializer { get; } = Serializer;

        /// <summary>
        /// A buffer of this size is allocated once when the host is started.
        /// </summary>
        public int BufferSize { get; } = BufferSize;

        /// <summary>
        /// A <see cref="Type"/> that is purely checked for type equality with incoming
        /// metadata to detect clashes of different services.
        /// </summary>
        public Type MetadataType { get; } = MetadataType ?? Defaults.MetadataType;
    }
}
