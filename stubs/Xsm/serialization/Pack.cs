// Part of the replacement for xsm.serialization.msgpack: the bridge to the MessagePack package, which does
// the encoding, for byte arrays at an offset and for (seekable) streams.
using System;
using System.Buffers;
using System.IO;
using MessagePack;

namespace xsm.serialization.msgpack
{
    internal delegate void WriteAction(ref MessagePackWriter writer);
    internal delegate T ReadFunc<T>(ref MessagePackReader reader);

    internal static class Pack
    {
        [ThreadStatic] private static ArrayBufferWriter<byte> s_scratch;

        private static ReadOnlySpan<byte> Encode(WriteAction write)
        {
            var buffer = s_scratch ?? (s_scratch = new ArrayBufferWriter<byte>(256));
            buffer.ResetWrittenCount();
            var writer = new MessagePackWriter(buffer);
            write(ref writer);
            writer.Flush();
            return buffer.WrittenSpan;
        }

        /// <summary>Encodes into dest at offset; returns the bytes written.</summary>
        public static int ToArray(byte[] dest, int offset, WriteAction write)
        {
            var bytes = Encode(write);
            bytes.CopyTo(new Span<byte>(dest, offset, dest.Length - offset));
            return bytes.Length;
        }

        /// <summary>Bytes the encoding takes.</summary>
        public static int Size(WriteAction write)
        {
            return Encode(write).Length;
        }

        public static void ToStream(Stream dest, WriteAction write)
        {
            dest.Write(Encode(write));
        }

        /// <summary>Decodes from src at offset; consumed is the bytes read.</summary>
        public static T FromArray<T>(byte[] src, int offset, ReadFunc<T> read, out int consumed)
        {
            var reader = new MessagePackReader(new ReadOnlyMemory<byte>(src, offset, src.Length - offset));
            T value = read(ref reader);
            consumed = (int)reader.Consumed;
            return value;
        }

        /// <summary>Decodes the next item (or header) of a seekable stream and leaves the stream just after it.</summary>
        public static T FromStream<T>(Stream src, ReadFunc<T> read)
        {
            if (!src.CanSeek)
                throw new NotSupportedException("msgpack reads need a seekable stream");
            long start = src.Position;
            ReadOnlyMemory<byte> rest;
            if (src is MemoryStream ms && ms.TryGetBuffer(out ArraySegment<byte> seg))
            {
                rest = new ReadOnlyMemory<byte>(seg.Array, seg.Offset + (int)start, (int)(ms.Length - start));
            }
            else
            {
                var copy = new byte[src.Length - start];
                int n = 0;
                while (n < copy.Length)
                {
                    int r = src.Read(copy, n, copy.Length - n);
                    if (r <= 0) break;
                    n += r;
                }
                rest = new ReadOnlyMemory<byte>(copy, 0, n);
            }
            var reader = new MessagePackReader(rest);
            T value = read(ref reader);
            src.Position = start + reader.Consumed;
            return value;
        }
    }
}
