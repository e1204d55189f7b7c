// Stand-in for the maker's Solribex.Infrastructure.Serialization library: only what the discovery
// library calls.
using System;
using System.IO;

namespace Solribex.Infrastructure.Serialization
{
    /// <summary>
    /// Implemented by the library's caller, who alone knows how its metadata is written as bytes.
    /// </summary>
    public interface Serializer
    {
        void Serialize(Stream stream, object? value, Type type);

        object? Deserialize(Stream stream, Type type);
    }
}
