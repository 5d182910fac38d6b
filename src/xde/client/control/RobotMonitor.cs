/*
 * Client-side mirror of one server component identified by an id. It packs its component data, its
 * model and body references and three parameters into msgpack maps, and reads that same layout
 * back by position. Deserialize only stores raw ids, and setup_references then turns them into
 * Model and RigidBody objects taken from the client. Published server values arrive through
 * update_state as a single array, are kept in private fields, and are handed out by the read_
 * methods. The frame and motion direction inputs go to the server through write_ methods that drop
 * unchanged values. Three server operations are invoked asynchronously, each wrapped in start and
 * end notifications.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using xsm;
using xde_types;
using UnityEngine;
using System;
using xde.client.core;
using xde.unity.math;

namespace xde.client.control
{
    /// <summary>
    /// monitors the dynamic quantities of a robot model
    /// </summary>
    public class RobotMonitor : IClientComponent
    {
        /*
         * Local members
         */
        protected long m_id;
        /// <summary>
        /// Shared client used to resolve references, reach the XSM connection for subscriptions and
        /// operations, and raise the operation events; it is set once, in the constructor.
        /// </summary>
        protected XdeClient m_client;
        /// <summary>
        /// Only stored and returned here; its value comes from outside through setClientId.
        /// </summary>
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

        /// <summary>
        /// Fixed type string for this component kind; getType is virtual, so a subclass can report
        /// a different one.
        /// </summary>
        public static string Type
        {
                get { return "control/RobotMonitor"; }
        }
        public virtual string getType()
        {
            return Type;
        }

        /// <summary>
        /// Replaces the component data that size and serialize emit under the component_data key.
        /// </summary>
        public void FillComponentData(component_data data)
        {
            m_xsm_component_data = data;
        }

        /* 
         * XDE Parameters
         */
            
                public double p_default_max_torque = xde_double.default_value();
                  /*
                 * Sets the dimension (and order if vector<real> is used) of vectors used for setting and 
                 * getting the max_torques of the robot
                 */
                    public vector_pair_ref_double p_max_torques = xde_vector_pair_ref_double.default_value();
                   /*
                 * If true, computes the force polytope of the end effector and publishes it
                 */
                    public bool p_compute_force_polytope = xde_bool.default_value();
    

        /* 
         * XDE References
         */
            
                public long m_model_id = -1;
                  /// <summary>
                  /// Resolved from m_model_id by setup_references; it stays null until then, and a
                  /// null model is written as reference -1.
                  /// </summary>
                  public Model model;
                   public long m_body_id = -1;
                  public RigidBody body;
    
        /// <summary>
        /// Stays at its default until FillComponentData or deserialize replaces it.
        /// </summary>
        protected component_data m_xsm_component_data = xde_component_data.default_value();

        /* 
         * XDE Published Values from server
         */
            
                  /*
                * The end-effector's mass seen in the configured motion direction (cf. frame and motion_direction).
                * Together with the max_force_in_motion_direction, this attribute can be used to estimate the peak of force reached by 
                * the end-effector at collision.
                */
                    private double m_published_effective_mass = xde_double.default_value();
                 /*
                * The force polytope of the end-effector
                */
                    private mesh_batch m_published_force_polytope = xde_mesh_batch.default_value();
                  /*
                * Current velocity of the expressed frame with respect to the typed body.
                */
                    private Twist m_published_frame_velocity = xde_twistd.default_value();
                 /*
                * The robot's kinetic energy
                */
                    private double m_published_kinetic_energy = xde_double.default_value();
                  /*
                * The best torque to speed ratios indexed by increasing value, i.e. from the lowest to the highest ratio. These 
                * eigenvalues are used with the manipulability_eigenvectors attribute to draw the manipulability ellipsoid of the 
                * mechanism.
                */
                    private vector_double m_published_manipulability_eigenvalues = xde_vector_double.default_value();
                  /*
                * Unit 3d directions in world space which define the directions of the principal axes of the manipulability ellipsoid 
                */
                    private vector_vector3f m_published_manipulability_eigenvectors = xde_vector_vector3f.default_value();
                  /*
                * The eigenvalues of the end-effector's inertia matrix, indexed by increasing value. Can be used with 
                * the mass_eigenvectors attribute to draw the inertia ellipsoid of the end effector.
                */
                    private vector_double m_published_mass_eigenvalues = xde_vector_double.default_value();
                  /*
                * The eigenvectors of the end-effector's inertia matrix
                */
                    private vector_vector3f m_published_mass_eigenvectors = xde_vector_vector3f.default_value();
                   /*
                * The maximum linear impulse along each robot frame's axis, can be used for estimating the peak of 
                * force and deceleration on each axis.
                */
                    private Vector3 m_published_max_force = xde_vector3f.default_value();
                  /*
                * The maximum force that can be produced along the configured motion direction 
                * (see frame and motion_direction attributes).
                */
                    private Vector3 m_published_max_force_in_motion_direction = xde_vector3f.default_value();
                    /// <summary>Published after max_force_in_motion_direction, by the servers that compute it: a ratio per name.</summary>
                    private vector_pair_string_double m_published_ratios = xde_vector_pair_string_double.default_value();
    
        /*
         * Constructor
         */
        public RobotMonitor (XdeClient client, long id)
        {
                m_client = client;
                m_id = id;

                // References start unresolved; setup_references fills them once deserialize has
                // supplied the ids.
                model = null;
                body = null;
                
            /*
             * Ports subscriptions strings building 
             */
            subscription_key_frame = "xsm.control.RobotMonitor."  + m_id.ToString() + ".subscribe.frame";
        
            // Keys embed the component id, so each instance has its own channel; for example, id 7
            // gives xsm.control.RobotMonitor.7.subscribe.motion_direction.
            subscription_key_motion_direction = "xsm.control.RobotMonitor."  + m_id.ToString() + ".subscribe.motion_direction";
        
            /*
            * Ports operations strings building 
            */
            
            op_key_enableForcePolytopeComputation = "xsm.control.RobotMonitor." + getId().ToString() + ".operation.enableForcePolytopeComputation";
    
            // getId reads m_id, so these keys are only correct because m_id is assigned earlier in
            // this constructor.
            op_key_setAllMaxTorques = "xsm.control.RobotMonitor." + getId().ToString() + ".operation.setAllMaxTorques";
    
            op_key_setMaxTorques = "xsm.control.RobotMonitor." + getId().ToString() + ".operation.setMaxTorques";
    
        }

        /// <summary>
        /// Has no sub-components; a new empty list is returned on each call.
        /// </summary>
        public virtual List<IClientComponent> getSubComponents()
        {
            return new List<IClientComponent>();
        }
        public virtual List<string> getSubComponentsEntities()
        {
            return new List<string>();
        }

        /// <summary>
        /// Adds up the byte sizes of the headers, keys and values in the same nesting as serialize,
        /// so a caller can size the destination buffer before serializing.
        /// </summary>
        public virtual int size()
        {
            int size = 0;
            // Top-level map: component_data plus the keys parent, references, sub_components and
            // parameters.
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
                 string key_3 = "model";
            size += xde_string.size(ref key_3);
            long ref_val_3;
                // An unset model is sized as reference -1, the same value serialize writes for it.
                ref_val_3 = model != null ? model.getId() : -1;
                size += xde_ref.size(ref ref_val_3);
            }
  
            {
                 string key_4 = "body";
            size += xde_string.size(ref key_4);
            long ref_val_4;
                ref_val_4 = body != null ? body.getId() : -1;
                size += xde_ref.size(ref ref_val_4);
            }
            {
                 string key_9 = "sub_components";
            size += xde_string.size(ref key_9);
            
            }
                    
            // add map header
            size += xsm.serialization.msgpack.xsm_headers.headerSize3(0);
            
            {
                 string key_10 = "parameters";
            size += xde_string.size(ref key_10);
            }
                    
            // add map header
            size += xsm.serialization.msgpack.xsm_headers.headerSize3(1 + 3 );
            
            {
                 string key_11 = "default_max_torque";
            size += xde_string.size(ref key_11);
            size += xde_double.size(ref p_default_max_torque);
            }
      
            {
                 string key_12 = "max_torques";
            size += xde_string.size(ref key_12);
            size += xde_vector_pair_ref_double.size(ref p_max_torques);
            }
      
            {
                 string key_13 = "compute_force_polytope";
            size += xde_string.size(ref key_13);
            size += xde_bool.size(ref p_compute_force_polytope);
            }
            // Returns the total only; nothing is written by this method.
            return size;
        }

        /// <summary>
        /// Writes the component as a five-entry map starting at offset and returns the number of
        /// bytes written; dest must already have room from offset onward.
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
            // parent, and later sub_components, are written as empty maps because this component
            // has neither.
            idx += xde_string.serialize(dest, "parent", idx);
            // add empty parent
            
            // add map header
            idx += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, idx);
                /*
                 * References tag
                 */
                idx += xde_string.serialize(dest, "references", idx);
                idx += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 2, idx);
                
            idx += xde_string.serialize(dest, "model", idx);
                // -1 marks an unset reference, the same convention m_model_id uses after
                // deserialize.
                long model_ref = model != null ? model.getId() : -1;
                idx += xde_ref.serialize(dest, model_ref, idx);
            idx += xde_string.serialize(dest, "body", idx);
                long body_ref = body != null ? body.getId() : -1;
                idx += xde_ref.serialize(dest, body_ref, idx);
           
            idx += xde_string.serialize(dest, "sub_components", idx);
            // add empty sub_components
            
            // add map header
            idx += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, idx);
            idx += xde_string.serialize(dest, "parameters", idx);
            // Three parameter entries follow, in the fixed order that deserialize expects.
            idx += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 3, idx);
                /*
                 * Parameters tag
                 */
                            idx += xde_string.serialize(dest, "default_max_torque", idx);
                    idx += xde_double.serialize(dest, p_default_max_torque, idx);
                            idx += xde_string.serialize(dest, "max_torques", idx);
                    idx += xde_vector_pair_ref_double.serialize(dest, p_max_torques, idx);
                            idx += xde_string.serialize(dest, "compute_force_polytope", idx);
                    idx += xde_bool.serialize(dest, p_compute_force_polytope, idx);
       
            // Bytes written, measured from offset rather than from the start of dest.
            return idx - offset;
        }

        /// <summary>
        /// Reads what serialize writes, strictly by position. Key strings go into throwaway
        /// variables and are never checked, and map sizes are overwritten, so entries must arrive
        /// in exactly this order. Returns the number of bytes consumed.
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
            // The component data received here replaces any value set earlier through
            // FillComponentData.
            idx += xde_component_data.deserialize(src, ref m_xsm_component_data, idx);
    
            idx += xde_string.deserialize(src, ref key, idx);
           
            idx += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, idx, ref map_sz);
            idx += xde_string.deserialize(src, ref key, idx);
            idx += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, idx, ref map_sz);
            string key_0 = "";
            idx += xde_string.deserialize(src, ref key_0, idx);
            // Only the raw ids are stored; model and body keep their old objects until
            // setup_references runs.
            idx += xde_ref.deserialize(src, ref m_model_id, idx);
            idx += xde_string.deserialize(src, ref key_0, idx);
    
            idx += xde_ref.deserialize(src, ref m_body_id, idx);
            idx += xde_string.deserialize(src, ref key, idx);
           
            // Header of the empty sub_components map, followed by the parameters key and the
            // header of its map.
            idx += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, idx, ref map_sz);
            idx += xde_string.deserialize(src, ref key, idx);
            idx += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, idx, ref map_sz);
            string key_9 = "";
            idx += xde_string.deserialize(src, ref key_9, idx);
    
            // Parameters are read back in serialize's order: default_max_torque, max_torques, then
            // compute_force_polytope.
            idx += xde_double.deserialize(src, ref p_default_max_torque, idx);
            idx += xde_string.deserialize(src, ref key_9, idx);
    
            idx += xde_vector_pair_ref_double.deserialize(src, ref p_max_torques, idx);
            idx += xde_string.deserialize(src, ref key_9, idx);
    
            idx += xde_bool.deserialize(src, ref p_compute_force_polytope, idx);
     
            // Bytes consumed, so the caller can advance to whatever follows this component in src.
            return idx - offset; 
        }

        /// <summary>
        /// Must run after deserialize and after the referenced components exist in the client,
        /// because the lookup uses the stored ids; the explicit casts throw if an id names a
        /// component of another type.
        /// </summary>
        public virtual void setup_references()
        {
                model = (Model) m_client.getComponent(m_model_id);
                body = (RigidBody) m_client.getComponent(m_body_id);
        }

        /*
         * Send subscription requests to the server
         */
        private string subscription_key_frame;
        /// <summary>
        /// Makes the first write_frame after construction send, whatever the value is.
        /// </summary>
        private bool frame_first_write = true;
        /// <summary>
        /// Last frame sent, compared against the next value so that unchanged writes are skipped.
        /// </summary>
        private Displacementd previous_value_frame = xde_displacementd.default_value();
        /// <summary>
        /// Scratch buffer for the round trip in write_frame; it starts at 255 bytes and is replaced
        /// by a larger one when a value needs more room.
        /// </summary>
        private byte[] clone_frame = new byte[255];
        
        private string subscription_key_motion_direction;
        private bool motion_direction_first_write = true;
        private Vector3d previous_value_motion_direction = xde_vector3d.default_value();
        private byte[] clone_motion_direction = new byte[255];
        
        /*
         * Read the received values
         */
        public void read_effective_mass(ref double value)
        {
            // Each read_ method returns the last value stored by update_state, or the type default
            // if no update has arrived yet.
            value = m_published_effective_mass;
        }
        public void read_force_polytope(ref mesh_batch value)
        {
            value = m_published_force_polytope;
        }
        public void read_frame_velocity(ref Twist value)
        {
            value = m_published_frame_velocity;
        }
        public void read_kinetic_energy(ref double value)
        {
            value = m_published_kinetic_energy;
        }
        public void read_manipulability_eigenvalues(ref vector_double value)
        {
            value = m_published_manipulability_eigenvalues;
        }
        public void read_manipulability_eigenvectors(ref vector_vector3f value)
        {
            value = m_published_manipulability_eigenvectors;
        }
        public void read_mass_eigenvalues(ref vector_double value)
        {
            value = m_published_mass_eigenvalues;
        }
        public void read_mass_eigenvectors(ref vector_vector3f value)
        {
            value = m_published_mass_eigenvectors;
        }
        public void read_max_force(ref Vector3 value)
        {
            value = m_published_max_force;
        }
        public void read_max_force_in_motion_direction(ref Vector3 value)
        {
            value = m_published_max_force_in_motion_direction;
        }
        public void read_ratios(ref vector_pair_string_double value)
        {
            value = m_published_ratios;
        }

        /// <summary>
        /// Nothing in this class sets it; callers mark and clear it through Published.
        /// </summary>
        private bool new_published = false;
        /*
         * Return the value of the monitor' new_published variable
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

        /// <summary>
        /// Decodes one published-state message starting at offset and returns the bytes consumed.
        /// msg_idx counts from offset, and the fields are read in the fixed order of the published
        /// members.
        /// </summary>
        public virtual int update_state(byte[] buffer, int offset)
        {
            int msg_idx = 0;
            int msg_size = 0;
            // msg_size holds the element count from the array header; it is only used to decide
            // whether the optional ratios entry follows.
            msg_idx = msg_idx + xsm.serialization.msgpack.xsm_headers.deserializeArrayHeader(buffer, offset + msg_idx,  ref msg_size);
            {
                 msg_idx = msg_idx + xde_double.deserialize(buffer, ref m_published_effective_mass, offset + msg_idx);
            }
            {
                 msg_idx = msg_idx + xde_mesh_batch.deserialize(buffer, ref m_published_force_polytope, offset + msg_idx);
            }
            {
                 msg_idx = msg_idx + xde_twistd.deserialize(buffer, ref m_published_frame_velocity, offset + msg_idx);
            }
            {
                 msg_idx = msg_idx + xde_double.deserialize(buffer, ref m_published_kinetic_energy, offset + msg_idx);
            }
            {
                 msg_idx = msg_idx + xde_vector_double.deserialize(buffer, ref m_published_manipulability_eigenvalues, offset + msg_idx);
            }
            {
                 msg_idx = msg_idx + xde_vector_vector3f.deserialize(buffer, ref m_published_manipulability_eigenvectors, offset + msg_idx);
            }
            {
                 msg_idx = msg_idx + xde_vector_double.deserialize(buffer, ref m_published_mass_eigenvalues, offset + msg_idx);
            }
            {
                 msg_idx = msg_idx + xde_vector_vector3f.deserialize(buffer, ref m_published_mass_eigenvectors, offset + msg_idx);
            }
            {
                 msg_idx = msg_idx + xde_vector3f.deserialize(buffer, ref m_published_max_force, offset + msg_idx);
            }
            {
                 msg_idx = msg_idx + xde_vector3f.deserialize(buffer, ref m_published_max_force_in_motion_direction, offset + msg_idx);
            }
            // Ratios are read only when there are more than ten fixed entries. An 11-element
            // message updates m_published_ratios, while a 10-element message leaves the previous
            // ratios in place.
            if (msg_size > 10)
            {
                 msg_idx = msg_idx + xde_vector_pair_string_double.deserialize(buffer, ref m_published_ratios, offset + msg_idx);
            }
            // The count is relative to offset, unlike serialize and deserialize, which start their
            // index at offset.
            return msg_idx;
        }

        /*
         * Write the new values to the server
         */
            public void write_frame(Displacementd value, bool force = false)
            {
                // Before the client reports its components registered, nothing is sent and no
                // state changes, so the first call after registration still sends.
                if (!m_client.ComponentsRegistered) return ;
                // Sends when forced, on the first write, or when the value differs from the last
                // one sent; an equal value is dropped.
                if (force || (value != previous_value_frame) || frame_first_write)
                {
                    frame_first_write = false;
                    // Grows the scratch buffer only when this value's encoded size exceeds it; the
                    // buffer never shrinks.
                    int sz = xde_displacementd.size(ref value);
                    if (clone_frame.Length < sz)
                    {
                        clone_frame = new byte[sz];
                    }
                    // previous_value_frame is set by encoding the value and decoding it back, so
                    // the next comparison is made against the value as encoded.
                    xde_displacementd.serialize(clone_frame, value, 0);
                    xde_displacementd.deserialize(clone_frame, ref previous_value_frame, 0);
                    // The value itself, not the scratch buffer, is passed to the subscription
                    // send.
                    m_client.XsmClient.send_subscribe(subscription_key_frame, value);
                }
                
            }
    
            public void write_motion_direction(Vector3d value, bool force = false)
            {
                // Same gating as write_frame: nothing is sent or recorded until the components are
                // registered.
                if (!m_client.ComponentsRegistered) return ;
                // Same rule as write_frame: forced, first, or changed values are sent.
                if (force || (value != previous_value_motion_direction) || motion_direction_first_write)
                {
                    motion_direction_first_write = false;
                    int sz = xde_vector3d.size(ref value);
                    if (clone_motion_direction.Length < sz)
                    {
                        clone_motion_direction = new byte[sz];
                    }
                    // Records the sent direction through the same encode-then-decode round trip as
                    // write_frame.
                    xde_vector3d.serialize(clone_motion_direction, value, 0);
                    xde_vector3d.deserialize(clone_motion_direction, ref previous_value_motion_direction, 0);
                    m_client.XsmClient.send_subscribe(subscription_key_motion_direction, value);
                }
                
            }
    
        
        /*
         * Operation calls
         */
        private string op_key_enableForcePolytopeComputation;
        
        /// <summary>
        /// Raises onOperationStarted, awaits the server's int result for this operation key, then
        /// raises onOperationEnded; the end event fires only after the await returns.
        /// </summary>
        public async Task<int> call_enableForcePolytopeComputationAsync(bool arg_1)
        {
            m_client.onOperationStarted.Invoke("enableForcePolytopeComputation");
            int ret = await m_client.XsmClient.call_operation<int, bool>(op_key_enableForcePolytopeComputation, arg_1);
            m_client.onOperationEnded.Invoke("enableForcePolytopeComputation");
            return ret;
        }
    
        private string op_key_setAllMaxTorques;
        
        /// <summary>
        /// Same start, await and end pattern, sending a single double for setAllMaxTorques.
        /// </summary>
        public async Task<int> call_setAllMaxTorquesAsync(double arg_1)
        {
            m_client.onOperationStarted.Invoke("setAllMaxTorques");
            int ret = await m_client.XsmClient.call_operation<int, double>(op_key_setAllMaxTorques, arg_1);
            m_client.onOperationEnded.Invoke("setAllMaxTorques");
            return ret;
        }
    
        private string op_key_setMaxTorques;
        
        /// <summary>
        /// Same pattern, sending a vector_pair_ref_double as the setMaxTorques argument.
        /// </summary>
        public async Task<int> call_setMaxTorquesAsync(vector_pair_ref_double arg_1)
        {
            m_client.onOperationStarted.Invoke("setMaxTorques");
            int ret = await m_client.XsmClient.call_operation<int, vector_pair_ref_double>(op_key_setMaxTorques, arg_1);
            m_client.onOperationEnded.Invoke("setMaxTorques");
            return ret;
        }
    

    } //end of module RobotMonitor
} //end of namespace xde.client.control
