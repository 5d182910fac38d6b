using System;
using System.IO;
using xsm.serialization.msgpack;
using xde.unity.math;

namespace xde_types
{
    /// <summary>
    /// Packs single msgpack values into byte arrays at an offset, through the stream form of the
    /// serialization Registry. Used by the serializers of the basic types below.
    /// </summary>
    internal static class xde_packing
    {
        public static int size<T>(T value)
        {
            var s = new MemoryStream();
            Registry.Write(s, value);
            return (int)s.Length;
        }

        public static int serialize<T>(byte[] dest, T value, int offset)
        {
            var s = new MemoryStream(dest, offset, dest.Length - offset);
            Registry.Write(s, value);
            return (int)s.Position;
        }

        public static int deserialize<T>(byte[] src, ref T value, int offset)
        {
            var s = new MemoryStream(src, offset, src.Length - offset, false, true);
            Registry.Read(s, ref value);
            return (int)s.Position;
        }
    }

    /// <summary>
    /// A msgpack boolean (one byte).
    /// </summary>
    public class xde_bool
    {
        public static int size(ref bool value) { return 1; }
        public static bool fixedSize { get { return true; } }
        public static int serialize(byte[] dest, bool value, int offset) { return xde_packing.serialize(dest, value, offset); }
        public static int deserialize(byte[] src, ref bool value, int offset) { return xde_packing.deserialize(src, ref value, offset); }
        /// <summary>The out form some generated files use (see xde_int).</summary>
        public static int deserialize(byte[] src, out bool value, int offset, bool outForm = true) { value = false; return deserialize(src, ref value, offset); }
        public static bool default_value() { return false; }
        public static bool random_value() { return true; }
    }

    /// <summary>
    /// A msgpack integer, in its shortest form (so not of fixed size).
    /// </summary>
    public class xde_int
    {
        public static int size(ref int value) { return xde_packing.size(value); }
        public static bool fixedSize { get { return false; } }
        public static int serialize(byte[] dest, int value, int offset) { return xde_packing.serialize(dest, value, offset); }
        public static int deserialize(byte[] src, ref int value, int offset) { return xde_packing.deserialize(src, ref value, offset); }
        /// <summary>The out form some generated files use (C# can't overload on ref/out alone, hence the unused last parameter).</summary>
        public static int deserialize(byte[] src, out int value, int offset, bool outForm = true) { value = 0; return deserialize(src, ref value, offset); }
        public static int default_value() { return 0; }
        public static int random_value() { return new Random().Next(); }
    }

    /// <summary>
    /// A msgpack unsigned integer, in its shortest form (vertex indices).
    /// </summary>
    public class xde_uint
    {
        public static int size(ref uint value) { return xde_packing.size(value); }
        public static bool fixedSize { get { return false; } }
        public static int serialize(byte[] dest, uint value, int offset) { return xde_packing.serialize(dest, value, offset); }
        public static int deserialize(byte[] src, ref uint value, int offset) { return xde_packing.deserialize(src, ref value, offset); }
        public static uint default_value() { return 0; }
        public static uint random_value() { return (uint)new Random().Next(); }
    }

    /// <summary>
    /// A reference to another component: its id, a msgpack integer (-1 for none).
    /// </summary>
    public class xde_ref
    {
        public static int size(ref long value) { return xde_packing.size(value); }
        public static bool fixedSize { get { return false; } }
        public static int serialize(byte[] dest, long value, int offset) { return xde_packing.serialize(dest, value, offset); }
        public static int deserialize(byte[] src, ref long value, int offset) { return xde_packing.deserialize(src, ref value, offset); }
        /// <summary>The out form some generated files use (see xde_int).</summary>
        public static int deserialize(byte[] src, out long value, int offset, bool outForm = true) { value = -1; return deserialize(src, ref value, offset); }
        public static long default_value() { return -1; }
        public static long random_value() { return new Random().Next(); }
    }

    /// <summary>
    /// A msgpack float64 (nine bytes).
    /// </summary>
    public class xde_double
    {
        public static int size(ref double value) { return 9; }
        public static bool fixedSize { get { return true; } }
        public static int serialize(byte[] dest, double value, int offset) { return xde_packing.serialize(dest, value, offset); }
        public static int deserialize(byte[] src, ref double value, int offset) { return xde_packing.deserialize(src, ref value, offset); }
        /// <summary>The out form some generated files use (see xde_int).</summary>
        public static int deserialize(byte[] src, out double value, int offset, bool outForm = true) { value = 0.0; return deserialize(src, ref value, offset); }
        public static double default_value() { return 0.0; }
        public static double random_value() { return new Random().NextDouble(); }
    }

    /// <summary>
    /// A msgpack float32 (five bytes).
    /// </summary>
    public class xde_float
    {
        public static int size(ref float value) { return 5; }
        public static bool fixedSize { get { return true; } }
        public static int serialize(byte[] dest, float value, int offset) { return xde_packing.serialize(dest, value, offset); }
        public static int deserialize(byte[] src, ref float value, int offset) { return xde_packing.deserialize(src, ref value, offset); }
        public static float default_value() { return 0.0f; }
        public static float random_value() { return (float)new Random().NextDouble(); }
    }

    /// <summary>
    /// A msgpack string (UTF-8); null is sent as the empty string.
    /// </summary>
    public class xde_string
    {
        public static int size(ref string value) { return xde_packing.size(value); }
        public static bool fixedSize { get { return false; } }
        public static int serialize(byte[] dest, string value, int offset) { return xde_packing.serialize(dest, value, offset); }
        public static int deserialize(byte[] src, ref string value, int offset) { return xde_packing.deserialize(src, ref value, offset); }
        /// <summary>The out form some generated files use (see xde_int).</summary>
        public static int deserialize(byte[] src, out string value, int offset, bool outForm = true) { value = null; return deserialize(src, ref value, offset); }
        public static string default_value() { return ""; }
        public static string random_value() { return Guid.NewGuid().ToString("N").Substring(0, 8); }
    }
}
