/*
 * Mirrors an extended winch on the client side. It has the same beam, drum and hinge links and
 * remote operations as the plain winch, plus an ordered list of rigid bodies for beam points, a
 * reverse_beam flag and a second published value. Data moves from deserialize, which fills
 * m_beam_id, m_drum_id, m_hinge_id and m_beam_points_id, to setup_references, which resolves each
 * id into an object through the client. serialize and size then read those objects, writing -1 for
 * any that are null. The references map therefore has four entries and parameters has six, and
 * size must stay in step with serialize for both.
 */
namespace xde.client.eflexible
{
	public class WinchAdvanced : IClientComponent
	{
		public xde.client.core.Beam beam;
		public xde.client.core.RigidBody drum;
		public xde.client.core.HingeJoint hinge;
		/// <summary>
		/// Resolved point bodies, in the same order as m_beam_points_id; null entries are allowed
		/// and serialize as -1.
		/// </summary>
		public System.Collections.Generic.List<xde.client.core.RigidBody> beam_points;
		/// <summary>
		/// Raw ids from the last deserialize; because the list is public, callers may also fill it
		/// themselves before setup_references.
		/// </summary>
		public System.Collections.Generic.List<long> m_beam_points_id;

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
				return "eflexible/WinchAdvanced";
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
		public string p_name = xde_types.xde_string.default_value();
		public double p_welding_angle = xde_types.xde_double.default_value();
		public double p_unwelding_angle = xde_types.xde_double.default_value();
		public int p_start_weld_node = xde_types.xde_int.default_value();
		public xde.unity.math.Vector3d p_custom_zero_dir = xde_types.xde_vector3d.default_value();
		/// <summary>
		/// Sixth parameter, written last in the parameters map.
		/// </summary>
		public bool p_reverse_beam = xde_types.xde_bool.default_value();
		#endregion
		// References
		public long m_beam_id = -1;
		public long m_drum_id = -1;
		public long m_hinge_id = -1;

		// component_data
		protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();
		#region Operation_keys
		string op_key_get_coiled_length;
		string op_key_get_last_welded_node;
		string op_key_get_zero_angle_vector;
		#endregion
		#region Publisher_storage
		/// <summary>
		/// Both published ints are refreshed together by update_state, captive index first.
		/// </summary>
		private int m_published_captive_index = xde_types.xde_int.default_value();
		private int m_published_weld_index = xde_types.xde_int.default_value();
		#endregion
 
		// Constructor
		public WinchAdvanced(XdeClient client, long id)
		{
			m_client = client;
			m_id = id;
			beam = null;
			drum = null;
			hinge = null;
			// Both lists start empty rather than null, so size and serialize can run before any
			// deserialize and write a zero-length beam_points array.
			beam_points = new System.Collections.Generic.List<xde.client.core.RigidBody>();
			m_beam_points_id = new System.Collections.Generic.List<long>();
			// Uses the same key pattern as the plain winch but with the WinchAdvanced segment, so
			// the keys differ from the plain winch's even for the same id.
			op_key_get_coiled_length = "xsm.eflexible.WinchAdvanced." + getId().ToString() + ".operation.get_coiled_length";
			op_key_get_last_welded_node = "xsm.eflexible.WinchAdvanced." + getId().ToString() + ".operation.get_last_welded_node";
			op_key_get_zero_angle_vector = "xsm.eflexible.WinchAdvanced." + getId().ToString() + ".operation.get_zero_angle_vector";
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
			// Counts the bytes serialize will write, in the same entry order. Compared with the
			// plain winch, it adds a beam_points entry inside references and a reverse_beam entry
			// inside parameters; both must change together with serialize.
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
			// Four reference entries: beam, drum, hinge and the beam_points array.
			total_size += xsm.serialization.msgpack.xsm_headers.headerSize3(4); // size of the map
			field_name = "beam";
			total_size += xde_types.xde_string.size(ref field_name);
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
			field_name = "beam_points";
			total_size += xde_types.xde_string.size(ref field_name);
			// An array header for beam_points.Count elements, then one reference per element.
			// Example: points with ids 10 and 12 and a null between them count a header for 3 plus
			// refs 10, -1 and 12.
			total_size += xsm.serialization.msgpack.xsm_headers.headerSize3(beam_points.Count);
			for (int i = 0; i < beam_points.Count; ++i)
			{
				var point_ref = (beam_points[i] != null) ? beam_points[i].getId() : -1; total_size += xde_types.xde_ref.size(ref point_ref);
			}
			field_name = "sub_components";
			total_size += xde_types.xde_string.size(ref field_name);
			total_size += xsm.serialization.msgpack.xsm_headers.headerSize3(0); // size of the map
			field_name = "parameters";
			total_size += xde_types.xde_string.size(ref field_name);
			// Six parameters, with reverse_beam as the extra one.
			total_size += xsm.serialization.msgpack.xsm_headers.headerSize3(6); // size of the map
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
			field_name = "reverse_beam";
			total_size += xde_types.xde_string.size(ref field_name);
			total_size += xde_types.xde_bool.size(ref p_reverse_beam);
			return total_size;
		}
		/// <summary>
		/// Writes from offset and returns the byte count written; dest needs size() bytes free
		/// there. The beam_points array sits between hinge and sub_components, which is the
		/// position deserialize expects.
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
			used += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 4, used);
			used += xde_types.xde_string.serialize(dest, "beam", used);
			long beam_ = (beam != null) ? beam.getId() : -1;
			used += xde_types.xde_ref.serialize(dest, beam_, used);
			used += xde_types.xde_string.serialize(dest, "drum", used);
			long drum_ = (drum != null) ? drum.getId() : -1;
			used += xde_types.xde_ref.serialize(dest, drum_, used);
			used += xde_types.xde_string.serialize(dest, "hinge", used);
			long hinge_ = (hinge != null) ? hinge.getId() : -1;
			used += xde_types.xde_ref.serialize(dest, hinge_, used);
			used += xde_types.xde_string.serialize(dest, "beam_points", used);
			// The count is taken once, so the header and the loop agree on how many refs are
			// written.
			int num_beam_points = beam_points.Count;
			used += xsm.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, num_beam_points, used); ;
			for (int i = 0; i < num_beam_points; ++i)
			{
				long point_ref = (beam_points[i] != null) ? beam_points[i].getId() : -1;
				used += xde_types.xde_ref.serialize(dest, point_ref, used);
			}
			used += xde_types.xde_string.serialize(dest, "sub_components", used);
			used += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, used); // No sub_components in Unity
			used += xde_types.xde_string.serialize(dest, "parameters", used);
			used += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 6, used);    // parameters structure = 6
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
			used += xde_types.xde_string.serialize(dest, "reverse_beam", used);
			used += xde_types.xde_bool.serialize(dest, p_reverse_beam, used);
			return used - offset;
		}
		public virtual int deserialize(byte[] src, int offset)
		{
			int used = offset;
			int dummy_size = 0;
			string key = "";
			// Reads strictly by position like the plain winch: keys are read but never compared,
			// and map lengths are dropped. Only the beam_points array length is used, because it
			// drives the loop below.
			used += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, used, ref dummy_size); // We don't deserialize the size of the response in C#
			// deserialize component_data
			used += xde_types.xde_string.deserialize(src, ref key, used);
			used += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, used);
			used += xde_types.xde_string.deserialize(src, ref key, used);
			used += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, used, ref dummy_size);
			used += xde_types.xde_string.deserialize(src, ref key, used);
			used += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, used, ref dummy_size); // references structure = 4
			string ref_key = "";
			used += xde_types.xde_string.deserialize(src, ref ref_key, used); // should be "beam"
			used += xde_types.xde_ref.deserialize(src, ref m_beam_id, used);
			used += xde_types.xde_string.deserialize(src, ref ref_key, used); // should be "drum"
			used += xde_types.xde_ref.deserialize(src, ref m_drum_id, used);
			used += xde_types.xde_string.deserialize(src, ref ref_key, used); // should be "hinge"
			used += xde_types.xde_ref.deserialize(src, ref m_hinge_id, used);
			#region loop_deserialization
			used += xde_types.xde_string.deserialize(src, ref ref_key, used); // should be "beam_points"
			// Starts at -1; if the header read leaves it negative, the loop runs zero times and
			// the id list ends up empty.
			int num_beam_points = -1;
			used += xsm.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, used, ref num_beam_points);
			long value_beam_points = -1;
			// Capacity only grows, so storage from a longer earlier list is kept; Clear then
			// empties it so ids from an earlier load are not carried over.
			if(m_beam_points_id.Capacity < num_beam_points) { m_beam_points_id.Capacity = num_beam_points; }
			m_beam_points_id.Clear();
			// Reuses one long for every element, and each Add stores its current value, so [10,
			// -1, 12] on the wire gives those three ids in that order.
			for(int i = 0; i < num_beam_points; ++i) { used += xde_types.xde_ref.deserialize(src, ref value_beam_points, used); m_beam_points_id.Add(value_beam_points); }
			#endregion
			used += xde_types.xde_string.deserialize(src, ref key, used);
			used += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, used, ref dummy_size);
			used += xde_types.xde_string.deserialize(src, ref key, used);
			used += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, used, ref dummy_size); // parameters structure = 6
			string ptr_name = "";
			used += xde_types.xde_string.deserialize(src, ref ptr_name, used);   // should be "name"
			used += xde_types.xde_string.deserialize(src, ref p_name, used);
			used += xde_types.xde_string.deserialize(src, ref ptr_name, used);   // should be "welding_angle"
			used += xde_types.xde_double.deserialize(src, ref p_welding_angle, used);
			used += xde_types.xde_string.deserialize(src, ref ptr_name, used);   // should be "unwelding_angle"
			used += xde_types.xde_double.deserialize(src, ref p_unwelding_angle, used);
			used += xde_types.xde_string.deserialize(src, ref ptr_name, used);   // should be "start_weld_node"
			used += xde_types.xde_int.deserialize(src, ref p_start_weld_node, used);
			used += xde_types.xde_string.deserialize(src, ref ptr_name, used);   // should be "custom_zero_dir"
			used += xde_types.xde_vector3d.deserialize(src, ref p_custom_zero_dir, used);
			used += xde_types.xde_string.deserialize(src, ref ptr_name, used);   // should be "reverse_beam"
			used += xde_types.xde_bool.deserialize(src, ref p_reverse_beam, used);

			return used - offset;
		}
		#region setup_references
		/// <summary>
		/// Requires the m_*_id fields and m_beam_points_id to be filled first. The casts are
		/// direct, so an id that maps to another type throws InvalidCastException, while a null
		/// lookup result stays null.
		/// </summary>
		public virtual void setup_references()
		{
			beam = (xde.client.core.Beam)m_client.getComponent(m_beam_id);
			drum = (xde.client.core.RigidBody)m_client.getComponent(m_drum_id);
			hinge = (xde.client.core.HingeJoint)m_client.getComponent(m_hinge_id);
			// Clears beam_points first, so a second call replaces the bodies instead of appending
			// them. Index i matches m_beam_points_id[i].
			beam_points.Clear();
			// Every stored id is looked up, -1 entries included, and whatever getComponent returns
			// is cast and added.
			for(int i = 0; i < m_beam_points_id.Count; ++i) {beam_points.Add((xde.client.core.RigidBody)m_client.getComponent(m_beam_points_id[i]));}
		}
		#endregion
		#region update_state
		/// <summary>
		/// Reads one state record: an array header whose length is left unchecked, then captive
		/// index and weld index as ints in that order. Swapping the two reads would exchange what
		/// the two read_ methods return. Returns the bytes consumed, counted from zero.
		/// </summary>
		public virtual int update_state(byte[] buffer, int offset)
		{
			int used = 0;
				int size = 0;
				used += xsm.serialization.msgpack.xsm_headers.deserializeArrayHeader(buffer, offset + used, ref size);
				//Publishers
			    used += xde_types.xde_int.deserialize(buffer, ref m_published_captive_index, offset + used);
			    used += xde_types.xde_int.deserialize(buffer, ref m_published_weld_index, offset + used);
			    
			    return used;
		}
		#endregion
		#region Publishers
		/// <summary>
		/// Each reader copies the last value stored by update_state into value.
		/// </summary>
		public void read_captive_index(ref int value) { value = m_published_captive_index; }
		public void read_weld_index(ref int value) { value = m_published_weld_index; }
		#endregion
		#region Operation_methods
		/// <summary>
		/// Raises the start event, awaits the remote call under this component's own key, then
		/// raises the end event with the bare operation name and returns the result.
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

	} // class WinchAdvanced
} // namespace xde.client.eflexible
