/*
 * Mirrors a remote dry-friction controller component on the client. It holds the controller's
 * parameters and a reference to a joint, encodes and decodes them as a keyed map, and forwards
 * velocity writes and operation calls through the client's messaging channel. deserialize fills
 * the parameters and the joint id, and setup_references then turns that id into the joint object
 * through the client's component lookup. Velocity writes go out under a per-instance subscription
 * key and are skipped when the value repeats. Each operation is an awaited remote call placed
 * between the client's started and ended events.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using xde.client;
using xde.client.utils;
using xde_types;
using xsm.serialization.msgpack;

namespace xde.client.core
{
	public class DryFrictionController : IClientComponent
	{
		
		// references
		public 	UnitJoint	target_joint;

		/// <summary>
		/// Identifier that the constructor puts into every subscription and operation key;
		/// DryFrictionMonitor also serializes it when it refers to this controller.
		/// </summary>
		protected long m_id;
		
		protected XdeClient m_client;
		protected int m_client_id;

		// subscription keys
		private string 	subscription_key_desired_velocity;
		
		// operation keys
		private string	op_key_disable;
		private string	op_key_enable;
		private string	op_key_enableAutoBrake;
		private string	op_key_getForce;
		private string	op_key_setFrictionLimit;
		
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
	        get
	        {
	            return "core/DryFrictionController";
	        }
	    }
	    public virtual string getType()
	    {
	        return Type;
	    }
	    /// <summary>
	    /// Replaces the whole component data value; size, serialize and deserialize all use this
	    /// same field.
	    /// </summary>
	    public void FillComponentData(xde_types.component_data data)
	    {
	        m_xsm_component_data = data;
	    }

		/// <summary>
		/// Parameters start at the library defaults and are replaced by deserialize; size and
		/// serialize write all seven, in this order, under the parameters map.
		/// </summary>
		public double p_control_friction_limit = xde_double.default_value();
		public bool p_enable_on_start = xde_bool.default_value();
		public double p_initial_desired_velocity = xde_double.default_value();
		public bool p_auto_brake_mode = xde_bool.default_value();
		public double p_auto_brake_friction_limit = xde_double.default_value();
		public bool p_use_specific_df_vel_tolerance = xde_bool.default_value();
		public double p_specific_df_vel_tolerance = xde_double.default_value();
		/// <summary>
		/// Joint id stored by deserialize and resolved by setup_references; it is -1 until set.
		/// serialize does not write this field: it takes the id from target_joint, so it writes -1
		/// until setup_references has run.
		/// </summary>
		public long m_target_joint_id = -1;
		protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();
	    public DryFrictionController(XdeClient client, long id)
	    {
	        m_client = client;
	        m_id = id;

	        target_joint = null;

	        // The keys are built once from m_id, so m_id must be assigned before this point; with
	        // id 7 the enable key becomes "xsm.core.DryFrictionController.7.operation.enable".
	        subscription_key_desired_velocity = "xsm.core.DryFrictionController." + m_id.ToString() + ".subscribe.desired_velocity";
			op_key_disable = "xsm.core.DryFrictionController." + getId() + ".operation.disable";
			op_key_enable = "xsm.core.DryFrictionController." + getId() + ".operation.enable";
			op_key_enableAutoBrake = "xsm.core.DryFrictionController." + getId() + ".operation.enableAutoBrake";
			op_key_getForce = "xsm.core.DryFrictionController." + getId() + ".operation.getForce";
			op_key_setFrictionLimit = "xsm.core.DryFrictionController." + getId() + ".operation.setFrictionLimit";
	    }
	    
	    /// <summary>
	    /// Returns a new empty list on each call, matching the empty sub_components map that
	    /// serialize writes.
	    /// </summary>
	    public virtual List<IClientComponent> getSubComponents()
	    {
	        return new List<IClientComponent>();
	    }
	    public virtual List<string> getSubComponentsEntities() {
	        return new List<string>();
	    }

	    /// <summary>
	    /// Computes the exact byte count that serialize writes by summing the same keys, headers
	    /// and values in the same order; the two must be changed together, or a buffer sized from
	    /// this will not fit.
	    /// </summary>
	    public virtual int size()
	    {
			var size = 0;
			
			// Five top-level entries: component_data, parent, references, sub_components and
			// parameters.
			size += xsm_headers.headerSize3(5);

			string _key = "component_data";
			size += xde_string.size(ref _key);
			size += xde_component_data.size(ref this.m_xsm_component_data);

			_key = "parent";
			size += xde_string.size(ref _key);
			size += xsm_headers.headerSize3(0);

			_key = "references";
			size += xde_string.size(ref _key);
			size += xsm_headers.headerSize3(1);

			_key = "target_joint";
			size += xde_string.size(ref _key);
			// Uses the resolved joint and counts -1 when it is null, so the result matches what
			// serialize writes.
			long _target_joint_id = this.target_joint == null ? -1 : this.target_joint.getId();
			size += xde_ref.size(ref _target_joint_id);

			_key = "sub_components";
			size += xde_string.size(ref _key);
			size += xsm_headers.headerSize3(0);

			_key = "parameters";
			size += xde_string.size(ref _key);
			// The parameters map holds seven entries, one for each p_ field below.
			size += xsm_headers.headerSize3(7);

			_key = "control_friction_limit";
			size += xde_string.size(ref _key);
			size += xde_double.size(ref this.p_control_friction_limit);

			_key = "enable_on_start";
			size += xde_string.size(ref _key);
			size += xde_bool.size(ref this.p_enable_on_start);

			_key = "initial_desired_velocity";
			size += xde_string.size(ref _key);
			size += xde_double.size(ref this.p_initial_desired_velocity);

			_key = "auto_brake_mode";
			size += xde_string.size(ref _key);
			size += xde_bool.size(ref this.p_auto_brake_mode);

			_key = "auto_brake_friction_limit";
			size += xde_string.size(ref _key);
			size += xde_double.size(ref this.p_auto_brake_friction_limit);

			_key = "use_specific_df_vel_tolerance";
			size += xde_string.size(ref _key);
			size += xde_bool.size(ref this.p_use_specific_df_vel_tolerance);

			_key = "specific_df_vel_tolerance";
			size += xde_string.size(ref _key);
			size += xde_double.size(ref this.p_specific_df_vel_tolerance);

	        return size;
		}
		/// <summary>
		/// Writes the component at offset and returns the number of bytes written. Each write
		/// starts where the previous one ended, so dest must hold at least size() bytes from
		/// offset.
		/// </summary>
		public virtual int serialize(byte[] dest, int offset)
	    {
			var size = offset;

			size += xsm_headers.serializeMapHeader(dest, 5, size);

			size += xde_string.serialize(dest, "component_data", size);
			size += xde_component_data.serialize(dest, this.m_xsm_component_data, size);

			size += xde_string.serialize(dest, "parent", size);
			size += xsm_headers.serializeMapHeader(dest, 0, size);

			size += xde_string.serialize(dest, "references", size);
			size += xsm_headers.serializeMapHeader(dest, 1, size);

			size += xde_string.serialize(dest, "target_joint", size);
			long _target_joint_id = this.target_joint == null ? -1 : this.target_joint.getId();
			size += xde_ref.serialize(dest, _target_joint_id, size);

			size += xde_string.serialize(dest, "sub_components", size);
			size += xsm_headers.serializeMapHeader(dest, 0, size);

			size += xde_string.serialize(dest, "parameters", size);
			size += xsm_headers.serializeMapHeader(dest, 7, size);

			size += xde_string.serialize(dest, "control_friction_limit", size);
			size += xde_double.serialize(dest, this.p_control_friction_limit, size);

			size += xde_string.serialize(dest, "enable_on_start", size);
			size += xde_bool.serialize(dest, this.p_enable_on_start, size);

			size += xde_string.serialize(dest, "initial_desired_velocity", size);
			size += xde_double.serialize(dest, this.p_initial_desired_velocity, size);

			size += xde_string.serialize(dest, "auto_brake_mode", size);
			size += xde_bool.serialize(dest, this.p_auto_brake_mode, size);

			size += xde_string.serialize(dest, "auto_brake_friction_limit", size);
			size += xde_double.serialize(dest, this.p_auto_brake_friction_limit, size);

			size += xde_string.serialize(dest, "use_specific_df_vel_tolerance", size);
			size += xde_bool.serialize(dest, this.p_use_specific_df_vel_tolerance, size);

			size += xde_string.serialize(dest, "specific_df_vel_tolerance", size);
			size += xde_double.serialize(dest, this.p_specific_df_vel_tolerance, size);

	        return size - offset;
		}
	    /// <summary>
	    /// Reads entries in the fixed order serialize writes them. Map counts and keys are read
	    /// only to move past them and are never compared, so input whose entries are reordered,
	    /// added or missing puts later values into the wrong fields. Returns the bytes consumed
	    /// from offset.
	    /// </summary>
	    public virtual int deserialize(byte[] src, int offset)
	    {
			var size = offset;
			int _header_size = 0;

			string _key = "";

			size += xsm_headers.deserializeMapHeader(src, size, ref _header_size);

			// component_data
			size += xde_string.deserialize(src, ref _key, size);
			size += xde_component_data.deserialize(src, ref this.m_xsm_component_data, size);

			// parent
			size += xde_string.deserialize(src, ref _key, size);
			size += xsm_headers.deserializeMapHeader(src, size, ref _header_size);

			// references
			size += xde_string.deserialize(src, ref _key, size);
			size += xsm_headers.deserializeMapHeader(src, size, ref _header_size);
			string _xsm_key = "";

			size += xde_string.deserialize(src, ref _xsm_key, size);
			// Stores only the id; target_joint keeps its current value until setup_references
			// runs.
			size += xde_ref.deserialize(src, ref this.m_target_joint_id, size);

			// sub_components
			size += xde_string.deserialize(src, ref _key, size);
			size += xsm_headers.deserializeMapHeader(src, size, ref _header_size);

			// parameters
			size += xde_string.deserialize(src, ref _key, size);
			size += xsm_headers.deserializeMapHeader(src, size, ref _header_size);
			string _curr_key = "";

			size += xde_string.deserialize(src, ref _curr_key, size);
			size += xde_double.deserialize(src, ref this.p_control_friction_limit, size);

			size += xde_string.deserialize(src, ref _curr_key, size);
			size += xde_bool.deserialize(src, ref this.p_enable_on_start, size);

			size += xde_string.deserialize(src, ref _curr_key, size);
			size += xde_double.deserialize(src, ref this.p_initial_desired_velocity, size);

			size += xde_string.deserialize(src, ref _curr_key, size);
			size += xde_bool.deserialize(src, ref this.p_auto_brake_mode, size);

			size += xde_string.deserialize(src, ref _curr_key, size);
			size += xde_double.deserialize(src, ref this.p_auto_brake_friction_limit, size);

			size += xde_string.deserialize(src, ref _curr_key, size);
			size += xde_bool.deserialize(src, ref this.p_use_specific_df_vel_tolerance, size);

			size += xde_string.deserialize(src, ref _curr_key, size);
			size += xde_double.deserialize(src, ref this.p_specific_df_vel_tolerance, size);


	        return size - offset;
	    }
	    /// <summary>
	    /// Call after deserialize has set m_target_joint_id; the explicit cast throws if the
	    /// component the client returns is not a UnitJoint.
	    /// </summary>
	    public virtual void setup_references()
	    {
			this.target_joint = (UnitJoint)m_client.getComponent(this.m_target_joint_id);
	    }

	    /// <summary>
	    /// Returns 0, so no bytes of the buffer are consumed for this component.
	    /// </summary>
	    public virtual int update_state(byte[] buffer, int offset)
	    {
			return 0;
	    }

		private bool new_published = false;
		public bool Published
		{
			get
			{
				return new_published;
			}
			set
			{
				new_published = value;
			}
		}
	    
	    // subscriber methods
	    
		public void write_desired_velocity(double value, bool force=false)
		{
			// Writes made before the client reports its components registered are dropped, and
			// they leave the stored previous value unchanged.
			if (!m_client.ComponentsRegistered)
			{
				return;
			}
			// Sends when forced, on the first write, or when the value differs from the last one
			// sent. Writing 1.5, 1.5 and then 2.0 sends 1.5 and 2.0. NaN always compares unequal,
			// so a NaN is sent every time.
			if (force || (value != previous_value_desired_velocity) || desired_velocity_first_write )
			{
				desired_velocity_first_write = false;
				var size = xde_double.size(ref value);
				// The scratch buffer starts at 255 bytes and grows only when one encoded double
				// needs more.
				if (clone_desired_velocity.Length < size)
				{
					clone_desired_velocity = new byte[size];
				}
				// The previous value is read back from the encoded bytes instead of being assigned
				// directly, so later comparisons use the value as the encoding represents it.
				xde_double.serialize(clone_desired_velocity, value, 0);
				xde_double.deserialize(clone_desired_velocity, ref previous_value_desired_velocity, 0); 
				m_client.XsmClient.send_subscribe(subscription_key_desired_velocity, value);
			}
		}

		/// <summary>
		/// Starts true so that the first accepted write always sends, even if it equals the default
		/// previous value.
		/// </summary>
		private bool desired_velocity_first_write = true;
		private double previous_value_desired_velocity = xde_double.default_value();
		private byte[] clone_desired_velocity = new byte[255];
	    // operation methods
		public async Task<bool> call_disableAsync()
		{
			// Each operation raises the started event with its name, awaits the remote call on its
			// key, raises the ended event, and then returns the remote result.
			m_client.onOperationStarted.Invoke("disable");
			var result = await m_client.XsmClient.call_operation<bool>(op_key_disable);
			m_client.onOperationEnded.Invoke("disable");
			return result;
		}
		
		public async Task<bool> call_enableAsync()
		{
			m_client.onOperationStarted.Invoke("enable");
			var result = await m_client.XsmClient.call_operation<bool>(op_key_enable);
			m_client.onOperationEnded.Invoke("enable");
			return result;
		}
		
		public async Task<bool> call_enableAutoBrakeAsync(bool arg_1, double arg_2)
		{
			m_client.onOperationStarted.Invoke("enableAutoBrake");
			// Both arguments are passed, in this order, as the operation's two parameters.
			var result = await m_client.XsmClient.call_operation<bool, bool, double>(op_key_enableAutoBrake, arg_1, arg_2);
			m_client.onOperationEnded.Invoke("enableAutoBrake");
			return result;
		}
		
		public async Task<double> call_getForceAsync()
		{
			m_client.onOperationStarted.Invoke("getForce");
			var result = await m_client.XsmClient.call_operation<double>(op_key_getForce);
			m_client.onOperationEnded.Invoke("getForce");
			return result;
		}
		
		public async Task<bool> call_setFrictionLimitAsync(double arg_1)
		{
			m_client.onOperationStarted.Invoke("setFrictionLimit");
			var result = await m_client.XsmClient.call_operation<bool, double>(op_key_setFrictionLimit, arg_1);
			m_client.onOperationEnded.Invoke("setFrictionLimit");
			return result;
		}
		

	}
}
