// Stand-in for the maker's Solribex.IO library: only what the discovery library calls.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Solribex.IO
{
    /// <summary>
    /// Reads a block of memory without copying it when an array lies beneath.
    /// </summary>
    public sealed class ReadOnlyMemoryStream : MemoryStream
    {
        public ReadOnlyMemoryStream(ReadOnlyMemory<byte> memory)
            : this(MemoryMarshal.TryGetArray(memory, out var segment) ? segment : new ArraySegment<byte>(memory.ToArray()))
        {
        }

        private ReadOnlyMemoryStream(ArraySegment<byte> segment)
            : base(segment.Array!, segment.Offset, segment.Count, writable: false)
        {
        }
    }

    public static class MemoryStreamExtensions
    {
        /// <summary>
        /// Only the written part of the buffer, which is shared with the stream and not copied.
        /// </summary>
        public static ReadOnlyMemory<byte> GetBufferAsMemory(this MemoryStream stream)
        {
            return new ReadOnlyMemory<byte>(stream.GetBuffer(), 0, (int)stream.Length);
        }
    }
}
