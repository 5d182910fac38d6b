/*
 * Mirrors a SnakeJoint component on the client, holding references to two hinge joints plus a
 * reference position and an axis. serialize writes a five-entry map with the base Joint record
 * under parent, the two hinge ids under references and the two parameters under parameters. size
 * counts the same bytes, and deserialize reads them back by position. deserialize keeps only the
 * hinge ids, which setup_references then resolves through the client. The component defines no
 * remote operations, and update_state reads no published state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using xde.unity.math;
using xsm;
namespace xde.client.core
{
    public class SnakeJoint : Joint
    {
        /// <summary>
        /// Resolved hinge joints. They are null until setup_references runs, and each is written as
        /// -1 while null.
        /// </summary>
        public HingeJoint hinge_joint_1;
        public HingeJoint hinge_joint_2;
        public static string Type { get { return "core/SnakeJoint"; } }
        public override string getType()
        {
            return Type;
        }
        public void FillComponentData(xde_types.component_data data)
        {
            m_xsm_component_data = data;
        }
		/// <summary>
		/// Parameters in serialized order: reference_position first, then snake_axis.
		/// </summary>
		public double p_reference_position = xde_types.xde_double.default_value();
		public xde.unity.math.Vector3d p_snake_axis = xde_types.xde_vector3d.default_value();
        /// <summary>
        /// Ids filled by deserialize, where -1 means no reference; setup_references resolves them
        /// into hinge_joint_1 and hinge_joint_2.
        /// </summary>
        public long m_hinge_joint_1_id = (long)-1;
        public long m_hinge_joint_2_id = (long)-1;
        public SnakeJoint(XdeClient client, long id) :
            base(client, id)
        {
            hinge_joint_1 = null;
            hinge_joint_2 = null;
        }
        public override List<IClientComponent> getSubComponents()
        {
            return new List<IClientComponent>();
        }
        public override List<string> getSubComponentsEntities()
        {
            return new List<string>();
        }
        /// <summary>
        /// Walks serialize entry by entry, so the count equals the bytes written; the two methods
        /// must always change together.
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
			// The base Joint record is nested as the value of parent, so its whole size is added
			// here.
			s += base.size();
			{
				string tmp = "references";
				s += xde_types.xde_string.size(ref tmp);
			}
			// Two references follow, in order: hinge_joint_1, then hinge_joint_2.
			s += xsm.serialization.msgpack.xsm_headers.headerSize3(2);
			{
				string tmp = "hinge_joint_1";
				s += xde_types.xde_string.size(ref tmp);
			}
			{
				long tmp = (hinge_joint_1!=null?hinge_joint_1.getId():-1);
				s += xde_types.xde_ref.size(ref tmp);
			}
			{
				string tmp = "hinge_joint_2";
				s += xde_types.xde_string.size(ref tmp);
			}
			{
				long tmp = (hinge_joint_2!=null?hinge_joint_2.getId():-1);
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
			s += xsm.serialization.msgpack.xsm_headers.headerSize3(2);
			{
				string tmp = "reference_position";
				s += xde_types.xde_string.size(ref tmp);
			}
			s += xde_types.xde_double.size(ref p_reference_position);
			{
				string tmp = "snake_axis";
				s += xde_types.xde_string.size(ref tmp);
			}
			s += xde_types.xde_vector3d.size(ref p_snake_axis);
            return s;
        }
        /// <summary>
        /// Writes from offset onward and returns the number of bytes written.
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
            s += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 2, s);
            s += xde_types.xde_string.serialize(dest, "hinge_joint_1", s);
            // These locals shadow the id fields, so the ids come from the resolved objects, and a
            // null hinge is written as -1.
            long m_hinge_joint_1_id = (hinge_joint_1!=null?hinge_joint_1.getId():-1);
            s += xde_types.xde_ref.serialize(dest, m_hinge_joint_1_id, s);
            s += xde_types.xde_string.serialize(dest, "hinge_joint_2", s);
            long m_hinge_joint_2_id = (hinge_joint_2!=null?hinge_joint_2.getId():-1);
            s += xde_types.xde_ref.serialize(dest, m_hinge_joint_2_id, s);
            s += xde_types.xde_string.serialize(dest, "sub_components", s);
            s += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, s);
            s += xde_types.xde_string.serialize(dest, "parameters", s);
            s += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 2, s);
            s += xde_types.xde_string.serialize(dest, "reference_position", s);
            s += xde_types.xde_double.serialize(dest, p_reference_position, s);
            s += xde_types.xde_string.serialize(dest, "snake_axis", s);
            s += xde_types.xde_vector3d.serialize(dest, p_snake_axis, s);
            return s - offset;
        }
        /// <summary>
        /// Reads by position. Key strings go into id and map counts into n without being checked,
        /// so the input order must match serialize exactly.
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
            s += base.deserialize(src, s); 
            s += xde_types.xde_string.deserialize(src, ref id, s);
            s += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, s, ref n);
            id = "";
            s += xde_types.xde_string.deserialize(src, ref id, s);
            // Only the ids are stored here; the hinge fields change in setup_references.
            s += xde_types.xde_ref.deserialize(src, ref m_hinge_joint_1_id, s);
            s += xde_types.xde_string.deserialize(src, ref id, s);
            s += xde_types.xde_ref.deserialize(src, ref m_hinge_joint_2_id, s);
            s += xde_types.xde_string.deserialize(src, ref id, s);
            s += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, s, ref n);
            s += xde_types.xde_string.deserialize(src, ref id, s);
            s += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, s, ref n);
            id = "";
            s += xde_types.xde_string.deserialize(src, ref id, s);
            s += xde_types.xde_double.deserialize(src, ref p_reference_position, s); 
            s += xde_types.xde_string.deserialize(src, ref id, s);
            s += xde_types.xde_vector3d.deserialize(src, ref p_snake_axis, s); 
            return s - offset;
        }
        /// <summary>
        /// Must run after deserialize. Both lookups cast to HingeJoint: a null from getComponent
        /// stays null, and a component of another type makes the cast throw InvalidCastException.
        /// </summary>
        public override void setup_references()
        {
            base.setup_references();
            hinge_joint_1 = (HingeJoint)m_client.getComponent(m_hinge_joint_1_id);
            hinge_joint_2 = (HingeJoint)m_client.getComponent(m_hinge_joint_2_id);
        }
        /// <summary>
        /// Consumes no bytes, because nothing is published for this component.
        /// </summary>
        public override int update_state(byte[] buffer, int offset)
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
    }
}
