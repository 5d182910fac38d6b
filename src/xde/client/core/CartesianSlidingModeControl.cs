/*
 * Holds the client-side description of a component with an id and two rigid-body references. It
 * encodes and decodes that description as a msgpack map, sends desired relative position and
 * velocity values, and calls remote operations. The map layout is fixed as component_data, parent,
 * references, sub_components, parameters, and size(), serialize() and deserialize() must all walk
 * the same entries in the same order. deserialize stores only body ids, so setup_references must
 * run afterwards to turn them into RigidBody objects through the client. Writes and operation
 * calls go through the client's XsmClient, using keys built once in the constructor from the id.
 */
using System;
using xsm.serialization.msgpack;
using xde_types;
using System.Threading.Tasks;
using System.Collections.Generic;
using xde.unity.math;

using UnityEngine;

namespace xde.client.core
{
	public class CartesianSlidingModeControl : IClientComponent
	{
		/// <summary>
		/// Filled by setup_references from m_target_body_i_id; while it is null, size and serialize
		/// encode -1 in its place.
		/// </summary>
		public RigidBody target_body_i;
		public RigidBody target_body_j;


		/// <summary>
		/// Id of this component; every subscription and operation key is derived from it in the
		/// constructor.
		/// </summary>
		protected long m_id;

		public long getId()
		{
			return m_id;
		}

		protected XdeClient m_client;
		/// <summary>
		/// Separate from m_id; it changes only through setClientId and takes no part in encoding
		/// here.
		/// </summary>
		protected int m_client_id;

		public int getClientId()
		{
			return m_client_id;
		}

		public void setClientId(int id)
		{
			m_client_id = id;
		}

		public static string Type { get { return "core/CartesianSlidingModeControl"; } }

		public virtual string getType()
		{
			return Type;
		}

		/// <summary>
		/// Replaces the component_data entry that serialize writes first and size measures; a later
		/// deserialize overwrites it again.
		/// </summary>
		public void FillComponentData(component_data data)
		{
			m_xsm_component_data = data;
		}

		public string p_name = xde_string.default_value();
		public double p_br = xde_double.default_value();
		public double p_bt = xde_double.default_value();
		public double p_max_force = xde_double.default_value();
		public double p_max_torque = xde_double.default_value();
		public bool p_enabled_at_startup = xde_bool.default_value();
		/// <summary>
		/// Raw referenced ids as read by deserialize; -1 until then, the same value serialize
		/// writes for a null target.
		/// </summary>
		public long m_target_body_i_id = -1;
		public long m_target_body_j_id = -1;
		protected component_data m_xsm_component_data = xde_component_data.default_value();

		/// <summary>
		/// Keys are fixed per instance, so changing m_id after construction would leave them
		/// pointing at the old id.
		/// </summary>
		private string subscription_key_desired_relposition;
		private string subscription_key_desired_relvelocity;

		private string op_key_enable;
		private string op_key_enabled;
		private string op_key_set_gains;
		private string op_key_set_saturation;
		private string op_key_set_targetI;
		private string op_key_set_targetJ;

		public CartesianSlidingModeControl(XdeClient client, long id)
		{
			m_client = client;
			m_id = id;
			target_body_i = null;
			target_body_j = null;

			// Keys follow prefix.id.kind.name; for id 42 the enable key is
			// "xsm.core.CartesianSlidingModeControl.42.operation.enable". m_id and getId() give
			// the same value here.
			subscription_key_desired_relposition = "xsm.core.CartesianSlidingModeControl." + m_id.ToString() + ".subscribe.desired_relposition";
			subscription_key_desired_relvelocity = "xsm.core.CartesianSlidingModeControl." + m_id.ToString() + ".subscribe.desired_relvelocity";
			op_key_enable = "xsm.core.CartesianSlidingModeControl." + getId().ToString() + ".operation.enable";
			op_key_enabled = "xsm.core.CartesianSlidingModeControl." + getId().ToString() + ".operation.enabled";
			op_key_set_gains = "xsm.core.CartesianSlidingModeControl." + getId().ToString() + ".operation.set_gains";
			op_key_set_saturation = "xsm.core.CartesianSlidingModeControl." + getId().ToString() + ".operation.set_saturation";
			op_key_set_targetI = "xsm.core.CartesianSlidingModeControl." + getId().ToString() + ".operation.set_targetI";
			op_key_set_targetJ = "xsm.core.CartesianSlidingModeControl." + getId().ToString() + ".operation.set_targetJ";
		}

		/// <summary>
		/// A fresh empty list on every call, matching the empty sub_components map that serialize
		/// writes.
		/// </summary>
		public virtual List<IClientComponent> getSubComponents()
		{
			return new List<IClientComponent>();
		}

		public virtual List<string> getSubComponentsEntities()
		{
			return new List<string>();
		}


		/// <summary>
		/// Counts the bytes serialize will write: each key string plus its value, with map headers
		/// for 5 top-level entries, 2 references and 6 parameters. Any entry added, removed or
		/// reordered in serialize must change here too, or the computed size no longer matches the
		/// bytes written.
		/// </summary>
		public virtual int size()
		{
			int s = 0;
			s += xsm_headers.headerSize3(5);
			{
				string n = "component_data";
				s += xde_string.size(ref n);
				s += xde_component_data.size(ref m_xsm_component_data);

				// parent is encoded as a map with no entries.
				n = "parent";
				s += xde_string.size(ref n);
				s += xsm_headers.headerSize3(0);
			}
			{
				string n = "references";
				s += xde_string.size(ref n);
				s += xsm_headers.headerSize3(2);
			}
			{
				string n = "target_body_i";
				s += xde_string.size(ref n);
				// A missing target is measured as id -1, exactly as serialize writes it.
				long h = (target_body_i != null ? target_body_i.getId() : -1);
				s += xde_ref.size(ref h);
			}
			{
				string n = "target_body_j";
				s += xde_string.size(ref n);
				long h = (target_body_j != null ? target_body_j.getId() : -1);
				s += xde_ref.size(ref h);
			}
			{
				string n = "sub_components";
				s += xde_string.size(ref n);
				s += xsm_headers.headerSize3(0);
			}
			{
				string n = "parameters";
				s += xde_string.size(ref n);
				s += xsm_headers.headerSize3(6);
			}
			{
				string n = "name";
				s += xde_string.size(ref n);
				s += xde_string.size(ref p_name);
			}
			{
				string n = "br";
				s += xde_string.size(ref n);
				s += xde_double.size(ref p_br);
			}
			{
				string n = "bt";
				s += xde_string.size(ref n);
				s += xde_double.size(ref p_bt);
			}
			{
				string n = "max_force";
				s += xde_string.size(ref n);
				s += xde_double.size(ref p_max_force);
			}
			{
				string n = "max_torque";
				s += xde_string.size(ref n);
				s += xde_double.size(ref p_max_torque);
			}
			{
				string n = "enabled_at_startup";
				s += xde_string.size(ref n);
				s += xde_bool.size(ref p_enabled_at_startup);
			}
			return s;
		}

		/// <summary>
		/// Writes the map starting at offset and returns the number of bytes written, not the end
		/// position; dest needs room for size() bytes from offset.
		/// </summary>
		public virtual int serialize(Byte[] dest, int offset)
		{
			int cursor = offset;
			// Five entries follow: component_data, parent, references, sub_components and
			// parameters.
			cursor += xsm_headers.serializeMapHeader(dest, 5, cursor);
			{
				string n = "component_data";
				cursor += xde_string.serialize(dest, n, cursor);
				cursor += xde_component_data.serialize(dest, m_xsm_component_data, cursor);

				n = "parent";
				cursor += xde_string.serialize(dest, n, cursor);
				cursor += xsm_headers.serializeMapHeader(dest, 0, cursor);
			}
			{
				string n = "references";
				cursor += xde_string.serialize(dest, n, cursor);
				cursor += xsm_headers.serializeMapHeader(dest, 2, cursor);

				n = "target_body_i";
				cursor += xde_string.serialize(dest, n, cursor);
				// Targets are written by id only; a null target becomes -1.
				long h = (target_body_i != null ? target_body_i.getId() : -1);
				cursor += xde_ref.serialize(dest, h, cursor);

				n = "target_body_j";
				cursor += xde_string.serialize(dest, n, cursor);
				h = (target_body_j != null ? target_body_j.getId() : -1);
				cursor += xde_ref.serialize(dest, h, cursor);
			}
			{
				string n = "sub_components";
				cursor += xde_string.serialize(dest, n, cursor);
				cursor += xsm_headers.serializeMapHeader(dest, 0, cursor);
			}
			{
				string n = "parameters";
				cursor += xde_string.serialize(dest, n, cursor);
				// This count must equal the six name/value pairs written below.
				cursor += xsm_headers.serializeMapHeader(dest, 6, cursor);

				n = "name";
				cursor += xde_string.serialize(dest, n, cursor);
				cursor += xde_string.serialize(dest, p_name, cursor);

				n = "br";
				cursor += xde_string.serialize(dest, n, cursor);
				cursor += xde_double.serialize(dest, p_br, cursor);

				n = "bt";
				cursor += xde_string.serialize(dest, n, cursor);
				cursor += xde_double.serialize(dest, p_bt, cursor);

				n = "max_force";
				cursor += xde_string.serialize(dest, n, cursor);
				cursor += xde_double.serialize(dest, p_max_force, cursor);

				n = "max_torque";
				cursor += xde_string.serialize(dest, n, cursor);
				cursor += xde_double.serialize(dest, p_max_torque, cursor);

				n = "enabled_at_startup";
				cursor += xde_string.serialize(dest, n, cursor);
				cursor += xde_bool.serialize(dest, p_enabled_at_startup, cursor);
			}
			return cursor - offset;
		}

		/// <summary>
		/// Reads back the layout serialize writes, purely by position. Key strings land in key or
		/// tkey and are never checked, and each map_size read does not drive a loop. Input with
		/// other keys, a different order or a different entry count is therefore misread. Returns
		/// the number of bytes consumed.
		/// </summary>
		public virtual int deserialize(Byte[] src, int offset)
		{
			int cursor = offset;
			int map_size = 0;
			string key = "";
			cursor += xsm_headers.deserializeMapHeader(src, cursor, ref map_size);
			{
				cursor += xde_string.deserialize(src, ref key, cursor);
				cursor += xde_component_data.deserialize(src, ref m_xsm_component_data, cursor);

				cursor += xde_string.deserialize(src, ref key, cursor);
				cursor += xsm_headers.deserializeMapHeader(src, cursor, ref map_size);
			}
			{
				cursor += xde_string.deserialize(src, ref key, cursor);
				cursor += xsm_headers.deserializeMapHeader(src, cursor, ref map_size);

				string tkey = "";
				cursor += xde_string.deserialize(src, ref tkey, cursor);
				// Only ids are stored here; target_body_i and target_body_j keep their old objects
				// until setup_references runs.
				cursor += xde_ref.deserialize(src, ref m_target_body_i_id, cursor);

				cursor += xde_string.deserialize(src, ref tkey, cursor);
				cursor += xde_ref.deserialize(src, ref m_target_body_j_id, cursor);
			}
			{
				cursor += xde_string.deserialize(src, ref key, cursor);
				cursor += xsm_headers.deserializeMapHeader(src, cursor, ref map_size);
			}
			{
				cursor += xde_string.deserialize(src, ref key, cursor);
				cursor += xsm_headers.deserializeMapHeader(src, cursor, ref map_size);

				string tkey = "";
				cursor += xde_string.deserialize(src, ref tkey, cursor);
				cursor += xde_string.deserialize(src, ref p_name, cursor);

				cursor += xde_string.deserialize(src, ref tkey, cursor);
				cursor += xde_double.deserialize(src, ref p_br, cursor);

				cursor += xde_string.deserialize(src, ref tkey, cursor);
				cursor += xde_double.deserialize(src, ref p_bt, cursor);

				cursor += xde_string.deserialize(src, ref tkey, cursor);
				cursor += xde_double.deserialize(src, ref p_max_force, cursor);

				cursor += xde_string.deserialize(src, ref tkey, cursor);
				cursor += xde_double.deserialize(src, ref p_max_torque, cursor);

				cursor += xde_string.deserialize(src, ref tkey, cursor);
				cursor += xde_bool.deserialize(src, ref p_enabled_at_startup, cursor);
			}
			return cursor - offset;
		}

		/// <summary>
		/// Must run after deserialize has filled the ids. The explicit cast throws
		/// InvalidCastException if getComponent returns a component that is not a RigidBody, while
		/// a null result stays null.
		/// </summary>
		public virtual void setup_references()
		{
			target_body_i = (RigidBody)m_client.getComponent(m_target_body_i_id);
			target_body_j = (RigidBody)m_client.getComponent(m_target_body_j_id);
		}

		/// <summary>
		/// Reads nothing from the buffer and reports zero bytes consumed.
		/// </summary>
		public virtual int update_state(Byte[] buffer, int offset)
		{
			return 0;
		}

		public bool Published
		{
			get { return new_published; }
			set { new_published = value; }
		}

		private bool new_published;

		//xde_displacementd: desired_relposition

		private bool desired_relposition_first_write = true;
		/// <summary>
		/// Last value sent, used to skip repeated writes. Together with the first-write flag above,
		/// it makes the first registered write go out even if it equals this default.
		/// </summary>
		private Displacementd previous_value_desired_relposition = xde_displacementd.default_value();

		/// <summary>
		/// Scratch buffer for the encode and decode round trip; it starts at 255 bytes and only
		/// ever grows.
		/// </summary>
		private byte[] clone_desired_relposition = new byte[255];

		/// <summary>
		/// Does nothing, and leaves the first-write flag set, until the client reports components
		/// registered. After that it sends when forced, on the first write, or when value differs
		/// from the last sent one by the type's != operator.
		/// </summary>
		public void write_desired_relposition(Displacementd value, bool force = false)
		{
			if (!m_client.ComponentsRegistered)
				return;
			if (force || value != previous_value_desired_relposition || desired_relposition_first_write)
			{
				desired_relposition_first_write = false;
				int alloc_size = xde_displacementd.size(ref value);
				if (clone_desired_relposition.Length < alloc_size)
					clone_desired_relposition = new byte[alloc_size];
				// The baseline is rebuilt from the encoded bytes rather than kept as the caller's
				// value, so later comparisons see what the codec reproduces.
				xde_displacementd.serialize(clone_desired_relposition, value, 0);
				xde_displacementd.deserialize(clone_desired_relposition, ref previous_value_desired_relposition, 0);

				m_client.XsmClient.send_subscribe(subscription_key_desired_relposition, value);
			}
		}
		//xde_twistd: desired_relvelocity

		private bool desired_relvelocity_first_write = true;
		private Twist previous_value_desired_relvelocity = xde_twistd.default_value();

		private byte[] clone_desired_relvelocity = new byte[255];

		/// <summary>
		/// Same rules as write_desired_relposition, with its own flag, baseline and buffer for the
		/// twist value.
		/// </summary>
		public void write_desired_relvelocity(Twist value, bool force = false)
		{
			if (!m_client.ComponentsRegistered)
				return;
			if (force || value != previous_value_desired_relvelocity || desired_relvelocity_first_write)
			{
				desired_relvelocity_first_write = false;
				int alloc_size = xde_twistd.size(ref value);
				if (clone_desired_relvelocity.Length < alloc_size)
					clone_desired_relvelocity = new byte[alloc_size];
				xde_twistd.serialize(clone_desired_relvelocity, value, 0);
				xde_twistd.deserialize(clone_desired_relvelocity, ref previous_value_desired_relvelocity, 0);

				m_client.XsmClient.send_subscribe(subscription_key_desired_relvelocity, value);
			}
		}

		//bool: enable
		public async Task<bool> call_enableAsync(bool arg_1)
		{
			// Raises onOperationStarted, awaits the remote operation, then raises onOperationEnded
			// with the same name. If the awaited call throws, the exception propagates and
			// onOperationEnded is not raised.
			m_client.onOperationStarted.Invoke("enable");
			var retval = await m_client.XsmClient.call_operation<bool, bool>(op_key_enable, arg_1);
			m_client.onOperationEnded.Invoke("enable");
			return retval;
		}

		//bool: enabled
		public async Task<bool> call_enabledAsync()
		{
			m_client.onOperationStarted.Invoke("enabled");
			var retval = await m_client.XsmClient.call_operation<bool>(op_key_enabled);
			m_client.onOperationEnded.Invoke("enabled");
			return retval;
		}

		//bool: set_gains
		public async Task<bool> call_set_gainsAsync(double arg_1, double arg_2)
		{
			m_client.onOperationStarted.Invoke("set_gains");
			// The two doubles are sent positionally as the operation's two arguments.
			var retval = await m_client.XsmClient.call_operation<bool, double, double>(op_key_set_gains, arg_1, arg_2);
			m_client.onOperationEnded.Invoke("set_gains");
			return retval;
		}

		//bool: set_saturation
		public async Task<bool> call_set_saturationAsync(double arg_1, double arg_2)
		{
			m_client.onOperationStarted.Invoke("set_saturation");
			var retval = await m_client.XsmClient.call_operation<bool, double, double>(op_key_set_saturation, arg_1, arg_2);
			m_client.onOperationEnded.Invoke("set_saturation");
			return retval;
		}

		//bool: set_targetI
		public async Task<bool> call_set_targetIAsync(long arg_1)
		{
			m_client.onOperationStarted.Invoke("set_targetI");
			// Sends a single long argument; target_body_i and m_target_body_i_id are not changed
			// by this call.
			var retval = await m_client.XsmClient.call_operation<bool, long>(op_key_set_targetI, arg_1);
			m_client.onOperationEnded.Invoke("set_targetI");
			return retval;
		}

		//bool: set_targetJ
		public async Task<bool> call_set_targetJAsync(long arg_1)
		{
			m_client.onOperationStarted.Invoke("set_targetJ");
			// Same pattern as set_targetI, with its own key; the local target_body_j reference is
			// left as it is.
			var retval = await m_client.XsmClient.call_operation<bool, long>(op_key_set_targetJ, arg_1);
			m_client.onOperationEnded.Invoke("set_targetJ");
			return retval;
		}

	}
}
