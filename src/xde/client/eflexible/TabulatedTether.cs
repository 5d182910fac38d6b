/*
 * Client-side component for a tether between two rigid bodies, whose parameters are a name, a
 * tabulated field, one offset per body and a start-enabled flag. serialize writes it as a
 * five-entry map: component data, an empty parent, the two body references, empty sub-components
 * and the five parameters. size() predicts the byte count of that map, and deserialize reads it
 * back in the same fixed order. deserialize only stores the referenced body ids; setup_references
 * must run afterwards to turn them into RigidBody objects through the client. update_state takes
 * in the forces published for each body, read_force_A and read_force_B hand them out, and
 * call_set_enabledAsync sends an enable switch through the client as a named operation.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using xsm.serialization.msgpack;

using xde.client.core;
using xde.unity.math;

namespace xde.client.eflexible {
/// <summary>
/// Implements IClientComponent; wireModuleFactory builds it when asked for the same string that
/// Type returns.
/// </summary>
public class TabulatedTether :IClientComponent
{
    /// <summary>
    /// Resolved body at the first end. It stays null until setup_references runs, and serialize
    /// writes the id -1 for it while it is null.
    /// </summary>
    public RigidBody bodyA;
    /// <summary>
    /// Same rules as bodyA, for the second end.
    /// </summary>
    public RigidBody bodyB;




        /// <summary>
        /// Fixed at construction and also built into op_key_set_enabled, so the operation key
        /// always names the id the object was created with.
        /// </summary>
        protected long m_id;
        protected XdeClient m_client;
        /// <summary>
        /// Kept apart from m_id and touched only by setClientId and getClientId.
        /// </summary>
        protected int m_client_id;
        
        public long getId() { return m_id; }
        public int getClientId() {return m_client_id;}
    	public void setClientId(int id) {m_client_id = id;} 

        /// <summary>
        /// Must stay equal to the string tested in wireModuleFactory.createComponent, or that
        /// factory will no longer create this class.
        /// </summary>
        static public string Type {  get {return @"eflexible/TabulatedTether"; } }
        public virtual string getType() { return TabulatedTether.Type; }


        /// <summary>
        /// Stores the given object as it is; serialize writes it as the component_data entry and
        /// deserialize replaces it.
        /// </summary>
        public void FillComponentData( xde_types.component_data data)
        {
           m_xsm_component_data = data;
        }


        // parameters
        public string p_name = xde_types.xde_string.default_value();
/// <summary>
/// Its default value and its byte form both come from the xde_tabulated_field serializer.
/// </summary>
public xde_types.eflexible.tabulated_field p_field = xde_types.eflexible.xde_tabulated_field.default_value();
public Vector3d p_offsetA = xde_types.xde_vector3d.default_value();
public Vector3d p_offsetB = xde_types.xde_vector3d.default_value();
public bool p_enabledAtStart = xde_types.xde_bool.default_value();

        // references
        public long m_bodyA_id = -1;
/// <summary>
/// Like m_bodyA_id above, this is filled only by deserialize and read only by setup_references,
/// while serialize takes the id from the bodyB object instead, so the two can disagree until
/// references are set up.
/// </summary>
public long m_bodyB_id = -1;


        // internal data

        protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();


        // local data
        private Vector3d m_published_force_A = xde_types.xde_vector3d.default_value();
        /// <summary>
        /// Both forces start as the default vector and keep the last values parsed by update_state.
        /// </summary>
        private Vector3d m_published_force_B = xde_types.xde_vector3d.default_value();

        private string op_key_set_enabled;
        

        /// <summary>
        /// Read and written only through Published; no other member of this class changes it.
        /// </summary>
        private bool new_published; // flag to see if new data is present


        public TabulatedTether(XdeClient client, long id) 
        {
            m_client = client;
            m_id = id;
            bodyA = null;
            bodyB = null;
            // Built once from the id. For example, id 42 gives
            // xsm.eflexible.TabulatedTether.42.operation.set_enabled.
            op_key_set_enabled = "xsm.eflexible.TabulatedTether." + getId().ToString() + ".operation.set_enabled";

        }



        // include other components
        public virtual System.Collections.Generic.List<IClientComponent> getSubComponents()
        {
            // Returns a new empty list on each call, so this component reports no sub-components.
            System.Collections.Generic.List<IClientComponent> _subc = new System.Collections.Generic.List<IClientComponent> { 
                            };
            return _subc;
        }

        /// <summary>
        /// Also returns a new empty list on each call.
        /// </summary>
        public virtual System.Collections.Generic.List<string> getSubComponentsEntities()
        {
            System.Collections.Generic.List<string> _subc = new System.Collections.Generic.List<string> { 
                            };
            return _subc;
        }

        // serialization
        public virtual int size()
        {
            int size = 0;
            // Must add up exactly the bytes serialize writes, piece by piece in the same order.
            // headerSize3(5) is the header of the outer map with its five entries.
            size += global::xsm.serialization.msgpack.xsm_headers.headerSize3(5);
            // component data
            string a_0 = "component_data";
            size += global::xde_types.xde_string.size(ref a_0);
            size += global::xde_types.xde_component_data.size(ref m_xsm_component_data);
            // parent
            string a_1 = "parent";
            size += global::xde_types.xde_string.size(ref a_1);
            // parent is always an empty map, so only its header counts.
            size += global::xsm.serialization.msgpack.xsm_headers.headerSize3(0);         

            // references
            string a_2 = "references";
            size += global::xde_types.xde_string.size(ref a_2);
            // The references map holds two entries, bodyA and bodyB, each a key string followed by
            // a ref.
            size += global::xsm.serialization.msgpack.xsm_headers.headerSize3(2);         

            string a_3 = "bodyA";
            size += global::xde_types.xde_string.size(ref a_3);
            // An unset body counts as the id -1, which is the same value serialize writes.
            long bodyA_id = bodyA != null ? bodyA.getId() : -1;
            size += global::xde_types.xde_ref.size(ref bodyA_id);
            string a_4 = "bodyB";
            size += global::xde_types.xde_string.size(ref a_4);
            long bodyB_id = bodyB != null ? bodyB.getId() : -1;
            size += global::xde_types.xde_ref.size(ref bodyB_id);

            // sub_components
            string a_5 = "sub_components";
            size += global::xde_types.xde_string.size(ref a_5);
            size += global::xsm.serialization.msgpack.xsm_headers.headerSize3(0);         

            // parameters
            string a_6 = "parameters";
            size += global::xde_types.xde_string.size(ref a_6);
            // One entry for each of the five name and value pairs counted below.
            size += global::xsm.serialization.msgpack.xsm_headers.headerSize3(5);         

                string a_7_0 = "name";
                size += global::xde_types.xde_string.size(ref a_7_0);
                size += global::xde_types.xde_string.size(ref p_name);
                string a_7_1 = "field";
                size += global::xde_types.xde_string.size(ref a_7_1);
                size += global::xde_types.eflexible.xde_tabulated_field.size(ref p_field);
                string a_7_2 = "offsetA";
                size += global::xde_types.xde_string.size(ref a_7_2);
                size += global::xde_types.xde_vector3d.size(ref p_offsetA);
                string a_7_3 = "offsetB";
                size += global::xde_types.xde_string.size(ref a_7_3);
                size += global::xde_types.xde_vector3d.size(ref p_offsetB);
                string a_7_4 = "enabledAtStart";
                size += global::xde_types.xde_string.size(ref a_7_4);
                size += global::xde_types.xde_bool.size(ref p_enabledAtStart);

                return size;

        }
   	
        /// <summary>
        /// Writes into dest starting at offset and returns the number of bytes written. The running
        /// size is both the return value and the write cursor, so each piece lands right after the
        /// previous one. dest must have room for size() bytes from offset.
        /// </summary>
        public virtual int serialize(byte[] dest, int offset)
        {
            int size = 0;
            size += global::xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, offset + size);
            //component data
            size += global::xde_types.xde_string.serialize(dest, "component_data", offset + size);
            size += global::xde_types.xde_component_data.serialize(dest, m_xsm_component_data, offset + size);

            // parent
                        size += global::xde_types.xde_string.serialize(dest, "parent", offset + size);
            size += global::xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, offset + size);
            
            // references
                        size += global::xde_types.xde_string.serialize(dest, "references", offset + size);
            size += global::xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 2, offset + size);
            size += global::xde_types.xde_string.serialize(dest, "bodyA", offset + size);
            // The id comes from the live body object, not from m_bodyA_id.
            long bodyA_id = bodyA != null ? bodyA.getId() : -1;
            size += global::xde_types.xde_ref.serialize(dest, bodyA_id, offset + size);
            size += global::xde_types.xde_string.serialize(dest, "bodyB", offset + size);
            long bodyB_id = bodyB != null ? bodyB.getId() : -1;
            size += global::xde_types.xde_ref.serialize(dest, bodyB_id, offset + size);
 
            // components
            size += global::xde_types.xde_string.serialize(dest, "sub_components", offset + size);
            size += global::xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, offset + size);

            // parameters
            size += global::xde_types.xde_string.serialize(dest, "parameters", offset + size);
            size += global::xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, offset + size);
            
            
                size += global::xde_types.xde_string.serialize(dest, "name", offset + size);
                size += global::xde_types.xde_string.serialize(dest, p_name, offset + size);
                size += global::xde_types.xde_string.serialize(dest, "field", offset + size);
                size += global::xde_types.eflexible.xde_tabulated_field.serialize(dest, p_field, offset + size);
                size += global::xde_types.xde_string.serialize(dest, "offsetA", offset + size);
                size += global::xde_types.xde_vector3d.serialize(dest, p_offsetA, offset + size);
                size += global::xde_types.xde_string.serialize(dest, "offsetB", offset + size);
                size += global::xde_types.xde_vector3d.serialize(dest, p_offsetB, offset + size);
                size += global::xde_types.xde_string.serialize(dest, "enabledAtStart", offset + size);
                size += global::xde_types.xde_bool.serialize(dest, p_enabledAtStart, offset + size);

            return size;

        }

        /// <summary>
        /// Reads the layout that serialize writes, strictly by position. Every key string is read
        /// and then ignored, and the map lengths read into array_length are never checked, so a
        /// change to the entry order on either side breaks reading.
        /// </summary>
        public virtual int deserialize(byte[] src, int offset)
        {
            int size = 0;
            int array_length = 0;
            string key = "";
    
            size += global::xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, offset + size, ref array_length);
            //component data
            size += global::xde_types.xde_string.deserialize(src, ref key, offset + size);
            // Replaces whatever FillComponentData stored before.
            size += global::xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, offset + size);
            
            //parent
            size += global::xde_types.xde_string.deserialize(src, ref key, offset + size);
            size += global::xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, offset + size, ref array_length);

            // references
            size += global::xde_types.xde_string.deserialize(src, ref key, offset + size);
            size += global::xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, offset + size, ref array_length);
            string a_3 = "";
            size += global::xde_types.xde_string.deserialize(src, ref a_3, offset + size);
            // Only the id is stored here; bodyA keeps its old object until setup_references runs.
            size += global::xde_types.xde_ref.deserialize(src, ref m_bodyA_id, offset + size);
            string a_4 = "";
            size += global::xde_types.xde_string.deserialize(src, ref a_4, offset + size);
            size += global::xde_types.xde_ref.deserialize(src, ref m_bodyB_id, offset + size);
 
            // sub_components
            size += global::xde_types.xde_string.deserialize(src, ref key, offset + size);
            size += global::xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, offset + size, ref array_length);


            // parameters
            size += global::xde_types.xde_string.deserialize(src, ref key, offset + size);
            size += global::xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, offset + size, ref array_length);
            
            // Receives each parameter key in turn; the keys are not compared, so the values must
            // arrive in the order name, field, offsetA, offsetB, enabledAtStart.
            string keys = "";
            
                size += global::xde_types.xde_string.deserialize(src, ref keys, offset + size);
                size += global::xde_types.xde_string.deserialize(src, ref p_name, offset + size);
                size += global::xde_types.xde_string.deserialize(src, ref keys, offset + size);
                size += global::xde_types.eflexible.xde_tabulated_field.deserialize(src, ref p_field, offset + size);
                size += global::xde_types.xde_string.deserialize(src, ref keys, offset + size);
                size += global::xde_types.xde_vector3d.deserialize(src, ref p_offsetA, offset + size);
                size += global::xde_types.xde_string.deserialize(src, ref keys, offset + size);
                size += global::xde_types.xde_vector3d.deserialize(src, ref p_offsetB, offset + size);
                size += global::xde_types.xde_string.deserialize(src, ref keys, offset + size);
                size += global::xde_types.xde_bool.deserialize(src, ref p_enabledAtStart, offset + size);


            // Bytes consumed, so the caller can move past this component in src.
            return size;
    
        }


		/// <summary>
		/// Call after deserialize so that the ids are filled in. A null from getComponent stays
		/// null through the cast, and a component that is not a RigidBody makes the cast throw
		/// InvalidCastException.
		/// </summary>
		public virtual void setup_references() 
		{                
bodyA = (xde.client.core.RigidBody) m_client.getComponent(m_bodyA_id);
bodyB = (xde.client.core.RigidBody) m_client.getComponent(m_bodyB_id);

            
            

            
        }


        /// <summary>
        /// Parses one published-state array from buffer at offset and returns the bytes consumed.
        /// The array length read into array_size is not checked; the force on A and the force on B
        /// are read in that order.
        /// </summary>
        public virtual int update_state(byte[] buffer, int offset)
        {
            int size = 0;
            int array_size = 0;
            size += global::xsm.serialization.msgpack.xsm_headers.deserializeArrayHeader(buffer, offset + size, ref array_size);
                         // parse published  data

                        size += global::xde_types.xde_vector3d.deserialize(buffer, ref m_published_force_A, offset + size);
                        size += global::xde_types.xde_vector3d.deserialize(buffer, ref m_published_force_B, offset + size);

            return size;
        }


        /// <summary>
        /// Exposes the new-data flag for callers to read and reset.
        /// </summary>
        public bool Published {
            get { return new_published; }
            set { new_published = value; }    
        }


    
    	

        // Readonly parameter read methods
        public void read_force_A(ref Vector3d value)
{
// Gives the force from the latest update_state, or the default vector if nothing has been parsed
// yet.
value = m_published_force_A;
}

public void read_force_B(ref Vector3d value)
{
// Gives the force on body B, under the same rules as read_force_A.
value = m_published_force_B;
}


		// Operation calls

		public async Task<int> call_set_enabledAsync(bool arg_1) 
		{
            // onOperationStarted and onOperationEnded bracket the awaited call under the name
            // set_enabled, and the int the operation returns is passed back unchanged.
            m_client.onOperationStarted("set_enabled");
            int result = await m_client.XsmClient.call_operation<int, bool>(op_key_set_enabled, arg_1);
            m_client.onOperationEnded("set_enabled");
            return result;
		}

}
}
