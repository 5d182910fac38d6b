/*
 * Client-side mirror of a server model component. It packs its component data, a root-body
 * reference, an ordered array of rigid-body references and two parameters into msgpack maps, and
 * reads them back by position. Deserialize keeps only raw ids; setup_references then rebuilds
 * root_body and rigid_bodies from the client's components in the stored order. The model decodes
 * no published state, and it exposes three asynchronous server operations wrapped in start and end
 * notifications.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using xsm;
using xde_types;
using UnityEngine;
using System;
using xde.client.core;

namespace xde.client.control
{
    /// <summary>
    /// This class represents a RBDL model of articulated
    /// body with its rigid bodies
    /// </summary>
    public class Model : IClientComponent
    {
        /*
         * Local members
         */
        protected long m_id;
        /// <summary>
        /// Shared client used for id lookups in setup_references and for the operation calls and
        /// their events.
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
            this.m_client_id = id;
        }

        public static string Type
        {
                get { return "control/Model"; }
        }
        public virtual string getType()
        {
            return Type;
        }

        public void FillComponentData(component_data data)
        {
            m_xsm_component_data = data;
        }

        /* 
         * XDE Parameters
         */
            
                public string p_name = xde_string.default_value();
                  /*
                 * If true, bodies are affected by gravity, false otherwise
                 */
                    public bool p_use_gravity = xde_bool.default_value();
    

        /* 
         * XDE References
         */
            
                public long m_root_body_id = -1;
                  /// <summary>
                  /// Resolved from m_root_body_id by setup_references; a null root body is written
                  /// as reference -1.
                  /// </summary>
                  public RigidBody root_body;
                  /*
                 * All RigidBody's of the model, including root_body_group 
                 * The references are ordered, so that one can express the state of
                 * the system as the concatenation of the poses of each body
                 */

                    public List<RigidBody> rigid_bodies;
                    /// <summary>
                    /// Raw ids filled by deserialize in wire order, so that setup_references can
                    /// rebuild rigid_bodies index for index.
                    /// </summary>
                    public List<long> m_rigid_bodies_id;
    
        protected component_data m_xsm_component_data = xde_component_data.default_value();

        /*
         * Constructor
         */
        public Model (XdeClient client, long id)
        {
                m_client = client;
                m_id = id;

                // Both lists start empty, so size and serialize can run before any reference has
                // been resolved.
                root_body = null;
                rigid_bodies = new List<RigidBody>();
                m_rigid_bodies_id = new List<long>();
            
            /*
            * Ports operations strings building 
            */
            
            op_key_getTauIndices = "xsm.control.Model." + getId().ToString() + ".operation.getTauIndices";
    
            // Operation keys embed the id; for example, id 3 gives
            // xsm.control.Model.3.operation.exportUrdf.
            op_key_updateConfiguration = "xsm.control.Model." + getId().ToString() + ".operation.updateConfiguration";
            op_key_exportUrdf = "xsm.control.Model." + getId().ToString() + ".operation.exportUrdf";
    
        }

        public virtual List<IClientComponent> getSubComponents()
        {
            return new List<IClientComponent>();
        }
        public virtual List<string> getSubComponentsEntities()
        {
            return new List<string>();
        }

        /// <summary>
        /// Adds up header, key and value sizes in serialize's nesting, so a caller can allocate the
        /// buffer beforehand.
        /// </summary>
        public virtual int size()
        {
            int size = 0;
            size += xsm.serialization.msgpack.xsm_headers.headerSize3(1 + 4 );
            
            {
                 string key_0 = "component_data";
            size += xde_string.size(ref key_0);
            
            }
                    size += xde_component_data.size(ref m_xsm_component_data);
                      {
                 string key_1 = "parent";
            size += xde_string.size(ref key_1);
            }
                    
            // add map header
            size += xsm.serialization.msgpack.xsm_headers.headerSize3(0);
            
            {
                 string key_2 = "references";
            size += xde_string.size(ref key_2);
            }
                    
            // add map header
            size += xsm.serialization.msgpack.xsm_headers.headerSize3(2);
  
            {
                 string key_3 = "root_body";
            size += xde_string.size(ref key_3);
            long ref_val_3;
                ref_val_3 = root_body != null ? root_body.getId() : -1;
                size += xde_ref.size(ref ref_val_3);
            }
          
            {
                 string key_4 = "rigid_bodies";
            size += xde_string.size(ref key_4);
            }
      
            // The array header depends on the list length, and each entry is sized as a reference;
            // for example, three bodies add a header for 3 plus three reference sizes.
            size += xsm.serialization.msgpack.xsm_headers.headerSize3(rigid_bodies.Count);
            for(int msg_i = 0; msg_i < rigid_bodies.Count; ++msg_i)
            {
            long ref_val_6;            
                // A null entry is sized as -1, matching what serialize writes for it.
                ref_val_6 = rigid_bodies[msg_i] != null ? rigid_bodies[msg_i].getId() : -1;
                size += xde_ref.size(ref ref_val_6);
            
            }
            {
                 string key_8 = "sub_components";
            size += xde_string.size(ref key_8);
            
            }
                    
            // add map header
            size += xsm.serialization.msgpack.xsm_headers.headerSize3(0);
            
            {
                 string key_9 = "parameters";
            size += xde_string.size(ref key_9);
            }
                    
            // add map header
            size += xsm.serialization.msgpack.xsm_headers.headerSize3(1 + 1 );
            
            {
                 string key_10 = "name";
            size += xde_string.size(ref key_10);
            size += xde_string.size(ref p_name);
            }
          
            {
                 string key_11 = "use_gravity";
            size += xde_string.size(ref key_11);
            size += xde_bool.size(ref p_use_gravity);
            }
            // Returns the total without writing anything.
            return size;
        }

        /// <summary>
        /// Writes a five-entry map starting at offset and returns the bytes written; dest must
        /// already have room.
        /// </summary>
        public virtual int serialize (byte[] dest, int offset)
        {
            int idx = offset;
            
            /*
             * Component data tag
             */
            idx += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 4 + 1, idx);
            idx += xde_string.serialize(dest, "component_data", idx);
            idx += xde_component_data.serialize(dest, m_xsm_component_data, idx);
            idx += xde_string.serialize(dest, "parent", idx);
            // add empty parent
            
            // add map header
            idx += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, idx);
                /*
                 * References tag
                 */
                idx += xde_string.serialize(dest, "references", idx);
                idx += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 2, idx);
                
            idx += xde_string.serialize(dest, "root_body", idx);
                long root_body_ref = root_body != null ? root_body.getId() : -1;
                idx += xde_ref.serialize(dest, root_body_ref, idx);
           
            idx += xde_string.serialize(dest, "rigid_bodies", idx);
            int rigid_bodies_len = rigid_bodies.Count;
            // Bodies are written as an array in list order, which keeps their ordering on the
            // wire.
            idx += xsm.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, rigid_bodies_len, idx);
            for(int msg_i = 0; msg_i < rigid_bodies_len; ++msg_i)
            {
                // A null list entry becomes -1, so the array length still equals
                // rigid_bodies.Count.
                long rigid_bodies_ref = rigid_bodies[msg_i] != null ? rigid_bodies[msg_i].getId() : -1;
                idx += xde_ref.serialize(dest,rigid_bodies_ref, idx);
            }
            
            idx += xde_string.serialize(dest, "sub_components", idx);
            // add empty sub_components
            
            // add map header
            idx += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, idx);
            idx += xde_string.serialize(dest, "parameters", idx);
            // Two parameter entries follow: name, then use_gravity.
            idx += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 2, idx);
                /*
                 * Parameters tag
                 */
                            idx += xde_string.serialize(dest, "name", idx);
                    idx += xde_string.serialize(dest, p_name, idx);
                            idx += xde_string.serialize(dest, "use_gravity", idx);
                    idx += xde_bool.serialize(dest, p_use_gravity, idx);
       
            return idx - offset;
        }

        /// <summary>
        /// Reads serialize's layout by position only: keys are read and discarded, and map sizes
        /// are not checked, so entries must arrive in exactly this order.
        /// </summary>
        public virtual int deserialize (byte[] src, int offset)
        {
            int idx = offset;
            string key = "";
            int map_sz = 0;

            idx += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, idx, ref map_sz);

            /*
             * Data tag
             */
            idx += xde_string.deserialize(src, ref key, idx);
            idx += xde_component_data.deserialize(src, ref m_xsm_component_data, idx);
    
            idx += xde_string.deserialize(src, ref key, idx);
           
            idx += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, idx, ref map_sz);
            idx += xde_string.deserialize(src, ref key, idx);
            idx += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, idx, ref map_sz);
            string key_0 = "";
            idx += xde_string.deserialize(src, ref key_0, idx);
            idx += xde_ref.deserialize(src, ref m_root_body_id, idx);
            idx += xde_string.deserialize(src, ref key_0, idx);
            
            // Stays -1 only until the array header supplies the real count; a count of 0 leaves
            // the id list empty.
            int  rigid_bodies_len = -1;
            idx += xsm.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, idx, ref rigid_bodies_len);
            
            long ref_val_6 = -1;
            // clear/resize array
            if(m_rigid_bodies_id.Capacity < rigid_bodies_len)
            {
            // Capacity only ever grows, so repeated deserializations can reuse the list's storage.
            m_rigid_bodies_id.Capacity = rigid_bodies_len ;
            }
            // Cleared before refilling, so ids from an earlier message do not remain.
            m_rigid_bodies_id.Clear();
            for(int msg_i = 0; msg_i < rigid_bodies_len; ++msg_i)
            {
                // ref_val_6 is reused for each element; each id is appended in the order read.
                idx += xde_ref.deserialize(src, ref ref_val_6, idx);
                m_rigid_bodies_id.Add(ref_val_6);
            }

            
            idx += xde_string.deserialize(src, ref key, idx);
           
            idx += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, idx, ref map_sz);
            idx += xde_string.deserialize(src, ref key, idx);
            idx += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, idx, ref map_sz);
            string key_9 = "";
            idx += xde_string.deserialize(src, ref key_9, idx);
    
            // Parameters are read back as name, then use_gravity.
            idx += xde_string.deserialize(src, ref p_name, idx);
            idx += xde_string.deserialize(src, ref key_9, idx);
    
            idx += xde_bool.deserialize(src, ref p_use_gravity, idx);
     
            // Bytes consumed, counted from offset.
            return idx - offset; 
        }

        /// <summary>
        /// Call after deserialize. root_body and every rigid_bodies entry come from m_client by id,
        /// and clearing first leaves exactly one entry per stored id, in the same order; a cast
        /// throws if an id names a component of another type.
        /// </summary>
        public virtual void setup_references()
        {
                root_body = (RigidBody) m_client.getComponent(m_root_body_id);
                rigid_bodies.Clear();
                 for(int msg_i = 0; msg_i < m_rigid_bodies_id.Count; ++msg_i)
            {
                rigid_bodies.Add((RigidBody) m_client.getComponent(m_rigid_bodies_id[msg_i]));
            }
        }

        public virtual int update_state(byte[] buffer, int offset)
        {
            // Reports 0 bytes consumed, because a Model has no published values to decode.
            return 0;
        }

        /// <summary>
        /// Never set inside this class; callers drive it through Published.
        /// </summary>
        private bool new_published = false;
        /*
         * Return the value of the module's new_published variable
         */
        public bool Published
        {
            get {
                return new_published;
            }
            set {
                new_published = value;
            }
        }

        /*
         * Operation calls
         */
        private string op_key_getTauIndices;
        
        /// <summary>
        /// Raises onOperationStarted, awaits the server's pair_int_int for the given string, then
        /// raises onOperationEnded once the await returns.
        /// </summary>
        public async Task<pair_int_int> call_getTauIndicesAsync(string arg_1)
        {
            m_client.onOperationStarted.Invoke("getTauIndices");
            pair_int_int ret = await m_client.XsmClient.call_operation<pair_int_int, string>(op_key_getTauIndices, arg_1);
            m_client.onOperationEnded.Invoke("getTauIndices");
            return ret;
        }
    
        private string op_key_updateConfiguration;
        
        /// <summary>
        /// Same start, await and end pattern, sending a bool and returning the server's int.
        /// </summary>
        public async Task<int> call_updateConfigurationAsync(bool arg_1)
        {
            m_client.onOperationStarted.Invoke("updateConfiguration");
            int ret = await m_client.XsmClient.call_operation<int, bool>(op_key_updateConfiguration, arg_1);
            m_client.onOperationEnded.Invoke("updateConfiguration");
            return ret;
        }

        private string op_key_exportUrdf;

        /// <summary>Has the server write the model as a URDF file at the path given; true once written.</summary>
        public async Task<bool> call_exportUrdfAsync(string arg_1)
        {
            // Raises the start event before the request; the end event follows only after the
            // server's bool arrives.
            m_client.onOperationStarted.Invoke("exportUrdf");
            bool ret = await m_client.XsmClient.call_operation<bool, string>(op_key_exportUrdf, arg_1);
            m_client.onOperationEnded.Invoke("exportUrdf");
            return ret;
        }

    } //end of module Model
} //end of namespace xde.client.control
