// Stands in for xsm_headers of the server maker's serialization library (xsm.serialization.msgpack):
// msgpack map and array headers, in byte arrays (generated serialize/deserialize) and in streams.
using System.IO;
using MessagePack;

namespace xsm.serialization.msgpack
{
    public static class xsm_headers
    {
        /// <summary>Bytes of a map or array header for n entries: 1 (fix), 3 (16 bit) or 5 (32 bit).</summary>
        public static int headerSize3(int n)
        {
            if (n < 16) return 1;
            if (n <= ushort.MaxValue) return 3;
            return 5;
        }

        public static int serializeMapHeader(byte[] dest, int n, int offset)
        {
            return Pack.ToArray(dest, offset, (ref MessagePackWriter w) => w.WriteMapHeader(n));
        }

        public static int deserializeMapHeader(byte[] src, int offset, ref int n)
        {
            n = Pack.FromArray(src, offset, (ref MessagePackReader r) => r.ReadMapHeader(), out int consumed);
            return consumed;
        }

        /// <summary>The out form some generated files use (C# can't overload on ref/out alone, hence the unused last parameter).</summary>
        public static int deserializeMapHeader(byte[] src, int offset, out int n, bool outForm = true)
        {
            n = 0;
            return deserializeMapHeader(src, offset, ref n);
        }

        public static int serializeArrayHeader(byte[] dest, int n, int offset)
        {
            return Pack.ToArray(dest, offset, (ref MessagePackWriter w) => w.WriteArrayHeader(n));
        }

        public static int deserializeArrayHeader(byte[] src, int offset, ref int n)
        {
            n = Pack.FromArray(src, offset, (ref MessagePackReader r) => r.ReadArrayHeader(), out int consumed);
            return consumed;
        }

        /// <summary>The out form some generated files use (see deserializeMapHeader).</summary>
        public static int deserializeArrayHeader(byte[] src, int offset, out int n, bool outForm = true)
        {
            n = 0;
            return deserializeArrayHeader(src, offset, ref n);
        }

        public static void WriteArrayHeader(int n, Stream dest)
        {
            Pack.ToStream(dest, (ref MessagePackWriter w) => w.WriteArrayHeader(n));
        }

        /// <summary>Reads an array header and returns its count.</summary>
        public static int ReadArrayHeader(Stream src)
        {
            return Pack.FromStream(src, (ref MessagePackReader r) => r.ReadArrayHeader());
        }
    }
}
