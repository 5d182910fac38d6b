/*
 * Holds a record of eight members (a flag, four doubles, two ints and a list of tabulated_value)
 * and converts it to and from bytes. The record is encoded as an array header with count 8, then
 * each member in declaration order, with the list encoded as its own array header followed by its
 * items. size, serialize, deserialize, Write and Read must all keep this same member order, or
 * data written by one cannot be read by another. The byte-array methods return the number of bytes
 * they used, and each step adds that number to offset so the next member starts right after the
 * previous one. Equality and hashing compare every member, and the list is compared element by
 * element.
 */
using System;
using System.IO;
using System.Linq;
using xsm.serialization.msgpack;

namespace xde_types.eflexible
{
    /// <summary>
    /// Every member is a public field so the serializer can pass each one by ref and fill it in
    /// place.
    /// </summary>
    public class tabulated_field
    {
        public bool dual_force;
        public double far_bound;
        public double near_bound;
        public double lower_bound;
        public double upper_bound;
        public int vertical_resolution;
        public int horizontal_resolution;
        public XSMList<tabulated_value> values;
        /// <summary>
        /// Uses Equals on the doubles, so NaN matches NaN here but not in the == operator below.
        /// The list is compared item by item with SequenceEqual, so two distinct lists with equal
        /// contents make the records equal.
        /// </summary>
        public override bool Equals(System.Object d)
        {
            return (d is tabulated_field)
            &&dual_force.Equals(((tabulated_field)d).dual_force)
            &&far_bound.Equals(((tabulated_field)d).far_bound)
            &&near_bound.Equals(((tabulated_field)d).near_bound)
            &&lower_bound.Equals(((tabulated_field)d).lower_bound)
            &&upper_bound.Equals(((tabulated_field)d).upper_bound)
            &&vertical_resolution.Equals(((tabulated_field)d).vertical_resolution)
            &&horizontal_resolution.Equals(((tabulated_field)d).horizontal_resolution)
            &&values.SequenceEqual(((tabulated_field)d).values)
            ;
        }

        /// <summary>
        /// Combines the member hashes with XOR, and the list adds only its Count, so records that
        /// differ only in list contents share a hash. This still agrees with Equals. Equal members
        /// cancel out: if both resolutions are 4, then 4 ^ 4 = 0 and the pair adds nothing.
        /// </summary>
        public override int GetHashCode()
        {
            return 
            0
            ^dual_force.GetHashCode()
            ^far_bound.GetHashCode()
            ^near_bound.GetHashCode()
            ^lower_bound.GetHashCode()
            ^upper_bound.GetHashCode()
            ^vertical_resolution.GetHashCode()
            ^horizontal_resolution.GetHashCode()
            ^values.Count.GetHashCode();
        }

        /// <summary>
        /// Two null references are equal and a single null is not. For the lists, the same
        /// reference counts as equal, and this includes both being null. Otherwise both lists must
        /// be non-null and match element by element.
        /// </summary>
        public static bool operator ==(tabulated_field l, tabulated_field r)
        {
            if (l is null)
            {
                return (r is null);
            }
            else
            {
                if (r is null)
                {
                    return false;
                }
            }
            return
                true
            && l.dual_force== r.dual_force
            && l.far_bound== r.far_bound
            && l.near_bound== r.near_bound
            && l.lower_bound== r.lower_bound
            && l.upper_bound== r.upper_bound
            && l.vertical_resolution== r.vertical_resolution
            && l.horizontal_resolution== r.horizontal_resolution
            && ((object)l.values== (object)r.values || (!(l.values is null) && !(r.values is null) && l.values.SequenceEqual(r.values)))
            ;
        }

        public static bool operator != (tabulated_field l, tabulated_field r)
        {
            return !(l==r);
        }
    }

    public class xde_tabulated_field : ISerializer<tabulated_field>
    {
        /// <summary>
        /// Adds up the byte count that serialize will write, so a caller can size the destination
        /// buffer first. When values is null, neither the list header nor any items are counted.
        /// </summary>
        public static int size(ref tabulated_field _value)
        {
            int result = 0;
            result += xsm_headers.headerSize3(8);
            result += xde_bool.size(ref _value.dual_force);
            result += xde_double.size(ref _value.far_bound);
            result += xde_double.size(ref _value.near_bound);
            result += xde_double.size(ref _value.lower_bound);
            result += xde_double.size(ref _value.upper_bound);
            result += xde_int.size(ref _value.vertical_resolution);
            result += xde_int.size(ref _value.horizontal_resolution);
            if (_value.values != null)
            {
                result += xsm_headers.headerSize3(_value.values.Count);
                if (_value.values.Count > 0)
                {
                    // When every item encodes to the same length, the first item's size is
                    // multiplied by the count. For example, 3 items of 10 bytes add 30.
                    if (xde_tabulated_value.fixedSize)
                    {

                        var temp = _value.values[0];
                        result += _value.values.Count * xde_tabulated_value.size(ref temp);
                    }
                    else
                    {
                        for (int i = 0; i < _value.values.Count; ++i)
                        {
                            var temp = _value.values[i];
                            result += xde_tabulated_value.size(ref temp);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Writes into dest starting at offset and returns the number of bytes written. dest must
        /// have room for at least size(value) bytes. values must be non-null, because its Count is
        /// read.
        /// </summary>
        public static int serialize(byte[] dest, tabulated_field value, int offset)
        {
            int result = 0;
            result += xsm_headers.serializeArrayHeader(dest, 8, offset + result);
            result += xde_bool.serialize(dest, value.dual_force, offset + result);
            result += xde_double.serialize(dest, value.far_bound, offset + result);
            result += xde_double.serialize(dest, value.near_bound, offset + result);
            result += xde_double.serialize(dest, value.lower_bound, offset + result);
            result += xde_double.serialize(dest, value.upper_bound, offset + result);
            result += xde_int.serialize(dest, value.vertical_resolution, offset + result);
            result += xde_int.serialize(dest, value.horizontal_resolution, offset + result);
            result += xsm_headers.serializeArrayHeader(dest,value.values.Count, offset+result);
            for (int xsm_loop_var = 0; xsm_loop_var < value.values.Count; ++xsm_loop_var)
            {
                result += xde_tabulated_value.serialize(dest, value.values[xsm_loop_var], offset + result);
            }
            return result;
        }

        /// <summary>
        /// Reads members in the same order serialize wrote them and returns the number of bytes
        /// consumed. _value must already exist, because its fields are filled by ref.
        /// </summary>
        public static int deserialize(byte[] src, ref tabulated_field _value, int offset)
        {
            int result = 0;
            int num_fields = 0;
            result += xsm_headers.deserializeArrayHeader(src, offset + result, ref num_fields);
            result += xde_bool.deserialize(src, ref _value.dual_force, offset + result);
            result += xde_double.deserialize(src, ref _value.far_bound, offset + result);
            result += xde_double.deserialize(src, ref _value.near_bound, offset + result);
            result += xde_double.deserialize(src, ref _value.lower_bound, offset + result);
            result += xde_double.deserialize(src, ref _value.upper_bound, offset + result);
            result += xde_int.deserialize(src, ref _value.vertical_resolution, offset + result);
            result += xde_int.deserialize(src, ref _value.horizontal_resolution, offset + result);
            int num_items = 0;
            result += xsm_headers.deserializeArrayHeader(src,offset+result,ref num_items);
            // Rejects a negative item count, or one larger than the bytes left after the list
            // header. For example, with src.Length 100 and offset+result at 90, at most 10 items
            // are allowed.
            if (num_items < 0 || num_items > src.Length - (offset + result))
            {
                throw new IndexOutOfRangeException("Array item count exceeds the remaining buffer size.");
            }
            // A new list gets default items in every slot, so the deserialize loop below has an
            // object in each Data slot to fill by ref.
            if (_value.values == null)
            {
                _value.values = new XSMList<tabulated_value>(num_items);
                for (int xsm_loop_var=0;xsm_loop_var<num_items;++xsm_loop_var)
                {
                    _value.values[xsm_loop_var]= xde_tabulated_value.default_value();
                }
            }
            else if (_value.values.Capacity < num_items)
            {
                // Grows the existing list's storage only when it is too small. Only the slots from
                // the old capacity up to num_items receive fresh defaults; the slots below are
                // reused.
                int old_size = _value.values.Capacity;
                _value.values.Capacity = num_items;
                for (int xsm_loop_var = old_size; xsm_loop_var < num_items; ++xsm_loop_var)
                {
                    _value.values[xsm_loop_var]= xde_tabulated_value.default_value();
                }
            }
            // Count is set before reading, so the list reports exactly num_items entries even when
            // an earlier, longer list was reused.
            _value.values.Count=num_items;
            for (int xsm_loop_var = 0; xsm_loop_var < num_items; ++xsm_loop_var)
            {
                // Passes the backing array slot by ref, so each item is decoded in place rather
                // than copied out and back.
                result += xde_tabulated_value.deserialize(src, ref _value.values.Data[xsm_loop_var], offset + result);
            }
            return result;
        }

        /// <summary>
        /// Always false: the list length varies, so the encoded size depends on the value.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Uses an empty list rather than null, so a default record can be passed straight to
        /// serialize.
        /// </summary>
        public static tabulated_field default_value()
        {
            return new tabulated_field()
            {
                dual_force=xde_bool.default_value(),
                far_bound=xde_double.default_value(),
                near_bound=xde_double.default_value(),
                lower_bound=xde_double.default_value(),
                upper_bound=xde_double.default_value(),
                vertical_resolution=xde_int.default_value(),
                horizontal_resolution=xde_int.default_value(),
                values=new XSMList<tabulated_value>(),
            };
        }

        /// <summary>
        /// Always builds exactly three list items. The scalar members come from each type's
        /// random_value.
        /// </summary>
        public static tabulated_field random_value()
        {
            tabulated_field result = new tabulated_field();
            result.dual_force=xde_bool.random_value();
            result.far_bound=xde_double.random_value();
            result.near_bound=xde_double.random_value();
            result.lower_bound=xde_double.random_value();
            result.upper_bound=xde_double.random_value();
            result.vertical_resolution=xde_int.random_value();
            result.horizontal_resolution=xde_int.random_value();
            int values_num_items = 3;
            result.values=new XSMList<tabulated_value>(values_num_items);
            for (int xsm_loop_var = 0; xsm_loop_var < values_num_items; ++xsm_loop_var)
            {
                result.values.Add(xde_tabulated_value.random_value());
            }
            return result;
        }

        /// <summary>
        /// Stream form of serialize: writes the 8-count header, then each member through Registry,
        /// in the same order as the byte-array form.
        /// </summary>
        public void Write(Stream dest, tabulated_field value)
        {
            xsm_headers.WriteArrayHeader(8,dest);
            Registry.Write(dest, value.dual_force);
            Registry.Write(dest, value.far_bound);
            Registry.Write(dest, value.near_bound);
            Registry.Write(dest, value.lower_bound);
            Registry.Write(dest, value.upper_bound);
            Registry.Write(dest, value.vertical_resolution);
            Registry.Write(dest, value.horizontal_resolution);
            Registry.Write(dest, value.values);
        }

        /// <summary>
        /// Reads the header, then fills the existing value's members in place, so value must be
        /// non-null.
        /// </summary>
        public void Read(Stream src, ref tabulated_field value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read(src, ref value.dual_force);
            Registry.Read(src, ref value.far_bound);
            Registry.Read(src, ref value.near_bound);
            Registry.Read(src, ref value.lower_bound);
            Registry.Read(src, ref value.upper_bound);
            Registry.Read(src, ref value.vertical_resolution);
            Registry.Read(src, ref value.horizontal_resolution);
            Registry.Read(src, ref value.values);
        }

        /// <summary>
        /// Instance entry point for the ISerializer interface; it returns the same record as the
        /// static default_value.
        /// </summary>
        public tabulated_field DefaultValue()
        {
            return default_value();
        }
    }
}
