/*
 * Mirrors a winch that acts on a wire, on the client side. It links one WireInteraction and one
 * hinge joint and carries two double parameters, a drum radius and a reference out length. It
 * follows the same flow as the other components: deserialize stores m_wire_id and m_joint_id,
 * setup_references resolves them through the client, and serialize and size write the resolved
 * objects back with -1 for null. It has no published state and no remote operations, so
 * update_state consumes nothing.
 */
namespace xde.client.eflexible
{
	public class WireInteractionWinch : IClientComponent
	{
		/// <summary>
		/// Resolved by setup_references; null until then, and written as -1 while null.
		/// </summary>
		public xde.client.eflexible.WireInteraction wire;
		public xde.client.core.HingeJoint joint;

		protected long m_id;
		protected XdeClient m_client;
		protected int m_client_id;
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
				return "eflexible/WireInteractionWinch";
			}
		}
		public virtual string getType()
		{
			return Type;
		}
		public void FillComponentData(xde_types.component_data data)
		{
			m_xsm_component_data = data;
		}
		#region Parameters
		/// <summary>
		/// Both parameters are written and read in this order, drum_radius first.
		/// </summary>
		public double p_drum_radius = xde_types.xde_double.default_value();
		public double p_reference_out_length = xde_types.xde_double.default_value();
		#endregion
		// References
		public long m_wire_id = -1;
		/// <summary>
		/// Ids from deserialize waiting for setup_references; -1 until then.
		/// </summary>
		public long m_joint_id = -1;

		// component_data
		protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();
 
		// Constructor
		public WireInteractionWinch(XdeClient client, long id)
		{
			// Only stores the owner and id; there are no operation keys to build, because this
			// type exposes no remote operations.
			m_client = client;
			m_id = id;
			wire = null;
			joint = null;
		}
		public virtual System.Collections.Generic.List<IClientComponent> getSubComponents()
		{
			return new System.Collections.Generic.List<IClientComponent>();
		}

		public virtual System.Collections.Generic.List<string> getSubComponentsEntities()
		{
			return new System.Collections.Generic.List<string>();
		}

		#region Published_Properties
		public bool Published
		{
			get { return new_published; }
			set { new_published = value; }
		}
		#endregion
		#region Published_storage
		private bool new_published = false;
		#endregion
		// Serialization & Deserialization
		public virtual int size()
		{
			// Mirrors serialize: a top-level map of five entries, references of two and parameters
			// of two. For a null wire the counted ref is -1, matching what serialize writes.
			int total_size = 0;

			total_size += xsm.serialization.msgpack.xsm_headers.headerSize3(5); // size of the map
			// serialize component_data
			string field_name = "component_data";
			total_size += xde_types.xde_string.size(ref field_name);
			total_size += xde_types.xde_component_data.size(ref m_xsm_component_data); 
			field_name = "parent";
			total_size += xde_types.xde_string.size(ref field_name);
			total_size += xsm.serialization.msgpack.xsm_headers.headerSize3(0); // number of parents
			field_name = "references";
			total_size += xde_types.xde_string.size(ref field_name);
			total_size += xsm.serialization.msgpack.xsm_headers.headerSize3(2); // size of the map
			field_name = "wire";
			total_size += xde_types.xde_string.size(ref field_name);
			var wire_ = (wire != null) ? wire.getId() : -1;
			total_size += xde_types.xde_ref.size(ref wire_);
			field_name = "joint";
			total_size += xde_types.xde_string.size(ref field_name);
			var joint_ = (joint != null) ? joint.getId() : -1;
			total_size += xde_types.xde_ref.size(ref joint_);
			field_name = "sub_components";
			total_size += xde_types.xde_string.size(ref field_name);
			total_size += xsm.serialization.msgpack.xsm_headers.headerSize3(0); // size of the map
			field_name = "parameters";
			total_size += xde_types.xde_string.size(ref field_name);
			total_size += xsm.serialization.msgpack.xsm_headers.headerSize3(2); // size of the map
			field_name = "drum_radius";
			total_size += xde_types.xde_string.size(ref field_name);
			total_size += xde_types.xde_double.size(ref p_drum_radius);
			field_name = "reference_out_length";
			total_size += xde_types.xde_string.size(ref field_name);
			total_size += xde_types.xde_double.size(ref p_reference_out_length);
			return total_size;
		}
		/// <summary>
		/// Returns the bytes written from offset, not the end position; dest needs size() bytes
		/// free there.
		/// </summary>
		public virtual int serialize(byte[] dest, int offset)
		{
			int used = offset;
			used += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, used);
			// serialize component_data
			used += xde_types.xde_string.serialize(dest, "component_data", used);
			used += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, used);
			used += xde_types.xde_string.serialize(dest, "parent", used);
			used += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, used); // sends an empty map, no parents in Unity
			used += xde_types.xde_string.serialize(dest, "references", used);
			used += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 2, used);
			used += xde_types.xde_string.serialize(dest, "wire", used);
			long wire_ = (wire != null) ? wire.getId() : -1;
			used += xde_types.xde_ref.serialize(dest, wire_, used);
			used += xde_types.xde_string.serialize(dest, "joint", used);
			long joint_ = (joint != null) ? joint.getId() : -1;
			used += xde_types.xde_ref.serialize(dest, joint_, used);
			used += xde_types.xde_string.serialize(dest, "sub_components", used);
			used += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, used); // No sub_components in Unity
			used += xde_types.xde_string.serialize(dest, "parameters", used);
			used += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 2, used);    // parameters structure = 2
			used += xde_types.xde_string.serialize(dest, "drum_radius", used);
			used += xde_types.xde_double.serialize(dest, p_drum_radius, used);
			used += xde_types.xde_string.serialize(dest, "reference_out_length", used);
			used += xde_types.xde_double.serialize(dest, p_reference_out_length, used);
			return used - offset;
		}
		/// <summary>
		/// Reads by position like the other components: keys are read but not compared and map
		/// lengths are dropped, so the order wire, joint, drum_radius, reference_out_length is
		/// required.
		/// </summary>
		public virtual int deserialize(byte[] src, int offset)
		{
			int used = offset;
			int dummy_size = 0;
			string key = "";
			used += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, used, ref dummy_size); // We don't deserialize the size of the response in C#
			// deserialize component_data
			used += xde_types.xde_string.deserialize(src, ref key, used);
			used += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, used);
			used += xde_types.xde_string.deserialize(src, ref key, used);
			used += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, used, ref dummy_size);
			used += xde_types.xde_string.deserialize(src, ref key, used);
			used += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, used, ref dummy_size); // references structure = 2
			string ref_key = "";
			used += xde_types.xde_string.deserialize(src, ref ref_key, used); // should be "wire"
			// Only the id is stored; wire keeps its previous object until setup_references runs.
			used += xde_types.xde_ref.deserialize(src, ref m_wire_id, used);
			used += xde_types.xde_string.deserialize(src, ref ref_key, used); // should be "joint"
			used += xde_types.xde_ref.deserialize(src, ref m_joint_id, used);
			used += xde_types.xde_string.deserialize(src, ref key, used);
			used += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, used, ref dummy_size);
			used += xde_types.xde_string.deserialize(src, ref key, used);
			used += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, used, ref dummy_size); // parameters structure = 2
			string ptr_name = "";
			used += xde_types.xde_string.deserialize(src, ref ptr_name, used);   // should be "drum_radius"
			used += xde_types.xde_double.deserialize(src, ref p_drum_radius, used);
			used += xde_types.xde_string.deserialize(src, ref ptr_name, used);   // should be "reference_out_length"
			used += xde_types.xde_double.deserialize(src, ref p_reference_out_length, used);

			return used - offset;
		}
		#region setup_references
		/// <summary>
		/// Casts directly, so a wrong type under either id throws InvalidCastException, while a
		/// null lookup result stays null.
		/// </summary>
		public virtual void setup_references()
		{
			wire = (WireInteraction)m_client.getComponent(m_wire_id);
			joint = (xde.client.core.HingeJoint)m_client.getComponent(m_joint_id);
		}
		#endregion
		#region update_state
		/// <summary>
		/// Returns 0 without reading buffer, because the component has no published values, so
		/// offset plus the result stays at offset.
		/// </summary>
		public virtual int update_state(byte[] buffer, int offset)
		{
			return 0;
		}
		#endregion

	} // class WireInteractionWinch
} // namespace xde.client.eflexible
