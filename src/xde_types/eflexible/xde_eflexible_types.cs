/*
 * Data classes for the eflexible plugin (wire_state, stretcher_state, winch_state,
 * tabulated_value), each paired with an xde_ serializer class. Each data class gives value
 * equality through Equals and ==, with a hash built by XOR of its field hashes. Each serializer
 * writes its value as a msgpack array of its fields in declaration order, with no keys. It offers
 * size, serialize and deserialize over byte arrays with explicit offsets, plus Write and Read over
 * streams through Registry. size must match what serialize writes, and both deserialize and Read
 * depend on the same field order.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.IO;
using xsm.serialization.msgpack;
using UnityEngine;
using xde.unity.math;


namespace xde_types.eflexible
{
/// <summary>
/// State of one wire: a force, two flags and a list of points, serialized as the four-element array
/// [force, broken, enabled, positions].
/// </summary>
public class wire_state
{ 
public double force;
public bool broken;
public bool enabled;
public XSMList<global::UnityEngine.Vector3> positions;

    // for map serialization
    public override bool Equals(object d)
    {
        {
            // Compares force with double.Equals and the points element by element. A value of any
            // other type, or a null, gives false.
            return (d is wire_state)
                && ((force.Equals( ((wire_state)d).force)))
                && ((broken == ((wire_state)d).broken))
                && ((enabled == ((wire_state)d).enabled))
                && ((positions.SequenceEqual( ((wire_state)d).positions)))
            ;
        }
    }

        /// <summary>
        /// Only the number of positions enters the hash, so equal states, whose lists have the same
        /// count, always hash alike. The two bools can cancel each other: broken and enabled both
        /// true give 1^1=0, the same as both false.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            hash ^= force.GetHashCode();
hash ^= broken.GetHashCode();
hash ^= enabled.GetHashCode();
hash ^= positions.Count.GetHashCode();
return hash;
        }


    public static bool operator == (wire_state l, wire_state r)
        {
            // Check for ReferenceEquals first as it's quicker than processing the sub-components fields below.
        if(((object)l) == null)
            return ((object)r) == null;
        else if(((object)r) == null)
            return false;

            // Unlike Equals, force is compared with double ==, so a NaN force makes the operator
            // return false where Equals returns true. Two null lists count as equal through the
            // reference check.
            return true
                 && (l.force == r.force)
                 && (l.broken == r.broken)
                 && (l.enabled == r.enabled)
                 && ((object)l.positions == (object)r.positions || (!(l.positions is null) && !(r.positions is null) && l.positions.SequenceEqual(r.positions)))
                ;
        }

    public static bool operator != (wire_state l, wire_state r)
        {
            return !(l == r);
        }
}
}
namespace xde_types.eflexible
{
/// <summary>
/// Byte-array and stream serializer for wire_state.
/// </summary>
public class xde_wire_state: ISerializer<wire_state>
{
    /// <summary>
    /// Adds up the header of a four-element array and then each field. A null positions list adds
    /// nothing, not even its header. When xde_vector3f reports a fixed size, the first item's size
    /// is multiplied by the count, so 3 positions of s bytes each give 3*s. Otherwise each item is
    /// measured in turn.
    /// </summary>
    public static int size(ref wire_state _value)
    {
        int size = 0;
        size += xsm_headers.headerSize3(4);
        size += xde_double.size(ref _value.force);
        size += xde_bool.size(ref _value.broken);
        size += xde_bool.size(ref _value.enabled);
        if (_value.positions != null)
        {
            size += xsm_headers.headerSize3(_value.positions.Count);
                if(_value.positions.Count > 0)                    
                    if(xde_vector3f.fixedSize)
                    {
                        UnityEngine.Vector3 item = _value.positions[0];
                        size += _value.positions.Count * xde_vector3f.size(ref item);
                    }
                    else
                        for(int i=0;i<_value.positions.Count;++i)
                        {
                UnityEngine.Vector3 item = _value.positions[i];
                                size += xde_vector3f.size(ref item);
                        }
        }
        return size;
    }

    public static int serialize(byte[] dest, wire_state value, int offset)
    {
        int size = 0;
        size += xsm_headers.serializeArrayHeader(dest, 4, offset + size);
        size += xde_double.serialize(dest, value.force, offset + size);
        size += xde_bool.serialize(dest, value.broken, offset + size);
        size += xde_bool.serialize(dest, value.enabled, offset + size);
            // positions is written as a nested array: its count header, then each vector in list
            // order.
            size += xsm_headers.serializeArrayHeader(dest, value.positions.Count, offset + size);
            for (int i = 0; i < value.positions.Count; i++)
            {
                size += xde_vector3f.serialize(dest, value.positions[i], offset + size);
            }
        return size;
    }

    /// <summary>
    /// Fills the given wire_state in place and returns the bytes consumed. The outer array length
    /// is read but not checked, so the fields are taken purely by position. _value must already
    /// refer to an object, because its fields are written through ref.
    /// </summary>
    public static int deserialize(byte[] src, ref wire_state _value, int offset)
    {
        int size = 0;
        int array_length = 0;

        size += xsm_headers.deserializeArrayHeader(src, offset + size, ref array_length);
        size += xde_double.deserialize(src, ref _value.force, offset + size);
        size += xde_bool.deserialize(src, ref _value.broken, offset + size);
        size += xde_bool.deserialize(src, ref _value.enabled, offset + size);
        int tmp_positions_length = 0;
        size += xsm_headers.deserializeArrayHeader(src, offset + size, ref tmp_positions_length);
        // A null list is created with room for the incoming count, and its slots are set to the
        // default vector.
        if(_value.positions == null)
        {
            _value.positions = new XSMList<UnityEngine.Vector3>(tmp_positions_length);
            for(int i=0;i<tmp_positions_length;++i)
            {
                _value.positions[i] = xde_vector3f.default_value();
            }
        } else {
        // An existing list grows only when its capacity is too small, and the slots from the old
        // capacity up to the new count get the default value first. For example, with capacity 2
        // and 5 incoming, capacity becomes 5, slots 2 to 4 are defaulted, and all five are
        // overwritten below. With capacity 8 and 3 incoming, nothing is reallocated.
        if(_value.positions.Capacity < tmp_positions_length)
        {   int oldCapacity = _value.positions.Capacity;
            _value.positions.Capacity = tmp_positions_length;
            for(int i=oldCapacity;i<tmp_positions_length;++i)
            {
                _value.positions[i] = xde_vector3f.default_value();
            }
        }}
        // Count is set before reading, so a shorter message shrinks the visible list while its
        // capacity stays.
        _value.positions.Count = tmp_positions_length;
        for (int i = 0; i < tmp_positions_length; i++)
        {
            // Each vector is read straight into the backing Data array through ref, so no
            // temporary Vector3 struct is copied in.
            size += xde_vector3f.deserialize(src, ref _value.positions.Data[i], offset + size);
        }

        return size;
    }

    /// <summary>
    /// Always false, because the length of the positions list varies from value to value.
    /// </summary>
    public static bool fixedSize
    {
        get { return false; }
    }

/// <summary>
/// positions starts as an empty list rather than null, so serialize can read its Count.
/// </summary>
public static wire_state default_value()
{
    return new wire_state
    {
        force = xde_double.default_value(),
broken = xde_bool.default_value(),
enabled = xde_bool.default_value(),
positions = new XSMList<UnityEngine.Vector3>(),
    };
}

public static wire_state random_value()
{
    wire_state value = new wire_state();
                    value.force = xde_double.random_value();
                    value.broken = xde_bool.random_value();
                    value.enabled = xde_bool.random_value();
                {
                    // Random values always carry exactly three positions.
                    int length = 3;
                    value.positions = new XSMList<UnityEngine.Vector3>(length);
                    for ( int i = 0; i < length; i++)
                        {
                            value.positions.Add(xde_vector3f.random_value());
                        }
                                    }
    return value;
}

    /// <summary>
    /// Stream form of the same layout: a four-element array header, then each field through the
    /// serializer Registry holds for its type. The whole list is written as one value.
    /// </summary>
    public void Write(Stream dest, wire_state value)
    {
        xsm_headers.WriteArrayHeader(4,dest);
                    Registry.Write<double>(dest, value.force);
                    Registry.Write<bool>(dest, value.broken);
                    Registry.Write<bool>(dest, value.enabled);
            Registry.Write<XSMList<UnityEngine.Vector3>>(dest, value.positions);
    }

    /// <summary>
    /// Reads the fields in the same order. The array header's length is ignored, and each field is
    /// overwritten through Registry by ref.
    /// </summary>
    public void Read(Stream src, ref wire_state value)
    {
        xsm_headers.ReadArrayHeader(src);
                    Registry.Read<double>(src, ref value.force);
                    Registry.Read<bool>(src, ref value.broken);
                    Registry.Read<bool>(src, ref value.enabled);
            Registry.Read<XSMList<UnityEngine.Vector3>>(src, ref value.positions);
    }

    /// <summary>
    /// Instance form of default_value, required by ISerializer.
    /// </summary>
    public wire_state DefaultValue()
    {
        return default_value();
    }
}
}
namespace xde_types.eflexible
{
/// <summary>
/// Same shape as wire_state, with a radius in place of the force and flags, serialized as the
/// two-element array [radius, positions].
/// </summary>
public class stretcher_state
{ 
public double radius;
public XSMList<global::UnityEngine.Vector3> positions;

    // for map serialization
    public override bool Equals(object d)
    {
        {
            return (d is stretcher_state)
                && ((radius.Equals( ((stretcher_state)d).radius)))
                && ((positions.SequenceEqual( ((stretcher_state)d).positions)))
            ;
        }
    }

        /// <summary>
        /// XOR of the radius hash and the count of positions, so equal states hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            hash ^= radius.GetHashCode();
hash ^= positions.Count.GetHashCode();
return hash;
        }


    /// <summary>
    /// Null handling and list comparison work as in wire_state; radius is compared with double ==.
    /// </summary>
    public static bool operator == (stretcher_state l, stretcher_state r)
        {
            // Check for ReferenceEquals first as it's quicker than processing the sub-components fields below.
        if(((object)l) == null)
            return ((object)r) == null;
        else if(((object)r) == null)
            return false;

            return true
                 && (l.radius == r.radius)
                 && ((object)l.positions == (object)r.positions || (!(l.positions is null) && !(r.positions is null) && l.positions.SequenceEqual(r.positions)))
                ;
        }

    public static bool operator != (stretcher_state l, stretcher_state r)
        {
            return !(l == r);
        }
}
}
namespace xde_types.eflexible
{
public class xde_stretcher_state: ISerializer<stretcher_state>
{
    /// <summary>
    /// Same sizing rules as xde_wire_state.size, with a header of two and nothing counted for a
    /// null list.
    /// </summary>
    public static int size(ref stretcher_state _value)
    {
        int size = 0;
        size += xsm_headers.headerSize3(2);
        size += xde_double.size(ref _value.radius);
        if (_value.positions != null)
        {
            size += xsm_headers.headerSize3(_value.positions.Count);
                if(_value.positions.Count > 0)                    
                    if(xde_vector3f.fixedSize)
                    {
                        UnityEngine.Vector3 item = _value.positions[0];
                        size += _value.positions.Count * xde_vector3f.size(ref item);
                    }
                    else
                        for(int i=0;i<_value.positions.Count;++i)
                        {
                UnityEngine.Vector3 item = _value.positions[i];
                                size += xde_vector3f.size(ref item);
                        }
        }
        return size;
    }

    public static int serialize(byte[] dest, stretcher_state value, int offset)
    {
        int size = 0;
        size += xsm_headers.serializeArrayHeader(dest, 2, offset + size);
        size += xde_double.serialize(dest, value.radius, offset + size);
            // Nested array of the points: count header, then each vector.
            size += xsm_headers.serializeArrayHeader(dest, value.positions.Count, offset + size);
            for (int i = 0; i < value.positions.Count; i++)
            {
                size += xde_vector3f.serialize(dest, value.positions[i], offset + size);
            }
        return size;
    }

    /// <summary>
    /// Same in-place steps as xde_wire_state.deserialize: the list is created, grown with
    /// default-filled slots, or reused, then Count is set and each vector is read into Data.
    /// </summary>
    public static int deserialize(byte[] src, ref stretcher_state _value, int offset)
    {
        int size = 0;
        int array_length = 0;

        size += xsm_headers.deserializeArrayHeader(src, offset + size, ref array_length);
        size += xde_double.deserialize(src, ref _value.radius, offset + size);
        int tmp_positions_length = 0;
        size += xsm_headers.deserializeArrayHeader(src, offset + size, ref tmp_positions_length);
        if(_value.positions == null)
        {
            _value.positions = new XSMList<UnityEngine.Vector3>(tmp_positions_length);
            for(int i=0;i<tmp_positions_length;++i)
            {
                _value.positions[i] = xde_vector3f.default_value();
            }
        } else {
        if(_value.positions.Capacity < tmp_positions_length)
        {   int oldCapacity = _value.positions.Capacity;
            _value.positions.Capacity = tmp_positions_length;
            for(int i=oldCapacity;i<tmp_positions_length;++i)
            {
                _value.positions[i] = xde_vector3f.default_value();
            }
        }}
        _value.positions.Count = tmp_positions_length;
        for (int i = 0; i < tmp_positions_length; i++)
        {
            size += xde_vector3f.deserialize(src, ref _value.positions.Data[i], offset + size);
        }

        return size;
    }

    /// <summary>
    /// False, because the positions list has a variable length.
    /// </summary>
    public static bool fixedSize
    {
        get { return false; }
    }

/// <summary>
/// The empty list keeps serialize from meeting a null positions.
/// </summary>
public static stretcher_state default_value()
{
    return new stretcher_state
    {
        radius = xde_double.default_value(),
positions = new XSMList<UnityEngine.Vector3>(),
    };
}

public static stretcher_state random_value()
{
    stretcher_state value = new stretcher_state();
                    value.radius = xde_double.random_value();
                {
                    // Always three random positions.
                    int length = 3;
                    value.positions = new XSMList<UnityEngine.Vector3>(length);
                    for ( int i = 0; i < length; i++)
                        {
                            value.positions.Add(xde_vector3f.random_value());
                        }
                                    }
    return value;
}

    /// <summary>
    /// Stream form: a header of two, then the radius and the list through Registry. Read consumes
    /// them in the same order.
    /// </summary>
    public void Write(Stream dest, stretcher_state value)
    {
        xsm_headers.WriteArrayHeader(2,dest);
                    Registry.Write<double>(dest, value.radius);
            Registry.Write<XSMList<UnityEngine.Vector3>>(dest, value.positions);
    }

    public void Read(Stream src, ref stretcher_state value)
    {
        xsm_headers.ReadArrayHeader(src);
                    Registry.Read<double>(src, ref value.radius);
            Registry.Read<XSMList<UnityEngine.Vector3>>(src, ref value.positions);
    }

    public stretcher_state DefaultValue()
    {
        return default_value();
    }
}
}
namespace xde_types.eflexible
{
/// <summary>
/// A count of welded elements and a Vector3d, serialized as the two-element array [welded_elements,
/// zero_vector].
/// </summary>
public class winch_state
{ 
public int welded_elements;
public Vector3d zero_vector;

    // for map serialization
    public override bool Equals(object d)
    {
        {
            return (d is winch_state)
                && ((welded_elements == ((winch_state)d).welded_elements))
                && ((zero_vector.Equals( ((winch_state)d).zero_vector)))
            ;
        }
    }

        /// <summary>
        /// XOR of the two field hashes; equal values give equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            hash ^= welded_elements.GetHashCode();
hash ^= zero_vector.GetHashCode();
return hash;
        }


    public static bool operator == (winch_state l, winch_state r)
        {
            // Check for ReferenceEquals first as it's quicker than processing the sub-components fields below.
        if(((object)l) == null)
            return ((object)r) == null;
        else if(((object)r) == null)
            return false;

            // zero_vector is compared with Vector3d's own ==, while Equals uses its Equals.
            return true
                 && (l.welded_elements == r.welded_elements)
                 && (l.zero_vector == r.zero_vector)
                ;
        }

    public static bool operator != (winch_state l, winch_state r)
        {
            return !(l == r);
        }
}
}
namespace xde_types.eflexible
{
public class xde_winch_state: ISerializer<winch_state>
{
    public static int size(ref winch_state _value)
    {
        int size = 0;
        // There is no list here, so the size is the header of two plus the two field sizes.
        size += xsm_headers.headerSize3(2);
        size += xde_int.size(ref _value.welded_elements);
        size += xde_vector3d.size(ref _value.zero_vector);
        return size;
    }

    public static int serialize(byte[] dest, winch_state value, int offset)
    {
        int size = 0;
        size += xsm_headers.serializeArrayHeader(dest, 2, offset + size);
        size += xde_int.serialize(dest, value.welded_elements, offset + size);
        size += xde_vector3d.serialize(dest, value.zero_vector, offset + size);
        return size;
    }

    public static int deserialize(byte[] src, ref winch_state _value, int offset)
    {
        int size = 0;
        int array_length = 0;

        size += xsm_headers.deserializeArrayHeader(src, offset + size, ref array_length);
        size += xde_int.deserialize(src, ref _value.welded_elements, offset + size);
        size += xde_vector3d.deserialize(src, ref _value.zero_vector, offset + size);
        return size;
    }

    public static bool fixedSize
    {
        // Fixed only when both the int serializer and the Vector3d serializer report a fixed size.
        get { 
            if (!xde_int.fixedSize) { return false; }
            if (!xde_vector3d.fixedSize) { return false; }
            return true; }
    }

public static winch_state default_value()
{
    return new winch_state
    {
        welded_elements = xde_int.default_value(),
zero_vector = xde_vector3d.default_value(),
    };
}

public static winch_state random_value()
{
    winch_state value = new winch_state();
                    value.welded_elements = xde_int.random_value();
                    value.zero_vector = xde_vector3d.random_value();
    return value;
}

    /// <summary>
    /// Writes the header of two and then both fields through Registry; Read takes them back in the
    /// same order and ignores the header length.
    /// </summary>
    public void Write(Stream dest, winch_state value)
    {
        xsm_headers.WriteArrayHeader(2,dest);
                    Registry.Write<int>(dest, value.welded_elements);
                    Registry.Write<xde.unity.math.Vector3d>(dest, value.zero_vector);
    }

    public void Read(Stream src, ref winch_state value)
    {
        xsm_headers.ReadArrayHeader(src);
                    Registry.Read<int>(src, ref value.welded_elements);
                    Registry.Read<xde.unity.math.Vector3d>(src, ref value.zero_vector);
    }

    public winch_state DefaultValue()
    {
        return default_value();
    }
}
}
namespace xde_types.eflexible
{
/// <summary>
/// Two 2D force vectors and two int indices, serialized as the four-element array [force_A,
/// force_B, i, j].
/// </summary>
public class tabulated_value
{ 
public Vector2d force_A;
public Vector2d force_B;
public int i;
public int j;

    // for map serialization
    public override bool Equals(object d)
    {
        {
            return (d is tabulated_value)
                && ((force_A.Equals( ((tabulated_value)d).force_A)))
                && ((force_B.Equals( ((tabulated_value)d).force_B)))
                && ((i == ((tabulated_value)d).i))
                && ((j == ((tabulated_value)d).j))
            ;
        }
    }

        /// <summary>
        /// With XOR, equal indices cancel. i=j=4 contribute 4^4=0 (an int hashes to itself), the
        /// same as i=j=0.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            hash ^= force_A.GetHashCode();
hash ^= force_B.GetHashCode();
hash ^= i.GetHashCode();
hash ^= j.GetHashCode();
return hash;
        }


    public static bool operator == (tabulated_value l, tabulated_value r)
        {
            // Check for ReferenceEquals first as it's quicker than processing the sub-components fields below.
        if(((object)l) == null)
            return ((object)r) == null;
        else if(((object)r) == null)
            return false;

            // Compares all four fields with their own == operators once the null checks have
            // passed.
            return true
                 && (l.force_A == r.force_A)
                 && (l.force_B == r.force_B)
                 && (l.i == r.i)
                 && (l.j == r.j)
                ;
        }

    public static bool operator != (tabulated_value l, tabulated_value r)
        {
            return !(l == r);
        }
}
}
namespace xde_types.eflexible
{
/// <summary>
/// Serializer for tabulated_value, with the same byte-array and stream forms as the other
/// serializers here.
/// </summary>
public class xde_tabulated_value: ISerializer<tabulated_value>
{
    public static int size(ref tabulated_value _value)
    {
        int size = 0;
        // A header of four, then two vectors and two ints.
        size += xsm_headers.headerSize3(4);
        size += xde_vector2d.size(ref _value.force_A);
        size += xde_vector2d.size(ref _value.force_B);
        size += xde_int.size(ref _value.i);
        size += xde_int.size(ref _value.j);
        return size;
    }

    public static int serialize(byte[] dest, tabulated_value value, int offset)
    {
        int size = 0;
        size += xsm_headers.serializeArrayHeader(dest, 4, offset + size);
        size += xde_vector2d.serialize(dest, value.force_A, offset + size);
        size += xde_vector2d.serialize(dest, value.force_B, offset + size);
        size += xde_int.serialize(dest, value.i, offset + size);
        size += xde_int.serialize(dest, value.j, offset + size);
        return size;
    }

    /// <summary>
    /// Reads the four fields by position into the existing object; the array length is not checked.
    /// </summary>
    public static int deserialize(byte[] src, ref tabulated_value _value, int offset)
    {
        int size = 0;
        int array_length = 0;

        size += xsm_headers.deserializeArrayHeader(src, offset + size, ref array_length);
        size += xde_vector2d.deserialize(src, ref _value.force_A, offset + size);
        size += xde_vector2d.deserialize(src, ref _value.force_B, offset + size);
        size += xde_int.deserialize(src, ref _value.i, offset + size);
        size += xde_int.deserialize(src, ref _value.j, offset + size);
        return size;
    }

    /// <summary>
    /// Tests each field's serializer in field order; both vectors and both ints must be fixed-size.
    /// </summary>
    public static bool fixedSize
    {
        get { 
            if (!xde_vector2d.fixedSize) { return false; }
            if (!xde_vector2d.fixedSize) { return false; }
            if (!xde_int.fixedSize) { return false; }
            if (!xde_int.fixedSize) { return false; }
            return true; }
    }

public static tabulated_value default_value()
{
    return new tabulated_value
    {
        force_A = xde_vector2d.default_value(),
force_B = xde_vector2d.default_value(),
i = xde_int.default_value(),
j = xde_int.default_value(),
    };
}

/// <summary>
/// Every field gets its own random value.
/// </summary>
public static tabulated_value random_value()
{
    tabulated_value value = new tabulated_value();
                    value.force_A = xde_vector2d.random_value();
                    value.force_B = xde_vector2d.random_value();
                    value.i = xde_int.random_value();
                    value.j = xde_int.random_value();
    return value;
}

    /// <summary>
    /// Stream form: a header of four, then each field through Registry. Read follows the same order
    /// and discards the header length.
    /// </summary>
    public void Write(Stream dest, tabulated_value value)
    {
        xsm_headers.WriteArrayHeader(4,dest);
                    Registry.Write<xde.unity.math.Vector2d>(dest, value.force_A);
                    Registry.Write<xde.unity.math.Vector2d>(dest, value.force_B);
                    Registry.Write<int>(dest, value.i);
                    Registry.Write<int>(dest, value.j);
    }

    public void Read(Stream src, ref tabulated_value value)
    {
        xsm_headers.ReadArrayHeader(src);
                    Registry.Read<xde.unity.math.Vector2d>(src, ref value.force_A);
                    Registry.Read<xde.unity.math.Vector2d>(src, ref value.force_B);
                    Registry.Read<int>(src, ref value.i);
                    Registry.Read<int>(src, ref value.j);
    }

    public tabulated_value DefaultValue()
    {
        return default_value();
    }
}
}
