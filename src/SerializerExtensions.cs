/*
 * Serializes objects into in-memory byte buffers and reads them back, routing Serializer through a
 * MemoryStream or a ReadOnlyMemoryStream so callers can work with segments and memory instead of
 * streams. Each method first reports a null serializer.
 */
using System;
using System.IO;
using Solribex.IO;
using Solribex.Infrastructure.Serialization;

namespace Solribex.Discovery.UdpIPv4
{
    internal static class SerializerExtensions
    {
        public static ArraySegment<byte> SerializeToArraySegment(
            this Serializer serializer, object value, Type objectType)
        {
            Validation.Report.IfNull(serializer);

            using MemoryStream memoryStream = new();

            serializer.Serialize(memoryStream, value, objectType);

            // A MemoryStream created with new() exposes its buffer, so TryGetBuffer normally
            // succeeds. The segment then covers only the written bytes of a possibly larger
            // internal array, and ToArray is a copying fallback.
            return memoryStream.TryGetBuffer(out var buffer) ? buffer : new ArraySegment<byte>(memoryStream.ToArray());
        }

        public static System.ReadOnlyMemory<byte> SerializeToBytes(
            this Serializer serializer, object value, Type objectType)
        {
            Validation.Report.IfNull(serializer);

            using MemoryStream memoryStream = new();

            serializer.Serialize(memoryStream, value, objectType);

            return memoryStream.GetBufferAsMemory();
        }

        public static object? DeserializeFromArraySegment(
            this Serializer serializer, ArraySegment<byte> data, Type objectType)
        {
            Validation.Report.IfNull(serializer);

            using ReadOnlyMemoryStream input = new(data);

            return serializer.Deserialize(input, objectType);
        }

        public static object? DeserializeFromBytes(
            this Serializer serializer, System.ReadOnlyMemory<byte> data, Type objectType)
        {
            Validation.Report.IfNull(serializer);

            using ReadOnlyMemoryStream input = new(data);

            return serializer.Deserialize(input, objectType);
        }
    }
}
