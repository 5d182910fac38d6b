/*
 * Holds the list of robot slots and encodes it as a one-element msgpack array containing the array
 * of slots. Byte-array decoding grows and reuses the existing XSMList, preparing default slot
 * records so each element can be decoded in place. The stream Read and Write pass the inner list
 * to the Registry.
 */
using System;
using System.Linq;

namespace xde_types.robots
{
    public class robot_slots
    {
        public XSMList<robot_slot> data;
    
        public override bool Equals(Object other)
        {
            // Compares slots element by element, which differs from operator ==, where the two
            // data fields are compared with ==.
            return other is robot_slots && this.data.SequenceEqual(((robot_slots)other).data);
        }
        public override int GetHashCode()
        {
            return 0 ^ this.data.GetHashCode();
        }
        public static bool operator ==(robot_slots l, robot_slots r)
        {
            if (((object)l) == null)
                return ((object)r) == null;
            if (((object)r) == null)
                return false;
            return l.data == r.data;
        }
        public static bool operator !=(robot_slots l, robot_slots r)
        {
            return !(l==r);
        }
    }
    public class xde_robot_slots : xsm.serialization.msgpack.ISerializer<robot_slots>
    {
        /// <summary>
        /// Mirrors serialize: the outer header, then the inner header and slots only when data is
        /// non-null.
        /// </summary>
        public static int size(ref robot_slots _value)
        {
            int res = 0;
			res += xsm.serialization.msgpack.xsm_headers.headerSize3(1);
			if (_value.data != null)
			{
				res += xsm.serialization.msgpack.xsm_headers.headerSize3(_value.data.Count);
				if (_value.data.Count > 0)
				{
					// Shortcut: if slots are fixed-size, the size of slot 0 times Count; for
					// example, 3 slots of 40 bytes give 120.
					if (xde_robot_slot.fixedSize)
					{
						xde_types.robots.robot_slot _tmp = _value.data[0];
						res += _value.data.Count * xde_robot_slot.size(ref _tmp);
					}
					else 
					{
						for (int i = 0 ; i < _value.data.Count; i++)
						{
							xde_types.robots.robot_slot _tmp = _value.data[i];
							res += xde_robot_slot.size(ref _tmp);
						}
					}
				}
			}
			return res;
        }
        /// <summary>
        /// data must be non-null here, since Count is read directly.
        /// </summary>
        public static int serialize(byte[] dest, robot_slots value, int offset)
        {
            int res = 0;
            res += xsm.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 1, offset + res);
            res += xsm.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, value.data.Count, offset + res);
 			for (int i1 = 0 ; i1 < value.data.Count; i1++)
			{
 				res += xde_robot_slot.serialize(dest, value.data[i1], offset + res);
			}
            return res;
        }
        public static int deserialize(byte[] src, ref robot_slots _value, int offset)
        {
            int res = 0;
            int n1 = 0;
            res += xsm.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + res, ref n1);
            int n2 = 0;
            res += xsm.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + res, ref n2);
			// A fresh list gets n2 default slots, while a list that is too small only gets
			// defaults past its old capacity; for example, capacity 1 and n2 = 3 fills slots 1 and
			// 2. Existing slots are kept and overwritten by the decode, and Count is then set to
			// n2 even if it was larger before.
			if (_value.data == null)
			{
				_value.data = new XSMList<xde_types.robots.robot_slot>(n2);
				for (int i3 = 0 ; i3 < n2; i3 ++)
				{
					 _value.data[i3] = xde_robot_slot.default_value();
				}
			}
			else if (_value.data.Capacity < n2)
			{
                int prev = _value.data.Capacity;
				_value.data.Capacity = n2;
				for (int i3 = prev ; i3 < n2; i3 ++)
				{
					 _value.data[i3] = xde_robot_slot.default_value();
				}
			}
			_value.data.Count = n2;
			for (int i3 = 0 ; i3 < n2; i3++)
			{
 				// Decoding by reference into Data writes straight into the stored slot objects.
 				res += xde_robot_slot.deserialize(src, ref _value.data.Data[i3], offset + res);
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
        public static robot_slots default_value()
        {
            return new robot_slots()
            {
                data = new XSMList<xde_types.robots.robot_slot>()
            };
        }
        /// <summary>
        /// Always three random slots.
        /// </summary>
        public static robot_slots random_value()
        {
            var res = new robot_slots();
            int l=3;
				res.data = new XSMList<xde_types.robots.robot_slot>(l); 
				for (int i = 0; i < l; i++) { res.data.Add(xde_robot_slot.random_value()); }
            return res;
        }
        public void Write(System.IO.Stream dest, robot_slots value)
        {
            xsm.serialization.msgpack.xsm_headers.WriteArrayHeader(1, dest);
            xsm.serialization.msgpack.Registry.Write<XSMList<xde_types.robots.robot_slot>>(dest, value.data);
        }
        public void Read(System.IO.Stream src, ref robot_slots value)
        {
            xsm.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
            xsm.serialization.msgpack.Registry.Read<XSMList<xde_types.robots.robot_slot>>(src, ref value.data);
        }
        public robot_slots DefaultValue() { return xde_robot_slots.default_value(); }
    }
}
