/*
 * Converts a hand_parameters value (a palm pose, a palm radius, a palm mass and a list of
 * finger_parameters) to and from a four-element array encoding, either in a byte buffer or through
 * a Stream. The static size, serialize and deserialize work on a byte[] at an offset the caller
 * gives. Each returns the number of bytes it counted, wrote or consumed, so a caller sizes the
 * buffer with size before calling serialize. Every field goes to its own element serializer in one
 * fixed order, and all four paths must keep that order. Write and Read do the Stream side through
 * Registry, and default_value supplies the empty instance that deserialize fills.
 */
using System;
using System.IO;
using System.Linq;
using xsm.serialization.msgpack;

namespace xde_types.hand
{
    public class xde_hand_parameters : ISerializer<xde_types.hand.hand_parameters>
    {
        /// <summary>
        /// Sums the outer header for four fields, the three palm fields and the fingers array. A
        /// null fingers list is counted as an empty array, which matches what serialize writes for
        /// it.
        /// </summary>
        public static int size(ref xde_types.hand.hand_parameters _value)
        {
            int res = 0;
            res += xsm_headers.headerSize3(4);
            res += xde_types.xde_displacementd.size(ref _value.H_palm_root);
            res += xde_types.xde_double.size(ref _value.palm_radius);
            res += xde_types.xde_double.size(ref _value.palm_mass);
            if (_value.fingers != null)
            {
                res += xsm_headers.headerSize3(_value.fingers.Count);
                if (_value.fingers.Count > 0)
                {
                    // When every finger_parameters encodes to one fixed size, the first finger's
                    // size times Count stands for the whole list, so 5 fingers of size s add 5 *
                    // s. Otherwise each finger is measured in turn.
                    if (xde_types.hand.xde_finger_parameters.fixedSize)
                    {
                        xde_types.hand.finger_parameters _tmp = _value.fingers[0];
                        res += _value.fingers.Count * xde_types.hand.xde_finger_parameters.size(ref _tmp);
                    }
                    else
                    {
                        for (int i = 0; i < _value.fingers.Count; i++)
                        {
                            xde_types.hand.finger_parameters _tmp = _value.fingers[i];
                            res += xde_types.hand.xde_finger_parameters.size(ref _tmp);
                        }
                    }
                }
            }
            else
            {
                res += xsm_headers.headerSize3(0);
            }
            return res;
        }
        /// <summary>
        /// Writes into dest starting at offset and returns the byte count. dest must already have
        /// size(ref value) bytes free past offset, because nothing here grows it.
        /// </summary>
        public static int serialize(byte[] dest, xde_types.hand.hand_parameters value, int offset)
        {
            int res = 0;
            res += xsm_headers.serializeArrayHeader(dest, 4, offset + res);
            res += xde_types.xde_displacementd.serialize(dest, value.H_palm_root, offset + res);
            res += xde_types.xde_double.serialize(dest, value.palm_radius, offset + res);
            res += xde_types.xde_double.serialize(dest, value.palm_mass, offset + res);
            // A null fingers list is written as an array header of 0, so it reads back as an
            // empty, non-null list.
            int fingers_count = value.fingers == null ? 0 : value.fingers.Count;
            res += xsm_headers.serializeArrayHeader(dest, fingers_count, offset + res);
            for (int i = 0; i < fingers_count; i++)
            {
                res += xde_types.hand.xde_finger_parameters.serialize(dest, value.fingers[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Fills _value in place, first creating it with default_value when it is null. Returns the
        /// bytes consumed, which the caller adds to offset to reach the next item.
        /// </summary>
        public static int deserialize(byte[] src, ref xde_types.hand.hand_parameters _value, int offset)
        {
            int res = 0;
            int n = 0;
            if (_value == null)
                _value = default_value();
            // The outer element count lands in n and is not compared with 4. The fields are then
            // read by position, in the order serialize wrote them.
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref n);
            res += xde_types.xde_displacementd.deserialize(src, ref _value.H_palm_root, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.palm_radius, offset + res);
            res += xde_types.xde_double.deserialize(src, ref _value.palm_mass, offset + res);
            int fingers_count = 0;
            res += xsm_headers.deserializeArrayHeader(src, offset + res, ref fingers_count);
            // An existing finger list is reused. For example, a list of capacity 4 that receives 6
            // fingers grows to 6, slots 4 and 5 get defaults, and slots 0 to 3 keep their objects,
            // which are overwritten in place.
            if (_value.fingers == null)
            {
                _value.fingers = new XSMList<xde_types.hand.finger_parameters>(fingers_count);
                for (int i = 0; i < fingers_count; i++)
                {
                    _value.fingers[i] = xde_types.hand.xde_finger_parameters.default_value();
                }
            }
            else if (_value.fingers.Capacity < fingers_count)
            {
                int prev = _value.fingers.Capacity;
                _value.fingers.Capacity = fingers_count;
                for (int i = prev; i < fingers_count; i++)
                {
                    _value.fingers[i] = xde_types.hand.xde_finger_parameters.default_value();
                }
            }
            // Count is raised only after the storage is large enough. When the old capacity
            // already covers fingers_count, the buffer is kept and only Count changes.
            _value.fingers.Count = fingers_count;
            for (int i = 0; i < fingers_count; i++)
            {
                // Each finger is decoded by ref straight into the Data array, so the element
                // deserializer can update the slot's object or store a new one there directly.
                res += xde_types.hand.xde_finger_parameters.deserialize(src, ref _value.fingers.Data[i], offset + res);
            }
            return res;
        }
        /// <summary>
        /// Always false, because the length of the fingers list makes the encoded size vary.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return false;
            }
        }
        public static xde_types.hand.hand_parameters default_value()
        {
            var res = new xde_types.hand.hand_parameters();
            res.H_palm_root = xde_types.xde_displacementd.default_value();
            res.palm_radius = xde_types.xde_double.default_value();
            res.palm_mass = xde_types.xde_double.default_value();
            res.fingers = new XSMList<xde_types.hand.finger_parameters>();
            return res;
        }
        /// <summary>
        /// Always builds exactly three random fingers alongside the random palm fields.
        /// </summary>
        public static xde_types.hand.hand_parameters random_value()
        {
            var res = new xde_types.hand.hand_parameters();
            res.H_palm_root = xde_types.xde_displacementd.random_value();
            res.palm_radius = xde_types.xde_double.random_value();
            res.palm_mass = xde_types.xde_double.random_value();
            res.fingers = new XSMList<xde_types.hand.finger_parameters>(3);
            for (int i = 0; i < 3; i++) { res.fingers.Add(xde_types.hand.xde_finger_parameters.random_value()); }
            return res;
        }
        /// <summary>
        /// Writes the same four fields in the same order as serialize, each one sent through
        /// Registry by its type. The header count 4 must match the number of writes.
        /// </summary>
        public void Write(Stream dest, xde_types.hand.hand_parameters value)
        {
            xsm_headers.WriteArrayHeader(4, dest);
            Registry.Write<xde.unity.math.Displacementd>(dest, value.H_palm_root);
            Registry.Write<double>(dest, value.palm_radius);
            Registry.Write<double>(dest, value.palm_mass);
            Registry.Write<XSMList<xde_types.hand.finger_parameters>>(dest, value.fingers);
        }
        /// <summary>
        /// value must already be non-null, because its fields are filled by ref and nothing here
        /// creates it.
        /// </summary>
        public void Read(Stream src, ref xde_types.hand.hand_parameters value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<xde.unity.math.Displacementd>(src, ref value.H_palm_root);
            Registry.Read<double>(src, ref value.palm_radius);
            Registry.Read<double>(src, ref value.palm_mass);
            Registry.Read<XSMList<xde_types.hand.finger_parameters>>(src, ref value.fingers);
        }
        public xde_types.hand.hand_parameters DefaultValue() { return default_value(); }
    }

}
