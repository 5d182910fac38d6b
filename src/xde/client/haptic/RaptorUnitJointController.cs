/*
 * Acts as the client-side proxy for a component that links a RaptorCartesian device with a core
 * UnitJointController. It implements IClientComponent itself and keeps its own id, client and
 * client id. Its encoding is a five-entry map: the parent entry is an empty map, the references
 * are the two linked components as ids, and the parameters are open_value and closed_value. Once
 * deserialize has stored the two ids, setup_references resolves them into objects. It publishes no
 * state, but it can push a trigger value to its subscription key and call one remote operation,
 * set_controller.
 */
using xde_types;
using xde.unity.math;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace xde.client.haptic
{
	/// <summary>
	/// RaptorUnitJointController
	/// </summary>
	public class RaptorUnitJointController : IClientComponent
	{
		/// <summary>
		/// Linked device and joint controller, serialized as their ids (-1 when null) and
		/// reassigned in setup_references.
		/// </summary>
		public RaptorCartesian virtuose;
		public xde.client.core.UnitJointController controller;
		protected long m_id;
		protected XdeClient m_client;
		/// <summary>
		/// The client id is only stored and returned through setClientId and getClientId.
		/// </summary>
		protected int m_client_id;
		string subscription_key_trigger;
		string op_key_set_controller;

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

		public static string Type { get { return "haptic/RaptorUnitJointController"; } }

		public virtual string getType()
		{
			return Type;
		}

		/// <summary>
		/// Fills this component data.
		/// </summary>
		/// <param name="data">A component_data whose values will populate this component_data.</param>
		public void FillComponentData(xde_types.component_data data)
		{
			// Replaces the component data encoded under "component_data".
			m_xsm_component_data = data;
		}

		/// <summary>
		/// Parameters encoded under "parameters" in this order.
		/// </summary>
		public double p_open_value = xde_types.xde_double.default_value();
		public double p_closed_value = xde_types.xde_double.default_value();
		/// <summary>
		/// Raw reference ids filled by deserialize, -1 until then; setup_references resolves them.
		/// </summary>
		public long m_virtuose_id = -1;
		public long m_controller_id = -1;
		protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();

		/// <summary>
		/// Change-detection state for write_trigger; the 255-byte scratch buffer grows when a value
		/// needs more room.
		/// </summary>
		bool trigger_first_write = true;
		double previous_value_trigger = xde_types.xde_double.default_value();
		byte[] clone_trigger = new byte[255];

		public RaptorUnitJointController(XdeClient client, long id)
		{
			m_client = client;
			m_id = id;
			virtuose = null;
			controller = null;
			// Keys follow the same pattern as RaptorCartesian's; id 3 gives
			// "xsm.haptic.RaptorUnitJointController.3.subscribe.trigger".
			subscription_key_trigger = "xsm.haptic.RaptorUnitJointController." + m_id.ToString() + ".subscribe.trigger";
			op_key_set_controller = "xsm.haptic.RaptorUnitJointController." + getId().ToString() + ".operation.set_controller";
		}

		public virtual System.Collections.Generic.List<IClientComponent> getSubComponents()
		{
			return new System.Collections.Generic.List<IClientComponent>();
		}

		public virtual System.Collections.Generic.List<string> getSubComponentsEntities()
		{
			return new System.Collections.Generic.List<string>();
		}

		/// <summary>
		/// Must match serialize byte for byte. The parent is counted as an empty map header because
		/// this class has no base state, and the references map holds two entries.
		/// </summary>
		public virtual int size()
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
			res += xde_types.xde_string.size(ref key_message) + xsm.serialization.msgpack.xsm_headers.headerSize3(0);
			// Field references
			key_message = "references";
			res += xde_types.xde_string.size(ref key_message) + xsm.serialization.msgpack.xsm_headers.headerSize3(2);
			key_message = "virtuose";
			res += xde_types.xde_string.size(ref key_message);
			long virtuose_id = (virtuose != null) ? virtuose.getId() : -1;
			res += xde_types.xde_ref.size(ref virtuose_id);
			key_message = "controller";
			res += xde_types.xde_string.size(ref key_message);
			long controller_id = (controller != null) ? controller.getId() : -1;
			res += xde_types.xde_ref.size(ref controller_id);
			// Field sub_components
			key_message = "sub_components";
			res += xde_types.xde_string.size(ref key_message) + xsm.serialization.msgpack.xsm_headers.headerSize3(0);
			// Field parameters
			key_message = "parameters";
			// 2 equals the two parameter pairs below.
			res += xde_types.xde_string.size(ref key_message) + xsm.serialization.msgpack.xsm_headers.headerSize3(2);
			key_message = "open_value";
			res += xde_types.xde_string.size(ref key_message) + xde_types.xde_double.size(ref p_open_value);
			key_message = "closed_value";
			res += xde_types.xde_string.size(ref key_message) + xde_types.xde_double.size(ref p_closed_value);
			/// Field attributes is not included (never used.)
			return res;
		}

		/// <summary>
		/// Returns the bytes written from offset, using the same running-position scheme as
		/// RaptorCartesian.serialize.
		/// </summary>
		public virtual int serialize(byte[] dest, int offset)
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
			// The parent value is an empty map.
			res += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, res);
			// Field references
			key_message = "references";
			res += xde_types.xde_string.serialize(dest, key_message, res);
			res += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 2, res);
			key_message = "virtuose";
			res += xde_types.xde_string.serialize(dest, key_message, res);
			long virtuose_id = (virtuose != null) ? virtuose.getId() : -1;
			res += xde_types.xde_ref.serialize(dest, virtuose_id, res);
			key_message = "controller";
			res += xde_types.xde_string.serialize(dest, key_message, res);
			long controller_id = (controller != null) ? controller.getId() : -1;
			res += xde_types.xde_ref.serialize(dest, controller_id, res);
			// Field sub_components
			key_message = "sub_components";
			res += xde_types.xde_string.serialize(dest, key_message, res);
			res += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, res);
			// Field parameters
			key_message = "parameters";
			res += xde_types.xde_string.serialize(dest, key_message, res);
			res += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 2, res);
			key_message = "open_value";
			res += xde_types.xde_string.serialize(dest, key_message, res);
			res += xde_types.xde_double.serialize(dest, p_open_value, res);
			key_message = "closed_value";
			res += xde_types.xde_string.serialize(dest, key_message, res);
			res += xde_types.xde_double.serialize(dest, p_closed_value, res);
			return res - offset;
		}

		/// <summary>
		/// Keys are read and discarded, so values are matched by position and must arrive in
		/// serialize's order. The two references are stored only as ids here.
		/// </summary>
		public virtual int deserialize(byte[] src, int offset)
		{
			int res = offset;
			string key_message = "";
			// Deserializing top map
			int top_map_count = 0;
			res += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, res, ref top_map_count);
			// Field component_data
			key_message = "";
			res += xde_types.xde_string.deserialize(src, ref key_message, res);
			res += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, res);
			// Field parent
			key_message = "";
			res += xde_types.xde_string.deserialize(src, ref key_message, res);
			// Only the parent's map header is read and nothing else is consumed for it, so an
			// empty parent map is expected.
			res += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, res, ref top_map_count);
			// Field references
			key_message = "";
			res += xde_types.xde_string.deserialize(src, ref key_message, res);
			res += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, res, ref top_map_count);
			key_message = "";
			res += xde_types.xde_string.deserialize(src, ref key_message, res);
			res += xde_types.xde_ref.deserialize(src, ref m_virtuose_id, res);
			key_message = "";
			res += xde_types.xde_string.deserialize(src, ref key_message, res);
			res += xde_types.xde_ref.deserialize(src, ref m_controller_id, res);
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
			res += xde_types.xde_double.deserialize(src, ref p_open_value, res);
			key_message = "";
			res += xde_types.xde_string.deserialize(src, ref key_message, res);
			res += xde_types.xde_double.deserialize(src, ref p_closed_value, res);
			/// Field attributes is not included (never used.)
			return res - offset;
		}

		/// <summary>
		/// Must run after the referenced components are registered with the client. Each cast
		/// throws if its id names a component of another type, and a null lookup result leaves the
		/// field null.
		/// </summary>
		public virtual void setup_references()
		{
			virtuose = (RaptorCartesian)m_client.getComponent(m_virtuose_id);
			controller = (xde.client.core.UnitJointController)m_client.getComponent(m_controller_id);
		}

		/// <summary>
		/// Consumes no bytes, because this component publishes no state.
		/// </summary>
		public virtual int update_state(byte[] buffer, int offset)
		{
			return 0;
		}

		bool new_published;
		public bool Published
		{
			get { return new_published; }
			set { new_published = value; }
		}

		/// <summary>
		/// Sends the trigger only after registration, and then only on the first call, when forced,
		/// or when the value differs from the last one sent. The sent value is round-tripped
		/// through the scratch buffer into previous_value_trigger.
		/// </summary>
		public void write_trigger(double value, bool force = false)
		{
			if (!m_client.ComponentsRegistered) return;
			// For doubles, != is a plain numeric comparison, so NaN always counts as changed and
			// is resent on every call.
			if (force || (value != previous_value_trigger) || trigger_first_write)
			{
				trigger_first_write = false;
				int size = xde_types.xde_double.size(ref value);
				if (clone_trigger.Length < size) clone_trigger = new byte[size];
				xde_types.xde_double.serialize(clone_trigger, value, 0);
				xde_types.xde_double.deserialize(clone_trigger, ref previous_value_trigger, 0);
				m_client.XsmClient.send_subscribe(subscription_key_trigger, value);
			}
		}

		/// <summary>
		/// Clientside subscription call for set_controller.
		/// Performs a read/write subscription for this typed operation.
		/// </summary>
		/// <param name="arg_1">c</param>
		/// <return> A containing the function result.</return>
		public async Task<bool> call_set_controllerAsync(long arg_1)
		{
				// Start and end events surround the remote call; an exception from the call skips
				// the end event.
				m_client.onOperationStarted.Invoke("set_controller");
			// The long argument is sent unchecked as the operation's only argument, and a bool
			// result is expected.
			bool res = await m_client.XsmClient.call_operation<bool, long>(op_key_set_controller, arg_1);
				m_client.onOperationEnded.Invoke("set_controller");
			return res;
		}
	}
}
