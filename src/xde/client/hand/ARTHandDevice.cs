/*
 * Client-side component of type "hand/ARTHandDevice" that extends the skeleton device with two
 * parameters, a y-up flag and a hand id, and converts itself to and from a MessagePack map. size()
 * returns the byte count that serialize() writes, so a caller can allocate a buffer before
 * writing. Both walk the same five top-level keys in the same order, and deserialize() reads them
 * back by position. The "parent" entry holds the base SkeletonDevice's own encoding, so the base
 * serializer and this one always move through the buffer together. References and sub-components
 * are always encoded as empty maps.
 */
using System.Collections.Generic;
using xde_types;
using xsm.serialization.msgpack;
using System;
using xde.client.hand;
using xde.unity.math;

namespace xde.client.hand
{

public class ARTHandDevice: xde.client.core.SkeletonDevice
{
	public static string Type
	{
		get { 
			return "hand/ARTHandDevice";
		}
	}
	public override string getType()
	{
		return Type;
	}
	public void FillComponentData(component_data data)
	{
		m_xsm_component_data = data;
	}
	/// <summary>
	/// Parameters sent under the "parameters" key; both start from the xde type defaults and are
	/// overwritten by deserialize.
	/// </summary>
	public bool p_is_y_up= xde_bool.default_value() ;
	public int p_hand_id= xde_int.default_value() ;
	public ARTHandDevice(XdeClient client, long id) : base(client,id)
	{
	}
	public override List<IClientComponent> getSubComponents()
	{
		return new List<IClientComponent>();
	}
	public override List<string> getSubComponentsEntities()
	{
		return new List<string>();
	}
	/// <summary>
	/// Returns the exact byte count serialize will write by summing each key string and value in
	/// the same order; any key or entry added to serialize must also be added here, or the computed
	/// size will fall short of what is written.
	/// </summary>
	public override int size()
	{
		Int32 _end_0 = 0;
		// The top-level map has five entries: component_data, parent, references, sub_components
		// and parameters.
		_end_0 += xsm.serialization.msgpack.xsm_headers.headerSize3(5);
		string _key_0="component_data";
		_end_0 += xde_types.xde_string.size(ref _key_0);
		_end_0 += xde_types.xde_component_data.size(ref this.m_xsm_component_data);
		_key_0="parent";
		_end_0 += xde_types.xde_string.size(ref _key_0);
		// The parent value is the base SkeletonDevice's whole encoding, sized by its own size().
		_end_0 += base.size();
		_key_0="references";
		_end_0 += xde_types.xde_string.size(ref _key_0);
		// References and sub-components each cost only an empty map header.
		_end_0 += xsm.serialization.msgpack.xsm_headers.headerSize3(0);
		_key_0="sub_components";
		_end_0 += xde_types.xde_string.size(ref _key_0);
		_end_0 += xsm.serialization.msgpack.xsm_headers.headerSize3(0);
		_key_0="parameters";
		_end_0 += xde_types.xde_string.size(ref _key_0);
		_end_0 += xsm.serialization.msgpack.xsm_headers.headerSize3(2);
		string _key_1="is_y_up";
		_end_0 += xde_types.xde_string.size(ref _key_1);
		_end_0 += xde_types.xde_bool.size(ref this.p_is_y_up);
		_key_1="hand_id";
		_end_0 += xde_types.xde_string.size(ref _key_1);
		_end_0 += xde_types.xde_int.size(ref this.p_hand_id);
		return _end_0;
	}
	/// <summary>
	/// Writes the map starting at offset and returns the number of bytes written, not the new
	/// offset; dest must hold at least size() bytes from offset.
	/// </summary>
	public override int serialize(byte[] dest, int offset)
	{
		int _serialize_off = offset;
		_serialize_off += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, _serialize_off);
		_serialize_off += xde_types.xde_string.serialize(dest, "component_data", _serialize_off);
		_serialize_off += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, _serialize_off);
		_serialize_off += xde_types.xde_string.serialize(dest, "parent", _serialize_off);
		_serialize_off += base.serialize(dest,_serialize_off);
		_serialize_off += xde_types.xde_string.serialize(dest, "references", _serialize_off);
		_serialize_off += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, _serialize_off);
		_serialize_off += xde_types.xde_string.serialize(dest, "sub_components", _serialize_off);
		_serialize_off += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, _serialize_off);
		_serialize_off += xde_types.xde_string.serialize(dest, "parameters", _serialize_off);
		_serialize_off += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 2, _serialize_off);
		_serialize_off += xde_types.xde_string.serialize(dest, "is_y_up", _serialize_off);
		_serialize_off += xde_types.xde_bool.serialize(dest, this.p_is_y_up, _serialize_off);
		_serialize_off += xde_types.xde_string.serialize(dest, "hand_id", _serialize_off);
		_serialize_off += xde_types.xde_int.serialize(dest, this.p_hand_id, _serialize_off);
		return _serialize_off - offset;
	}
	/// <summary>
	/// Reads fields by position: each key string is read only to advance the offset, and the map
	/// header counts are not used, so the input must follow exactly the order serialize writes.
	/// </summary>
	public override int deserialize(byte[] src, int offset)
	{
		int _deserialize_off = offset;
		Int32 _dic_size=0;
		string _dic_key="";
		_deserialize_off += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, _deserialize_off, out _dic_size);
		_deserialize_off += xde_types.xde_string.deserialize(src, out _dic_key, _deserialize_off);
		_deserialize_off += xde_types.xde_component_data.deserialize(src, out m_xsm_component_data, _deserialize_off);
		_deserialize_off += xde_types.xde_string.deserialize(src, out _dic_key, _deserialize_off);
		// Hands the parent value to the base class, which reads its own fields and returns how
		// many bytes it consumed.
		_deserialize_off += base.deserialize(src,_deserialize_off);
		_deserialize_off += xde_types.xde_string.deserialize(src, out _dic_key, _deserialize_off);
		_deserialize_off += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, _deserialize_off, out _dic_size);
		_deserialize_off += xde_types.xde_string.deserialize(src, out _dic_key, _deserialize_off);
		_deserialize_off += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, _deserialize_off, out _dic_size);
		_deserialize_off += xde_types.xde_string.deserialize(src, out _dic_key, _deserialize_off);
		_deserialize_off += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, _deserialize_off, out _dic_size);
		string _param_key="";
		_deserialize_off += xde_types.xde_string.deserialize(src, out _param_key, _deserialize_off);
		_deserialize_off += xde_types.xde_bool.deserialize(src, out this.p_is_y_up, _deserialize_off);
		_deserialize_off += xde_types.xde_string.deserialize(src, out _param_key, _deserialize_off);
		_deserialize_off += xde_types.xde_int.deserialize(src, out this.p_hand_id, _deserialize_off);
		return _deserialize_off - offset;
	}
	public override void setup_references()
	{
		base.setup_references();
	}
	/// <summary>
	/// Reads nothing from buffer and always returns 0.
	/// </summary>
	public override int update_state(byte[] buffer, int offset)
	{
		return 0 ;
	}
	private bool new_published;
	public bool Published 
	{
		get {return new_published;}
		set {new_published=value;} 
	}
} // class ARTHandDevice

} // namespace xde.client.hand
