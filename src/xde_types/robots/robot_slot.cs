/*
 * Defines a named robot slot with a Displacementd position, its value equality, and a msgpack
 * codec. The codec encodes a slot as a two-element array of name then position, with the
 * byte-array and stream paths in the same order.
 */
using System;

namespace xde_types.robots
{
    public class robot_slot
    {
        public string name;
        public xde.unity.math.Displacementd position;

        public override bool Equals(Object other)
        {
            // name must be non-null on this instance; position is compared through its own Equals.
            return other is robot_slot && this.name.Equals(((robot_slot)other).name) &&  this.position.Equals(((robot_slot)other).position);
        }
        public override int GetHashCode()
        {
            return 0 ^ this.name.GetHashCode() ^ this.position.GetHashCode();
        }
        /// <summary>
        /// Null equals only null; otherwise name is compared by string value and position with the
        /// Displacementd == operator.
        /// </summary>
        public static bool operator ==(robot_slot l, robot_slot r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.name == r.name &&  l.position == r.position;
        }
        public static bool operator !=(robot_slot l, robot_slot r)
        {
            return !(l==r);
        }
    }

    public class xde_robot_slot : xsm.serialization.msgpack.ISerializer<robot_slot>
    {
        public static int size(ref robot_slot _value)
        {
            // Two-element array header plus the sizes of name and position.
            return 0 + xsm.serialization.msgpack.xsm_headers.headerSize3(2)
                 + xde_string.size(ref _value.name)
                 + xde_displacementd.size(ref _value.position);
        }
        public static int serialize(byte[] dest, robot_slot value, int offset)
        {
            int res = 0;
            res += xsm.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 2, offset + res);
            res += xde_string.serialize(dest, value.name, offset + res);
            res += xde_displacementd.serialize(dest, value.position, offset + res);
            return res;
        }
        /// <summary>
        /// Writes into the fields of the existing _value, so it must not be null; the header count
        /// is read but not checked against 2.
        /// </summary>
        public static int deserialize(byte[] src, ref robot_slot _value, int offset)
        {
            int res = 0;
            int n = 0;
            res += xsm.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            res += xde_string.deserialize(src, ref _value.name, offset + res);
            res += xde_displacementd.deserialize(src, ref _value.position, offset + res);
            return res;
        }
        /// <summary>
        /// Fixed only if both the string and the displacement encodings are; xde_robot_slots relies
        /// on this to take its size shortcut.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_string.fixedSize) return false;
                if (!xde_displacementd.fixedSize) return false;
                return true;
            }
        }
        /// <summary>
        /// Default and random values are built field by field from each member type's own
        /// generators.
        /// </summary>
        public static robot_slot default_value()
        {
            return new robot_slot()
            {
                name = xde_string.default_value(),
                 position = xde_displacementd.default_value()
            };
        }
        public static robot_slot random_value()
        {
            return new robot_slot()
            {
                name = xde_string.random_value(),
                 position = xde_displacementd.random_value()
            };
        }
        public void Write(System.IO.Stream dest, robot_slot value)
        {
            xsm.serialization.msgpack.xsm_headers.WriteArrayHeader(2, dest);
            xsm.serialization.msgpack.Registry.Write<string>(dest, value.name);
            xsm.serialization.msgpack.Registry.Write<xde.unity.math.Displacementd>(dest, value.position);
        }
        /// <summary>
        /// Reads back exactly what Write emits: header, name, then position.
        /// </summary>
        public void Read(System.IO.Stream src, ref robot_slot value)
        {
            xsm.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
            xsm.serialization.msgpack.Registry.Read<string>(src, ref value.name);
            xsm.serialization.msgpack.Registry.Read<xde.unity.math.Displacementd>(src, ref value.position);
        }
        public robot_slot DefaultValue() { return xde_robot_slot.default_value(); }
    }
}
