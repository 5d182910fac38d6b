/*
 * Wraps a list of robot_body_parameter records and encodes it as a one-element msgpack array whose
 * single element is the array of records. The byte-array deserializer reuses the existing XSMList
 * where it can, so repeated decodes into the same object avoid reallocating. The stream Read and
 * Write pass the inner list to the Registry.
 */
using System;
using System.Linq;

namespace xde_types.robots
{
    public class robot_body_parameters
    {
        public XSMList<robot_body_parameter> data;
    
        public override bool Equals(Object other)
        {
            // Compares element by element with SequenceEqual, unlike operator ==, which compares
            // the two data fields with ==.
            return other is robot_body_parameters && this.data.SequenceEqual(((robot_body_parameters)other).data);
        }
        public override int GetHashCode()
        {
            return 0 ^ this.data.GetHashCode();
        }
        public static bool operator ==(robot_body_parameters l, robot_body_parameters r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.data == r.data;
        }
        public static bool operator !=(robot_body_parameters l, robot_body_parameters r)
        {
            return !(l==r);
        }
    }
    public class xde_robot_body_parameters : xsm.serialization.msgpack.ISerializer<robot_body_parameters>
    {
        public static int size(ref robot_body_parameters _value)
        {
            // Counts the outer header plus, when data is non-null, the inner array header and the
            // elements; a null list contributes only the outer header.
            int res = 0;
			res += xsm.serialization.msgpack.xsm_headers.headerSize3(1);
			if (_value.data != null)
			{
				res += xsm.serialization.msgpack.xsm_headers.headerSize3(_value.data.Count);
				if (_value.data.Count > 0)
				{
					// When elements have a fixed size, the first one's size times Count replaces
					// the per-element loop; for example, 4 elements of 20 bytes give 80.
					if (xde_robot_body_parameter.fixedSize)
					{
						robot_body_parameter _tmp = _value.data[0];
						res += _value.data.Count * xde_robot_body_parameter.size(ref _tmp);
					}
					else 
					{
						for (int i = 0 ; i < _value.data.Count; i++)
						{
							robot_body_parameter _tmp = _value.data[i];
							res += xde_robot_body_parameter.size(ref _tmp);
						}
					}
				}
			}
			return res;
        }
        public static int serialize(byte[] dest, robot_body_parameters value, int offset)
        {
            int res = 0;
            res += xsm.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 1, offset + res);
            res += xsm.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, value.data.Count, offset + res);
 			for (int i1 = 0 ; i1 < value.data.Count; i1++)
			{
 				res += xde_robot_body_parameter.serialize(dest, value.data[i1], offset + res);
			}
            return res;
        }
        /// <summary>
        /// Reads the outer and inner headers, makes sure data has n2 usable slots, sets Count to n2
        /// and then decodes each element in place through Data by reference.
        /// </summary>
        public static int deserialize(byte[] src, ref robot_body_parameters _value, int offset)
        {
            int res = 0;
            int n1 = 0;
            res += xsm.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + res, ref n1);
            int n2 = 0;
            res += xsm.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + res, ref n2);
			if (_value.data == null)
			{
				_value.data = new XSMList<robot_body_parameter>(n2);
				for (int i3 = 0 ; i3 < n2; i3 ++)
				{
					 // Each slot needs a record object because the element deserializer writes
					 // into its fields instead of creating one.
					 _value.data[i3] = xde_robot_body_parameter.default_value();
				}
			}
			else if (_value.data.Capacity < n2)
			{
                // When the list is too small, only slots beyond the old capacity get default
                // records: with capacity 2 and n2 = 5, slots 2, 3 and 4 are filled. Existing slots
                // are reused and overwritten by the decode below.
                int prev = _value.data.Capacity;
				_value.data.Capacity = n2;
				for (int i3 = prev ; i3 < n2; i3 ++)
				{
					 _value.data[i3] = xde_robot_body_parameter.default_value();
				}
			}
			_value.data.Count = n2;
			for (int i3 = 0 ; i3 < n2; i3++)
			{
 				res += xde_robot_body_parameter.deserialize(src, ref _value.data.Data[i3], offset + res);
			}
            return res;
        }
        public static bool fixedSize
        {
            get
            {
                return false;
            }
        }
        public static robot_body_parameters default_value()
        {
            return new robot_body_parameters()
            {
                data = new XSMList<robot_body_parameter>()
            };
        }
        public static robot_body_parameters random_value()
        {
            var res = new robot_body_parameters();
            // Always three random records.
            int l=3;
				res.data = new XSMList<robot_body_parameter>(l); 
				for (int i = 0; i < l; i++) { res.data.Add(xde_robot_body_parameter.random_value()); }
            return res;
        }
        public void Write(System.IO.Stream dest, robot_body_parameters value)
        {
            xsm.serialization.msgpack.xsm_headers.WriteArrayHeader(1, dest);
            xsm.serialization.msgpack.Registry.Write<XSMList<robot_body_parameter>>(dest, value.data);
        }
        public void Read(System.IO.Stream src, ref robot_body_parameters value)
        {
            xsm.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
            xsm.serialization.msgpack.Registry.Read<XSMList<robot_body_parameter>>(src, ref value.data);
        }
        public robot_body_parameters DefaultValue() { return xde_robot_body_parameters.default_value(); }
    }
}
