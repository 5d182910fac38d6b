/*
 * Mirrors a MappedJoint component on the client: it writes and reads the component's record as a
 * MessagePack map and forwards five remote operations through the client. serialize writes a
 * five-entry map with the keys component_data, parent, references, sub_components and parameters.
 * The base Joint record goes under parent and the six parameters go under parameters; size counts
 * the same bytes, and deserialize reads them back in the same order. deserialize stores only the
 * controlling joint's id, and setup_references must run afterwards to turn that id into an object.
 * Each call_*Async method sends one operation under a key built in the constructor and raises the
 * client's start and end events around it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using xde.unity.math;
using xsm;
namespace xde.client.core
{
    public class MappedJoint : Joint
    {
        /// <summary>
        /// Resolved controlling joint. It is null until setup_references looks up
        /// m_controlling_joint_id, and size and serialize write its id, or -1 when it is null.
        /// </summary>
        public UnitJoint controlling_joint;
        /// <summary>
        /// Operation keys, one per remote operation, fixed at construction from this component's
        /// id.
        /// </summary>
        string op_key_get_position;
        string op_key_setChildBodyPosition;
        string op_key_setControllingJoint;
        string op_key_setOffset;
        string op_key_setScale;
        public static string Type { get { return "core/MappedJoint"; } }
        public override string getType()
        {
            return Type;
        }
        /// <summary>
        /// Replaces the component data record that serialize writes as the value of the first map
        /// entry.
        /// </summary>
        public void FillComponentData(xde_types.component_data data)
        {
            m_xsm_component_data = data;
        }
		/// <summary>
		/// Parameters written under the parameters map in this order; size, serialize and
		/// deserialize must all list them identically.
		/// </summary>
		public xde_types.core.mapped_joint_type p_mapped_type = xde_types.core.xde_mapped_joint_type.default_value();
		public xde.unity.math.Vector3d p_center = xde_types.xde_vector3d.default_value();
		public xde.unity.math.Vector3d p_axis = xde_types.xde_vector3d.default_value();
		public double p_offset = xde_types.xde_double.default_value();
		public double p_scale = xde_types.xde_double.default_value();
		public double p_reference_position = xde_types.xde_double.default_value();
        /// <summary>
        /// Id filled by deserialize, where -1 means no controlling joint; setup_references turns it
        /// into the controlling_joint object.
        /// </summary>
        public long m_controlling_joint_id = (long)-1;
        public MappedJoint(XdeClient client, long id) :
            base(client, id)
        {
            controlling_joint = null;
            // With getId() returning 7, this key is xsm.core.MappedJoint.7.operation.get_position;
            // the other four keys follow the same pattern.
            op_key_get_position = "xsm.core.MappedJoint." + getId() + ".operation.get_position";
            op_key_setChildBodyPosition = "xsm.core.MappedJoint." + getId() + ".operation.setChildBodyPosition";
            op_key_setControllingJoint = "xsm.core.MappedJoint." + getId() + ".operation.setControllingJoint";
            op_key_setOffset = "xsm.core.MappedJoint." + getId() + ".operation.setOffset";
            op_key_setScale = "xsm.core.MappedJoint." + getId() + ".operation.setScale";
        }
        public override List<IClientComponent> getSubComponents()
        {
            // No sub-components, which matches the empty sub_components map that serialize writes.
            return new List<IClientComponent>();
        }
        public override List<string> getSubComponentsEntities()
        {
            return new List<string>();
        }
        /// <summary>
        /// Counts the bytes serialize writes by walking the same entries in the same order: each
        /// map header, each key string and each value. Any change to serialize's layout must be
        /// repeated here, or the count and the bytes written disagree.
        /// </summary>
        public override int size()
        {
            int s = 0;
            s += xsm.serialization.msgpack.xsm_headers.headerSize3(5);
			{
				string tmp = "component_data";
				s += xde_types.xde_string.size(ref tmp);
			}
			s += xde_types.xde_component_data.size(ref m_xsm_component_data);
			{
				string tmp = "parent";
				s += xde_types.xde_string.size(ref tmp);
			}
			// The value of the parent entry is the base Joint record itself, so its full size is
			// added inline.
			s += base.size();
			{
				string tmp = "references";
				s += xde_types.xde_string.size(ref tmp);
			}
			s += xsm.serialization.msgpack.xsm_headers.headerSize3(1);
			{
				string tmp = "controlling_joint";
				s += xde_types.xde_string.size(ref tmp);
			}
			{
				// Matches serialize: the reference is sized from the resolved object, not from
				// m_controlling_joint_id.
				long tmp = (controlling_joint!=null?controlling_joint.getId():-1);
				s += xde_types.xde_ref.size(ref tmp);
			}
			{
				string tmp = "sub_components";
				s += xde_types.xde_string.size(ref tmp);
			}
			s += xsm.serialization.msgpack.xsm_headers.headerSize3(0);
			{
				string tmp = "parameters";
				s += xde_types.xde_string.size(ref tmp);
			}
			// Six entries follow: mapped_type, center, axis, offset, scale and reference_position.
			s += xsm.serialization.msgpack.xsm_headers.headerSize3(6);
			{
				string tmp = "mapped_type";
				s += xde_types.xde_string.size(ref tmp);
			}
			s += xde_types.core.xde_mapped_joint_type.size(ref p_mapped_type);
			{
				string tmp = "center";
				s += xde_types.xde_string.size(ref tmp);
			}
			s += xde_types.xde_vector3d.size(ref p_center);
			{
				string tmp = "axis";
				s += xde_types.xde_string.size(ref tmp);
			}
			s += xde_types.xde_vector3d.size(ref p_axis);
			{
				string tmp = "offset";
				s += xde_types.xde_string.size(ref tmp);
			}
			s += xde_types.xde_double.size(ref p_offset);
			{
				string tmp = "scale";
				s += xde_types.xde_string.size(ref tmp);
			}
			s += xde_types.xde_double.size(ref p_scale);
			{
				string tmp = "reference_position";
				s += xde_types.xde_string.size(ref tmp);
			}
			s += xde_types.xde_double.size(ref p_reference_position);
            return s;
        }
        /// <summary>
        /// Writes into dest from offset onward, with s tracking the absolute write position, and
        /// returns the number of bytes written.
        /// </summary>
        public override int serialize(byte[] dest, int offset)
        {
            int s = offset;
            s += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, s);
            s += xde_types.xde_string.serialize(dest, "component_data", s);
            s += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, s);
            s += xde_types.xde_string.serialize(dest, "parent", s);
            s += base.serialize(dest, s);
            s += xde_types.xde_string.serialize(dest, "references", s);
            s += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 1, s);
            s += xde_types.xde_string.serialize(dest, "controlling_joint", s);
            // This local shadows the field, so the id written comes from controlling_joint; after
            // a deserialize with no setup_references, -1 is written even when the field holds an
            // id.
            long m_controlling_joint_id = (controlling_joint!=null?controlling_joint.getId():-1);
            s += xde_types.xde_ref.serialize(dest, m_controlling_joint_id, s);
            s += xde_types.xde_string.serialize(dest, "sub_components", s);
            s += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, s);
            s += xde_types.xde_string.serialize(dest, "parameters", s);
            s += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 6, s);
            s += xde_types.xde_string.serialize(dest, "mapped_type", s);
            s += xde_types.core.xde_mapped_joint_type.serialize(dest, p_mapped_type, s);
            s += xde_types.xde_string.serialize(dest, "center", s);
            s += xde_types.xde_vector3d.serialize(dest, p_center, s);
            s += xde_types.xde_string.serialize(dest, "axis", s);
            s += xde_types.xde_vector3d.serialize(dest, p_axis, s);
            s += xde_types.xde_string.serialize(dest, "offset", s);
            s += xde_types.xde_double.serialize(dest, p_offset, s);
            s += xde_types.xde_string.serialize(dest, "scale", s);
            s += xde_types.xde_double.serialize(dest, p_scale, s);
            s += xde_types.xde_string.serialize(dest, "reference_position", s);
            s += xde_types.xde_double.serialize(dest, p_reference_position, s);
            return s - offset;
        }
        /// <summary>
        /// Reads entries by position, not by key. Each key string lands in id and is overwritten,
        /// and each map count lands in n without being compared, so the input must follow exactly
        /// the order serialize writes. Returns the number of bytes consumed.
        /// </summary>
        public override int deserialize(byte[] src, int offset)
        {
            int s = offset;
            int n = 0;
            string id;
            s += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, s, ref n);
            id = "";
            s += xde_types.xde_string.deserialize(src, ref id, s);
            s += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, s); 
            s += xde_types.xde_string.deserialize(src, ref id, s);
            // The parent entry is handed to the base Joint deserializer, which advances s by the
            // bytes it reads.
            s += base.deserialize(src, s); 
            s += xde_types.xde_string.deserialize(src, ref id, s);
            s += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, s, ref n);
            id = "";
            s += xde_types.xde_string.deserialize(src, ref id, s);
            // Only the id is stored here; controlling_joint keeps its old value until
            // setup_references runs.
            s += xde_types.xde_ref.deserialize(src, ref m_controlling_joint_id, s);
            s += xde_types.xde_string.deserialize(src, ref id, s);
            s += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, s, ref n);
            s += xde_types.xde_string.deserialize(src, ref id, s);
            s += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, s, ref n);
            id = "";
            s += xde_types.xde_string.deserialize(src, ref id, s);
            s += xde_types.core.xde_mapped_joint_type.deserialize(src, ref p_mapped_type, s); 
            s += xde_types.xde_string.deserialize(src, ref id, s);
            s += xde_types.xde_vector3d.deserialize(src, ref p_center, s); 
            s += xde_types.xde_string.deserialize(src, ref id, s);
            s += xde_types.xde_vector3d.deserialize(src, ref p_axis, s); 
            s += xde_types.xde_string.deserialize(src, ref id, s);
            s += xde_types.xde_double.deserialize(src, ref p_offset, s); 
            s += xde_types.xde_string.deserialize(src, ref id, s);
            s += xde_types.xde_double.deserialize(src, ref p_scale, s); 
            s += xde_types.xde_string.deserialize(src, ref id, s);
            s += xde_types.xde_double.deserialize(src, ref p_reference_position, s); 
            return s - offset;
        }
        /// <summary>
        /// Call after deserialize. The base references are set first, then the stored id is looked
        /// up on the client. If getComponent returns null, controlling_joint becomes null; a result
        /// of any other type than UnitJoint makes the cast throw InvalidCastException.
        /// </summary>
        public override void setup_references()
        {
            base.setup_references();
            controlling_joint = (UnitJoint)m_client.getComponent(m_controlling_joint_id);
        }
        /// <summary>
        /// Consumes no bytes, because this component reads no published state.
        /// </summary>
        public override int update_state(byte[] buffer, int offset)
        {
            return 0;
        }
        /// <summary>
        /// Backing flag for Published; it is read and written only through that property.
        /// </summary>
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
        /// <summary>
        /// Each operation wrapper raises onOperationStarted with the operation name, awaits the
        /// remote call on its prebuilt key, and then raises onOperationEnded before returning the
        /// result.
        /// </summary>
        public async Task<double> call_get_positionAsync()
        {
            m_client.onOperationStarted.Invoke("get_position");
            double ret_arg = await m_client.XsmClient.call_operation<double>(op_key_get_position);
            m_client.onOperationEnded.Invoke("get_position");
            return ret_arg;
        }
        public async Task<int> call_setChildBodyPositionAsync(xde.unity.math.Displacementd arg_1)
        {
            m_client.onOperationStarted.Invoke("setChildBodyPosition");
            int ret_arg = await m_client.XsmClient.call_operation<int, xde.unity.math.Displacementd>(op_key_setChildBodyPosition, arg_1);
            m_client.onOperationEnded.Invoke("setChildBodyPosition");
            return ret_arg;
        }
        /// <summary>
        /// Sends the id as the argument; this call does not update the local controlling_joint
        /// field.
        /// </summary>
        public async Task<xde_types.pair_int_double> call_setControllingJointAsync(long arg_1)
        {
            m_client.onOperationStarted.Invoke("setControllingJoint");
            xde_types.pair_int_double ret_arg = await m_client.XsmClient.call_operation<xde_types.pair_int_double, long>(op_key_setControllingJoint, arg_1);
            m_client.onOperationEnded.Invoke("setControllingJoint");
            return ret_arg;
        }
        public async Task<int> call_setOffsetAsync(double arg_1)
        {
            m_client.onOperationStarted.Invoke("setOffset");
            int ret_arg = await m_client.XsmClient.call_operation<int, double>(op_key_setOffset, arg_1);
            m_client.onOperationEnded.Invoke("setOffset");
            return ret_arg;
        }
        public async Task<double> call_setScaleAsync(double arg_1)
        {
            m_client.onOperationStarted.Invoke("setScale");
            double ret_arg = await m_client.XsmClient.call_operation<double, double>(op_key_setScale, arg_1);
            m_client.onOperationEnded.Invoke("setScale");
            return ret_arg;
        }
    }
}
