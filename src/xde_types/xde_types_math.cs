/*
 * Converts several math value types (2D and 3D vectors, quaternions, displacements, twists and
 * wrenches) to and from an array-based binary encoding built on the msgpack serialization helpers.
 * Each value is written as an array header that holds its field count, followed by its fields in a
 * fixed order. There are two paths: static size/serialize/deserialize work on a byte array at a
 * given offset and return byte counts, while the ISerializer instance methods Write/Read work on a
 * Stream and look up component serializers through Registry. Composite types nest their
 * components' arrays, so the field order must stay identical in every method of a class.
 */
using System;
using System.IO;
using System.Linq;
using xsm.serialization.msgpack;

namespace xde_types
{
    /// <summary>
    /// Encodes a double-precision 3D vector as a 3-element array of x, y and z, using xde_double
    /// for each component.
    /// </summary>
    public class xde_vector3d : ISerializer<xde.unity.math.Vector3d>
    {
        /// <summary>
        /// Returns the exact byte count serialize will write for this value: the header size for 3
        /// elements plus each component's own size. It must count the same header and fields as
        /// serialize. For example, with a 1-byte header and 9-byte doubles it returns 1 + 3 × 9 =
        /// 28.
        /// </summary>
        public static int size(ref xde.unity.math.Vector3d _value)
        {
            int res = 0;
            // The element count passed here must match the count serialize writes into the header,
            // or the computed size will differ from the bytes actually written.
            res += xsm_headers.headerSize3(3);
            res += xde_types.xde_double.size(ref _value.x);
            res += xde_types.xde_double.size(ref _value.y);
            res += xde_types.xde_double.size(ref _value.z);
            return res;
        }
        /// <summary>
        /// Writes the header and the three components back to back starting at offset, and returns
        /// the total number of bytes written. Each helper returns the bytes it wrote, so res is
        /// both the running total and the cursor. For example, with offset 10 and a 1-byte header,
        /// x starts at 11, y at 20 and z at 29, and the result is 28. dest must have room from
        /// offset onward.
        /// </summary>
        public static int serialize(byte[] dest, xde.unity.math.Vector3d value, int offset)
        {
            int res = 0;
            // The header goes first so that a reader learns the element count before it reaches
            // any component.
            res += xsm_headers.serializeArrayHeader(dest, 3, offset + res);
            res += xde_types.xde_double.serialize(dest, value.x, offset + res);
            res += xde_types.xde_double.serialize(dest, value.y, offset + res);
            res += xde_types.xde_double.serialize(dest, value.z, offset + res);
            return res;
        }
        /// <summary>
        /// Mirrors serialize: it reads the header, then x, y and z, writes them into _value through
        /// ref, and returns the bytes consumed so the caller can advance its own offset past this
        /// value.
        /// </summary>
        public static int deserialize(byte[] src, ref xde.unity.math.Vector3d _value, int offset)
        {
            int res = 0;
            int n = 0;
            // The element count read into n is not consulted afterwards, so exactly three doubles
            // are read whatever the header says.
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            // Components must be read in the same x, y, z order that serialize writes them.
            res += xde_types.xde_double.deserialize(src, ref _value.x, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.y, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.z, offset + res);
            return res;
        }
        /// <summary>
        /// True only when every component is itself fixed-size. There is one check per field, so a
        /// vector of doubles is fixed-size exactly when xde_double is.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_types.xde_double.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                return true;
            }
        }
        /// <summary>
        /// Builds a vector whose three components each come from xde_double.default_value.
        /// DefaultValue and other serializers' default_value methods delegate to it.
        /// </summary>
        public static xde.unity.math.Vector3d default_value()
        {
            var res = new xde.unity.math.Vector3d();
            res.x = xde_types.xde_double.default_value();
            res.y = xde_types.xde_double.default_value();
            res.z = xde_types.xde_double.default_value();
            return res;
        }
        /// <summary>
        /// Fills each component independently from xde_double.random_value, so the three components
        /// are drawn separately.
        /// </summary>
        public static xde.unity.math.Vector3d random_value()
        {
            var res = new xde.unity.math.Vector3d();
            res.x = xde_types.xde_double.random_value();
            res.y = xde_types.xde_double.random_value();
            res.z = xde_types.xde_double.random_value();
            return res;
        }
        /// <summary>
        /// Stream counterpart of serialize. It writes the same 3-element header, then passes each
        /// component to Registry as a double, so the component encoding is whatever Registry
        /// resolves for double.
        /// </summary>
        public void Write(Stream dest, xde.unity.math.Vector3d value)
        {
            xsm_headers.WriteArrayHeader(3, dest);
            Registry.Write<double>(dest, value.x);
            Registry.Write<double>(dest, value.y);
            Registry.Write<double>(dest, value.z);
        }
        /// <summary>
        /// Reads and discards the array header, then overwrites x, y and z in place through ref.
        /// The read order must match Write.
        /// </summary>
        public void Read(Stream src, ref xde.unity.math.Vector3d value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<double>(src, ref value.x);
            Registry.Read<double>(src, ref value.y);
            Registry.Read<double>(src, ref value.z);
        }
        /// <summary>
        /// Instance form of default_value, required by ISerializer so that generic code can obtain
        /// a default without the static member.
        /// </summary>
        public xde.unity.math.Vector3d DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Encodes a double-precision 2D vector as a 2-element array of x then y. The layout and the
    /// rules on field order are the same as in xde_vector3d, with one fewer field.
    /// </summary>
    public class xde_vector2d : ISerializer<xde.unity.math.Vector2d>
    {
        public static int size(ref xde.unity.math.Vector2d _value)
        {
            int res = 0;
            // The header is sized for 2 elements, matching the count serialize writes. With a
            // 1-byte header and 9-byte doubles this size is 1 + 2 × 9 = 19.
            res += xsm_headers.headerSize3(2);
            res += xde_types.xde_double.size(ref _value.x);
            res += xde_types.xde_double.size(ref _value.y);
            return res;
        }
        public static int serialize(byte[] dest, xde.unity.math.Vector2d value, int offset)
        {
            // res advances past the header and then past x, so y is written at offset + header
            // size + size of x.
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 2, offset + res);
            res += xde_types.xde_double.serialize(dest, value.x, offset + res);
            res += xde_types.xde_double.serialize(dest, value.y, offset + res);
            return res;
        }
        /// <summary>
        /// Reads x then y after the header and returns the bytes consumed. The count in n is not
        /// checked against 2.
        /// </summary>
        public static int deserialize(byte[] src, ref xde.unity.math.Vector2d _value, int offset)
        {
            int res = 0;
            int n = 0;
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            res += xde_types.xde_double.deserialize(src, ref _value.x, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.y, offset + res);
            return res;
        }
        /// <summary>
        /// True only when both double components are fixed-size.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_types.xde_double.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                return true;
            }
        }
        /// <summary>
        /// Each component comes from xde_double.default_value.
        /// </summary>
        public static xde.unity.math.Vector2d default_value()
        {
            var res = new xde.unity.math.Vector2d();
            res.x = xde_types.xde_double.default_value();
            res.y = xde_types.xde_double.default_value();
            return res;
        }
        public static xde.unity.math.Vector2d random_value()
        {
            var res = new xde.unity.math.Vector2d();
            res.x = xde_types.xde_double.random_value();
            res.y = xde_types.xde_double.random_value();
            return res;
        }
        /// <summary>
        /// Writes the same 2-element header as serialize, followed by x and y through Registry's
        /// double serializer.
        /// </summary>
        public void Write(Stream dest, xde.unity.math.Vector2d value)
        {
            xsm_headers.WriteArrayHeader(2, dest);
            Registry.Write<double>(dest, value.x);
            Registry.Write<double>(dest, value.y);
        }
        /// <summary>
        /// Discards the header's count and overwrites both fields of value in place.
        /// </summary>
        public void Read(Stream src, ref xde.unity.math.Vector2d value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<double>(src, ref value.x);
            Registry.Read<double>(src, ref value.y);
        }
        public xde.unity.math.Vector2d DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Encodes a double-precision quaternion as a 4-element array in x, y, z, w order, with w last.
    /// </summary>
    public class xde_quaterniond : ISerializer<xde.unity.math.Quaterniond>
    {
        public static int size(ref xde.unity.math.Quaterniond _value)
        {
            int res = 0;
            // Four elements for x, y, z and w. With a 1-byte header and 9-byte doubles the total
            // would be 1 + 4 × 9 = 37.
            res += xsm_headers.headerSize3(4);
            res += xde_types.xde_double.size(ref _value.x);
            res += xde_types.xde_double.size(ref _value.y);
            res += xde_types.xde_double.size(ref _value.z);
            res += xde_types.xde_double.size(ref _value.w);
            return res;
        }
        public static int serialize(byte[] dest, xde.unity.math.Quaterniond value, int offset)
        {
            int res = 0;
            // w is written after z. A reader that expects w first would assign every component to
            // the wrong field.
            res += xsm_headers.serializeArrayHeader(dest, 4, offset + res);
            res += xde_types.xde_double.serialize(dest, value.x, offset + res);
            res += xde_types.xde_double.serialize(dest, value.y, offset + res);
            res += xde_types.xde_double.serialize(dest, value.z, offset + res);
            res += xde_types.xde_double.serialize(dest, value.w, offset + res);
            return res;
        }
        public static int deserialize(byte[] src, ref xde.unity.math.Quaterniond _value, int offset)
        {
            int res = 0;
            int n = 0;
            // Reads the header, then x, y, z and w in the order serialize wrote them, and returns
            // the total bytes consumed.
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            res += xde_types.xde_double.deserialize(src, ref _value.x, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.y, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.z, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.w, offset + res);
            return res;
        }
        /// <summary>
        /// True only when all four double components are fixed-size.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_types.xde_double.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                if (!xde_types.xde_double.fixedSize) return false;
                return true;
            }
        }
        /// <summary>
        /// Each of the four components, including w, is set from xde_double.default_value, so the
        /// result is whatever four such defaults make. No normalization is applied.
        /// </summary>
        public static xde.unity.math.Quaterniond default_value()
        {
            var res = new xde.unity.math.Quaterniond();
            res.x = xde_types.xde_double.default_value();
            res.y = xde_types.xde_double.default_value();
            res.z = xde_types.xde_double.default_value();
            res.w = xde_types.xde_double.default_value();
            return res;
        }
        /// <summary>
        /// The four components are drawn independently and the result is not normalized.
        /// </summary>
        public static xde.unity.math.Quaterniond random_value()
        {
            var res = new xde.unity.math.Quaterniond();
            res.x = xde_types.xde_double.random_value();
            res.y = xde_types.xde_double.random_value();
            res.z = xde_types.xde_double.random_value();
            res.w = xde_types.xde_double.random_value();
            return res;
        }
        /// <summary>
        /// Stream form of serialize with the same 4-element header and the same component order.
        /// </summary>
        public void Write(Stream dest, xde.unity.math.Quaterniond value)
        {
            xsm_headers.WriteArrayHeader(4, dest);
            Registry.Write<double>(dest, value.x);
            Registry.Write<double>(dest, value.y);
            Registry.Write<double>(dest, value.z);
            Registry.Write<double>(dest, value.w);
        }
        /// <summary>
        /// Reads the header without using its count, then overwrites x, y, z and w in order.
        /// </summary>
        public void Read(Stream src, ref xde.unity.math.Quaterniond value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<double>(src, ref value.x);
            Registry.Read<double>(src, ref value.y);
            Registry.Read<double>(src, ref value.z);
            Registry.Read<double>(src, ref value.w);
        }
        public xde.unity.math.Quaterniond DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Encodes a double-precision displacement as a 2-element array of [position, rotation]. Each
    /// member is itself a nested array produced by xde_vector3d and xde_quaterniond.
    /// </summary>
    public class xde_displacementd : ISerializer<xde.unity.math.Displacementd>
    {
        public static int size(ref xde.unity.math.Displacementd _value)
        {
            int res = 0;
            // The count is 2 because the outer array holds two members, not seven scalars; the
            // nested arrays carry their own headers, and their sizes come from the component
            // serializers.
            res += xsm_headers.headerSize3(2);
            res += xde_types.xde_vector3d.size(ref _value.position);
            res += xde_types.xde_quaterniond.size(ref _value.rotation);
            return res;
        }
        public static int serialize(byte[] dest, xde.unity.math.Displacementd value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 2, offset + res);
            // position is serialized before rotation, and each nested call returns its own byte
            // count, so the rotation's array starts right after the position's last byte.
            res += xde_types.xde_vector3d.serialize(dest, value.position, offset + res);
            res += xde_types.xde_quaterniond.serialize(dest, value.rotation, offset + res);
            return res;
        }
        public static int deserialize(byte[] src, ref xde.unity.math.Displacementd _value, int offset)
        {
            int res = 0;
            int n = 0;
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            // Each nested deserialize returns the bytes it consumed, which places the cursor at
            // the start of rotation. The outer count in n is not checked against 2.
            res += xde_types.xde_vector3d.deserialize(src, ref _value.position, offset + res);
            res += xde_types.xde_quaterniond.deserialize(src, ref _value.rotation, offset + res);
            return res;
        }
        /// <summary>The out form some generated files use (C# can't overload on ref/out alone, hence the unused last parameter).</summary>
        public static int deserialize(byte[] src, out xde.unity.math.Displacementd _value, int offset, bool outForm = true)
        {
            // An out parameter must be assigned before it is passed by ref, so it is seeded with
            // default_value and then fully overwritten by the ref overload, whose consumed byte
            // count is returned.
            _value = default_value();
            return deserialize(src, ref _value, offset);
        }
        /// <summary>
        /// True only when both the vector and the quaternion serializers report fixed size, which
        /// in turn depends on xde_double.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_types.xde_vector3d.fixedSize) return false;
                if (!xde_types.xde_quaterniond.fixedSize) return false;
                return true;
            }
        }
        /// <summary>
        /// Composes defaults from the component serializers, so any change to their defaults shows
        /// up here as well.
        /// </summary>
        public static xde.unity.math.Displacementd default_value()
        {
            var res = new xde.unity.math.Displacementd();
            res.position = xde_types.xde_vector3d.default_value();
            res.rotation = xde_types.xde_quaterniond.default_value();
            return res;
        }
        /// <summary>
        /// position and rotation are drawn independently, and the rotation is not normalized.
        /// </summary>
        public static xde.unity.math.Displacementd random_value()
        {
            var res = new xde.unity.math.Displacementd();
            res.position = xde_types.xde_vector3d.random_value();
            res.rotation = xde_types.xde_quaterniond.random_value();
            return res;
        }
        /// <summary>
        /// Writes the outer 2-element header and hands each member to Registry by its type. The
        /// nested encoding is therefore whatever Registry resolves for Vector3d and Quaterniond.
        /// </summary>
        public void Write(Stream dest, xde.unity.math.Displacementd value)
        {
            xsm_headers.WriteArrayHeader(2, dest);
            Registry.Write<xde.unity.math.Vector3d>(dest, value.position);
            Registry.Write<xde.unity.math.Quaterniond>(dest, value.rotation);
        }
        /// <summary>
        /// Discards the outer header, then reads position before rotation through Registry,
        /// overwriting both members of value in place.
        /// </summary>
        public void Read(Stream src, ref xde.unity.math.Displacementd value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<xde.unity.math.Vector3d>(src, ref value.position);
            Registry.Read<xde.unity.math.Quaterniond>(src, ref value.rotation);
        }
        public xde.unity.math.Displacementd DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Encodes UnityEngine.Vector3 as a 3-element array of single-precision x, y, z, using
    /// xde_float for each component. The structure matches xde_vector3d.
    /// </summary>
    public class xde_vector3f : ISerializer<UnityEngine.Vector3>
    {
        public static int size(ref UnityEngine.Vector3 _value)
        {
            int res = 0;
            // The header is for 3 elements. With a 1-byte header and 5-byte floats the size would
            // be 1 + 3 × 5 = 16.
            res += xsm_headers.headerSize3(3);
            res += xde_types.xde_float.size(ref _value.x);
            res += xde_types.xde_float.size(ref _value.y);
            res += xde_types.xde_float.size(ref _value.z);
            return res;
        }
        public static int serialize(byte[] dest, UnityEngine.Vector3 value, int offset)
        {
            int res = 0;
            // Same cursor pattern as the double version. Each float write returns its byte count,
            // which moves the offset for the next component.
            res += xsm_headers.serializeArrayHeader(dest, 3, offset + res);
            res += xde_types.xde_float.serialize(dest, value.x, offset + res);
            res += xde_types.xde_float.serialize(dest, value.y, offset + res);
            res += xde_types.xde_float.serialize(dest, value.z, offset + res);
            return res;
        }
        public static int deserialize(byte[] src, ref UnityEngine.Vector3 _value, int offset)
        {
            int res = 0;
            int n = 0;
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            // Components are read back in x, y, z order into the Vector3 fields through ref, and
            // the bytes consumed are returned.
            res += xde_types.xde_float.deserialize(src, ref _value.x, offset + res);
            res += xde_types.xde_float.deserialize(src, ref _value.y, offset + res);
            res += xde_types.xde_float.deserialize(src, ref _value.z, offset + res);
            return res;
        }
        /// <summary>
        /// True only when xde_float reports fixed size, since all three components are floats.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_types.xde_float.fixedSize) return false;
                if (!xde_types.xde_float.fixedSize) return false;
                if (!xde_types.xde_float.fixedSize) return false;
                return true;
            }
        }
        /// <summary>
        /// Each component comes from xde_float.default_value.
        /// </summary>
        public static UnityEngine.Vector3 default_value()
        {
            var res = new UnityEngine.Vector3();
            res.x = xde_types.xde_float.default_value();
            res.y = xde_types.xde_float.default_value();
            res.z = xde_types.xde_float.default_value();
            return res;
        }
        public static UnityEngine.Vector3 random_value()
        {
            var res = new UnityEngine.Vector3();
            res.x = xde_types.xde_float.random_value();
            res.y = xde_types.xde_float.random_value();
            res.z = xde_types.xde_float.random_value();
            return res;
        }
        /// <summary>
        /// Writes the 3-element header, then each component through Registry's float serializer.
        /// </summary>
        public void Write(Stream dest, UnityEngine.Vector3 value)
        {
            xsm_headers.WriteArrayHeader(3, dest);
            Registry.Write<float>(dest, value.x);
            Registry.Write<float>(dest, value.y);
            Registry.Write<float>(dest, value.z);
        }
        /// <summary>
        /// Discards the header's count and overwrites x, y and z in place.
        /// </summary>
        public void Read(Stream src, ref UnityEngine.Vector3 value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<float>(src, ref value.x);
            Registry.Read<float>(src, ref value.y);
            Registry.Read<float>(src, ref value.z);
        }
        public UnityEngine.Vector3 DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Encodes UnityEngine.Quaternion as a 4-element float array in x, y, z, w order, the same
    /// order as xde_quaterniond.
    /// </summary>
    public class xde_quaternionf : ISerializer<UnityEngine.Quaternion>
    {
        public static int size(ref UnityEngine.Quaternion _value)
        {
            int res = 0;
            // With a 1-byte header and 5-byte floats this size would be 1 + 4 × 5 = 21.
            res += xsm_headers.headerSize3(4);
            res += xde_types.xde_float.size(ref _value.x);
            res += xde_types.xde_float.size(ref _value.y);
            res += xde_types.xde_float.size(ref _value.z);
            res += xde_types.xde_float.size(ref _value.w);
            return res;
        }
        public static int serialize(byte[] dest, UnityEngine.Quaternion value, int offset)
        {
            int res = 0;
            // w goes last, after z, matching the read order in deserialize and Read.
            res += xsm_headers.serializeArrayHeader(dest, 4, offset + res);
            res += xde_types.xde_float.serialize(dest, value.x, offset + res);
            res += xde_types.xde_float.serialize(dest, value.y, offset + res);
            res += xde_types.xde_float.serialize(dest, value.z, offset + res);
            res += xde_types.xde_float.serialize(dest, value.w, offset + res);
            return res;
        }
        public static int deserialize(byte[] src, ref UnityEngine.Quaternion _value, int offset)
        {
            int res = 0;
            int n = 0;
            // The count in n is ignored, and exactly four floats are read.
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            res += xde_types.xde_float.deserialize(src, ref _value.x, offset + res);
            res += xde_types.xde_float.deserialize(src, ref _value.y, offset + res);
            res += xde_types.xde_float.deserialize(src, ref _value.z, offset + res);
            res += xde_types.xde_float.deserialize(src, ref _value.w, offset + res);
            return res;
        }
        /// <summary>
        /// True only when xde_float is fixed-size.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_types.xde_float.fixedSize) return false;
                if (!xde_types.xde_float.fixedSize) return false;
                if (!xde_types.xde_float.fixedSize) return false;
                if (!xde_types.xde_float.fixedSize) return false;
                return true;
            }
        }
        /// <summary>
        /// All four components, w included, come from xde_float.default_value. The result is not
        /// forced to be an identity or a unit quaternion.
        /// </summary>
        public static UnityEngine.Quaternion default_value()
        {
            var res = new UnityEngine.Quaternion();
            res.x = xde_types.xde_float.default_value();
            res.y = xde_types.xde_float.default_value();
            res.z = xde_types.xde_float.default_value();
            res.w = xde_types.xde_float.default_value();
            return res;
        }
        public static UnityEngine.Quaternion random_value()
        {
            var res = new UnityEngine.Quaternion();
            res.x = xde_types.xde_float.random_value();
            res.y = xde_types.xde_float.random_value();
            res.z = xde_types.xde_float.random_value();
            res.w = xde_types.xde_float.random_value();
            return res;
        }
        /// <summary>
        /// The header is followed by x, y, z and w through Registry's float serializer.
        /// </summary>
        public void Write(Stream dest, UnityEngine.Quaternion value)
        {
            xsm_headers.WriteArrayHeader(4, dest);
            Registry.Write<float>(dest, value.x);
            Registry.Write<float>(dest, value.y);
            Registry.Write<float>(dest, value.z);
            Registry.Write<float>(dest, value.w);
        }
        /// <summary>
        /// Reads in the same order as Write and overwrites all four components in place.
        /// </summary>
        public void Read(Stream src, ref UnityEngine.Quaternion value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<float>(src, ref value.x);
            Registry.Read<float>(src, ref value.y);
            Registry.Read<float>(src, ref value.z);
            Registry.Read<float>(src, ref value.w);
        }
        public UnityEngine.Quaternion DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Single-precision counterpart of xde_displacementd. It writes a 2-element array of [position,
    /// rotation] built from xde_vector3f and xde_quaternionf.
    /// </summary>
    public class xde_displacementf : ISerializer<xde.unity.math.Displacement>
    {
        public static int size(ref xde.unity.math.Displacement _value)
        {
            int res = 0;
            // Two outer elements; the nested Vector3 and Quaternion arrays account for their own
            // headers through their size methods.
            res += xsm_headers.headerSize3(2);
            res += xde_types.xde_vector3f.size(ref _value.position);
            res += xde_types.xde_quaternionf.size(ref _value.rotation);
            return res;
        }
        public static int serialize(byte[] dest, xde.unity.math.Displacement value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 2, offset + res);
            // The position array is written fully before the rotation array begins.
            res += xde_types.xde_vector3f.serialize(dest, value.position, offset + res);
            res += xde_types.xde_quaternionf.serialize(dest, value.rotation, offset + res);
            return res;
        }
        public static int deserialize(byte[] src, ref xde.unity.math.Displacement _value, int offset)
        {
            int res = 0;
            int n = 0;
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            // position is read before rotation, each advancing the cursor by the bytes it
            // consumed.
            res += xde_types.xde_vector3f.deserialize(src, ref _value.position, offset + res);
            res += xde_types.xde_quaternionf.deserialize(src, ref _value.rotation, offset + res);
            return res;
        }
        /// <summary>
        /// True only when both the float vector and the float quaternion serializers are
        /// fixed-size.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_types.xde_vector3f.fixedSize) return false;
                if (!xde_types.xde_quaternionf.fixedSize) return false;
                return true;
            }
        }
        public static xde.unity.math.Displacement default_value()
        {
            var res = new xde.unity.math.Displacement();
            res.position = xde_types.xde_vector3f.default_value();
            res.rotation = xde_types.xde_quaternionf.default_value();
            return res;
        }
        public static xde.unity.math.Displacement random_value()
        {
            var res = new xde.unity.math.Displacement();
            res.position = xde_types.xde_vector3f.random_value();
            res.rotation = xde_types.xde_quaternionf.random_value();
            return res;
        }
        /// <summary>
        /// Writes the outer header, then delegates each member to Registry by its Unity type.
        /// </summary>
        public void Write(Stream dest, xde.unity.math.Displacement value)
        {
            xsm_headers.WriteArrayHeader(2, dest);
            Registry.Write<UnityEngine.Vector3>(dest, value.position);
            Registry.Write<UnityEngine.Quaternion>(dest, value.rotation);
        }
        /// <summary>
        /// Discards the outer header and overwrites position and then rotation in place.
        /// </summary>
        public void Read(Stream src, ref xde.unity.math.Displacement value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<UnityEngine.Vector3>(src, ref value.position);
            Registry.Read<UnityEngine.Quaternion>(src, ref value.rotation);
        }
        public xde.unity.math.Displacement DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Encodes a Twist as a 2-element array of [angularVelocity, linearVelocity], each a float
    /// Vector3 array written by xde_vector3f.
    /// </summary>
    public class xde_twistd : ISerializer<xde.unity.math.Twist>
    {
        public static int size(ref xde.unity.math.Twist _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(2);
            res += xde_types.xde_vector3f.size(ref _value.angularVelocity);
            res += xde_types.xde_vector3f.size(ref _value.linearVelocity);
            return res;
        }
        public static int serialize(byte[] dest, xde.unity.math.Twist value, int offset)
        {
            int res = 0;
            // angularVelocity is written before linearVelocity. Swapping the two lines here, or in
            // deserialize or Read, would exchange the two velocities on the wire.
            res += xsm_headers.serializeArrayHeader(dest, 2, offset + res);
            res += xde_types.xde_vector3f.serialize(dest, value.angularVelocity, offset + res);
            res += xde_types.xde_vector3f.serialize(dest, value.linearVelocity, offset + res);
            return res;
        }
        public static int deserialize(byte[] src, ref xde.unity.math.Twist _value, int offset)
        {
            int res = 0;
            int n = 0;
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            // Reads the angular vector first and the linear vector second, matching serialize.
            res += xde_types.xde_vector3f.deserialize(src, ref _value.angularVelocity, offset + res);
            res += xde_types.xde_vector3f.deserialize(src, ref _value.linearVelocity, offset + res);
            return res;
        }
        /// <summary>
        /// True only when the float vector serializer is fixed-size, checked once for each member.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_types.xde_vector3f.fixedSize) return false;
                if (!xde_types.xde_vector3f.fixedSize) return false;
                return true;
            }
        }
        /// <summary>
        /// Both velocities come from xde_vector3f.default_value.
        /// </summary>
        public static xde.unity.math.Twist default_value()
        {
            var res = new xde.unity.math.Twist();
            res.angularVelocity = xde_types.xde_vector3f.default_value();
            res.linearVelocity = xde_types.xde_vector3f.default_value();
            return res;
        }
        public static xde.unity.math.Twist random_value()
        {
            var res = new xde.unity.math.Twist();
            res.angularVelocity = xde_types.xde_vector3f.random_value();
            res.linearVelocity = xde_types.xde_vector3f.random_value();
            return res;
        }
        /// <summary>
        /// Writes the header, then both velocities through Registry as UnityEngine.Vector3, in the
        /// same order as serialize.
        /// </summary>
        public void Write(Stream dest, xde.unity.math.Twist value)
        {
            xsm_headers.WriteArrayHeader(2, dest);
            Registry.Write<UnityEngine.Vector3>(dest, value.angularVelocity);
            Registry.Write<UnityEngine.Vector3>(dest, value.linearVelocity);
        }
        /// <summary>
        /// Discards the header's count and fills angularVelocity before linearVelocity.
        /// </summary>
        public void Read(Stream src, ref xde.unity.math.Twist value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<UnityEngine.Vector3>(src, ref value.angularVelocity);
            Registry.Read<UnityEngine.Vector3>(src, ref value.linearVelocity);
        }
        public xde.unity.math.Twist DefaultValue() { return default_value(); }
    }

    /// <summary>
    /// Encodes a Wrench as a 2-element array of [torque, force], each a float Vector3 array written
    /// by xde_vector3f.
    /// </summary>
    public class xde_wrenchd : ISerializer<xde.unity.math.Wrench>
    {
        public static int size(ref xde.unity.math.Wrench _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(2);
            res += xde_types.xde_vector3f.size(ref _value.torque);
            res += xde_types.xde_vector3f.size(ref _value.force);
            return res;
        }
        public static int serialize(byte[] dest, xde.unity.math.Wrench value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 2, offset + res);
            // torque is written before force, and every method in this class keeps that order.
            res += xde_types.xde_vector3f.serialize(dest, value.torque, offset + res);
            res += xde_types.xde_vector3f.serialize(dest, value.force, offset + res);
            return res;
        }
        public static int deserialize(byte[] src, ref xde.unity.math.Wrench _value, int offset)
        {
            int res = 0;
            int n = 0;
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            // Reads torque and then force, and returns the combined bytes consumed, including the
            // outer header.
            res += xde_types.xde_vector3f.deserialize(src, ref _value.torque, offset + res);
            res += xde_types.xde_vector3f.deserialize(src, ref _value.force, offset + res);
            return res;
        }
        /// <summary>
        /// True only when the float vector serializer is fixed-size.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_types.xde_vector3f.fixedSize) return false;
                if (!xde_types.xde_vector3f.fixedSize) return false;
                return true;
            }
        }
        /// <summary>
        /// Both members come from xde_vector3f.default_value.
        /// </summary>
        public static xde.unity.math.Wrench default_value()
        {
            var res = new xde.unity.math.Wrench();
            res.torque = xde_types.xde_vector3f.default_value();
            res.force = xde_types.xde_vector3f.default_value();
            return res;
        }
        public static xde.unity.math.Wrench random_value()
        {
            var res = new xde.unity.math.Wrench();
            res.torque = xde_types.xde_vector3f.random_value();
            res.force = xde_types.xde_vector3f.random_value();
            return res;
        }
        /// <summary>
        /// Writes the outer header, then torque and force through Registry as UnityEngine.Vector3.
        /// </summary>
        public void Write(Stream dest, xde.unity.math.Wrench value)
        {
            xsm_headers.WriteArrayHeader(2, dest);
            Registry.Write<UnityEngine.Vector3>(dest, value.torque);
            Registry.Write<UnityEngine.Vector3>(dest, value.force);
        }
        /// <summary>
        /// Discards the header's count and overwrites torque, then force, in place.
        /// </summary>
        public void Read(Stream src, ref xde.unity.math.Wrench value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<UnityEngine.Vector3>(src, ref value.torque);
            Registry.Read<UnityEngine.Vector3>(src, ref value.force);
        }
        public xde.unity.math.Wrench DefaultValue() { return default_value(); }
    }

}
