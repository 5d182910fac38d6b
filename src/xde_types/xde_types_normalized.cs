/*
 * Pairs a displacement with a compression level and gives that pair a msgpack encoding as a
 * two-element array. The array header comes first, then the displacement, then the level. The
 * byte-array methods size, serialize and deserialize each return the number of bytes they cover.
 * Each one walks the fields in that same order, adding its running count to the caller's offset.
 * Write and Read do the same on a stream, but they hand each field to the Registry serializer for
 * its type instead of calling the field serializers directly.
 */
using System;
using System.IO;
using System.Linq;
using xsm.serialization.msgpack;

namespace xde_types
{
    /// <summary>
    /// A node position as the server publishes it: a displacement, normalized in its body's bounding box when compression_level is above 0.
    /// </summary>
    public struct NormalizedDisplacement
    {
        public xde.unity.math.Displacement displacement;
        public int compression_level;

        /// <summary>
        /// The compression level defaults to 0 here, so the displacement is taken as not
        /// normalized.
        /// </summary>
        public NormalizedDisplacement(xde.unity.math.Displacement displacement) : this(displacement, 0) { }
        public NormalizedDisplacement(xde.unity.math.Displacement displacement, int compression_level) { this.displacement = displacement; this.compression_level = compression_level; }

        public override bool Equals(Object other)
        {
            // Inside a struct, two-argument Equals resolves to object.Equals, which boxes both
            // fields. Displacement equality therefore rests on Displacement's own Equals override.
            return other is NormalizedDisplacement
                && Equals(this.displacement, ((NormalizedDisplacement)other).displacement)
                && Equals(this.compression_level, ((NormalizedDisplacement)other).compression_level);
        }
        public override int GetHashCode()
        {
            // XOR of the two field hashes, so values that are equal under Equals always hash
            // alike; XOR with 0 leaves the result unchanged.
            return 0 ^ this.displacement.GetHashCode() ^ this.compression_level.GetHashCode();
        }
        public static bool operator ==(NormalizedDisplacement l, NormalizedDisplacement r)
        {
            return l.Equals(r);
        }
        public static bool operator !=(NormalizedDisplacement l, NormalizedDisplacement r)
        {
            return !(l==r);
        }
    }

    public class xde_NormalizedDisplacement : ISerializer<xde_types.NormalizedDisplacement>
    {
        public static int size(ref xde_types.NormalizedDisplacement _value)
        {
            int res = 0;
            // The header is sized for the two elements; the fields' own sizes follow, so the total
            // matches what serialize writes.
            res += xsm_headers.headerSize3(2);
            res += xde_types.xde_displacementf.size(ref _value.displacement);
            res += xde_types.xde_int.size(ref _value.compression_level);
            return res;
        }
        public static int serialize(byte[] dest, xde_types.NormalizedDisplacement value, int offset)
        {
            int res = 0;
            // Each write starts at offset + res, so the fields sit directly after the header and
            // after each other; the return value is the total bytes written.
            res += xsm_headers.serializeArrayHeader(dest, 2, offset + res);
            res += xde_types.xde_displacementf.serialize(dest, value.displacement, offset + res);
            res += xde_types.xde_int.serialize(dest, value.compression_level, offset + res);
            return res;
        }
        public static int deserialize(byte[] src, ref xde_types.NormalizedDisplacement _value, int offset)
        {
            int res = 0;
            int n = 0;
            // n receives the element count from the header, and the two fields are then read in
            // the order serialize wrote them.
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            res += xde_types.xde_displacementf.deserialize(src, ref _value.displacement, offset + res);
            res += xde_types.xde_int.deserialize(src, ref _value.compression_level, offset + res);
            return res;
        }
        public static bool fixedSize
        {
            get
            {
                // The pair has a fixed size only when both of its fields do.
                if (!xde_types.xde_displacementf.fixedSize) return false;
                if (!xde_types.xde_int.fixedSize) return false;
                return true;
            }
        }
        public static xde_types.NormalizedDisplacement default_value()
        {
            // Built from each field's serializer default rather than from the struct's zero value.
            var res = new xde_types.NormalizedDisplacement();
            res.displacement = xde_types.xde_displacementf.default_value();
            res.compression_level = xde_types.xde_int.default_value();
            return res;
        }
        public static xde_types.NormalizedDisplacement random_value()
        {
            var res = new xde_types.NormalizedDisplacement();
            res.displacement = xde_types.xde_displacementf.random_value();
            res.compression_level = xde_types.xde_int.random_value();
            return res;
        }
        public void Write(Stream dest, xde_types.NormalizedDisplacement value)
        {
            // Matches serialize's layout, but the encoding of each field is whatever the Registry
            // has registered for Displacement and for int.
            xsm_headers.WriteArrayHeader(2, dest);
            Registry.Write<xde.unity.math.Displacement>(dest, value.displacement);
            Registry.Write<int>(dest, value.compression_level);
        }
        public void Read(Stream src, ref xde_types.NormalizedDisplacement value)
        {
            // The header's element count is read off the stream and not kept.
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<xde.unity.math.Displacement>(src, ref value.displacement);
            Registry.Read<int>(src, ref value.compression_level);
        }
        public xde_types.NormalizedDisplacement DefaultValue() { return default_value(); }
    }

}
