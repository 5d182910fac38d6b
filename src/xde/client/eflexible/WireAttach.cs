/*
 * Models one attachment point of a wire on a rigid body and converts it to and from a msgpack map
 * with five keys: component_data, parent, references, sub_components and parameters. size adds up
 * the bytes that serialize writes, and deserialize reads the same layout back by position.
 * Deserializing stores only the body's id in m_body_id. setup_references must run afterwards to
 * turn that id into the body object through the client. serialize takes the id from body, not from
 * m_body_id, so the reference only round-trips after setup_references has run.
 */
using System;
using System.Collections.Generic;

using xde_types;
using xde.client.core;
using UnityEngine;
using xsm.serialization.msgpack;
using msgpack = xsm.serialization.msgpack;
using xsm;

namespace xde.client.eflexible
{
    public class WireAttach : IClientComponent
    {
        

        // references
        public RigidBody body = null;

        /// <summary>
        /// Identity given to the constructor and returned by getId; WireInteraction writes this
        /// value as its reference to the attach point.
        /// </summary>
        protected long m_id = 0;
        protected XdeClient m_client = null;
        protected int m_client_id = 0;

        public long getId()
        {
            return m_id;
        }

        public int getClientId() { return m_client_id; }
        public void setClientId(int id) { m_client_id = id; }

        public static string Type
        {
            get
            {
                return "eflexible/WireAttach";
            }
        }

        public virtual string getType() { return Type; }

        /// <summary>
        /// Replaces the block written under the component_data key; a later deserialize overwrites
        /// it again.
        /// </summary>
        public void FillComponentData(component_data data)
        {
            m_xsm_component_data = data;
        }

        /// <summary>
        /// The only entry of the parameters map, sized and written through xde_vector_vector3d.
        /// </summary>
        public vector_vector3d p_position = xde_vector_vector3d.default_value();

       
        public virtual List<IClientComponent> getSubComponents()
        {
            return new List<IClientComponent>();
        }

        public virtual List<string> getSubComponentsEntities()
        {
          
            return new List<string>();
        }

        /// <summary>
        /// Body id read by deserialize and looked up by setup_references; it stays -1 until a
        /// deserialize, which is also the value serialize writes while body is null.
        /// </summary>
        public long m_body_id = -1;


        protected component_data m_xsm_component_data = xde_component_data.default_value();

        /// <summary>
        /// body starts null, so size and serialize count and write -1 for the reference until
        /// setup_references assigns it.
        /// </summary>
        public  WireAttach(XdeClient client, long id)
        {
            m_client = client;
            m_id = id;
            this.body = null;
           
            
        }
        /// <summary>
        /// Adds the same pieces in the same order as serialize, so that a buffer of this size holds
        /// exactly what serialize writes; a change to either method has to be mirrored in the
        /// other.
        /// </summary>
        public virtual int size()
        {
            var r = 0;
            r += msgpack.xsm_headers.headerSize3(5);
            string key = "component_data";
            r += xde_string.size(ref key);
            r += xde_component_data.size(ref m_xsm_component_data);
            key = "parent";
            r += xde_string.size(ref key);
            // parent and sub_components are written as empty maps, so only their headers count.
            r += msgpack.xsm_headers.headerSize3(0);
            key = "references";
            r += xde_string.size(ref key);
            r += msgpack.xsm_headers.headerSize3(1);
            key = "body";
            r += xde_string.size(ref key);
            // Same rule as serialize: a null body is counted as the id -1.
            long ref_body = (body != null) ? body.getId() : -1;
            r += xde_ref.size(ref ref_body);

            key = "sub_components";
            r += xde_string.size(ref key);
            r += msgpack.xsm_headers.headerSize3(0);
            key = "parameters";
            r += xde_string.size(ref key);
            r += msgpack.xsm_headers.headerSize3(1);
            key = "position";
            r += xde_string.size(ref key);
            r += xde_vector_vector3d.size(ref p_position);
            return r;
        }
        /// <summary>
        /// Writes starting at offset and returns the number of bytes written, not the end position;
        /// dest needs room for size() bytes from offset.
        /// </summary>
        public virtual int serialize(byte[] dest, int offset)
        {
            var r = offset;

            r += msgpack.xsm_headers.serializeMapHeader(dest, 5, r);
            {
                r += xde_string.serialize(dest, "component_data", r);
                r += xde_component_data.serialize(dest, m_xsm_component_data, r);
            }
            {
                r += xde_string.serialize(dest, "parent", r);
                r += msgpack.xsm_headers.serializeMapHeader(dest, 0, r);
            }
            {
                r += xde_string.serialize(dest, "references", r);
                r += msgpack.xsm_headers.serializeMapHeader(dest, 1, r);
                r += xde_string.serialize(dest, "body", r);
                long ref_body = (body != null) ? body.getId() : -1;
                r += xde_ref.serialize(dest, ref_body, r);
            }
            {
                r += xde_string.serialize(dest, "sub_components", r);
                r += msgpack.xsm_headers.serializeMapHeader(dest, 0, r);
            }
            {
                r += xde_string.serialize(dest, "parameters", r);
                r += msgpack.xsm_headers.serializeMapHeader(dest, 1, r);
                r += xde_string.serialize(dest, "position", r);
                r += xde_vector_vector3d.serialize(dest, p_position, r);
            }
            return r - offset;
        }
        /// <summary>
        /// Reads by position only: keys and map counts go into locals and are discarded, so the
        /// input must hold the five entries, the one reference and the one parameter in exactly
        /// serialize's order. Returns the bytes consumed.
        /// </summary>
        public virtual int deserialize(byte[] src, int offset)
        {
            var r = offset;
            string key = "";
            var map_size = 0;
            r += msgpack.xsm_headers.deserializeMapHeader(src, r, ref map_size);
            r += xde_string.deserialize(src, ref key, r); // "component_data"{  }
            r += xde_component_data.deserialize(src, ref m_xsm_component_data, r);
            r += xde_string.deserialize(src, ref key, r); // "parent"
            r += msgpack.xsm_headers.deserializeMapHeader(src, r, ref map_size); // { 0 }

            r += xde_string.deserialize(src, ref key, r); // "references"
            r += msgpack.xsm_headers.deserializeMapHeader(src, r, ref map_size); // { 1 }
            string ref_name;
            ref_name = "";
            // The reference's key is skipped; m_body_id takes whatever id follows it.
            r += xde_string.deserialize(src, ref ref_name, r);
            r += xde_ref.deserialize(src, ref m_body_id, r);

            r += xde_string.deserialize(src, ref key, r); // "sub_components"
            r += msgpack.xsm_headers.deserializeMapHeader(src, r, ref map_size); // { 0 }

            r += xde_string.deserialize(src, ref key, r); // "parameters"
            r += msgpack.xsm_headers.deserializeMapHeader(src, r, ref map_size); // { 1 }

            string name;
            name = ""; r += xde_string.deserialize(src, ref name, r);
            r += xde_vector_vector3d.deserialize(src, ref p_position, r);

            return r - offset;
        }
        /// <summary>
        /// Must run after deserialize has set m_body_id. A result that is not a RigidBody throws
        /// InvalidCastException at the cast; a null result leaves body null.
        /// </summary>
        public virtual void setup_references()
        {
         
            body = (RigidBody)m_client.getComponent( m_body_id);
        }
        /// <summary>
        /// Reports zero bytes read and leaves the buffer untouched, since this component keeps no
        /// published state.
        /// </summary>
        public virtual int update_state(byte[] /*[in ]*/ buffer     /*[in ]*/, int /*[in ]*/ offset)
        {
            return 0;
        }

     private bool new_published = false;
     public bool Published { get { return this.new_published; } set { this.new_published = value; } }
    }

} // namespace xde.client.eflexible
