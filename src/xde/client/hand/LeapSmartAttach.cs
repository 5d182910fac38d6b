/*
 * Client-side component of type "hand/LeapSmartAttach" that holds attach and detach settings plus
 * links to one Leap skeleton device and two skeleton trackers. It converts itself to and from a
 * MessagePack map and can ask the server to run its enable operation. Serialization writes each
 * link as the linked component's id, or -1 when the link is null. Deserialization stores those ids
 * only in the m_*_id fields, and setup_references later turns them into objects through the
 * client, so it must run after deserialize, once the client can resolve those ids. size() and
 * serialize() walk the same keys in the same order, and deserialize() reads them back by position.
 */
using System.Collections.Generic;
using xde_types;
using xsm.serialization.msgpack;
using System;
using xde.client.hand;
using xde.unity.math;
using System.Threading.Tasks;

namespace xde.client.hand
{

public class LeapSmartAttach: IClientComponent
{
	/// <summary>
	/// Linked components; they are null until setup_references resolves them and are serialized as
	/// their ids.
	/// </summary>
	public LeapSkeletonDevice leap_device;
	public xde.client.core.SkeletonTracker infield_tracker;
	public xde.client.core.SkeletonTracker outfield_tracker;
	/// <summary>
	/// Component id given at construction; it is also embedded in the enable operation key.
	/// </summary>
	protected long m_id;
	protected XdeClient m_client;
	protected int m_client_id;
	/// <summary>
	/// Key for the remote enable operation, built once in the constructor from the id; for example,
	/// id 42 gives "xsm.hand.LeapSmartAttach.42.operation.enable".
	/// </summary>
	private string op_key_enable;
	public long getId()
	{
		return m_id;
	}
	public int getClientId()
	{
		return m_client_id;
	}
	public void setClientId(int id)
	{
		m_client_id = id;
	}
	public static string Type
	{
		get { 
			return "hand/LeapSmartAttach";
		}
	}
	public virtual string getType()
	{
		return Type;
	}
	public void FillComponentData(component_data data)
	{
		m_xsm_component_data = data;
	}
	/// <summary>
	/// Parameters sent under the "parameters" key in this order; skeleton_id is encoded with the
	/// reference codec, not the integer one.
	/// </summary>
	public long p_skeleton_id= xde_ref.default_value() ;
	public bool p_enable_at_start= xde_bool.default_value() ;
	public bool p_detach_when_not_visible= xde_bool.default_value() ;
	public bool p_detach_when_blocked= xde_bool.default_value() ;
	public double p_antiblocking_distance= xde_double.default_value() ;
	public double p_attach_timer= xde_double.default_value() ;
	public double p_detach_timer= xde_double.default_value() ;
	/// <summary>
	/// Ids read by deserialize for the three links; -1 matches what serialize writes for a null
	/// link, and these values stay as read until setup_references looks them up.
	/// </summary>
	public long m_leap_device_id=-1;
	public long m_infield_tracker_id=-1;
	public long m_outfield_tracker_id=-1;
	/// <summary>
	/// Component data set through FillComponentData or deserialize and written back as held.
	/// </summary>
	protected component_data m_xsm_component_data = xde_component_data.default_value();
	public LeapSmartAttach(XdeClient client, long id)
	{
		m_client = client;
		m_id = id;
		leap_device = null;
		infield_tracker = null;
		outfield_tracker = null;
		op_key_enable="xsm.hand.LeapSmartAttach."+getId().ToString()+".operation.enable";
	}
	public virtual List<IClientComponent> getSubComponents()
	{
		return new List<IClientComponent>();
	}
	public virtual List<string> getSubComponentsEntities()
	{
		return new List<string>();
	}
	/// <summary>
	/// Sums the bytes serialize will write; the link ids are derived the same way as in serialize,
	/// so each value is sized exactly as it will be written.
	/// </summary>
	public virtual int size()
	{
		Int32 _end_0 = 0;
		_end_0 += xsm.serialization.msgpack.xsm_headers.headerSize3(5);
		string _key_0="component_data";
		_end_0 += xde_types.xde_string.size(ref _key_0);
		_end_0 += xde_types.xde_component_data.size(ref this.m_xsm_component_data);
		_key_0="parent";
		_end_0 += xde_types.xde_string.size(ref _key_0);
		// The parent entry is always an empty map here.
		_end_0 += xsm.serialization.msgpack.xsm_headers.headerSize3(0);
		_key_0="references";
		_end_0 += xde_types.xde_string.size(ref _key_0);
		// Three reference entries follow: leap_device, infield_tracker and outfield_tracker.
		_end_0 += xsm.serialization.msgpack.xsm_headers.headerSize3(3);
		string _key_1="leap_device";
		_end_0 += xde_types.xde_string.size(ref _key_1);
		// A null link is sized as id -1, the same value serialize writes for it.
		long leap_device_ref=((this.leap_device!=null) ? this.leap_device.getId() : (-1));
		_end_0 += xde_types.xde_ref.size(ref leap_device_ref);
		_key_1="infield_tracker";
		_end_0 += xde_types.xde_string.size(ref _key_1);
		long infield_tracker_ref=((this.infield_tracker!=null) ? this.infield_tracker.getId() : (-1));
		_end_0 += xde_types.xde_ref.size(ref infield_tracker_ref);
		_key_1="outfield_tracker";
		_end_0 += xde_types.xde_string.size(ref _key_1);
		long outfield_tracker_ref=((this.outfield_tracker!=null) ? this.outfield_tracker.getId() : (-1));
		_end_0 += xde_types.xde_ref.size(ref outfield_tracker_ref);
		_key_0="sub_components";
		_end_0 += xde_types.xde_string.size(ref _key_0);
		_end_0 += xsm.serialization.msgpack.xsm_headers.headerSize3(0);
		_key_0="parameters";
		_end_0 += xde_types.xde_string.size(ref _key_0);
		// Seven parameters follow; this count must equal the number of key and value pairs below.
		_end_0 += xsm.serialization.msgpack.xsm_headers.headerSize3(7);
		string _key_2="skeleton_id";
		_end_0 += xde_types.xde_string.size(ref _key_2);
		_end_0 += xde_types.xde_ref.size(ref this.p_skeleton_id);
		_key_2="enable_at_start";
		_end_0 += xde_types.xde_string.size(ref _key_2);
		_end_0 += xde_types.xde_bool.size(ref this.p_enable_at_start);
		_key_2="detach_when_not_visible";
		_end_0 += xde_types.xde_string.size(ref _key_2);
		_end_0 += xde_types.xde_bool.size(ref this.p_detach_when_not_visible);
		_key_2="detach_when_blocked";
		_end_0 += xde_types.xde_string.size(ref _key_2);
		_end_0 += xde_types.xde_bool.size(ref this.p_detach_when_blocked);
		_key_2="antiblocking_distance";
		_end_0 += xde_types.xde_string.size(ref _key_2);
		_end_0 += xde_types.xde_double.size(ref this.p_antiblocking_distance);
		_key_2="attach_timer";
		_end_0 += xde_types.xde_string.size(ref _key_2);
		_end_0 += xde_types.xde_double.size(ref this.p_attach_timer);
		_key_2="detach_timer";
		_end_0 += xde_types.xde_string.size(ref _key_2);
		_end_0 += xde_types.xde_double.size(ref this.p_detach_timer);
		return _end_0;
	}
	/// <summary>
	/// Writes the map starting at offset and returns the byte count written; dest needs at least
	/// size() bytes from offset.
	/// </summary>
	public virtual int serialize(byte[] dest, int offset)
	{
		int _serialize_off = offset;
		_serialize_off += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, _serialize_off);
		_serialize_off += xde_types.xde_string.serialize(dest, "component_data", _serialize_off);
		_serialize_off += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, _serialize_off);
		_serialize_off += xde_types.xde_string.serialize(dest, "parent", _serialize_off);
		_serialize_off += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, _serialize_off);
		_serialize_off += xde_types.xde_string.serialize(dest, "references", _serialize_off);
		_serialize_off += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 3, _serialize_off);
		_serialize_off += xde_types.xde_string.serialize(dest, "leap_device", _serialize_off);
		// Each link is written as the linked component's current id, or -1 when the link is null;
		// for example, an unresolved infield_tracker is sent as -1.
		long leap_device_ref=((this.leap_device!=null) ? this.leap_device.getId() : (-1));
		_serialize_off += xde_types.xde_ref.serialize(dest, leap_device_ref, _serialize_off);
		_serialize_off += xde_types.xde_string.serialize(dest, "infield_tracker", _serialize_off);
		long infield_tracker_ref=((this.infield_tracker!=null) ? this.infield_tracker.getId() : (-1));
		_serialize_off += xde_types.xde_ref.serialize(dest, infield_tracker_ref, _serialize_off);
		_serialize_off += xde_types.xde_string.serialize(dest, "outfield_tracker", _serialize_off);
		long outfield_tracker_ref=((this.outfield_tracker!=null) ? this.outfield_tracker.getId() : (-1));
		_serialize_off += xde_types.xde_ref.serialize(dest, outfield_tracker_ref, _serialize_off);
		_serialize_off += xde_types.xde_string.serialize(dest, "sub_components", _serialize_off);
		_serialize_off += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, _serialize_off);
		_serialize_off += xde_types.xde_string.serialize(dest, "parameters", _serialize_off);
		_serialize_off += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 7, _serialize_off);
		_serialize_off += xde_types.xde_string.serialize(dest, "skeleton_id", _serialize_off);
		_serialize_off += xde_types.xde_ref.serialize(dest, this.p_skeleton_id, _serialize_off);
		_serialize_off += xde_types.xde_string.serialize(dest, "enable_at_start", _serialize_off);
		_serialize_off += xde_types.xde_bool.serialize(dest, this.p_enable_at_start, _serialize_off);
		_serialize_off += xde_types.xde_string.serialize(dest, "detach_when_not_visible", _serialize_off);
		_serialize_off += xde_types.xde_bool.serialize(dest, this.p_detach_when_not_visible, _serialize_off);
		_serialize_off += xde_types.xde_string.serialize(dest, "detach_when_blocked", _serialize_off);
		_serialize_off += xde_types.xde_bool.serialize(dest, this.p_detach_when_blocked, _serialize_off);
		_serialize_off += xde_types.xde_string.serialize(dest, "antiblocking_distance", _serialize_off);
		_serialize_off += xde_types.xde_double.serialize(dest, this.p_antiblocking_distance, _serialize_off);
		_serialize_off += xde_types.xde_string.serialize(dest, "attach_timer", _serialize_off);
		_serialize_off += xde_types.xde_double.serialize(dest, this.p_attach_timer, _serialize_off);
		_serialize_off += xde_types.xde_string.serialize(dest, "detach_timer", _serialize_off);
		_serialize_off += xde_types.xde_double.serialize(dest, this.p_detach_timer, _serialize_off);
		return _serialize_off - offset;
	}
	/// <summary>
	/// Reads values by position: key strings are read only to move the offset, and header counts
	/// are ignored, so the input must match serialize's order exactly; links are not resolved here.
	/// </summary>
	public virtual int deserialize(byte[] src, int offset)
	{
		int _deserialize_off = offset;
		Int32 _dic_size=0;
		string _dic_key="";
		_deserialize_off += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, _deserialize_off, out _dic_size);
		_deserialize_off += xde_types.xde_string.deserialize(src, out _dic_key, _deserialize_off);
		_deserialize_off += xde_types.xde_component_data.deserialize(src, out m_xsm_component_data, _deserialize_off);
		_deserialize_off += xde_types.xde_string.deserialize(src, out _dic_key, _deserialize_off);
		_deserialize_off += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, _deserialize_off, out _dic_size);
		_deserialize_off += xde_types.xde_string.deserialize(src, out _dic_key, _deserialize_off);
		_deserialize_off += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, _deserialize_off, out _dic_size);
		string _reference_key="";
		_deserialize_off += xde_types.xde_string.deserialize(src, out _reference_key, _deserialize_off);
		// Reference ids go into the m_*_id fields, not the link objects, which keep their previous
		// values until setup_references runs.
		_deserialize_off += xde_types.xde_ref.deserialize(src, out m_leap_device_id, _deserialize_off);
		_deserialize_off += xde_types.xde_string.deserialize(src, out _reference_key, _deserialize_off);
		_deserialize_off += xde_types.xde_ref.deserialize(src, out m_infield_tracker_id, _deserialize_off);
		_deserialize_off += xde_types.xde_string.deserialize(src, out _reference_key, _deserialize_off);
		_deserialize_off += xde_types.xde_ref.deserialize(src, out m_outfield_tracker_id, _deserialize_off);
		_deserialize_off += xde_types.xde_string.deserialize(src, out _dic_key, _deserialize_off);
		_deserialize_off += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, _deserialize_off, out _dic_size);
		_deserialize_off += xde_types.xde_string.deserialize(src, out _dic_key, _deserialize_off);
		_deserialize_off += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, _deserialize_off, out _dic_size);
		string _param_key="";
		_deserialize_off += xde_types.xde_string.deserialize(src, out _param_key, _deserialize_off);
		_deserialize_off += xde_types.xde_ref.deserialize(src, out this.p_skeleton_id, _deserialize_off);
		_deserialize_off += xde_types.xde_string.deserialize(src, out _param_key, _deserialize_off);
		_deserialize_off += xde_types.xde_bool.deserialize(src, out this.p_enable_at_start, _deserialize_off);
		_deserialize_off += xde_types.xde_string.deserialize(src, out _param_key, _deserialize_off);
		_deserialize_off += xde_types.xde_bool.deserialize(src, out this.p_detach_when_not_visible, _deserialize_off);
		_deserialize_off += xde_types.xde_string.deserialize(src, out _param_key, _deserialize_off);
		_deserialize_off += xde_types.xde_bool.deserialize(src, out this.p_detach_when_blocked, _deserialize_off);
		_deserialize_off += xde_types.xde_string.deserialize(src, out _param_key, _deserialize_off);
		_deserialize_off += xde_types.xde_double.deserialize(src, out this.p_antiblocking_distance, _deserialize_off);
		_deserialize_off += xde_types.xde_string.deserialize(src, out _param_key, _deserialize_off);
		_deserialize_off += xde_types.xde_double.deserialize(src, out this.p_attach_timer, _deserialize_off);
		_deserialize_off += xde_types.xde_string.deserialize(src, out _param_key, _deserialize_off);
		_deserialize_off += xde_types.xde_double.deserialize(src, out this.p_detach_timer, _deserialize_off);
		return _deserialize_off - offset;
	}
	public virtual void setup_references()
	{
		// Looks up each stored id through the client and applies an explicit cast, so a component
		// of another type under that id throws InvalidCastException.
		leap_device =(LeapSkeletonDevice)( m_client.getComponent(m_leap_device_id));
		infield_tracker =(xde.client.core.SkeletonTracker)( m_client.getComponent(m_infield_tracker_id));
		outfield_tracker =(xde.client.core.SkeletonTracker)( m_client.getComponent(m_outfield_tracker_id));
	}
	/// <summary>
	/// Reads nothing from buffer and always returns 0.
	/// </summary>
	public virtual int update_state(byte[] buffer, int offset)
	{
		return 0 ;
	}
	private bool new_published;
	public bool Published 
	{
		get {return new_published;}
		set {new_published=value;} 
	}
	/// <summary>
	/// Raises onOperationStarted with "enable", awaits the remote call under op_key_enable with
	/// arg_1, then raises onOperationEnded and returns the Int32 result. If the awaited call
	/// throws, the exception propagates and onOperationEnded is not raised.
	/// </summary>
	public async Task<System.Int32> call_enableAsync(System.Boolean arg_1)
	{
		m_client.onOperationStarted.Invoke("enable");
		var r= await m_client.XsmClient.call_operation<System.Int32,System.Boolean>(op_key_enable, arg_1);
		m_client.onOperationEnded.Invoke("enable");
		return r;
	}
} // class LeapSmartAttach

} // namespace xde.client.hand
