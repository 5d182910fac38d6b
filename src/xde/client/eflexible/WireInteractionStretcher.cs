/*
 * Mirrors a stretcher component tied to one wire in a flexible-body simulation. size, serialize
 * and deserialize share one positional msgpack layout: a five-entry map of component_data, an
 * empty parent map, references holding the wire id, an empty sub_components map, and a six-entry
 * parameters map of doubles. Loading takes two steps: deserialize stores only the wire id, then
 * setup_references resolves it through the client. Runtime state arrives separately through
 * update_state, which overwrites the stored stretcher_state that read_state hands out.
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
    /// <summary>
    /// Client-side stretcher tied to one wire. It holds six stretcher parameters and keeps the last
    /// published stretcher_state.
    /// </summary>
    public class WireInteractionStretcher : IClientComponent
    {
        

        // references
        public WireInteraction wire = null;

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
                return "eflexible/WireInteractionStretcher";
            }
        }

        public virtual string getType() { return Type; }

        public void FillComponentData(component_data data)
        {
            m_xsm_component_data = data;
        }

        /// <summary>
        /// The six parameters are written and read in this declaration order, each as a key string
        /// followed by a double.
        /// </summary>
        public double p_stretcher_rest_length = xde_double.default_value();

        public double p_stretcher_force_law_linear_param = xde_double.default_value();

        public double p_stretcher_force_law_quadratic_param = xde_double.default_value();

        public double p_stretcher_elongation_at_break = xde_double.default_value();

        public double p_stretcher_radius_at_rest = xde_double.default_value();

        public double p_stretcher_radius_at_break = xde_double.default_value();
        
       
        public virtual List<IClientComponent> getSubComponents()
        {
            return new List<IClientComponent>();
        }

        public virtual List<string> getSubComponentsEntities()
        {
          
            return new List<string>();
        }

        /// <summary>
        /// Wire id read by deserialize. It stays -1 until a message is read, and setup_references
        /// turns it into the wire object.
        /// </summary>
        public long m_wire_id = -1;


        /// <summary>
        /// Replaced as a whole by FillComponentData or deserialize, and written first by serialize.
        /// </summary>
        protected component_data m_xsm_component_data = xde_component_data.default_value();

        public  WireInteractionStretcher(XdeClient client, long id)
        {
            m_client = client;
            m_id = id;
            // Until setup_references runs, serialize and size encode the missing wire as -1.
            this.wire = null;
           
            
        }
        /// <summary>
        /// Returns the exact byte count serialize writes. The parameters count of 6 and the key
        /// order must stay in step with serialize and deserialize.
        /// </summary>
        public virtual int size()
        {
            var r = 0;
            // Five top-level keys: component_data, parent, references, sub_components and
            // parameters.
            r += msgpack.xsm_headers.headerSize3(5);
            string key = "component_data";
            r += xde_string.size(ref key);
            r += xde_component_data.size(ref m_xsm_component_data);
            key = "parent";
            r += xde_string.size(ref key);
            r += msgpack.xsm_headers.headerSize3(0);
            key = "references";
            r += xde_string.size(ref key);
            r += msgpack.xsm_headers.headerSize3(1);
            key = "wire";
            r += xde_string.size(ref key);
            // A missing wire is encoded as reference -1, the same way serialize encodes it.
            long ref_wire = (wire != null) ? wire.getId() : -1;
            r += xde_ref.size(ref ref_wire);

            key = "sub_components";
            r += xde_string.size(ref key);
            r += msgpack.xsm_headers.headerSize3(0);
            key = "parameters";
            r += xde_string.size(ref key);
            // Six matches the six doubles below; adding a parameter means changing this count and
            // the map sizes in serialize and deserialize, plus the read sequence.
            r += msgpack.xsm_headers.headerSize3(6);
            key = "stretcher_rest_length";
            r += xde_string.size(ref key);
            r += xde_double.size(ref p_stretcher_rest_length);
            key = "stretcher_force_law_linear_param";
            r += xde_string.size(ref key);
            r += xde_double.size(ref p_stretcher_force_law_linear_param);
            key = "stretcher_force_law_quadratic_param";
            r += xde_string.size(ref key);
            r += xde_double.size(ref p_stretcher_force_law_quadratic_param);
            key = "stretcher_elongation_at_break";
            r += xde_string.size(ref key);
            r += xde_double.size(ref p_stretcher_elongation_at_break);
            key = "stretcher_radius_at_rest";
            r += xde_string.size(ref key);
            r += xde_double.size(ref p_stretcher_radius_at_rest);
            key = "stretcher_radius_at_break";
            r += xde_string.size(ref key);
            r += xde_double.size(ref p_stretcher_radius_at_break);
            return r;
        }
        public virtual int serialize(byte[] dest, int offset)
        {
            // r is the write cursor starting at offset; returning r - offset gives bytes written,
            // so starting at 10 and ending at 58 returns 48.
            var r = offset;

            // Each braced block below writes one top-level key and its value, in the same order
            // size counts them.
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
                r += xde_string.serialize(dest, "wire", r);
                // Uses the same -1 convention as size so the byte counts agree.
                long ref_wire = (wire != null) ? wire.getId() : -1;
                r += xde_ref.serialize(dest, ref_wire, r);
            }
            {
                r += xde_string.serialize(dest, "sub_components", r);
                r += msgpack.xsm_headers.serializeMapHeader(dest, 0, r);
            }
            {
                r += xde_string.serialize(dest, "parameters", r);
                r += msgpack.xsm_headers.serializeMapHeader(dest, 6, r);
                r += xde_string.serialize(dest, "stretcher_rest_length", r);
                r += xde_double.serialize(dest, p_stretcher_rest_length, r);
                r += xde_string.serialize(dest, "stretcher_force_law_linear_param", r);
                r += xde_double.serialize(dest, p_stretcher_force_law_linear_param, r);
                r += xde_string.serialize(dest, "stretcher_force_law_quadratic_param", r);
                r += xde_double.serialize(dest, p_stretcher_force_law_quadratic_param, r);
                r += xde_string.serialize(dest, "stretcher_elongation_at_break", r);
                r += xde_double.serialize(dest, p_stretcher_elongation_at_break, r);
                r += xde_string.serialize(dest, "stretcher_radius_at_rest", r);
                r += xde_double.serialize(dest, p_stretcher_radius_at_rest, r);
                r += xde_string.serialize(dest, "stretcher_radius_at_break", r);
                r += xde_double.serialize(dest, p_stretcher_radius_at_break, r);
            }
            return r - offset;
        }
        /// <summary>
        /// Reads fields strictly by position. The key strings and map sizes are read only to
        /// advance the offset, so the field order must match serialize.
        /// </summary>
        public virtual int deserialize(byte[] src, int offset)
        {
            var r = offset;
            string key = "";
            var map_size = 0;
            // map_size is overwritten by every header read and never checked, so a message with
            // other counts is still read by position.
            r += msgpack.xsm_headers.deserializeMapHeader(src, r, ref map_size);
            r += xde_string.deserialize(src, ref key, r); // "component_data"{  }
            r += xde_component_data.deserialize(src, ref m_xsm_component_data, r);
            r += xde_string.deserialize(src, ref key, r); // "parent"
            r += msgpack.xsm_headers.deserializeMapHeader(src, r, ref map_size); // { 0 }

            r += xde_string.deserialize(src, ref key, r); // "references"
            r += msgpack.xsm_headers.deserializeMapHeader(src, r, ref map_size); // { 1 }
            string ref_name;
            ref_name = "";
            // The reference key is read only to move the cursor.
            r += xde_string.deserialize(src, ref ref_name, r);
            // Only the id is stored. The wire object is looked up in setup_references.
            r += xde_ref.deserialize(src, ref m_wire_id, r);

            r += xde_string.deserialize(src, ref key, r); // "sub_components"
            r += msgpack.xsm_headers.deserializeMapHeader(src, r, ref map_size); // { 0 }

            r += xde_string.deserialize(src, ref key, r); // "parameters"
            r += msgpack.xsm_headers.deserializeMapHeader(src, r, ref map_size); // { 6 }

            string name;
            // Each parameter name is discarded and the value goes to the field at that position,
            // so a reordered message would fill the wrong parameters.
            name = ""; r += xde_string.deserialize(src, ref name, r);
            r += xde_double.deserialize(src, ref p_stretcher_rest_length, r);
            name = ""; r += xde_string.deserialize(src, ref name, r);
            r += xde_double.deserialize(src, ref p_stretcher_force_law_linear_param, r);
            name = ""; r += xde_string.deserialize(src, ref name, r);
            r += xde_double.deserialize(src, ref p_stretcher_force_law_quadratic_param, r);
            name = ""; r += xde_string.deserialize(src, ref name, r);
            r += xde_double.deserialize(src, ref p_stretcher_elongation_at_break, r);
            name = ""; r += xde_string.deserialize(src, ref name, r);
            r += xde_double.deserialize(src, ref p_stretcher_radius_at_rest, r);
            name = ""; r += xde_string.deserialize(src, ref name, r);
            r += xde_double.deserialize(src, ref p_stretcher_radius_at_break, r);

            // Returns the bytes consumed, so the caller can move to the next component.
            return r - offset;
        }
        /// <summary>
        /// Must run after deserialize. The cast throws if the id names a component that is not a
        /// WireInteraction.
        /// </summary>
        public virtual void setup_references()
        {
         
            wire = (WireInteraction)m_client.getComponent( m_wire_id);
        }
        /// <summary>
        /// Reads an array header followed by one stretcher_state, and returns the bytes consumed
        /// from offset. The array length is not used.
        /// </summary>
        public virtual int update_state(byte[] /*[in ]*/ buffer     /*[in ]*/, int /*[in ]*/ offset)
        {
            int r = 0;
            var buffer_size = 0;
            // r counts from zero and each read starts at offset + r, so the return value is a byte
            // count, not an absolute offset.
            r += msgpack.xsm_headers.deserializeArrayHeader(buffer, offset + r, ref buffer_size);
            // The stored state is overwritten in place by each call.
            r += xde_types.eflexible.xde_stretcher_state.deserialize(buffer, ref this.m_published_state, offset + r); return r;
        }

     /// <summary>
     /// Only stored and returned; nothing in this class reads or sets it.
     /// </summary>
     private bool new_published = false;
     public bool Published { get { return this.new_published; } set { this.new_published = value; } }

        /// <summary>
        /// Starts at the default value, so read_state before any update_state returns that default.
        /// </summary>
        private xde_types.eflexible.stretcher_state m_published_state = xde_types.eflexible.xde_stretcher_state.default_value();
        /// <summary>
        /// Returns the latest state from update_state, or the default value if none has arrived
        /// yet.
        /// </summary>
        public void read_state(ref xde_types.eflexible.stretcher_state value) { value = this.m_published_state; }
    }

} // namespace xde.client.eflexible
