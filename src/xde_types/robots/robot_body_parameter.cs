/*
 * Defines the per-body robot parameter record (three flags, an initial position vector and a
 * segment string) together with its value equality and a msgpack codec. xde_robot_body_parameter
 * writes the record as a five-element array in declaration order. It does this into byte arrays
 * (size, serialize, deserialize) and onto streams through the Registry (Write, Read), so every
 * path must keep that same field order.
 */
using System;

namespace xde_types.robots
{
    public class robot_body_parameter
    {
        public bool frozen;
        public vector_double initialPosition;
        public bool locked_joint;
        public string segment;
        public bool trimmed;

        /// <summary>
        /// Compares all five fields with Equals; this instance's initialPosition and segment must
        /// be non-null, or the call throws NullReferenceException.
        /// </summary>
        public override bool Equals(Object other)
        {
            return other is robot_body_parameter && this.frozen.Equals(((robot_body_parameter)other).frozen) &&  this.initialPosition.Equals(((robot_body_parameter)other).initialPosition) &&  this.locked_joint.Equals(((robot_body_parameter)other).locked_joint) &&  this.segment.Equals(((robot_body_parameter)other).segment) &&  this.trimmed.Equals(((robot_body_parameter)other).trimmed);
        }
        public override int GetHashCode()
        {
            // XOR of the five field hashes, with the same non-null requirement as Equals.
            return 0 ^ this.frozen.GetHashCode() ^ this.initialPosition.GetHashCode() ^ this.locked_joint.GetHashCode() ^ this.segment.GetHashCode() ^ this.trimmed.GetHashCode();
        }
        /// <summary>
        /// Two nulls are equal and a single null is not; otherwise fields are compared with ==,
        /// which for segment is string value comparison and for initialPosition is whatever ==
        /// means for vector_double.
        /// </summary>
        public static bool operator ==(robot_body_parameter l, robot_body_parameter r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.frozen == r.frozen &&  l.initialPosition == r.initialPosition &&  l.locked_joint == r.locked_joint &&  l.segment == r.segment &&  l.trimmed == r.trimmed;
        }
        public static bool operator !=(robot_body_parameter l, robot_body_parameter r)
        {
            return !(l==r);
        }
    }

    public class xde_robot_body_parameter : xsm.serialization.msgpack.ISerializer<robot_body_parameter>
    {
        /// <summary>
        /// Byte count is the array header for 5 plus each field's own size, in the order serialize
        /// writes them.
        /// </summary>
        public static int size(ref robot_body_parameter _value)
        {
            return 0 + xsm.serialization.msgpack.xsm_headers.headerSize3(5)
                 + xde_bool.size(ref _value.frozen)
                 + xde_vector_double.size(ref _value.initialPosition)
                 + xde_bool.size(ref _value.locked_joint)
                 + xde_string.size(ref _value.segment)
                 + xde_bool.size(ref _value.trimmed);
        }
        public static int serialize(byte[] dest, robot_body_parameter value, int offset)
        {
            int res = 0;
            res += xsm.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 5, offset + res);
            res += xde_bool.serialize(dest, value.frozen, offset + res);
            res += xde_vector_double.serialize(dest, value.initialPosition, offset + res);
            res += xde_bool.serialize(dest, value.locked_joint, offset + res);
            res += xde_string.serialize(dest, value.segment, offset + res);
            res += xde_bool.serialize(dest, value.trimmed, offset + res);
            return res;
        }
        /// <summary>
        /// Fills the fields of the existing _value in place, so _value must not be null; the
        /// element count read from the header is not checked against 5.
        /// </summary>
        public static int deserialize(byte[] src, ref robot_body_parameter _value, int offset)
        {
            int res = 0;
            int n = 0;
            res += xsm.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            res += xde_bool.deserialize(src, ref _value.frozen, offset + res);
            res += xde_vector_double.deserialize(src, ref _value.initialPosition, offset + res);
            res += xde_bool.deserialize(src, ref _value.locked_joint, offset + res);
            res += xde_string.deserialize(src, ref _value.segment, offset + res);
            res += xde_bool.deserialize(src, ref _value.trimmed, offset + res);
            return res;
        }
        /// <summary>
        /// True only if every field type is fixed-size, with one check per field, so the bool type
        /// is checked three times. The list serializer uses this to size all elements from the
        /// first one.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_bool.fixedSize) return false;
                if (!xde_vector_double.fixedSize) return false;
                if (!xde_bool.fixedSize) return false;
                if (!xde_string.fixedSize) return false;
                if (!xde_bool.fixedSize) return false;
                return true;
            }
        }
        public static robot_body_parameter default_value()
        {
            return new robot_body_parameter()
            {
                frozen = xde_bool.default_value(),
                 initialPosition = xde_vector_double.default_value(),
                 locked_joint = xde_bool.default_value(),
                 segment = xde_string.default_value(),
                 trimmed = xde_bool.default_value()
            };
        }
        public static robot_body_parameter random_value()
        {
            return new robot_body_parameter()
            {
                frozen = xde_bool.random_value(),
                 initialPosition = xde_vector_double.random_value(),
                 locked_joint = xde_bool.random_value(),
                 segment = xde_string.random_value(),
                 trimmed = xde_bool.random_value()
            };
        }
        public void Write(System.IO.Stream dest, robot_body_parameter value)
        {
            xsm.serialization.msgpack.xsm_headers.WriteArrayHeader(5, dest);
            xsm.serialization.msgpack.Registry.Write<bool>(dest, value.frozen);
            xsm.serialization.msgpack.Registry.Write<vector_double>(dest, value.initialPosition);
            xsm.serialization.msgpack.Registry.Write<bool>(dest, value.locked_joint);
            xsm.serialization.msgpack.Registry.Write<string>(dest, value.segment);
            xsm.serialization.msgpack.Registry.Write<bool>(dest, value.trimmed);
        }
        /// <summary>
        /// Stream counterpart of deserialize: the header is read and dropped, then fields are read
        /// in the same order Write wrote them.
        /// </summary>
        public void Read(System.IO.Stream src, ref robot_body_parameter value)
        {
            xsm.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
            xsm.serialization.msgpack.Registry.Read<bool>(src, ref value.frozen);
            xsm.serialization.msgpack.Registry.Read<vector_double>(src, ref value.initialPosition);
            xsm.serialization.msgpack.Registry.Read<bool>(src, ref value.locked_joint);
            xsm.serialization.msgpack.Registry.Read<string>(src, ref value.segment);
            xsm.serialization.msgpack.Registry.Read<bool>(src, ref value.trimmed);
        }
        public robot_body_parameter DefaultValue() { return xde_robot_body_parameter.default_value(); }
    }
}
