/*
 * Represents one haptic device component on the client side. It holds seventeen configuration
 * parameters and a reference to another instance, and converts them to and from msgpack bytes
 * through size, serialize and deserialize, which must walk the same keys in the same order. After
 * deserialize, setup_references turns the stored master id into an object. The server pushes
 * device state through update_state into cached fields that the read_ methods return.
 * write_observation_frame and write_state push values out only when they change, and remote
 * operations are awaited through the client's XsmClient using per-instance keys built in the
 * constructor.
 */
using System.Threading.Tasks;
using xsm;
using System.Collections.Generic;
using xsm.serialization.msgpack;
using xde.unity.math;
using xde_types;
using xde.client.core;
using PosD = xde.unity.math.Displacementd;
using xde_types.haptic;

namespace xde.client.haptic {

/// <summary>
/// Every remote name this class uses embeds the instance id, so instances with different ids get
/// distinct subscription and operation keys.
/// </summary>
public class VirtuoseCartesian : StateProvider {

	/// <summary>
	/// The new modifier hides the base class's static Type, and getType returns this string, so a
	/// call through a base reference still yields the haptic type name.
	/// </summary>
	public static new string Type { get { return "haptic/VirtuoseCartesian"; } }
	public override string getType() { return Type; }

	/// <summary>
	/// Stores the given object as is; size and serialize write it as the first entry of the
	/// top-level map, so it should be set before either of them runs.
	/// </summary>
	public void FillComponentData(component_data data){m_xsm_component_data = data;}

	// parameters 

	public string p_name = xde_string.default_value();
	/// <summary>
	/// The parameters are written and read in declaration order under their key names. Adding one
	/// means changing the count of 17 and the matching lines in size, serialize and deserialize
	/// together.
	/// </summary>
	public string p_address = xde_string.default_value();
	public PosD p_baseframe = xde_displacementd.default_value();
	public double p_timestep = xde_double.default_value();
	public double p_kt = xde_double.default_value();
	public double p_kr = xde_double.default_value();
	public double p_bt = xde_double.default_value();
	public double p_br = xde_double.default_value();
	public bool p_wait_for_feedback = xde_bool.default_value();
	public double p_force_factor = xde_double.default_value();
	public double p_speed_factor = xde_double.default_value();
	public button_mode p_button_mode = xde_button_mode.default_value();
	public bool p_speed_control_translation_active = xde_bool.default_value();
	public bool p_speed_control_rotation_active = xde_bool.default_value();
	public double p_speed_control_radius = xde_double.default_value();
	public double p_speed_control_angle = xde_double.default_value();
	public double p_speed_control_factor = xde_double.default_value();

	// references 
	public long m_master_id = -1;
	/// <summary>
	/// Resolved from m_master_id by setup_references. While it is null, size and serialize write
	/// -1, so a freshly deserialized instance writes -1 until setup_references has run.
	/// </summary>
	public VirtuoseCartesian master;

	// internal variables for communication with server
	private string subscription_key_observation_frame;
	/// <summary>
	/// These keys are filled once in the constructor and name this instance's subscription channels
	/// and remote operations.
	/// </summary>
	private string subscription_key_state;
	private string op_key_force_shift_button;
	private string op_key_get_controller_version;
	private string op_key_get_device_info;
	private string op_key_get_gains;
	private string op_key_get_index;
	private string op_key_get_indexing_mode;
	private string op_key_get_nb_axes;
	private string op_key_get_version;
	private string op_key_is_connected;
	private string op_key_set_force_factor;
	private string op_key_set_gains;
	private string op_key_set_indexing_mode;
	private string op_key_set_speed_control;
	private string op_key_set_speed_factor;
	// internal variables for communication with server available publications

	private vector_int m_published_alarms = xde_vector_int.default_value();
	/// <summary>
	/// Latest device state decoded by update_state; each field is overwritten on every call, and
	/// the read_ methods hand these fields out.
	/// </summary>
	private vector_int m_published_buttons = xde_vector_int.default_value();
	private Wrench m_published_force = xde_wrenchd.default_value();
	private PosD m_published_physical_position = xde_displacementd.default_value();
	private int m_published_power = xde_int.default_value();
	private vector_double m_published_q_adc = xde_vector_double.default_value();
	private vector_double m_published_q_additional = xde_vector_double.default_value();
	private vector_double m_published_q_analogic = xde_vector_double.default_value();
	private vector_double m_published_q_articular = xde_vector_double.default_value();
	private PosD m_published_sphere_position = xde_displacementd.default_value();
	private pair_Displacementd_Twistd m_published_state = xde_pair_Displacementd_Twistd.default_value();
	private bool new_published = false;

	/// <summary>
	/// master starts null. Keys follow
	/// "xsm.haptic.VirtuoseCartesian.&lt;id&gt;.subscribe.&lt;name&gt;" or
	/// ".operation.&lt;name&gt;"; for example, id 7 gives
	/// "xsm.haptic.VirtuoseCartesian.7.operation.get_gains".
	/// </summary>
	public VirtuoseCartesian(XdeClient client, long id) : base(client, id) {
		master = null;
		// Subscription keys are built from the m_id field, while the operation keys below use
		// getId().
		subscription_key_observation_frame = "xsm.haptic.VirtuoseCartesian."+m_id+".subscribe.observation_frame";
		subscription_key_state = "xsm.haptic.VirtuoseCartesian."+m_id+".subscribe.state";
		op_key_force_shift_button = "xsm.haptic.VirtuoseCartesian."+getId()+".operation.force_shift_button";
		op_key_get_controller_version = "xsm.haptic.VirtuoseCartesian."+getId()+".operation.get_controller_version";
		op_key_get_device_info = "xsm.haptic.VirtuoseCartesian."+getId()+".operation.get_device_info";
		op_key_get_gains = "xsm.haptic.VirtuoseCartesian."+getId()+".operation.get_gains";
		op_key_get_index = "xsm.haptic.VirtuoseCartesian."+getId()+".operation.get_index";
		op_key_get_indexing_mode = "xsm.haptic.VirtuoseCartesian."+getId()+".operation.get_indexing_mode";
		op_key_get_nb_axes = "xsm.haptic.VirtuoseCartesian."+getId()+".operation.get_nb_axes";
		op_key_get_version = "xsm.haptic.VirtuoseCartesian."+getId()+".operation.get_version";
		op_key_is_connected = "xsm.haptic.VirtuoseCartesian."+getId()+".operation.is_connected";
		op_key_set_force_factor = "xsm.haptic.VirtuoseCartesian."+getId()+".operation.set_force_factor";
		op_key_set_gains = "xsm.haptic.VirtuoseCartesian."+getId()+".operation.set_gains";
		op_key_set_indexing_mode = "xsm.haptic.VirtuoseCartesian."+getId()+".operation.set_indexing_mode";
		op_key_set_speed_control = "xsm.haptic.VirtuoseCartesian."+getId()+".operation.set_speed_control";
		op_key_set_speed_factor = "xsm.haptic.VirtuoseCartesian."+getId()+".operation.set_speed_factor";
	}

	/// <summary>
	/// Returns an empty list, which matches the empty sub_components map (header count 0) that
	/// serialize writes.
	/// </summary>
	public override List<IClientComponent> getSubComponents() {
		return new List<IClientComponent>();
	}

	public override List<string> getSubComponentsEntities() {
		return new List<string>();
	}

	/// <summary>
	/// Must add up exactly the bytes serialize writes, entry by entry, so callers can size the
	/// destination buffer; any change to one method has to be mirrored in the other.
	/// </summary>
	public override int size() {
		// The top-level map has five entries: component_data, parent, references, sub_components
		// and parameters.
		int size = xsm_headers.headerSize3(5);
		string key = "component_data";
		size += xde_string.size(ref key) + xde_component_data.size(ref m_xsm_component_data);
		key = "parent";
		// The parent entry's value is the base class's own encoding, nested inside this map.
		size += xde_string.size(ref key) + base.size();
		key = "references";
		// references is a one-entry map that holds only master.
		size += xde_string.size(ref key) + xsm_headers.headerSize3(1);
		string reference_key = "master";
		size += xde_string.size(ref reference_key);
		// Uses the same null-to-minus-one rule as serialize, so both methods compute the reference
		// length from the same value.
		long master_ref = (master != null ? master.getId() : -1);
		size += xde_ref.size(ref master_ref);
		key = "sub_components";
		size += xde_string.size(ref key) + xsm_headers.headerSize3(0);
		key = "parameters";
		// 17 matches the number of key/value pairs counted below.
		size += xde_string.size(ref key) + xsm_headers.headerSize3(17);
		string param_key = "name";
		size += xde_string.size(ref param_key) + xde_string.size(ref p_name);
		param_key = "address";
		size += xde_string.size(ref param_key) + xde_string.size(ref p_address);
		param_key = "baseframe";
		size += xde_string.size(ref param_key) + xde_displacementd.size(ref p_baseframe);
		param_key = "timestep";
		size += xde_string.size(ref param_key) + xde_double.size(ref p_timestep);
		param_key = "kt";
		size += xde_string.size(ref param_key) + xde_double.size(ref p_kt);
		param_key = "kr";
		size += xde_string.size(ref param_key) + xde_double.size(ref p_kr);
		param_key = "bt";
		size += xde_string.size(ref param_key) + xde_double.size(ref p_bt);
		param_key = "br";
		size += xde_string.size(ref param_key) + xde_double.size(ref p_br);
		param_key = "wait_for_feedback";
		size += xde_string.size(ref param_key) + xde_bool.size(ref p_wait_for_feedback);
		param_key = "force_factor";
		size += xde_string.size(ref param_key) + xde_double.size(ref p_force_factor);
		param_key = "speed_factor";
		size += xde_string.size(ref param_key) + xde_double.size(ref p_speed_factor);
		param_key = "button_mode";
		size += xde_string.size(ref param_key) + xde_button_mode.size(ref p_button_mode);
		param_key = "speed_control_translation_active";
		size += xde_string.size(ref param_key) + xde_bool.size(ref p_speed_control_translation_active);
		param_key = "speed_control_rotation_active";
		size += xde_string.size(ref param_key) + xde_bool.size(ref p_speed_control_rotation_active);
		param_key = "speed_control_radius";
		size += xde_string.size(ref param_key) + xde_double.size(ref p_speed_control_radius);
		param_key = "speed_control_angle";
		size += xde_string.size(ref param_key) + xde_double.size(ref p_speed_control_angle);
		param_key = "speed_control_factor";
		size += xde_string.size(ref param_key) + xde_double.size(ref p_speed_control_factor);
		return size;
	}
	/// <summary>
	/// Writes into dest starting at offset, advancing acc by each writer's returned length. dest
	/// needs room for size() bytes past offset.
	/// </summary>
	public override int serialize(byte[] dest, int offset) {
		int acc = offset;
		acc += xsm_headers.serializeMapHeader(dest, 5, acc);
		acc += xde_string.serialize(dest, "component_data", acc);
		acc += xde_component_data.serialize(dest, m_xsm_component_data, acc);
		acc += xde_string.serialize(dest, "parent", acc);
		// The base class writes its data after the "parent" key and returns its length like the
		// other writers.
		acc += base.serialize(dest, acc);
		acc += xde_string.serialize(dest, "references", acc);
		acc += xsm_headers.serializeMapHeader(dest, 1, acc);
		acc += xde_string.serialize(dest, "master", acc);
		// The id written is taken from the master object, not from m_master_id.
		long master_ref = (master != null ? master.getId() : -1);
		acc += xde_ref.serialize(dest, master_ref, acc);
		acc += xde_string.serialize(dest, "sub_components", acc);
		// Empty map, so the sub_components entry carries no children.
		acc += xsm_headers.serializeMapHeader(dest, 0, acc);
		acc += xde_string.serialize(dest, "parameters", acc);
		acc += xsm_headers.serializeMapHeader(dest, 17, acc);
		acc += xde_string.serialize(dest, "name", acc);
		acc += xde_string.serialize(dest, p_name, acc);
		acc += xde_string.serialize(dest, "address", acc);
		acc += xde_string.serialize(dest, p_address, acc);
		acc += xde_string.serialize(dest, "baseframe", acc);
		acc += xde_displacementd.serialize(dest, p_baseframe, acc);
		acc += xde_string.serialize(dest, "timestep", acc);
		acc += xde_double.serialize(dest, p_timestep, acc);
		acc += xde_string.serialize(dest, "kt", acc);
		acc += xde_double.serialize(dest, p_kt, acc);
		acc += xde_string.serialize(dest, "kr", acc);
		acc += xde_double.serialize(dest, p_kr, acc);
		acc += xde_string.serialize(dest, "bt", acc);
		acc += xde_double.serialize(dest, p_bt, acc);
		acc += xde_string.serialize(dest, "br", acc);
		acc += xde_double.serialize(dest, p_br, acc);
		acc += xde_string.serialize(dest, "wait_for_feedback", acc);
		acc += xde_bool.serialize(dest, p_wait_for_feedback, acc);
		acc += xde_string.serialize(dest, "force_factor", acc);
		acc += xde_double.serialize(dest, p_force_factor, acc);
		acc += xde_string.serialize(dest, "speed_factor", acc);
		acc += xde_double.serialize(dest, p_speed_factor, acc);
		acc += xde_string.serialize(dest, "button_mode", acc);
		acc += xde_button_mode.serialize(dest, p_button_mode, acc);
		acc += xde_string.serialize(dest, "speed_control_translation_active", acc);
		acc += xde_bool.serialize(dest, p_speed_control_translation_active, acc);
		acc += xde_string.serialize(dest, "speed_control_rotation_active", acc);
		acc += xde_bool.serialize(dest, p_speed_control_rotation_active, acc);
		acc += xde_string.serialize(dest, "speed_control_radius", acc);
		acc += xde_double.serialize(dest, p_speed_control_radius, acc);
		acc += xde_string.serialize(dest, "speed_control_angle", acc);
		acc += xde_double.serialize(dest, p_speed_control_angle, acc);
		acc += xde_string.serialize(dest, "speed_control_factor", acc);
		acc += xde_double.serialize(dest, p_speed_control_factor, acc);
		// Returns the number of bytes written, not the end position; for example, offset 10 with
		// acc ending at 250 returns 240.
		return acc - offset;
	}
	/// <summary>
	/// Reads back the layout that serialize writes. Key strings are read into throwaway locals and
	/// never compared, so correctness depends entirely on the fixed entry order, not on key names.
	/// Returns the bytes consumed from offset.
	/// </summary>
	public override int deserialize(byte[] src, int offset) {
		int acc = offset;
		int map_size = 0;
		string key = "";
		// map_size is overwritten by each header read and never checked against an expected count.
		acc += xsm_headers.deserializeMapHeader(src, acc, ref map_size);
		acc += xde_string.deserialize(src, ref key, acc);
		acc += xde_component_data.deserialize(src, ref m_xsm_component_data, acc);
		acc += xde_string.deserialize(src, ref key, acc);
		acc += base.deserialize(src, acc);
		acc += xde_string.deserialize(src, ref key, acc);
		acc += xsm_headers.deserializeMapHeader(src, acc, ref map_size);
		string reference_key = "";
		acc += xde_string.deserialize(src, ref reference_key, acc);
		// Only the id is stored here; the master object is linked later by setup_references.
		acc += xde_ref.deserialize(src, ref m_master_id, acc);
		acc += xde_string.deserialize(src, ref key, acc);
		acc += xsm_headers.deserializeMapHeader(src, acc, ref map_size);
		acc += xde_string.deserialize(src, ref key, acc);
		acc += xsm_headers.deserializeMapHeader(src, acc, ref map_size);
		string param_key = "";
		// From here on, each parameter is a key string followed by its value, in the same order
		// serialize uses.
		acc += xde_string.deserialize(src, ref param_key, acc);
		acc += xde_string.deserialize(src, ref p_name, acc);
		acc += xde_string.deserialize(src, ref param_key, acc);
		acc += xde_string.deserialize(src, ref p_address, acc);
		acc += xde_string.deserialize(src, ref param_key, acc);
		acc += xde_displacementd.deserialize(src, ref p_baseframe, acc);
		acc += xde_string.deserialize(src, ref param_key, acc);
		acc += xde_double.deserialize(src, ref p_timestep, acc);
		acc += xde_string.deserialize(src, ref param_key, acc);
		acc += xde_double.deserialize(src, ref p_kt, acc);
		acc += xde_string.deserialize(src, ref param_key, acc);
		acc += xde_double.deserialize(src, ref p_kr, acc);
		acc += xde_string.deserialize(src, ref param_key, acc);
		acc += xde_double.deserialize(src, ref p_bt, acc);
		acc += xde_string.deserialize(src, ref param_key, acc);
		acc += xde_double.deserialize(src, ref p_br, acc);
		acc += xde_string.deserialize(src, ref param_key, acc);
		acc += xde_bool.deserialize(src, ref p_wait_for_feedback, acc);
		acc += xde_string.deserialize(src, ref param_key, acc);
		acc += xde_double.deserialize(src, ref p_force_factor, acc);
		acc += xde_string.deserialize(src, ref param_key, acc);
		acc += xde_double.deserialize(src, ref p_speed_factor, acc);
		acc += xde_string.deserialize(src, ref param_key, acc);
		acc += xde_button_mode.deserialize(src, ref p_button_mode, acc);
		acc += xde_string.deserialize(src, ref param_key, acc);
		acc += xde_bool.deserialize(src, ref p_speed_control_translation_active, acc);
		acc += xde_string.deserialize(src, ref param_key, acc);
		acc += xde_bool.deserialize(src, ref p_speed_control_rotation_active, acc);
		acc += xde_string.deserialize(src, ref param_key, acc);
		acc += xde_double.deserialize(src, ref p_speed_control_radius, acc);
		acc += xde_string.deserialize(src, ref param_key, acc);
		acc += xde_double.deserialize(src, ref p_speed_control_angle, acc);
		acc += xde_string.deserialize(src, ref param_key, acc);
		acc += xde_double.deserialize(src, ref p_speed_control_factor, acc);
		// Reading stops after speed_control_factor; nothing beyond it is consumed.
		return acc - offset;
	}
	/// <summary>
	/// Runs the base class's linking first, then looks up the master component by the id that
	/// deserialize read. The cast throws InvalidCastException if the lookup returns a component of
	/// another type, while a null result leaves master null.
	/// </summary>
	public override void setup_references() {
		base.setup_references();
		master = (VirtuoseCartesian)m_client.getComponent(m_master_id);
	}
	/// <summary>
	/// Decodes one state message: an array header followed by eleven values in fixed order, each
	/// stored in its m_published_ field. acc counts from zero and every read goes to offset+acc, so
	/// the return value is bytes consumed, not an end position.
	/// </summary>
	public override int update_state(byte[] buffer, int offset) {
		int acc = 0;
		int array_size = 0;
		// array_size is read but not checked, so the order below must match the sender's element
		// order exactly.
		acc += xsm_headers.deserializeArrayHeader(buffer, offset+acc, ref array_size);
		acc += xde_vector_int.deserialize(buffer, ref m_published_alarms, offset+acc);
		acc += xde_vector_int.deserialize(buffer, ref m_published_buttons, offset+acc);
		acc += xde_wrenchd.deserialize(buffer, ref m_published_force, offset+acc);
		acc += xde_displacementd.deserialize(buffer, ref m_published_physical_position, offset+acc);
		acc += xde_int.deserialize(buffer, ref m_published_power, offset+acc);
		acc += xde_vector_double.deserialize(buffer, ref m_published_q_adc, offset+acc);
		acc += xde_vector_double.deserialize(buffer, ref m_published_q_additional, offset+acc);
		acc += xde_vector_double.deserialize(buffer, ref m_published_q_analogic, offset+acc);
		acc += xde_vector_double.deserialize(buffer, ref m_published_q_articular, offset+acc);
		acc += xde_displacementd.deserialize(buffer, ref m_published_sphere_position, offset+acc);
		acc += xde_pair_Displacementd_Twistd.deserialize(buffer, ref m_published_state, offset+acc);
		return acc;
	}
	/// <summary>
	/// update_state does not change this flag; it is only set or cleared through this property.
	/// </summary>
	public bool Published { get { return new_published; } set { new_published = value; }}
	/// <summary>
	/// Each read_ method assigns the cached field to value. It returns what the last update_state
	/// stored, or the default value before any update.
	/// </summary>
	public void read_alarms(ref vector_int value) { value = m_published_alarms; }
	public void read_buttons(ref vector_int value) { value = m_published_buttons; }
	public void read_force(ref Wrench value) { value = m_published_force; }
	public void read_physical_position(ref PosD value) { value = m_published_physical_position; }
	public void read_power(ref int value) { value = m_published_power; }
	public void read_q_adc(ref vector_double value) { value = m_published_q_adc; }
	public void read_q_additional(ref vector_double value) { value = m_published_q_additional; }
	public void read_q_analogic(ref vector_double value) { value = m_published_q_analogic; }
	public void read_q_articular(ref vector_double value) { value = m_published_q_articular; }
	public void read_sphere_position(ref PosD value) { value = m_published_sphere_position; }
	public void read_state(ref pair_Displacementd_Twistd value) { value = m_published_state; }

	/// <summary>
	/// Change tracking for the two outgoing subscriptions: a first-write flag, the last value sent,
	/// and a scratch byte buffer used to copy that value.
	/// </summary>
	private bool observation_frame_first_write = true;
	private PosD previous_value_observation_frame = xde_displacementd.default_value();
	/// <summary>
	/// Starts at 255 bytes and is replaced by an exact-size array when a value needs more; it never
	/// shrinks.
	/// </summary>
	private byte[] clone_observation_frame = new byte[255];
	private bool state_first_write = true;
	private pair_Displacementd_Twistd previous_value_state = xde_pair_Displacementd_Twistd.default_value();
	private byte[] clone_state = new byte[255];

	/// <summary>
	/// Sends the observation frame on this instance's subscription key, skipping unchanged values
	/// unless force is true.
	/// </summary>
	public void write_observation_frame(PosD value, bool force = false) {
		// Nothing is sent or recorded until the client reports that components are registered, so
		// the first-write flag stays set until then.
		if (m_client.ComponentsRegistered == false)
			return;
		// Sends when forced, when the value differs from the last one sent, or on the very first
		// write, even if that value equals the default.
		if (force || (value != previous_value_observation_frame) || observation_frame_first_write) {
			observation_frame_first_write = false;
			// The size is computed first so the scratch buffer can grow before serialization.
			int size = xde_displacementd.size(ref value);
			//serialize the value to clone
			if (clone_observation_frame.Length < size)
				clone_observation_frame = new byte[size];
			// Because of this byte round trip, previous_value_observation_frame is rebuilt by
			// deserialize and is never assigned the caller's argument itself.
			xde_displacementd.serialize(clone_observation_frame, value, 0);
			//deserialize the value from clone
			xde_displacementd.deserialize(clone_observation_frame, ref previous_value_observation_frame, 0);
			//serialize the value from clone in the subscribe writing buffer
			m_client.XsmClient.send_subscribe<PosD>(subscription_key_observation_frame, value);
		}
	}

	/// <summary>
	/// Uses the same change-tracking scheme as write_observation_frame, applied to the
	/// pose-and-twist state pair.
	/// </summary>
	public void write_state(pair_Displacementd_Twistd value, bool force = false) {
		if (m_client.ComponentsRegistered == false)
			return;
		// After the first write, a null value is skipped even when force is set. A non-null value
		// goes out if forced or different from the last one sent; for example, a repeated equal
		// value with force false sends nothing.
		if (((value != null) && ((force) || (value != previous_value_state))) || state_first_write) {
			state_first_write = false;
			int size = xde_pair_Displacementd_Twistd.size(ref value);
			//serialize the value to clone
			if (clone_state.Length < size)
				clone_state = new byte[size];
			// clone_state is separate from the observation frame's buffer, so the two writers keep
			// independent baselines.
			xde_pair_Displacementd_Twistd.serialize(clone_state, value, 0);
			//deserialize the value from clone
			xde_pair_Displacementd_Twistd.deserialize(clone_state, ref previous_value_state, 0);
			//serialize the value from clone in the subscribe writing buffer
			m_client.XsmClient.send_subscribe<pair_Displacementd_Twistd>(subscription_key_state, value);
		}
	}

	/// <summary>
	/// Each call_ method wraps one awaited remote call in onOperationStarted and onOperationEnded,
	/// using the operation's name, and returns the server's result unchanged. If the awaited call
	/// throws, the exception propagates and onOperationEnded is not reached for that name.
	/// </summary>
	public async Task<int> call_force_shift_buttonAsync (bool arg_1) {
		m_client.onOperationStarted("force_shift_button");
		// The generic arguments list the result type first, then the argument types, in call
		// order.
		int res = await m_client.XsmClient.call_operation<int, bool>(op_key_force_shift_button, arg_1);
		m_client.onOperationEnded("force_shift_button");
		return res;
	}
	/// <summary>
	/// Operations without arguments pass only their key.
	/// </summary>
	public async Task<string> call_get_controller_versionAsync () {
		m_client.onOperationStarted("get_controller_version");
		string res = await m_client.XsmClient.call_operation<string>(op_key_get_controller_version);
		m_client.onOperationEnded("get_controller_version");
		return res;
	}
	public async Task<string> call_get_device_infoAsync () {
		m_client.onOperationStarted("get_device_info");
		string res = await m_client.XsmClient.call_operation<string>(op_key_get_device_info);
		m_client.onOperationEnded("get_device_info");
		return res;
	}
	public async Task<vector_double> call_get_gainsAsync () {
		m_client.onOperationStarted("get_gains");
		vector_double res = await m_client.XsmClient.call_operation<vector_double>(op_key_get_gains);
		m_client.onOperationEnded("get_gains");
		return res;
	}
	public async Task<int> call_get_indexAsync () {
		m_client.onOperationStarted("get_index");
		int res = await m_client.XsmClient.call_operation<int>(op_key_get_index);
		m_client.onOperationEnded("get_index");
		return res;
	}
	public async Task<int> call_get_indexing_modeAsync () {
		m_client.onOperationStarted("get_indexing_mode");
		int res = await m_client.XsmClient.call_operation<int>(op_key_get_indexing_mode);
		m_client.onOperationEnded("get_indexing_mode");
		return res;
	}
	public async Task<int> call_get_nb_axesAsync () {
		m_client.onOperationStarted("get_nb_axes");
		int res = await m_client.XsmClient.call_operation<int>(op_key_get_nb_axes);
		m_client.onOperationEnded("get_nb_axes");
		return res;
	}
	public async Task<string> call_get_versionAsync () {
		m_client.onOperationStarted("get_version");
		string res = await m_client.XsmClient.call_operation<string>(op_key_get_version);
		m_client.onOperationEnded("get_version");
		return res;
	}
	public async Task<bool> call_is_connectedAsync () {
		m_client.onOperationStarted("is_connected");
		bool res = await m_client.XsmClient.call_operation<bool>(op_key_is_connected);
		m_client.onOperationEnded("is_connected");
		return res;
	}
	/// <summary>
	/// Only sends the value; p_force_factor is left unchanged.
	/// </summary>
	public async Task<bool> call_set_force_factorAsync (double arg_1) {
		m_client.onOperationStarted("set_force_factor");
		bool res = await m_client.XsmClient.call_operation<bool, double>(op_key_set_force_factor, arg_1);
		m_client.onOperationEnded("set_force_factor");
		return res;
	}
	/// <summary>
	/// The four doubles are sent positionally, in argument order.
	/// </summary>
	public async Task<bool> call_set_gainsAsync (double arg_1, double arg_2, double arg_3, double arg_4) {
		m_client.onOperationStarted("set_gains");
		bool res = await m_client.XsmClient.call_operation<bool, double, double, double, double>(op_key_set_gains, arg_1, arg_2, arg_3, arg_4);
		m_client.onOperationEnded("set_gains");
		return res;
	}
	public async Task<int> call_set_indexing_modeAsync (int arg_1) {
		m_client.onOperationStarted("set_indexing_mode");
		int res = await m_client.XsmClient.call_operation<int, int>(op_key_set_indexing_mode, arg_1);
		m_client.onOperationEnded("set_indexing_mode");
		return res;
	}
	/// <summary>
	/// The argument types (bool, bool, double, double, double) follow the order of
	/// p_speed_control_translation_active through p_speed_control_factor. This method neither reads
	/// nor updates those fields.
	/// </summary>
	public async Task<int> call_set_speed_controlAsync (bool arg_1, bool arg_2, double arg_3, double arg_4, double arg_5) {
		m_client.onOperationStarted("set_speed_control");
		int res = await m_client.XsmClient.call_operation<int, bool, bool, double, double, double>(op_key_set_speed_control, arg_1, arg_2, arg_3, arg_4, arg_5);
		m_client.onOperationEnded("set_speed_control");
		return res;
	}
	/// <summary>
	/// Like set_force_factor, it returns the server's bool and leaves p_speed_factor unchanged.
	/// </summary>
	public async Task<bool> call_set_speed_factorAsync (double arg_1) {
		m_client.onOperationStarted("set_speed_factor");
		bool res = await m_client.XsmClient.call_operation<bool, double>(op_key_set_speed_factor, arg_1);
		m_client.onOperationEnded("set_speed_factor");
		return res;
	}
}
}
