/*
 * Mirrors a wire between attach points: it holds the wire's physical parameters, a list of
 * WireAttach references, a published state and four remote operations. Serialization uses the same
 * five-key msgpack map as WireAttach. Its references entry holds an array of attach-point ids, and
 * its parameters map has ten entries. size must count exactly what serialize writes. deserialize
 * fills only m_attach_points_id, and setup_references then resolves those ids into attach_points
 * through the client, so references are resolved in a separate step after reading. update_state
 * decodes an incoming wire_state into a private field that read_state hands out. The operation
 * wrappers send calls keyed by this component's id and bracket each call with the client's start
 * and end events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using xde_types;
using xde.client.core;
using UnityEngine;
using xsm.serialization.msgpack;
using msgpack = xsm.serialization.msgpack;
using xsm;

namespace xde.client.eflexible
{
    public class WireInteraction : IClientComponent
    {
        
        // references
        public List<WireAttach> attach_points;
        /// <summary>
        /// Ids read by deserialize, in wire order; setup_references turns entry i into
        /// attach_points[i]. Each deserialize clears and refills this list.
        /// </summary>
        public List<long> m_attach_points_id;

        /// <summary>
        /// The operation keys below are built from this id once, in the constructor.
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
                return "eflexible/WireInteraction";
            }
        }

        public virtual string getType() { return Type; }

        public void FillComponentData(component_data data)
        {
            m_xsm_component_data = data;
        }

        public string p_name = xde_string.default_value();
        public bool p_enabled_at_start = xde_bool.default_value();
        public double p_rest_length = xde_double.default_value();
        public double p_axialStiffness = xde_double.default_value();
        public double p_dampingFactor = xde_double.default_value();
        public double p_wireRadius = xde_double.default_value();
        public int p_resolution = xde_int.default_value();

        public double p_MinimumBreakingForce = xde_double.default_value();

        public double p_safeWorkingLoad = xde_double.default_value();

        /// <summary>
        /// Written as the tenth parameter entry, apart from the attach_points references.
        /// </summary>
        public vector_int p_attach_points_index = xde_vector_int.default_value();


        /// <summary>
        /// Full keys passed to XsmClient.call_operation by the wrappers below, filled in by the
        /// constructor.
        /// </summary>
        private string op_key_initSlackVariable;
        private string op_key_setEnabled;
        private string op_key_setMinimumBreakingForce;
        private string op_key_setRestLength;
        /// <summary>
        /// Each wrapper raises onOperationStarted with the operation's name, awaits the remote call
        /// on its key, raises onOperationEnded and returns the call's int result. If the awaited
        /// call throws, the exception propagates and onOperationEnded is not raised for that call.
        /// </summary>
        public async Task<int> call_initSlackVariableAsync()
        {
            m_client.onOperationStarted.Invoke("initSlackVariable"); int r = await this.m_client.XsmClient.call_operation<int>(this.op_key_initSlackVariable); m_client.onOperationEnded.Invoke("initSlackVariable"); return r;
        }
        public async Task<int> call_setEnabledAsync(bool arg_1)
        {
            // The bool is sent as the operation's single argument.
            m_client.onOperationStarted.Invoke("setEnabled"); int r = await this.m_client.XsmClient.call_operation<int, bool>(this.op_key_setEnabled, arg_1); m_client.onOperationEnded.Invoke("setEnabled"); return r;
        }
        public async Task<int> call_setMinimumBreakingForceAsync(double arg_1)
        {
            // The double is sent as the single argument, in the same pattern as setRestLength
            // below.
            m_client.onOperationStarted.Invoke("setMinimumBreakingForce"); int r = await this.m_client.XsmClient.call_operation<int, double>(this.op_key_setMinimumBreakingForce, arg_1); m_client.onOperationEnded.Invoke("setMinimumBreakingForce"); return r;
        }
        public async Task<int> call_setRestLengthAsync(double arg_1)
        {
            m_client.onOperationStarted.Invoke("setRestLength"); int r = await this.m_client.XsmClient.call_operation<int, double>(this.op_key_setRestLength, arg_1); m_client.onOperationEnded.Invoke("setRestLength"); return r;
        }

        protected component_data m_xsm_component_data = xde_component_data.default_value();

        /// <summary>
        /// Both lists start empty, so size, serialize and setup_references can run before any
        /// deserialize. The keys embed the id: with id 7, the setEnabled key becomes
        /// "xsm.eflexible.WireInteraction.7.operation.setEnabled".
        /// </summary>
        public  WireInteraction(XdeClient client, long id)
        {
            m_client = client;
            m_id = id;
            this.attach_points = new List<WireAttach>(); this.m_attach_points_id = new List<long>();
            this.op_key_initSlackVariable = "xsm.eflexible.WireInteraction." + this.getId() + ".operation.initSlackVariable";
            this.op_key_setEnabled = "xsm.eflexible.WireInteraction." + this.getId() + ".operation.setEnabled";
            this.op_key_setMinimumBreakingForce = "xsm.eflexible.WireInteraction." + this.getId() + ".operation.setMinimumBreakingForce";
            this.op_key_setRestLength = "xsm.eflexible.WireInteraction." + this.getId() + ".operation.setRestLength";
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
        /// Counts bytes piece by piece in serialize's order. The references part grows with
        /// attach_points: one header plus one ref size per entry, with null entries counted as -1.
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
            r += msgpack.xsm_headers.headerSize3(0);
            key = "references";
            r += xde_string.size(ref key);
            r += msgpack.xsm_headers.headerSize3(1);
            key = "attach_points";// list key
            r += xde_string.size(ref key);
            r += msgpack.xsm_headers.headerSize3(this.attach_points.Count);// create list header
            for (int i = 0; i < this.attach_points.Count; i++)
            { //write list
                long ref_body = (this.attach_points[i] != null) ? this.attach_points[i].getId() : -1;
                r += xde_ref.size(ref ref_body);
            }
            key = "sub_components";
            r += xde_string.size(ref key);
            r += msgpack.xsm_headers.headerSize3(0);
            key = "parameters";
            r += xde_string.size(ref key);
            // Ten entries, matching the ten key-value pairs counted below and the header count in
            // serialize.
            r += msgpack.xsm_headers.headerSize3(10);
            key = "name";
            r += xde_string.size(ref key);
            r += xde_string.size(ref this.p_name);
            key = "enabled_at_start";
            r += xde_string.size(ref key);
            r += xde_bool.size(ref this.p_enabled_at_start);
            key = "rest_length";
            r += xde_string.size(ref key);
            r += xde_double.size(ref this.p_rest_length);
            key = "axialStiffness";
            r += xde_string.size(ref key);
            r += xde_double.size(ref this.p_axialStiffness);
            key = "dampingFactor";
            r += xde_string.size(ref key);
            r += xde_double.size(ref this.p_dampingFactor);
            key = "wireRadius";
            r += xde_string.size(ref key);
            r += xde_double.size(ref this.p_wireRadius);
            key = "resolution";
            r += xde_string.size(ref key);
            r += xde_int.size(ref this.p_resolution);
            key = "MinimumBreakingForce";
            r += xde_string.size(ref key);
            r += xde_double.size(ref this.p_MinimumBreakingForce);
            key = "safeWorkingLoad";
            r += xde_string.size(ref key);
            r += xde_double.size(ref this.p_safeWorkingLoad);
            key = "attach_points_index";
            r += xde_string.size(ref key);
            r += xde_vector_int.size(ref p_attach_points_index);
            return r;
        }
        /// <summary>
        /// Writes starting at offset and returns the bytes written. Ids come from the resolved
        /// attach_points objects, not from m_attach_points_id, so after a deserialize the array
        /// still reflects the previous attach_points until setup_references runs; for a new
        /// instance it is empty.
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
                r += xde_string.serialize(dest, "attach_points", r);// list key
                r += msgpack.xsm_headers.serializeArrayHeader(dest, this.attach_points.Count, r); // create list header
                for (int i = 0; i < this.attach_points.Count; i++)
                { //write list
                    // A null entry, such as one left by a failed lookup in setup_references, is
                    // written as -1.
                    long ref_body = (this.attach_points[i] != null) ? this.attach_points[i].getId() : -1;
                    r += xde_ref.serialize(dest, ref_body, r);
                }
            }
            {
                r += xde_string.serialize(dest, "sub_components", r);
                r += msgpack.xsm_headers.serializeMapHeader(dest, 0, r);
            }
            {
                r += xde_string.serialize(dest, "parameters", r);
                // The count must stay 10 and match the pairs below, because deserialize reads
                // exactly these ten values in this order.
                r += msgpack.xsm_headers.serializeMapHeader(dest, 10, r);
                r += xde_string.serialize(dest, "name", r);
                r += xde_string.serialize(dest, this.p_name, r);
                r += xde_string.serialize(dest, "enabled_at_start", r);
                r += xde_bool.serialize(dest, this.p_enabled_at_start, r);
                r += xde_string.serialize(dest, "rest_length", r);
                r += xde_double.serialize(dest, this.p_rest_length, r);
                r += xde_string.serialize(dest, "axialStiffness", r);
                r += xde_double.serialize(dest, this.p_axialStiffness, r);
                r += xde_string.serialize(dest, "dampingFactor", r);
                r += xde_double.serialize(dest, this.p_dampingFactor, r);
                r += xde_string.serialize(dest, "wireRadius", r);
                r += xde_double.serialize(dest, this.p_wireRadius, r);
                r += xde_string.serialize(dest, "resolution", r);
                r += xde_int.serialize(dest, this.p_resolution, r);
                r += xde_string.serialize(dest, "MinimumBreakingForce", r);
                r += xde_double.serialize(dest, this.p_MinimumBreakingForce, r);
                r += xde_string.serialize(dest, "safeWorkingLoad", r);
                r += xde_double.serialize(dest, this.p_safeWorkingLoad, r);
                r += xde_string.serialize(dest, "attach_points_index", r);
                r += xde_vector_int.serialize(dest, p_attach_points_index, r);
            }
            return r - offset;
        }
        /// <summary>
        /// Reads by position only: keys and map counts go into locals and are discarded, so the
        /// input must follow serialize's order exactly. Returns the bytes consumed. attach_points
        /// is not touched here.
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
            // The reference's key, attach_points in serialize's output, is read and not checked.
            r += xde_string.deserialize(src, ref ref_name, r);
            var ref_size = -1;
            r += msgpack.xsm_headers.deserializeArrayHeader(src, r, ref ref_size);
            long ref_item = -1;
            // Capacity is raised before Clear so that a long list is not regrown item by item. For
            // example, an array header of 3 appends three ids in wire order. A size below 1 leaves
            // the list empty.
            if (this.m_attach_points_id.Capacity < ref_size) this.m_attach_points_id.Capacity = ref_size;
            this.m_attach_points_id.Clear();
            for (int i = 0; i < ref_size; i++)
            {
                r += xde_ref.deserialize(src, ref ref_item, r); this.m_attach_points_id.Add(ref_item);
            }

            r += xde_string.deserialize(src, ref key, r); // "sub_components"
            r += msgpack.xsm_headers.deserializeMapHeader(src, r, ref map_size); // { 0 }

            r += xde_string.deserialize(src, ref key, r); // "parameters"
            r += msgpack.xsm_headers.deserializeMapHeader(src, r, ref map_size); // { 10 }

            // Each parameter's key is read into name and dropped. The values land in fields purely
            // by position, so swapping two entries in serialize would put, for example, the rest
            // length into axialStiffness.
            string name;
            name = ""; r += xde_string.deserialize(src, ref name, r);
            r += xde_string.deserialize(src, ref this.p_name, r);
            name = ""; r += xde_string.deserialize(src, ref name, r);
            r += xde_bool.deserialize(src, ref this.p_enabled_at_start, r);
            name = ""; r += xde_string.deserialize(src, ref name, r);
            r += xde_double.deserialize(src, ref this.p_rest_length, r);
            name = ""; r += xde_string.deserialize(src, ref name, r);
            r += xde_double.deserialize(src, ref this.p_axialStiffness, r);
            name = ""; r += xde_string.deserialize(src, ref name, r);
            r += xde_double.deserialize(src, ref this.p_dampingFactor, r);
            name = ""; r += xde_string.deserialize(src, ref name, r);
            r += xde_double.deserialize(src, ref this.p_wireRadius, r);
            name = ""; r += xde_string.deserialize(src, ref name, r);
            r += xde_int.deserialize(src, ref this.p_resolution, r);
            name = ""; r += xde_string.deserialize(src, ref name, r);
            r += xde_double.deserialize(src, ref this.p_MinimumBreakingForce, r);
            name = ""; r += xde_string.deserialize(src, ref name, r);
            r += xde_double.deserialize(src, ref this.p_safeWorkingLoad, r);
            name = ""; r += xde_string.deserialize(src, ref name, r);
            r += xde_vector_int.deserialize(src, ref p_attach_points_index, r);

            return r - offset;
        }
        /// <summary>
        /// Clears attach_points first, so a second call replaces the entries instead of appending
        /// them. A null or wrong-type lookup result is added as null or throws on the cast.
        /// </summary>
        public virtual void setup_references()
        {
            attach_points.Clear();
            for (int i = 0; i < this.m_attach_points_id.Count; i++)
            {
                // Keeps indices aligned: attach_points[i] comes from m_attach_points_id[i].
                attach_points.Add((WireAttach)m_client.getComponent(this.m_attach_points_id[i]));
            }
         
        }
        /// <summary>
        /// Reads an array header, then decodes one wire_state from the bytes after it into
        /// m_published_state. Returns the bytes consumed counted from offset, so the header plus
        /// the state.
        /// </summary>
        public virtual int update_state(byte[] /*[in ]*/ buffer     /*[in ]*/, int /*[in ]*/ offset)
        {
            int r = 0;
            var buffer_size = 0;
            r += msgpack.xsm_headers.deserializeArrayHeader(buffer, offset + r, ref buffer_size);
            r += xde_types.eflexible.xde_wire_state.deserialize(buffer, ref this.m_published_state, offset + r); return r;
        }

     /// <summary>
     /// Flag that is stored and returned as set; nothing in this class changes it.
     /// </summary>
     private bool new_published = false;
     public bool Published { get { return this.new_published; } set { this.new_published = value; } }

        /// <summary>
        /// Most recent wire_state decoded by update_state; it holds the default value until the
        /// first update.
        /// </summary>
        private xde_types.eflexible.wire_state m_published_state = xde_types.eflexible.xde_wire_state.default_value();
        /// <summary>
        /// Gives back the state from the latest update_state, or the default if none has run yet.
        /// </summary>
        public void read_state(ref xde_types.eflexible.wire_state value) { value = this.m_published_state; }
    }

} // namespace xde.client.eflexible
