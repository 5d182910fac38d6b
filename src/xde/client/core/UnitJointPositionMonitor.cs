/*
 * Mirrors, on the client, a monitor attached to one UnitJoint; the monitor receives a single
 * published position and hands it to callers. It implements IClientComponent directly, so its
 * parent entry is an empty map, and it keeps its own id, client and client id. size, serialize and
 * deserialize share a fixed five-entry layout whose only reference is target_joint, and
 * setup_references resolves that id after deserialize. update_state stores each incoming position,
 * and read_position returns the latest one.
 */
using System;
using System.Collections.Generic;
namespace xde.client.core
{
    public class UnitJointPositionMonitor : IClientComponent
    {
        virtual public string getType() { return Type; }
        public static string Type { get { return "core/UnitJointPositionMonitor"; } }
        /// <summary>
        /// Resolved target joint. It is null until setup_references runs, and it is serialized as
        /// -1 while null.
        /// </summary>
        public UnitJoint target_joint;
        protected long m_id;
        protected XdeClient m_client;
        protected int m_client_id;
        public void FillComponentData(xde_types.component_data data)
        {
            m_xsm_component_data = data;
        }
        /// <summary>
        /// Target id filled by deserialize, where -1 means no target.
        /// </summary>
        public long m_target_joint_id = (long)-1;
        protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();
        /// <summary>
        /// Last position decoded by update_state; it holds the default value until the first update
        /// arrives.
        /// </summary>
        private double m_published_position = xde_types.xde_double.default_value();
        public UnitJointPositionMonitor(XdeClient client, long id)
        {
            m_client = client;
            m_id = id;
            target_joint = null;
        }
        virtual public List<IClientComponent> getSubComponents()
        {
            return new List<IClientComponent>();
        }
        virtual public List<string> getSubComponentsEntities()
        {
            return new List<string>();
        }
        public long getId() { return m_id; }
        public int getClientId() { return m_client_id; }
        public void setClientId(int id) { m_client_id = id; }
        /// <summary>
        /// Walks serialize entry by entry. The empty parent, sub_components and parameters maps
        /// each still add a header size.
        /// </summary>
        virtual public int size()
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
			s += xsm.serialization.msgpack.xsm_headers.headerSize3(0);
			{
				string tmp = "references";
				s += xde_types.xde_string.size(ref tmp);
			}
			s += xsm.serialization.msgpack.xsm_headers.headerSize3(1);
			{
				string tmp = "target_joint";
				s += xde_types.xde_string.size(ref tmp);
			}
			{
				long tmp = (target_joint!=null?target_joint.getId():-1);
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
			s += xsm.serialization.msgpack.xsm_headers.headerSize3(0);
            return s;
        }
        /// <summary>
        /// Writes from offset onward and returns the bytes written; the local id shadows the field,
        /// so the value written comes from target_joint.
        /// </summary>
        virtual public int serialize(byte[] dest, int offset)
        {
            int s = offset;
            s += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, s);
            s += xde_types.xde_string.serialize(dest, "component_data", s);
            s += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, s);
            s += xde_types.xde_string.serialize(dest, "parent", s);
            s += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, s);
            s += xde_types.xde_string.serialize(dest, "references", s);
            s += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 1, s);
            s += xde_types.xde_string.serialize(dest, "target_joint", s);
            long m_target_joint_id = (target_joint!=null?target_joint.getId():-1);
            s += xde_types.xde_ref.serialize(dest, m_target_joint_id, s);
            s += xde_types.xde_string.serialize(dest, "sub_components", s);
            s += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, s);
            s += xde_types.xde_string.serialize(dest, "parameters", s);
            s += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, s);
            return s - offset;
        }
        /// <summary>
        /// Positional read: key strings go into id and map counts into n without checks, so the
        /// input must follow serialize's order.
        /// </summary>
        virtual public int deserialize(byte[] src, int offset)
        {
            int s = offset;
            int n = 0;
            string id;
            s += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, s, ref n);
            id = "";
            s += xde_types.xde_string.deserialize(src, ref id, s);
            s += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, s); 
            s += xde_types.xde_string.deserialize(src, ref id, s);
            s += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, s, ref n);
            s += xde_types.xde_string.deserialize(src, ref id, s);
            s += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, s, ref n);
            id = "";
            s += xde_types.xde_string.deserialize(src, ref id, s);
            s += xde_types.xde_ref.deserialize(src, ref m_target_joint_id, s);
            s += xde_types.xde_string.deserialize(src, ref id, s);
            s += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, s, ref n);
            s += xde_types.xde_string.deserialize(src, ref id, s);
            s += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, s, ref n);
            return s - offset;
        }
        /// <summary>
        /// Call after deserialize. A null from getComponent leaves target_joint null, and a
        /// component that is not a UnitJoint makes the cast throw InvalidCastException.
        /// </summary>
        virtual public void setup_references()
        {
            target_joint = (UnitJoint)m_client.getComponent(m_target_joint_id);
        }
        /// <summary>
        /// Reads an array header and then one double, starting at offset, and returns the bytes
        /// consumed relative to offset. The array count read into n is not compared.
        /// </summary>
        virtual public int update_state(byte[] buffer, int offset)
        {
            int s = 0;
            int n = 0;
            s += xsm.serialization.msgpack.xsm_headers.deserializeArrayHeader(buffer, offset + s, ref n);
            s += xde_types.xde_double.deserialize(buffer, ref m_published_position, offset + s);
            return s;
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
        /// <summary>
        /// Copies the last published position into value; it reads cached state only and makes no
        /// remote call.
        /// </summary>
        public void read_position(ref double value)
        {
            value = m_published_position;
        }
    }
}
