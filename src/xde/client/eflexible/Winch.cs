/*
 * Mirrors a winch component on the client side, holding links to a beam, a drum body and a hinge
 * joint plus five parameters, which it writes and reads as a msgpack map, and it forwards three
 * remote queries. The expected sequence is deserialize to fill the m_*_id fields, then
 * setup_references to turn those ids into objects through the owning client. serialize reads the
 * objects, not the ids, so it reflects whatever setup_references or the caller last assigned. size
 * must walk exactly the same entries as serialize so a buffer can be sized before writing.
 * update_state refreshes the single published value between full loads.
 */
namespace xde.client.eflexible
{
	public class Winch : IClientComponent
	{
		/// <summary>
		/// Resolved objects stay null until setup_references runs, and a null one is written as
		/// reference -1 by both size and serialize.
		/// </summary>
		public xde.client.core.Beam beam;
		public xde.client.core.RigidBody drum;
		public xde.client.core.HingeJoint hinge;

		/// <summary>
		/// The operation keys are built from this value in the constructor and are not rebuilt if
		/// it changes later.
		/// </summary>
		protected long m_id;
		/// <summary>
		/// The owner is used both to resolve reference ids in setup_references and to reach the
		/// remote operation channel and its start and end events.
		/// </summary>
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
				return "eflexible/Winch";
			}
		}
		public virtual string getType()
		{
			return Type;
		}
		/// <summary>
		/// Replaces the stored component_data wholesale; it is the first entry written by serialize
		/// and counted by size.
		/// </summary>
		public void FillComponentData(xde_types.component_data data)
		{
			m_xsm_component_data = data;
		}
		#region Parameters
		public string p_name = xde_types.xde_string.default_value();
		public double p_welding_angle = xde_types.xde_double.default_value();
		public double p_unwelding_angle = xde_types.xde_double.default_value();
		public int p_start_weld_node = xde_types.xde_int.default_value();
		public xde.unity.math.Vector3d p_custom_zero_dir = xde_types.xde_vector3d.default_value();
		#endregion
		// References
		public long m_beam_id = -1;
		/// <summary>
		/// These raw reference ids are filled by deserialize and consumed by setup_references; -1
		/// is both their initial value and the id written for a missing object.
		/// </summary>
		public long m_drum_id = -1;
		public long m_hinge_id = -1;

		// component_data
		protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();
		#region Operation_keys
		/// <summary>
		/// Operation keys are built once in the constructor from the component id.
		/// </summary>
		string op_key_get_coiled_length;
		string op_key_get_last_welded_node;
		string op_key_get_zero_angle_vector;
		#endregion
		#region Publisher_storage
		/// <summary>
		/// Holds the last value received by update_state; read_weld_index copies it out.
		/// </summary>
		private int m_published_weld_index = xde_types.xde_int.default_value();
		#endregion
 
		// Constructor
		public Winch(XdeClient client, long id)
		{
			m_client = client;
			m_id = id;
			beam = null;
			drum = null;
			hinge = null;
			// With id 7 this gives "xsm.eflexible.Winch.7.operation.get_coiled_length"; the other
			// two keys differ only in their last segment.
			op_key_get_coiled_length = "xsm.eflexible.Winch." + getId().ToString() + ".operation.get_coiled_length";
			op_key_get_last_welded_node = "xsm.eflexible.Winch." + getId().ToString() + ".operation.get_last_welded_node";
			op_key_get_zero_angle_vector = "xsm.eflexible.Winch." + getId().ToString() + ".operation.get_zero_angle_vector";
		}
		/// <summary>
		/// Returns a new empty list on every call, which matches the empty sub_components map that
		/// serialize writes.
		/// </summary>
		public virtual System.Collections.Generic.List<IClientComponent> getSubComponents()
		{
			return new System.Collections.Generic.List<IClientComponent>();
		}

		public virtual System.Collections.Generic.List<string> getSubComponentsEntities()
		{
			return new System.Collections.Generic.List<string>();
		}

		#region Published_Properties
		/// <summary>
		/// A plain flag over new_published; nothing in this class reads or sets it.
		/// </summary>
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
			// Counts the bytes serialize will produce, entry by entry in the same order: each key
			// string plus its value. The top-level map has five entries (component_data, parent,
			// references, sub_components, parameters), references has three and parameters has
			// five. Any entry added to serialize must be added here too, or a buffer sized from
			// this result will be too short.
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
			total_size += xsm.serialization.msgpack.xsm_headers.headerSize3(3); // size of the map
			field_name = "beam";
			total_size += xde_types.xde_string.size(ref field_name);
			// Uses the same -1 substitution as serialize, so the size counted for a missing
			// reference matches the bytes actually written.
			var beam_ = (beam != null) ? beam.getId() : -1;
			total_size += xde_types.xde_ref.size(ref beam_);
			field_name = "drum";
			total_size += xde_types.xde_string.size(ref field_name);
			var drum_ = (drum != null) ? drum.getId() : -1;
			total_size += xde_types.xde_ref.size(ref drum_);
			field_name = "hinge";
			total_size += xde_types.xde_string.size(ref field_name);
			var hinge_ = (hinge != null) ? hinge.getId() : -1;
			total_size += xde_types.xde_ref.size(ref hinge_);
			field_name = "sub_components";
			total_size += xde_types.xde_string.size(ref field_name);
			total_size += xsm.serialization.msgpack.xsm_headers.headerSize3(0); // size of the map
			field_name = "parameters";
			total_size += xde_types.xde_string.size(ref field_name);
			total_size += xsm.serialization.msgpack.xsm_headers.headerSize3(5); // size of the map
			field_name = "name";
			total_size += xde_types.xde_string.size(ref field_name);
			total_size += xde_types.xde_string.size(ref p_name);
			field_name = "welding_angle";
			total_size += xde_types.xde_string.size(ref field_name);
			total_size += xde_types.xde_double.size(ref p_welding_angle);
			field_name = "unwelding_angle";
			total_size += xde_types.xde_string.size(ref field_name);
			total_size += xde_types.xde_double.size(ref p_unwelding_angle);
			field_name = "start_weld_node";
			total_size += xde_types.xde_string.size(ref field_name);
			total_size += xde_types.xde_int.size(ref p_start_weld_node);
			field_name = "custom_zero_dir";
			total_size += xde_types.xde_string.size(ref field_name);
			total_size += xde_types.xde_vector3d.size(ref p_custom_zero_dir);
			return total_size;
		}
		/// <summary>
		/// Writes into dest starting at offset and returns the number of bytes written, not the new
		/// position: used begins at offset, so subtracting offset at the end gives the length. dest
		/// must have at least size() bytes free from offset.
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
			// Three reference entries follow (beam, drum, hinge), each a key string followed by an
			// id.
			used += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 3, used);
			used += xde_types.xde_string.serialize(dest, "beam", used);
			long beam_ = (beam != null) ? beam.getId() : -1;
			used += xde_types.xde_ref.serialize(dest, beam_, used);
			used += xde_types.xde_string.serialize(dest, "drum", used);
			long drum_ = (drum != null) ? drum.getId() : -1;
			used += xde_types.xde_ref.serialize(dest, drum_, used);
			used += xde_types.xde_string.serialize(dest, "hinge", used);
			long hinge_ = (hinge != null) ? hinge.getId() : -1;
			used += xde_types.xde_ref.serialize(dest, hinge_, used);
			used += xde_types.xde_string.serialize(dest, "sub_components", used);
			used += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, used); // No sub_components in Unity
			used += xde_types.xde_string.serialize(dest, "parameters", used);
			used += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, used);    // parameters structure = 5
			used += xde_types.xde_string.serialize(dest, "name", used);
			used += xde_types.xde_string.serialize(dest, p_name, used);
			used += xde_types.xde_string.serialize(dest, "welding_angle", used);
			used += xde_types.xde_double.serialize(dest, p_welding_angle, used);
			used += xde_types.xde_string.serialize(dest, "unwelding_angle", used);
			used += xde_types.xde_double.serialize(dest, p_unwelding_angle, used);
			used += xde_types.xde_string.serialize(dest, "start_weld_node", used);
			used += xde_types.xde_int.serialize(dest, p_start_weld_node, used);
			used += xde_types.xde_string.serialize(dest, "custom_zero_dir", used);
			used += xde_types.xde_vector3d.serialize(dest, p_custom_zero_dir, used);
			return used - offset;
		}
		/// <summary>
		/// Reads the layout serialize writes, strictly by position. Every key string is read into a
		/// scratch variable and never compared, and map lengths land in dummy_size and are ignored.
		/// A producer that orders keys differently or omits one would therefore shift every later
		/// value. Returns the number of bytes consumed.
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
			used += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, used, ref dummy_size); // references structure = 3
			string ref_key = "";
			used += xde_types.xde_string.deserialize(src, ref ref_key, used); // should be "beam"
			// Only the ids are stored here; the beam, drum and hinge fields keep their old objects
			// until setup_references is called.
			used += xde_types.xde_ref.deserialize(src, ref m_beam_id, used);
			used += xde_types.xde_string.deserialize(src, ref ref_key, used); // should be "drum"
			used += xde_types.xde_ref.deserialize(src, ref m_drum_id, used);
			used += xde_types.xde_string.deserialize(src, ref ref_key, used); // should be "hinge"
			used += xde_types.xde_ref.deserialize(src, ref m_hinge_id, used);
			used += xde_types.xde_string.deserialize(src, ref key, used);
			used += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, used, ref dummy_size);
			used += xde_types.xde_string.deserialize(src, ref key, used);
			used += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, used, ref dummy_size); // parameters structure = 5
			string ptr_name = "";
			used += xde_types.xde_string.deserialize(src, ref ptr_name, used);   // should be "name"
			// Parameter values overwrite the public p_* fields in place.
			used += xde_types.xde_string.deserialize(src, ref p_name, used);
			used += xde_types.xde_string.deserialize(src, ref ptr_name, used);   // should be "welding_angle"
			used += xde_types.xde_double.deserialize(src, ref p_welding_angle, used);
			used += xde_types.xde_string.deserialize(src, ref ptr_name, used);   // should be "unwelding_angle"
			used += xde_types.xde_double.deserialize(src, ref p_unwelding_angle, used);
			used += xde_types.xde_string.deserialize(src, ref ptr_name, used);   // should be "start_weld_node"
			used += xde_types.xde_int.deserialize(src, ref p_start_weld_node, used);
			used += xde_types.xde_string.deserialize(src, ref ptr_name, used);   // should be "custom_zero_dir"
			used += xde_types.xde_vector3d.deserialize(src, ref p_custom_zero_dir, used);

			return used - offset;
		}
		#region setup_references
		/// <summary>
		/// Needs deserialize, or a direct assignment of the m_*_id fields, first. Each cast is a
		/// direct cast, so a component of another type under that id raises InvalidCastException,
		/// while a null result from getComponent passes through as null.
		/// </summary>
		public virtual void setup_references()
		{
			beam = (xde.client.core.Beam)m_client.getComponent(m_beam_id);
			drum = (xde.client.core.RigidBody)m_client.getComponent(m_drum_id);
			hinge = (xde.client.core.HingeJoint)m_client.getComponent(m_hinge_id);
		}
		#endregion
		#region update_state
		/// <summary>
		/// Reads one state record at offset: an array header, whose length goes to size and is not
		/// checked, then the published weld index as an int. Unlike deserialize, it counts from
		/// zero and returns a length rather than a position, which is why each read uses offset +
		/// used.
		/// </summary>
		public virtual int update_state(byte[] buffer, int offset)
		{
			int used = 0;
				int size = 0;
				used += xsm.serialization.msgpack.xsm_headers.deserializeArrayHeader(buffer, offset + used, ref size);
				//Publishers
			    used += xde_types.xde_int.deserialize(buffer, ref m_published_weld_index, offset + used);
			    
			    return used;
		}
		#endregion
		#region Publishers
		/// <summary>
		/// Copies the value last stored by update_state; before any update, it holds the xde_int
		/// default.
		/// </summary>
		public void read_weld_index(ref int value) { value = m_published_weld_index; }
		#endregion
		#region Operation_methods
		/// <summary>
		/// Raises onOperationStarted, awaits the remote call addressed by this component's key,
		/// then raises onOperationEnded and returns the result. The two events carry the bare
		/// operation name, not the full key.
		/// </summary>
		public async System.Threading.Tasks.Task<double> call_get_coiled_lengthAsync()
		{
			m_client.onOperationStarted.Invoke("get_coiled_length");
			var res = await m_client.XsmClient.call_operation<double>(op_key_get_coiled_length);
			m_client.onOperationEnded.Invoke("get_coiled_length");
			return res;
		}
		public async System.Threading.Tasks.Task<int> call_get_last_welded_nodeAsync()
		{
			m_client.onOperationStarted.Invoke("get_last_welded_node");
			var res = await m_client.XsmClient.call_operation<int>(op_key_get_last_welded_node);
			m_client.onOperationEnded.Invoke("get_last_welded_node");
			return res;
		}
		public async System.Threading.Tasks.Task<xde.unity.math.Vector3d> call_get_zero_angle_vectorAsync()
		{
			m_client.onOperationStarted.Invoke("get_zero_angle_vector");
			var res = await m_client.XsmClient.call_operation<xde.unity.math.Vector3d>(op_key_get_zero_angle_vector);
			m_client.onOperationEnded.Invoke("get_zero_angle_vector");
			return res;
		}
		#endregion

	} // class Winch
} // namespace xde.client.eflexible
