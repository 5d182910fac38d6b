/*
 * Hand model parameters get their wire formats here. The enum serializer sends the enum as a plain
 * int. A bone is three doubles. A finger is a palm displacement plus a list of bones. A hand is a
 * root displacement, palm radius and mass, plus a list of fingers. Each serializer has two paths:
 * static size/serialize/deserialize over a byte array, taking an explicit offset and returning a
 * byte count, and Write/Read over a Stream through Registry. The finger serializer nests the
 * displacement and bone serializers, and size must add up exactly what serialize writes so the
 * caller can allocate the buffer first.
 */
using System;
using xsm.serialization.msgpack;
using System.IO;
using System.Linq;



namespace xde_types.hand
{
/// <summary>
/// Enum travels as its int value. An int with no named member is still cast and accepted.
/// </summary>
public class xde_hand_parameters_generator: xsm.serialization.msgpack.ISerializer<hand_parameters_generator>
{
	/// <summary>
	/// The enum is copied into a local int, and the int encoder measures that local, so the
	/// caller's value is never touched through the ref.
	/// </summary>
	public static int size(ref hand_parameters_generator value)
	{
		var d= (int)value; return xde_int.size(ref d);
	}
	public static int serialize(byte[] dest, hand_parameters_generator value, int offset)
	{
		return xde_int.serialize(dest, (int)value, offset);
	}
	/// <summary>
	/// The return is the int encoder's byte count. The decoded int replaces whatever value held
	/// before.
	/// </summary>
	public static int deserialize(byte[] src, ref hand_parameters_generator value, int offset)
	{
		int read_int = 0; var d=xde_int.deserialize(src, out read_int, offset); value=(hand_parameters_generator)read_int; return d;
	}
	/// <summary>
	/// Delegates to the int encoder, so the enum counts as fixed-size exactly when int does.
	/// </summary>
	public static bool fixedSize { get { return xde_int.fixedSize; } }
	/// <summary>
	/// Stream path, separate from the byte-array methods above; it goes through Registry's enum
	/// helpers instead of xde_int.
	/// </summary>
	public void Write(System.IO.Stream dest, hand_parameters_generator value)
	{
		xsm.serialization.msgpack.Registry.WriteEnum(dest, value);
	}
	public void Read(System.IO.Stream src, ref hand_parameters_generator value)
	{
		xsm.serialization.msgpack.Registry.ReadEnum<hand_parameters_generator>(src, out value);
	}
	public hand_parameters_generator DefaultValue() { return default_value();}
	public static hand_parameters_generator default_value()
	{
		return hand_parameters_generator.basic ;
	}
	/// <summary>
	/// Returns one fixed member, so random samples built from it always carry xml.
	/// </summary>
	public static hand_parameters_generator random_value()
	{
		return hand_parameters_generator.xml ;
	}
} // class xde_hand_parameters_generator

/// <summary>
/// Equality compares values, and == uses the numeric operator, so NaN fields make == false while
/// Equals treats NaN as equal to NaN.
/// </summary>
public class finger_bone_parameters
{
	public double length;
	public double radius;
	public double mass;
	/// <summary>
	/// The is-check is false for null, so Equals(null) returns false. A subclass instance also
	/// passes the check.
	/// </summary>
	public override bool Equals(object o) {
		if (o is finger_bone_parameters) {
			return
				length.Equals(((finger_bone_parameters)o).length) && 
				radius.Equals(((finger_bone_parameters)o).radius) && 
				mass.Equals(((finger_bone_parameters)o).mass) ;
		}
		return false;
	}
	/// <summary>
	/// XOR lets equal field hashes cancel: (1,1,2) and (5,5,2) both reduce to the hash of mass 2.
	/// </summary>
	public override int GetHashCode() {
		return 0^
				length.GetHashCode() ^
				radius.GetHashCode() ^
				mass.GetHashCode() ;
	}
	/// <summary>
	/// The casts to object keep these null checks from re-entering this operator.
	/// </summary>
	public static bool operator ==(finger_bone_parameters l, finger_bone_parameters r) {
		if ((object)l == null) return (object)r == null;
		if ((object)r == null) return false;
		return true
				&& l.length == r.length 
				&& l.radius == r.radius 
				&& l.mass == r.mass;
	}
	/// <summary>
	/// Defined as the negation of ==, so any NaN field makes != true even against the same
	/// instance.
	/// </summary>
	public static bool operator !=(finger_bone_parameters l, finger_bone_parameters r) {
		return !(l==r);
	}
} // class finger_bone_parameters

/// <summary>
/// Encodes a bone as a three-element array of doubles in the order length, radius, mass.
/// </summary>
public class xde_finger_bone_parameters: xsm.serialization.msgpack.ISerializer<finger_bone_parameters>
{
	/// <summary>
	/// Array header for three entries, then one double size per field, matching serialize below.
	/// </summary>
	public static int size(ref finger_bone_parameters _value)
	{
		Int32 _size=0;
		_size += xsm.serialization.msgpack.xsm_headers.headerSize3(3);
		_size += xde_double.size(ref _value.length);
		_size += xde_double.size(ref _value.radius);
		_size += xde_double.size(ref _value.mass);
		return _size;
	}
	public static int serialize(byte[] dest, finger_bone_parameters value, int offset)
	{
		// Offset is counted from zero and added to the base, so the return value is the bytes
		// written.
		int _serialize_off = 0;
		// The field order written here must match deserialize and Write/Read, because readers go
		// purely by position.
		_serialize_off += xsm.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 3, offset+_serialize_off);
		_serialize_off += xde_double.serialize(dest, value.length, offset+_serialize_off);
		_serialize_off += xde_double.serialize(dest, value.radius, offset+_serialize_off);
		_serialize_off += xde_double.serialize(dest, value.mass, offset+_serialize_off);
		return _serialize_off;
	}
	/// <summary>
	/// _value must already be non-null, since each field is written through it. The array size is
	/// read but not checked against three.
	/// </summary>
	public static int deserialize(byte[] src, ref finger_bone_parameters _value, int offset)
	{
		int _deserialize_off = 0;
		Int32 array_size=0;
		_deserialize_off += xsm.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset+_deserialize_off, out array_size);
		_deserialize_off += xde_double.deserialize(src, out _value.length, offset+_deserialize_off);
		_deserialize_off += xde_double.deserialize(src, out _value.radius, offset+_deserialize_off);
		_deserialize_off += xde_double.deserialize(src, out _value.mass, offset+_deserialize_off);
		return _deserialize_off;
	}
	/// <summary>
	/// True when all three doubles have a fixed size, which lets list sizing multiply one element
	/// size by the count.
	/// </summary>
	public static bool fixedSize
	{
		get
		{
			if (xde_double.fixedSize == false) return false;
			if (xde_double.fixedSize == false) return false;
			if (xde_double.fixedSize == false) return false;
			return true;
		}
	}
	/// <summary>
	/// Builds a new instance on each call, so callers can mutate the result without affecting
	/// others.
	/// </summary>
	public static finger_bone_parameters default_value()
	{
		var _value=new finger_bone_parameters();
		_value.length=xde_double.default_value();
		_value.radius=xde_double.default_value();
		_value.mass=xde_double.default_value();
		return _value;
	}
	public static finger_bone_parameters random_value()
	{
		var _value=new finger_bone_parameters();
		_value.length=xde_double.random_value();
		_value.radius=xde_double.random_value();
		_value.mass=xde_double.random_value();
		return _value;
	}
	public void Write(System.IO.Stream dest, finger_bone_parameters value)
	{
		// Stream form of the same layout: header 3, then length, radius and mass.
		xsm.serialization.msgpack.xsm_headers.WriteArrayHeader(3, dest );
		xsm.serialization.msgpack.Registry.Write( dest, value.length );
		xsm.serialization.msgpack.Registry.Write( dest, value.radius );
		xsm.serialization.msgpack.Registry.Write( dest, value.mass );
	}
	public void Read(System.IO.Stream src, ref finger_bone_parameters value)
	{
		// array_size is ignored and exactly three doubles are read into an existing, non-null
		// value.
		var array_size = xsm.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
		xsm.serialization.msgpack.Registry.Read( src, out value.length );
		xsm.serialization.msgpack.Registry.Read( src, out value.radius );
		xsm.serialization.msgpack.Registry.Read( src, out value.mass );
	}
	public finger_bone_parameters DefaultValue() { return default_value();} 
} // class xde_finger_bone_parameters

/// <summary>
/// The == operator compares finger_bones by list reference, while Equals compares element by
/// element; the two can disagree.
/// </summary>
public class finger_parameters
{
	public xde.unity.math.Displacementd H_finger_palm;
	public global::XSMList<finger_bone_parameters> finger_bones;
	/// <summary>
	/// Both finger_bones lists must be non-null here, because Enumerable.SequenceEqual throws
	/// ArgumentNullException on a null argument.
	/// </summary>
	public override bool Equals(object o) {
		if (o is finger_parameters) {
			return
				H_finger_palm.Equals(((finger_parameters)o).H_finger_palm) && 
				finger_bones.SequenceEqual(((finger_parameters)o).finger_bones) ;
		}
		return false;
	}
	public override int GetHashCode() {
		return 0^
				H_finger_palm.GetHashCode() ^
				finger_bones.GetHashCode() ;
	}
	public static bool operator ==(finger_parameters l, finger_parameters r) {
		if ((object)l == null) return (object)r == null;
		if ((object)r == null) return false;
		return true
				&& l.H_finger_palm == r.H_finger_palm 
				&& l.finger_bones == r.finger_bones;
	}
	public static bool operator !=(finger_parameters l, finger_parameters r) {
		return !(l==r);
	}
} // class finger_parameters

public class xde_finger_parameters: xsm.serialization.msgpack.ISerializer<finger_parameters>
{
	/// <summary>
	/// Total is the two-entry header, the displacement, and the bones array header plus its
	/// elements. With fixed-size bones and 3 bones, that is header(2) + displacement + header(3) +
	/// 3 × bone size.
	/// </summary>
	public static int size(ref finger_parameters _value)
	{
		Int32 _size=0;
		_size += xsm.serialization.msgpack.xsm_headers.headerSize3(2);
		_size += xde_displacementd.size(ref _value.H_finger_palm);
		// A null list adds no header at all, yet serialize reads Count and needs a non-null list.
		if (_value.finger_bones != null)
		{
			_size+=xsm.serialization.msgpack.xsm_headers.headerSize3(_value.finger_bones.Count);
			if (_value.finger_bones.Count > 0)
			{
				// With fixed-size elements, three bones cost three times the first element's size
				// instead of a loop.
				if (xde_finger_bone_parameters.fixedSize)
				{
					// Any element can stand in for the rest because fixed-size bones all encode to
					// the same length.
					finger_bone_parameters v = _value.finger_bones[0];
					_size+=_value.finger_bones.Count*xde_finger_bone_parameters.size(ref v);
				}
				else
				{
					// Fallback when bone size can vary: each element is measured on its own.
					for (int i = 0; i < _value.finger_bones.Count; i++)
					{
						finger_bone_parameters v = _value.finger_bones[i];
						_size += xde_finger_bone_parameters.size(ref v);
					}
				}
			}
		}
		return _size;
	}
	public static int serialize(byte[] dest, finger_parameters value, int offset)
	{
		int _serialize_off = 0;
		// Two entries: the displacement, then a nested array holding the bones.
		_serialize_off += xsm.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 2, offset+_serialize_off);
		_serialize_off += xde_displacementd.serialize(dest, value.H_finger_palm, offset+_serialize_off);
		_serialize_off += xsm.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, value.finger_bones.Count, offset+_serialize_off);
		for (int i = 0; i < value.finger_bones.Count; i++)
		{
			_serialize_off += xde_finger_bone_parameters.serialize(dest, value.finger_bones[i], offset+_serialize_off);
		}
		return _serialize_off;
	}
	/// <summary>
	/// Reuses an existing list and its elements; new slots are filled with defaults before being
	/// overwritten.
	/// </summary>
	public static int deserialize(byte[] src, ref finger_parameters _value, int offset)
	{
		int _deserialize_off = 0;
		Int32 array_size=0;
		// The outer array size is ignored; the layout is assumed to be exactly two entries.
		_deserialize_off += xsm.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset+_deserialize_off, out array_size);
		_deserialize_off += xde_displacementd.deserialize(src, out _value.H_finger_palm, offset+_deserialize_off);
		Int32 _size_1=0;
		// _size_1, the decoded bone count, drives all of the list sizing below.
		_deserialize_off += xsm.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset+_deserialize_off, out _size_1);
		// A fresh list gets a default bone in every slot below _size_1, so the loop further down
		// has an object in each slot to deserialize into.
		if (_value.finger_bones == null){
			_value.finger_bones = new global::XSMList<finger_bone_parameters>(_size_1);
			for (int i = 0; i < _size_1; i++)
			{
				_value.finger_bones[i] = xde_finger_bone_parameters.default_value();
			}
		} else if (_value.finger_bones.Capacity < _size_1)
		{
			int _last_index = _value.finger_bones.Capacity;
			_value.finger_bones.Capacity = _size_1;
			for (int i = _last_index; i < _size_1; i++)
			{
				_value.finger_bones[i] = xde_finger_bone_parameters.default_value();
			}
		}
		// Count is set after capacity is ensured so every index below it holds an object for
		// deserialize to fill.
		_value.finger_bones.Count = _size_1;
		 for (int i = 0; i < _size_1; i++)
		{
			// Passing Data[i] by ref lets the bone deserializer write into the object stored in
			// the list.
			_deserialize_off += xde_finger_bone_parameters.deserialize(src, ref _value.finger_bones.Data[i], offset+_deserialize_off);
		}
		return _deserialize_off;
	}
	/// <summary>
	/// Reported as not fixed-size because the bone count, and so the encoded length, varies per
	/// value.
	/// </summary>
	public static bool fixedSize { get { return false; } }
	/// <summary>
	/// Starts with an empty bone list rather than null, so size and serialize can read Count at
	/// once.
	/// </summary>
	public static finger_parameters default_value()
	{
		var _value=new finger_parameters();
		_value.finger_bones = new global::XSMList<finger_bone_parameters>();
		_value.H_finger_palm = xde_displacementd.default_value();
		return _value;
	}
	public static finger_parameters random_value()
	{
		var _value=new finger_parameters();
		_value.H_finger_palm = xde_displacementd.random_value();
		// Random samples always hold three bones.
		int x= 3;
		// Capacity is set to three up front, then filled with Add.
		_value.finger_bones = new global::XSMList<finger_bone_parameters>(x);
		for (int i = 0; i < x; i++)
		{
			_value.finger_bones.Add(xde_finger_bone_parameters.random_value());
		}
		return _value;
	}
	/// <summary>
	/// Stream form: header 2, then the displacement and the whole bone list, each handed to
	/// Registry.
	/// </summary>
	public void Write(System.IO.Stream dest, finger_parameters value)
	{
		xsm.serialization.msgpack.xsm_headers.WriteArrayHeader(2, dest );
		xsm.serialization.msgpack.Registry.Write( dest, value.H_finger_palm );
		xsm.serialization.msgpack.Registry.Write( dest, value.finger_bones );
	}
	public void Read(System.IO.Stream src, ref finger_parameters value)
	{
		// array_size is not checked; two entries are read into the existing value.
		var array_size = xsm.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
		xsm.serialization.msgpack.Registry.Read( src, out value.H_finger_palm );
		xsm.serialization.msgpack.Registry.Read( src, out value.finger_bones );
	}
	public finger_parameters DefaultValue() { return default_value();} 
} // class xde_finger_parameters

/// <summary>
/// As with finger_parameters, == compares the fingers list by reference while Equals compares its
/// contents.
/// </summary>
public class hand_parameters
{
	public xde.unity.math.Displacementd H_palm_root;
	public double palm_radius;
	public double palm_mass;
	public global::XSMList<finger_parameters> fingers;
	/// <summary>
	/// Both fingers lists must be non-null here, since SequenceEqual throws on a null argument
	/// instead of returning false.
	/// </summary>
	public override bool Equals(object o) {
		if (o is hand_parameters) {
			return
				H_palm_root.Equals(((hand_parameters)o).H_palm_root) && 
				palm_radius.Equals(((hand_parameters)o).palm_radius) && 
				palm_mass.Equals(((hand_parameters)o).palm_mass) && 
				fingers.SequenceEqual(((hand_parameters)o).fingers) ;
		}
		return false;
	}
	/// <summary>
	/// XOR of the four hashes; the fingers term uses the list object's own GetHashCode.
	/// </summary>
	public override int GetHashCode() {
		return 0^
				H_palm_root.GetHashCode() ^
				palm_radius.GetHashCode() ^
				palm_mass.GetHashCode() ^
				fingers.GetHashCode() ;
	}
	/// <summary>
	/// The null checks mirror the other value types: two nulls compare equal, and exactly one null
	/// compares unequal.
	/// </summary>
	public static bool operator ==(hand_parameters l, hand_parameters r) {
		if ((object)l == null) return (object)r == null;
		if ((object)r == null) return false;
		return true
				&& l.H_palm_root == r.H_palm_root 
				&& l.palm_radius == r.palm_radius 
				&& l.palm_mass == r.palm_mass 
				&& l.fingers == r.fingers;
	}
	/// <summary>
	/// Negation of ==, so every rule of == applies in reverse.
	/// </summary>
	public static bool operator !=(hand_parameters l, hand_parameters r) {
		return !(l==r);
	}
} // class hand_parameters

} // namespace xde_types.hand
