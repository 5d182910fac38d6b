/*
 * Acts as the client-side proxy for one haptic device component. It encodes the component's
 * configuration into a five-entry msgpack map (component_data, parent, references, sub_components,
 * parameters) and decodes the same layout back. Calls must run in order: deserialize stores the
 * master link only as an id, and setup_references later turns that id into an object. Published
 * device values arrive through update_state and are returned by the read_ methods. The write_
 * methods push observation-frame and state values to per-component subscription keys and skip
 * repeats. The call_…Async methods forward each remote operation through the client's XsmClient
 * and raise the client's start and end events around it.
 */
using System;
using System.Threading.Tasks;

namespace xde.client.haptic
{
	/// <summary>
	/// RaptorCartesian
	/// </summary>
	public class RaptorCartesian : xde.client.core.StateProvider
	{
		/// <summary>
		/// Another RaptorCartesian linked as this one's master. It is written out as that
		/// component's id, or -1 when null, and is reassigned by setup_references from m_master_id.
		/// </summary>
		public RaptorCartesian master;

		/// <summary>
		/// Subscription and operation keys are built once in the constructor from the component id
		/// and reused for every send and call.
		/// </summary>
		private String subscription_key_observation_frame;
		private String subscription_key_state;
		private String op_key_get_controller_version;
		private String op_key_get_device_info;
		private String op_key_get_gains;
		private String op_key_get_index;
		private String op_key_get_tcp_offset;
		private String op_key_get_version;
		private String op_key_is_connected;
		private String op_key_set_gains;
		private String op_key_set_tcp_offset;
		private String op_key_start;
		private String op_key_stop;
		/// <summary>
		/// Backing flag for Published; nothing in this class reads or sets it except that property.
		/// </summary>
		private bool new_published;

		public static String Type { get { return "haptic/RaptorCartesian"; } }

		public override string getType()
		{
			return Type;
		}

		/// <summary>
		/// Fills this component data.
		/// </summary>
		/// <param name="data">A component_data whose values will populate this component_data.</param>
		public void FillComponentData(xde_types.component_data data)
		{
			// Replaces the inherited component data; size and serialize later encode this value
			// under "component_data".
			m_xsm_component_data = data;
		}

		/// <summary>
		/// Device parameters, encoded and decoded in this declaration order under "parameters".
		/// Each holds its xde_types default until deserialize overwrites it.
		/// </summary>
		public String p_name = xde_types.xde_string.default_value();
		public Boolean p_use_ethernet = xde_types.xde_bool.default_value();
		public String p_ethernet_address = xde_types.xde_string.default_value();
		public int p_ethercat_card = xde_types.xde_int.default_value();
		public int p_ethercat_slot = xde_types.xde_int.default_value();
		public int p_ethercat_offset = xde_types.xde_int.default_value();
		public String p_param = xde_types.xde_string.default_value();
		public xde.unity.math.Displacementd p_baseframe = xde_types.xde_displacementd.default_value();
		public xde.unity.math.Displacementd p_tcp_offset = xde_types.xde_displacementd.default_value();
		public double p_timestep = xde_types.xde_double.default_value();
		public double p_kt = xde_types.xde_double.default_value();
		public double p_kr = xde_types.xde_double.default_value();
		public double p_bt = xde_types.xde_double.default_value();
		public double p_br = xde_types.xde_double.default_value();
		public double p_speed_factor = xde_types.xde_double.default_value();
		public xde_types.haptic.button_mode p_button_mode = xde_types.haptic.xde_button_mode.default_value();
		public Boolean p_connect_at_start = xde_types.xde_bool.default_value();
		/// <summary>
		/// Raw master id read by deserialize, -1 until then; setup_references resolves it into the
		/// master field.
		/// </summary>
		public long m_master_id = -1;

		/// <summary>
		/// Latest published values, overwritten as a group by update_state and returned by the
		/// read_ methods; before the first update they hold defaults.
		/// </summary>
		xde_types.vector_int m_published_alarms = xde_types.xde_vector_int.default_value();
		int m_published_automaton = xde_types.xde_int.default_value();
		xde_types.vector_int m_published_buttons = xde_types.xde_vector_int.default_value();
		xde.unity.math.Wrench m_published_force = xde_types.xde_wrenchd.default_value();
		int m_published_power = xde_types.xde_int.default_value();
		xde_types.vector_double m_published_q_articular = xde_types.xde_vector_double.default_value();
		xde_types.pair_Displacementd_Twistd m_published_state = xde_types.xde_pair_Displacementd_Twistd.default_value();
		double m_published_trigger = xde_types.xde_double.default_value();

		/// <summary>
		/// Change-detection state for write_observation_frame. The first-write flag forces the
		/// first send, the previous value holds what was last sent, and the 255-byte scratch buffer
		/// is used to re-decode that value and grows when a value needs more room.
		/// </summary>
		Boolean observation_frame_first_write = true;
		xde.unity.math.Displacementd previous_value_observation_frame = xde_types.xde_displacementd.default_value();
		byte[] clone_observation_frame = new byte[255];
		/// <summary>
		/// Same change-detection scheme, used by write_state.
		/// </summary>
		Boolean state_first_write = true;
		xde_types.pair_Displacementd_Twistd previous_value_state = xde_types.xde_pair_Displacementd_Twistd.default_value();
		byte[] clone_state = new byte[255];

		public RaptorCartesian(XdeClient client, long id) : base(client, id)
		{
			// master stays null until setup_references runs.
			master = null;

			// Keys follow "xsm.haptic.RaptorCartesian.<id>.subscribe.<name>" or
			// ".operation.<name>"; for id 7 the state key is
			// "xsm.haptic.RaptorCartesian.7.subscribe.state".
			subscription_key_observation_frame = "xsm.haptic.RaptorCartesian." + m_id.ToString() + ".subscribe.observation_frame";
			subscription_key_state = "xsm.haptic.RaptorCartesian." + m_id.ToString() + ".subscribe.state";
			op_key_get_controller_version = "xsm.haptic.RaptorCartesian." + getId().ToString() + ".operation.get_controller_version";
			op_key_get_device_info = "xsm.haptic.RaptorCartesian." + getId().ToString() + ".operation.get_device_info";
			op_key_get_gains = "xsm.haptic.RaptorCartesian." + getId().ToString() + ".operation.get_gains";
			op_key_get_index = "xsm.haptic.RaptorCartesian." + getId().ToString() + ".operation.get_index";
			op_key_get_tcp_offset = "xsm.haptic.RaptorCartesian." + getId().ToString() + ".operation.get_tcp_offset";
			op_key_get_version = "xsm.haptic.RaptorCartesian." + getId().ToString() + ".operation.get_version";
			op_key_is_connected = "xsm.haptic.RaptorCartesian." + getId().ToString() + ".operation.is_connected";
			op_key_set_gains = "xsm.haptic.RaptorCartesian." + getId().ToString() + ".operation.set_gains";
			op_key_set_tcp_offset = "xsm.haptic.RaptorCartesian." + getId().ToString() + ".operation.set_tcp_offset";
			op_key_start = "xsm.haptic.RaptorCartesian." + getId().ToString() + ".operation.start";
			op_key_stop = "xsm.haptic.RaptorCartesian." + getId().ToString() + ".operation.stop";
		}

		/// <summary>
		/// There are no sub-components, so both lists are empty and serialize writes an empty
		/// sub_components map.
		/// </summary>
		public override System.Collections.Generic.List<IClientComponent> getSubComponents()
		{
			return new System.Collections.Generic.List<IClientComponent>();
		}

		public override System.Collections.Generic.List<String> getSubComponentsEntities()
		{
			return new System.Collections.Generic.List<String>();
		}

		/// <summary>
		/// Predicts the exact byte count serialize writes, so the two must list the same keys,
		/// values and header counts in the same order. A field added to one and not the other puts
		/// the predicted size out of step with the written bytes.
		/// </summary>
		public override int size()
		{
			int res = 0;
			string key_message = "";
			// Size of top map
			res += xsm.serialization.msgpack.xsm_headers.headerSize3(5);
			// Field component_data
			key_message = "component_data";
			res += xde_types.xde_string.size(ref key_message) + xde_types.xde_component_data.size(ref m_xsm_component_data);
			// Field parent
			key_message = "parent";
			// The parent entry holds whatever the StateProvider base contributes, counted by
			// base.size().
			res += xde_types.xde_string.size(ref key_message) + base.size();
			// Field references
			key_message = "references";
			// The references map has exactly one entry, master.
			res += xde_types.xde_string.size(ref key_message) + xsm.serialization.msgpack.xsm_headers.headerSize3(1);
			key_message = "master";
			res += xde_types.xde_string.size(ref key_message);
			// A missing master is counted as id -1, matching what serialize writes.
			long master_id = (master != null) ? master.getId() : -1;
			res += xde_types.xde_ref.size(ref master_id);
			// Field sub_components
			key_message = "sub_components";
			res += xde_types.xde_string.size(ref key_message) + xsm.serialization.msgpack.xsm_headers.headerSize3(0);
			// Field parameters
			key_message = "parameters";
			// 17 is the number of key/value pairs that follow; this count must change together
			// with the parameter list here, in serialize and in deserialize.
			res += xde_types.xde_string.size(ref key_message) + xsm.serialization.msgpack.xsm_headers.headerSize3(17);
			key_message = "name";
			res += xde_types.xde_string.size(ref key_message) + xde_types.xde_string.size(ref p_name);
			key_message = "use_ethernet";
			res += xde_types.xde_string.size(ref key_message) + xde_types.xde_bool.size(ref p_use_ethernet);
			key_message = "ethernet_address";
			res += xde_types.xde_string.size(ref key_message) + xde_types.xde_string.size(ref p_ethernet_address);
			key_message = "ethercat_card";
			res += xde_types.xde_string.size(ref key_message) + xde_types.xde_int.size(ref p_ethercat_card);
			key_message = "ethercat_slot";
			res += xde_types.xde_string.size(ref key_message) + xde_types.xde_int.size(ref p_ethercat_slot);
			key_message = "ethercat_offset";
			res += xde_types.xde_string.size(ref key_message) + xde_types.xde_int.size(ref p_ethercat_offset);
			key_message = "param";
			res += xde_types.xde_string.size(ref key_message) + xde_types.xde_string.size(ref p_param);
			key_message = "baseframe";
			res += xde_types.xde_string.size(ref key_message) + xde_types.xde_displacementd.size(ref p_baseframe);
			key_message = "tcp_offset";
			res += xde_types.xde_string.size(ref key_message) + xde_types.xde_displacementd.size(ref p_tcp_offset);
			key_message = "timestep";
			res += xde_types.xde_string.size(ref key_message) + xde_types.xde_double.size(ref p_timestep);
			key_message = "kt";
			res += xde_types.xde_string.size(ref key_message) + xde_types.xde_double.size(ref p_kt);
			key_message = "kr";
			res += xde_types.xde_string.size(ref key_message) + xde_types.xde_double.size(ref p_kr);
			key_message = "bt";
			res += xde_types.xde_string.size(ref key_message) + xde_types.xde_double.size(ref p_bt);
			key_message = "br";
			res += xde_types.xde_string.size(ref key_message) + xde_types.xde_double.size(ref p_br);
			key_message = "speed_factor";
			res += xde_types.xde_string.size(ref key_message) + xde_types.xde_double.size(ref p_speed_factor);
			key_message = "button_mode";
			res += xde_types.xde_string.size(ref key_message) + xde_types.haptic.xde_button_mode.size(ref p_button_mode);
			key_message = "connect_at_start";
			res += xde_types.xde_string.size(ref key_message) + xde_types.xde_bool.size(ref p_connect_at_start);
			/// Field attributes is not included (never used.)
			return res;
		}

		/// <summary>
		/// Writes this component into dest starting at offset and returns the number of bytes
		/// written. Each helper returns its own length, which is added to the running position res.
		/// For example, starting at offset 10 and ending at position 130 returns 120.
		/// </summary>
		public override int serialize(byte[] dest, int offset)
		{
			int res = offset;
			string key_message = "";
			// Serializing top map
			res += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, res);
			// Field component_data
			key_message = "component_data";
			res += xde_types.xde_string.serialize(dest, key_message, res);
			res += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, res);
			// Field parent
			key_message = "parent";
			res += xde_types.xde_string.serialize(dest, key_message, res);
			// The base class writes its own encoding as the parent value.
			res += base.serialize(dest, res);
			// Field references
			key_message = "references";
			res += xde_types.xde_string.serialize(dest, key_message, res);
			res += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 1, res);
			key_message = "master";
			res += xde_types.xde_string.serialize(dest, key_message, res);
			// The master is sent as its id, or -1 when no master is linked.
			long master_id = (master != null) ? master.getId() : -1;
			res += xde_types.xde_ref.serialize(dest, master_id, res);
			// Field sub_components
			key_message = "sub_components";
			res += xde_types.xde_string.serialize(dest, key_message, res);
			res += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, res);
			// Field parameters
			key_message = "parameters";
			res += xde_types.xde_string.serialize(dest, key_message, res);
			// This header count must equal the 17 pairs written below.
			res += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 17, res);
			key_message = "name";
			res += xde_types.xde_string.serialize(dest, key_message, res);
			res += xde_types.xde_string.serialize(dest, p_name, res);
			key_message = "use_ethernet";
			res += xde_types.xde_string.serialize(dest, key_message, res);
			res += xde_types.xde_bool.serialize(dest, p_use_ethernet, res);
			key_message = "ethernet_address";
			res += xde_types.xde_string.serialize(dest, key_message, res);
			res += xde_types.xde_string.serialize(dest, p_ethernet_address, res);
			key_message = "ethercat_card";
			res += xde_types.xde_string.serialize(dest, key_message, res);
			res += xde_types.xde_int.serialize(dest, p_ethercat_card, res);
			key_message = "ethercat_slot";
			res += xde_types.xde_string.serialize(dest, key_message, res);
			res += xde_types.xde_int.serialize(dest, p_ethercat_slot, res);
			key_message = "ethercat_offset";
			res += xde_types.xde_string.serialize(dest, key_message, res);
			res += xde_types.xde_int.serialize(dest, p_ethercat_offset, res);
			key_message = "param";
			res += xde_types.xde_string.serialize(dest, key_message, res);
			res += xde_types.xde_string.serialize(dest, p_param, res);
			key_message = "baseframe";
			res += xde_types.xde_string.serialize(dest, key_message, res);
			res += xde_types.xde_displacementd.serialize(dest, p_baseframe, res);
			key_message = "tcp_offset";
			res += xde_types.xde_string.serialize(dest, key_message, res);
			res += xde_types.xde_displacementd.serialize(dest, p_tcp_offset, res);
			key_message = "timestep";
			res += xde_types.xde_string.serialize(dest, key_message, res);
			res += xde_types.xde_double.serialize(dest, p_timestep, res);
			key_message = "kt";
			res += xde_types.xde_string.serialize(dest, key_message, res);
			res += xde_types.xde_double.serialize(dest, p_kt, res);
			key_message = "kr";
			res += xde_types.xde_string.serialize(dest, key_message, res);
			res += xde_types.xde_double.serialize(dest, p_kr, res);
			key_message = "bt";
			res += xde_types.xde_string.serialize(dest, key_message, res);
			res += xde_types.xde_double.serialize(dest, p_bt, res);
			key_message = "br";
			res += xde_types.xde_string.serialize(dest, key_message, res);
			res += xde_types.xde_double.serialize(dest, p_br, res);
			key_message = "speed_factor";
			res += xde_types.xde_string.serialize(dest, key_message, res);
			res += xde_types.xde_double.serialize(dest, p_speed_factor, res);
			key_message = "button_mode";
			res += xde_types.xde_string.serialize(dest, key_message, res);
			res += xde_types.haptic.xde_button_mode.serialize(dest, p_button_mode, res);
			key_message = "connect_at_start";
			res += xde_types.xde_string.serialize(dest, key_message, res);
			res += xde_types.xde_bool.serialize(dest, p_connect_at_start, res);
			// res began at offset, so subtracting offset leaves only the bytes written.
			return res - offset;
		}

		/// <summary>
		/// Reads the layout serialize produces and returns the bytes consumed. Keys are decoded
		/// into key_message and discarded, and map counts are not checked. Values are therefore
		/// matched purely by position, so entries must arrive in exactly this order.
		/// </summary>
		public override int deserialize(byte[] src, int offset)
		{
			int res = offset;
			string key_message = "";
			// Deserializing top map
			int top_map_count = 0;
			// top_map_count is reused for every nested header and ends up holding the last count
			// read; no step depends on its value.
			res += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, res, ref top_map_count);
			// Field component_data
			key_message = "";
			res += xde_types.xde_string.deserialize(src, ref key_message, res);
			res += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, res);
			// Field parent
			key_message = "";
			res += xde_types.xde_string.deserialize(src, ref key_message, res);
			// The base class reads back its own parent entry.
			res += base.deserialize(src, res);
			// Field references
			key_message = "";
			res += xde_types.xde_string.deserialize(src, ref key_message, res);
			res += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, res, ref top_map_count);
			key_message = "";
			res += xde_types.xde_string.deserialize(src, ref key_message, res);
			// Only the id is kept here; the master object is looked up later in setup_references.
			res += xde_types.xde_ref.deserialize(src, ref m_master_id, res);
			// Field sub_components
			key_message = "";
			res += xde_types.xde_string.deserialize(src, ref key_message, res);
			res += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, res, ref top_map_count);
			// Field parameters
			key_message = "";
			res += xde_types.xde_string.deserialize(src, ref key_message, res);
			res += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, res, ref top_map_count);
			key_message = "";
			res += xde_types.xde_string.deserialize(src, ref key_message, res);
			res += xde_types.xde_string.deserialize(src, ref p_name, res);
			key_message = "";
			res += xde_types.xde_string.deserialize(src, ref key_message, res);
			res += xde_types.xde_bool.deserialize(src, ref p_use_ethernet, res);
			key_message = "";
			res += xde_types.xde_string.deserialize(src, ref key_message, res);
			res += xde_types.xde_string.deserialize(src, ref p_ethernet_address, res);
			key_message = "";
			res += xde_types.xde_string.deserialize(src, ref key_message, res);
			res += xde_types.xde_int.deserialize(src, ref p_ethercat_card, res);
			key_message = "";
			res += xde_types.xde_string.deserialize(src, ref key_message, res);
			res += xde_types.xde_int.deserialize(src, ref p_ethercat_slot, res);
			key_message = "";
			res += xde_types.xde_string.deserialize(src, ref key_message, res);
			res += xde_types.xde_int.deserialize(src, ref p_ethercat_offset, res);
			key_message = "";
			res += xde_types.xde_string.deserialize(src, ref key_message, res);
			res += xde_types.xde_string.deserialize(src, ref p_param, res);
			key_message = "";
			res += xde_types.xde_string.deserialize(src, ref key_message, res);
			res += xde_types.xde_displacementd.deserialize(src, ref p_baseframe, res);
			key_message = "";
			res += xde_types.xde_string.deserialize(src, ref key_message, res);
			res += xde_types.xde_displacementd.deserialize(src, ref p_tcp_offset, res);
			key_message = "";
			res += xde_types.xde_string.deserialize(src, ref key_message, res);
			res += xde_types.xde_double.deserialize(src, ref p_timestep, res);
			key_message = "";
			res += xde_types.xde_string.deserialize(src, ref key_message, res);
			res += xde_types.xde_double.deserialize(src, ref p_kt, res);
			key_message = "";
			res += xde_types.xde_string.deserialize(src, ref key_message, res);
			res += xde_types.xde_double.deserialize(src, ref p_kr, res);
			key_message = "";
			res += xde_types.xde_string.deserialize(src, ref key_message, res);
			res += xde_types.xde_double.deserialize(src, ref p_bt, res);
			key_message = "";
			res += xde_types.xde_string.deserialize(src, ref key_message, res);
			res += xde_types.xde_double.deserialize(src, ref p_br, res);
			key_message = "";
			res += xde_types.xde_string.deserialize(src, ref key_message, res);
			res += xde_types.xde_double.deserialize(src, ref p_speed_factor, res);
			key_message = "";
			res += xde_types.xde_string.deserialize(src, ref key_message, res);
			res += xde_types.haptic.xde_button_mode.deserialize(src, ref p_button_mode, res);
			key_message = "";
			res += xde_types.xde_string.deserialize(src, ref key_message, res);
			res += xde_types.xde_bool.deserialize(src, ref p_connect_at_start, res);
			/// Field attributes is not included (never used.)
			return res - offset;
		}

		/// <summary>
		/// Resolves the stored master id into a component object through the client. It needs the
		/// referenced component already registered with the client, so it belongs after every
		/// component has been deserialized.
		/// </summary>
		public override void setup_references()
		{
			base.setup_references();

			// The explicit cast throws InvalidCastException if the id names a component of another
			// type; a null lookup result leaves master null.
			master = (RaptorCartesian)m_client.getComponent(m_master_id);
		}

		/// <summary>
		/// Decodes one published-state message: an array header whose count is read but not
		/// compared with the eight values, then those eight values in this fixed order. Returns the
		/// bytes consumed from offset, because res starts at 0 here, unlike serialize where it
		/// starts at offset.
		/// </summary>
		public override int update_state(byte[] buffer, int offset)
		{
			int res = 0;
			int count = 0;
			res += xsm.serialization.msgpack.xsm_headers.deserializeArrayHeader(buffer, offset + res, ref count);
			res += xde_types.xde_vector_int.deserialize(buffer, ref m_published_alarms, offset + res);
			res += xde_types.xde_int.deserialize(buffer, ref m_published_automaton, offset + res);
			res += xde_types.xde_vector_int.deserialize(buffer, ref m_published_buttons, offset + res);
			res += xde_types.xde_wrenchd.deserialize(buffer, ref m_published_force, offset + res);
			res += xde_types.xde_int.deserialize(buffer, ref m_published_power, offset + res);
			res += xde_types.xde_vector_double.deserialize(buffer, ref m_published_q_articular, offset + res);
			res += xde_types.xde_pair_Displacementd_Twistd.deserialize(buffer, ref m_published_state, offset + res);
			res += xde_types.xde_double.deserialize(buffer, ref m_published_trigger, offset + res);
			return res;
		}

		/// <summary>
		/// Flag exposed for callers; this class only stores it.
		/// </summary>
		public bool Published { get { return new_published; } set { new_published = value; } }

		/// <summary>
		/// Each read_ method assigns the value stored by the most recent update_state, or the
		/// default if no update has arrived yet.
		/// </summary>
		public void read_alarms(ref xde_types.vector_int value)
		{
			value = m_published_alarms;
		}

		public void read_automaton(ref int value)
		{
			value = m_published_automaton;
		}

		public void read_buttons(ref xde_types.vector_int value)
		{
			value = m_published_buttons;
		}

		public void read_force(ref xde.unity.math.Wrench value)
		{
			value = m_published_force;
		}

		public void read_power(ref int value)
		{
			value = m_published_power;
		}

		public void read_q_articular(ref xde_types.vector_double value)
		{
			value = m_published_q_articular;
		}

		public void read_state(ref xde_types.pair_Displacementd_Twistd value)
		{
			value = m_published_state;
		}

		public void read_trigger(ref double value)
		{
			value = m_published_trigger;
		}

		/// <summary>
		/// Sends a new observation frame only once the client reports components registered. It
		/// then sends only when forced, on the first call, or when the value differs from the last
		/// one sent. Calls made before registration are dropped without updating the stored value
		/// or clearing the first-write flag.
		/// </summary>
		public void write_observation_frame(xde.unity.math.Displacementd value, bool force = false)
		{
			if (!m_client.ComponentsRegistered) return;
			if (force || (value != previous_value_observation_frame) || observation_frame_first_write)
			{
				observation_frame_first_write = false;
				int size = xde_types.xde_displacementd.size(ref value);
				// The scratch buffer grows to the encoded size and never shrinks.
				if (clone_observation_frame.Length < size) clone_observation_frame = new byte[size];
				xde_types.xde_displacementd.serialize(clone_observation_frame, value, 0);
				// The value is encoded into the scratch buffer and decoded back into
				// previous_value_observation_frame. The stored comparison value therefore comes
				// from the encoded form, not from the caller's object.
				xde_types.xde_displacementd.deserialize(clone_observation_frame, ref previous_value_observation_frame, 0);
				m_client.XsmClient.send_subscribe(subscription_key_observation_frame, value);
			}
		}

		/// <summary>
		/// Uses the same registration gate and change detection as write_observation_frame, but
		/// compares with Equals.
		/// </summary>
		public void write_state(xde_types.pair_Displacementd_Twistd value, bool force = false)
		{
			if (!m_client.ComponentsRegistered) return;
			// Operator precedence groups this as (value non-null and (force or changed)) or first
			// write. The very first call enters the branch whatever force and value are; after
			// that, a null value is never sent.
			if ((value != null) && (force || (!value.Equals(previous_value_state))) || state_first_write)
			{
				state_first_write = false;
				int size = xde_types.xde_pair_Displacementd_Twistd.size(ref value);
				if (clone_state.Length < size) clone_state = new byte[size];
				xde_types.xde_pair_Displacementd_Twistd.serialize(clone_state, value, 0);
				xde_types.xde_pair_Displacementd_Twistd.deserialize(clone_state, ref previous_value_state, 0);
				m_client.XsmClient.send_subscribe(subscription_key_state, value);
			}
		}

		/// <summary>
		/// Clientside subscription call for get_controller_version.
		/// Performs a read/write subscription for this typed operation.
		/// </summary>
		/// <return> A containing the function result.</return>
		public async Task<String> call_get_controller_versionAsync()
		{
				// The client's start event is raised before the remote call and the end event
				// after it completes. If the awaited call throws, the exception propagates and the
				// end event is not raised.
				m_client.onOperationStarted.Invoke("get_controller_version");
			// The operation key selects the remote operation, and the type argument gives the
			// expected result type.
			String res = await m_client.XsmClient.call_operation<String>(op_key_get_controller_version);
				m_client.onOperationEnded.Invoke("get_controller_version");
			return res;
		}

		/// <summary>
		/// Clientside subscription call for get_device_info.
		/// Performs a read/write subscription for this typed operation.
		/// </summary>
		/// <return> A containing the function result.</return>
		public async Task<String> call_get_device_infoAsync()
		{
				m_client.onOperationStarted.Invoke("get_device_info");
			String res = await m_client.XsmClient.call_operation<String>(op_key_get_device_info);
				m_client.onOperationEnded.Invoke("get_device_info");
			return res;
		}

		/// <summary>
		/// Clientside subscription call for get_gains.
		/// Performs a read/write subscription for this typed operation.
		/// </summary>
		/// <return> A containing the function result.</return>
		public async Task<xde_types.vector_double> call_get_gainsAsync()
		{
				m_client.onOperationStarted.Invoke("get_gains");
			// The result is decoded as a vector of doubles, as the type argument requests.
			xde_types.vector_double res = await m_client.XsmClient.call_operation<xde_types.vector_double>(op_key_get_gains);
				m_client.onOperationEnded.Invoke("get_gains");
			return res;
		}

		/// <summary>
		/// Clientside subscription call for get_index.
		/// Performs a read/write subscription for this typed operation.
		/// </summary>
		/// <return> A containing the function result.</return>
		public async Task<int> call_get_indexAsync()
		{
				m_client.onOperationStarted.Invoke("get_index");
			int res = await m_client.XsmClient.call_operation<int>(op_key_get_index);
				m_client.onOperationEnded.Invoke("get_index");
			return res;
		}

		/// <summary>
		/// Clientside subscription call for get_tcp_offset.
		/// Performs a read/write subscription for this typed operation.
		/// </summary>
		/// <return> A containing the function result.</return>
		public async Task<xde.unity.math.Displacementd> call_get_tcp_offsetAsync()
		{
				m_client.onOperationStarted.Invoke("get_tcp_offset");
			xde.unity.math.Displacementd res = await m_client.XsmClient.call_operation<xde.unity.math.Displacementd>(op_key_get_tcp_offset);
				m_client.onOperationEnded.Invoke("get_tcp_offset");
			return res;
		}

		/// <summary>
		/// Clientside subscription call for get_version.
		/// Performs a read/write subscription for this typed operation.
		/// </summary>
		/// <return> A containing the function result.</return>
		public async Task<String> call_get_versionAsync()
		{
				m_client.onOperationStarted.Invoke("get_version");
			String res = await m_client.XsmClient.call_operation<String>(op_key_get_version);
				m_client.onOperationEnded.Invoke("get_version");
			return res;
		}

		/// <summary>
		/// Clientside subscription call for is_connected.
		/// Performs a read/write subscription for this typed operation.
		/// </summary>
		/// <return> A containing the function result.</return>
		public async Task<Boolean> call_is_connectedAsync()
		{
				m_client.onOperationStarted.Invoke("is_connected");
			Boolean res = await m_client.XsmClient.call_operation<Boolean>(op_key_is_connected);
				m_client.onOperationEnded.Invoke("is_connected");
			return res;
		}

		/// <summary>
		/// Clientside subscription call for set_gains.
		/// Performs a read/write subscription for this typed operation.
		/// </summary>
		/// <param name="arg_1">c</param>
		/// <param name="arg_2">c</param>
		/// <param name="arg_3">c</param>
		/// <param name="arg_4">c</param>
		/// <return> A containing the function result.</return>
		public async Task<bool> call_set_gainsAsync(double arg_1, double arg_2, double arg_3, double arg_4)
		{
				m_client.onOperationStarted.Invoke("set_gains");
			// The generic arguments list the result type first and then each argument type; the
			// four doubles are sent in parameter order.
			bool res = await m_client.XsmClient.call_operation<bool, double, double, double, double>(op_key_set_gains, arg_1, arg_2, arg_3, arg_4);
				m_client.onOperationEnded.Invoke("set_gains");
			return res;
		}

		/// <summary>
		/// Clientside subscription call for set_tcp_offset.
		/// Performs a read/write subscription for this typed operation.
		/// </summary>
		/// <param name="arg_1">c</param>
		/// <return> A containing the function result.</return>
		public async Task<bool> call_set_tcp_offsetAsync(xde.unity.math.Displacementd arg_1)
		{
				m_client.onOperationStarted.Invoke("set_tcp_offset");
			// The single displacement is sent as the operation's only argument, and a bool result
			// is expected.
			bool res = await m_client.XsmClient.call_operation<bool, xde.unity.math.Displacementd>(op_key_set_tcp_offset, arg_1);
				m_client.onOperationEnded.Invoke("set_tcp_offset");
			return res;
		}

		/// <summary>
		/// Clientside subscription call for start.
		/// Performs a read/write subscription for this typed operation.
		/// </summary>
		/// <return> A containing the function result.</return>
		public async Task<int> call_startAsync()
		{
				m_client.onOperationStarted.Invoke("start");
			// Returns the int result of the remote start operation unchanged.
			int res = await m_client.XsmClient.call_operation<int>(op_key_start);
				m_client.onOperationEnded.Invoke("start");
			return res;
		}

		/// <summary>
		/// Clientside subscription call for stop.
		/// Performs a read/write subscription for this typed operation.
		/// </summary>
		/// <return> A containing the function result.</return>
		public async Task<int> call_stopAsync()
		{
				m_client.onOperationStarted.Invoke("stop");
			// Returns the int result of the remote stop operation unchanged.
			int res = await m_client.XsmClient.call_operation<int>(op_key_stop);
				m_client.onOperationEnded.Invoke("stop");
			return res;
		}
	}
}
