using xde.unity.math;
using xsm;
using xsm.serialization.msgpack;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace xde.client.core
{
    /// <summary>
    /// Client-side model of a planar joint: holds its geometry, initial and reference state,
    /// damping and friction, writes and reads them as one binary map, and forwards position,
    /// velocity and damping requests to the simulator.
    /// </summary>
    public class PlanarJoint: Joint
    {
        private string op_key_getPositions;
        private string op_key_getVelocity;
        private string op_key_setDamping;
        private string op_key_setDryFrictionLimit;
        private string op_key_setPositions;
        private string op_key_setUseDamping;
        private string op_key_setVelocity;
        private bool new_published;

        public static string Type { get { return "core/PlanarJoint";} }
        public override string getType() { return Type; }
        public void FillComponentData(xde_types.component_data data)
        {
            m_xsm_component_data = data;
        }
        
        public Vector3d p_center = xde_types.xde_vector3d.default_value();
        public Vector3d p_axisU = xde_types.xde_vector3d.default_value();
        public Vector3d p_axisV = xde_types.xde_vector3d.default_value();
        public Vector2d p_initial_positions = xde_types.xde_vector2d.default_value();
        public double p_initial_angle = xde_types.xde_double.default_value();
        public Vector2d p_initial_transVelocity = xde_types.xde_vector2d.default_value();
        public double p_initial_rotVelocity = xde_types.xde_double.default_value();
        public Vector2d p_reference_positions = xde_types.xde_vector2d.default_value();
        public double p_reference_angle = xde_types.xde_double.default_value();
        public bool p_use_damping = xde_types.xde_bool.default_value();
        public Vector3d p_damping = xde_types.xde_vector3d.default_value();
        public bool p_use_friction = xde_types.xde_bool.default_value();
        public Vector3d p_dry_friction_limit = xde_types.xde_vector3d.default_value();

        public PlanarJoint(XdeClient client, long id): base(client, id)
        {
            // Operation keys embed the component id, so they are built once here rather than on
            // each call; for id 7 the key is "xsm.core.PlanarJoint.7.operation.getPositions".
            op_key_getPositions="xsm.core.PlanarJoint."+getId()+".operation.getPositions";
            op_key_getVelocity="xsm.core.PlanarJoint."+getId()+".operation.getVelocity";
            op_key_setDamping="xsm.core.PlanarJoint."+getId()+".operation.setDamping";
            op_key_setDryFrictionLimit="xsm.core.PlanarJoint."+getId()+".operation.setDryFrictionLimit";
            op_key_setPositions="xsm.core.PlanarJoint."+getId()+".operation.setPositions";
            op_key_setUseDamping="xsm.core.PlanarJoint."+getId()+".operation.setUseDamping";
            op_key_setVelocity="xsm.core.PlanarJoint."+getId()+".operation.setVelocity";
            
        }
        
        
        public override List<IClientComponent> getSubComponents() { return new List<IClientComponent>(); }
        
        public override List<string> getSubComponentsEntities() { return new List<string>(); }
        
        /// <summary>
        /// Returns the exact byte count serialize will write, so a caller can allocate the
        /// destination array first; every term here mirrors one write in serialize, in the same
        /// order.
        /// </summary>
        public override int size()
        {
            int output_size = 0;
            // The outer map always has exactly five entries, matching the five keys written by
            // serialize; changing the count here without changing both serialize and deserialize
            // makes the buffer size wrong.
            output_size += xsm_headers.headerSize3(5); //map header
            
            string key="component_data";
            output_size += xde_types.xde_string.size(ref key) + xde_types.xde_component_data.size(ref m_xsm_component_data);
            key="parent";
            // The parent entry's size comes from the base joint, so any field the base class adds
            // is counted here with no change in this class.
            output_size += xde_types.xde_string.size(ref key) + base.size();
            key="references";
            // References and sub_components are written as empty maps, so only their headers take
            // space.
            output_size += xde_types.xde_string.size(ref key) + xsm_headers.headerSize3(0);
            key="sub_components";
            output_size += xde_types.xde_string.size(ref key) + xsm_headers.headerSize3(0);
            key="parameters";
            // Thirteen parameters follow; this count must equal the number of key/value pairs
            // summed below and written in serialize, or the reader will stop early or run past the
            // map.
            output_size += xde_types.xde_string.size(ref key) + xsm_headers.headerSize3(13); //map header
            key="center";
            output_size += xde_types.xde_string.size(ref key)+xde_types.xde_vector3d.size(ref p_center);
            key="axisU";
            output_size += xde_types.xde_string.size(ref key)+xde_types.xde_vector3d.size(ref p_axisU);
            key="axisV";
            output_size += xde_types.xde_string.size(ref key)+xde_types.xde_vector3d.size(ref p_axisV);
            key="initial_positions";
            output_size += xde_types.xde_string.size(ref key)+xde_types.xde_vector2d.size(ref p_initial_positions);
            key="initial_angle";
            output_size += xde_types.xde_string.size(ref key)+xde_types.xde_double.size(ref p_initial_angle);
            key="initial_transVelocity";
            output_size += xde_types.xde_string.size(ref key)+xde_types.xde_vector2d.size(ref p_initial_transVelocity);
            key="initial_rotVelocity";
            output_size += xde_types.xde_string.size(ref key)+xde_types.xde_double.size(ref p_initial_rotVelocity);
            key="reference_positions";
            output_size += xde_types.xde_string.size(ref key)+xde_types.xde_vector2d.size(ref p_reference_positions);
            key="reference_angle";
            output_size += xde_types.xde_string.size(ref key)+xde_types.xde_double.size(ref p_reference_angle);
            key="use_damping";
            output_size += xde_types.xde_string.size(ref key)+xde_types.xde_bool.size(ref p_use_damping);
            key="damping";
            output_size += xde_types.xde_string.size(ref key)+xde_types.xde_vector3d.size(ref p_damping);
            key="use_friction";
            output_size += xde_types.xde_string.size(ref key)+xde_types.xde_bool.size(ref p_use_friction);
            key="dry_friction_limit";
            output_size += xde_types.xde_string.size(ref key)+xde_types.xde_vector3d.size(ref p_dry_friction_limit);

            return output_size;
        }

        /// <summary>
        /// Writes the joint into dest starting at offset and returns the number of bytes written,
        /// not the end position; dest must hold at least size() bytes past offset.
        /// </summary>
        public override int serialize(byte[] dest, int offset)
        {
            int total_size=offset;
            total_size += xsm_headers.serializeMapHeader(dest,5,total_size);
            
            total_size += xde_types.xde_string.serialize(dest,"component_data",total_size);
            total_size += xde_types.xde_component_data.serialize(dest,m_xsm_component_data,total_size);
            
            total_size += xde_types.xde_string.serialize(dest,"parent",total_size);
            // The base joint writes its own nested value at the current position and returns its
            // length, which keeps the running position correct.
            total_size += base.serialize(dest,total_size);
            
            total_size += xde_types.xde_string.serialize(dest,"references",total_size);
            total_size += xsm_headers.serializeMapHeader(dest,0,total_size);
            
            total_size += xde_types.xde_string.serialize(dest,"sub_components",total_size);
            total_size += xsm_headers.serializeMapHeader(dest,0,total_size);
            
            total_size += xde_types.xde_string.serialize(dest,"parameters",total_size);
            // This header must declare thirteen, the same as the count used in size.
            total_size += xsm_headers.serializeMapHeader(dest,13,total_size);
            
            total_size += xde_types.xde_string.serialize(dest,"center",total_size);
            total_size += xde_types.xde_vector3d.serialize(dest,p_center,total_size);

            total_size += xde_types.xde_string.serialize(dest,"axisU",total_size);
            total_size += xde_types.xde_vector3d.serialize(dest,p_axisU,total_size);

            total_size += xde_types.xde_string.serialize(dest,"axisV",total_size);
            total_size += xde_types.xde_vector3d.serialize(dest,p_axisV,total_size);

            total_size += xde_types.xde_string.serialize(dest,"initial_positions",total_size);
            total_size += xde_types.xde_vector2d.serialize(dest,p_initial_positions,total_size);

            total_size += xde_types.xde_string.serialize(dest,"initial_angle",total_size);
            total_size += xde_types.xde_double.serialize(dest,p_initial_angle,total_size);

            total_size += xde_types.xde_string.serialize(dest,"initial_transVelocity",total_size);
            total_size += xde_types.xde_vector2d.serialize(dest,p_initial_transVelocity,total_size);

            total_size += xde_types.xde_string.serialize(dest,"initial_rotVelocity",total_size);
            total_size += xde_types.xde_double.serialize(dest,p_initial_rotVelocity,total_size);

            total_size += xde_types.xde_string.serialize(dest,"reference_positions",total_size);
            total_size += xde_types.xde_vector2d.serialize(dest,p_reference_positions,total_size);

            total_size += xde_types.xde_string.serialize(dest,"reference_angle",total_size);
            total_size += xde_types.xde_double.serialize(dest,p_reference_angle,total_size);

            total_size += xde_types.xde_string.serialize(dest,"use_damping",total_size);
            total_size += xde_types.xde_bool.serialize(dest,p_use_damping,total_size);

            total_size += xde_types.xde_string.serialize(dest,"damping",total_size);
            total_size += xde_types.xde_vector3d.serialize(dest,p_damping,total_size);

            total_size += xde_types.xde_string.serialize(dest,"use_friction",total_size);
            total_size += xde_types.xde_bool.serialize(dest,p_use_friction,total_size);

            total_size += xde_types.xde_string.serialize(dest,"dry_friction_limit",total_size);
            total_size += xde_types.xde_vector3d.serialize(dest,p_dry_friction_limit,total_size);


            // Subtracting offset turns the running position back into a byte count.
            return total_size-offset;
        }

        /// <summary>
        /// Reads fields strictly by position: each key string is consumed but never compared, so
        /// the order here must match serialize exactly, and a map from another version with extra,
        /// missing or reordered keys would fill the wrong fields.
        /// </summary>
        public override int deserialize(byte[] src, int offset)
        {
            int remaining_objects=0;int total_size=offset;string key="";
            // The entry count read into remaining_objects is overwritten by later headers and
            // never checked.
            total_size += xsm_headers.deserializeMapHeader(src,total_size,ref remaining_objects);
            total_size += xde_types.xde_string.deserialize(src,ref key,total_size);  //key: component_data
            total_size += xde_types.xde_component_data.deserialize(src,ref m_xsm_component_data,total_size);
            
            total_size += xde_types.xde_string.deserialize(src,ref key,total_size);
            //======= PARENT
            total_size += base.deserialize(src,total_size);
            
            total_size += xde_types.xde_string.deserialize(src,ref key,total_size);
            // key: references
            total_size += xsm_headers.deserializeMapHeader(src,total_size,ref remaining_objects);
            //======= REFERENCES

            total_size += xde_types.xde_string.deserialize(src,ref key,total_size);
            // key: sub_components
            total_size += xsm_headers.deserializeMapHeader(src,total_size,ref remaining_objects);
            //======= SUB_COMPONENTS

            total_size += xde_types.xde_string.deserialize(src,ref key,total_size);
            // key: parameters
            total_size += xsm_headers.deserializeMapHeader(src,total_size,ref remaining_objects);
            //======= PARAMETERS

            string size_key="";                total_size += xde_types.xde_string.deserialize(src,ref size_key,total_size);
            total_size += xde_types.xde_vector3d.deserialize(src,ref p_center,total_size);
            
            total_size += xde_types.xde_string.deserialize(src,ref size_key,total_size);
            total_size += xde_types.xde_vector3d.deserialize(src,ref p_axisU,total_size);
            
            total_size += xde_types.xde_string.deserialize(src,ref size_key,total_size);
            total_size += xde_types.xde_vector3d.deserialize(src,ref p_axisV,total_size);
            
            total_size += xde_types.xde_string.deserialize(src,ref size_key,total_size);
            total_size += xde_types.xde_vector2d.deserialize(src,ref p_initial_positions,total_size);
            
            total_size += xde_types.xde_string.deserialize(src,ref size_key,total_size);
            total_size += xde_types.xde_double.deserialize(src,ref p_initial_angle,total_size);
            
            total_size += xde_types.xde_string.deserialize(src,ref size_key,total_size);
            total_size += xde_types.xde_vector2d.deserialize(src,ref p_initial_transVelocity,total_size);
            
            total_size += xde_types.xde_string.deserialize(src,ref size_key,total_size);
            total_size += xde_types.xde_double.deserialize(src,ref p_initial_rotVelocity,total_size);
            
            total_size += xde_types.xde_string.deserialize(src,ref size_key,total_size);
            total_size += xde_types.xde_vector2d.deserialize(src,ref p_reference_positions,total_size);
            
            total_size += xde_types.xde_string.deserialize(src,ref size_key,total_size);
            total_size += xde_types.xde_double.deserialize(src,ref p_reference_angle,total_size);
            
            total_size += xde_types.xde_string.deserialize(src,ref size_key,total_size);
            total_size += xde_types.xde_bool.deserialize(src,ref p_use_damping,total_size);
            
            total_size += xde_types.xde_string.deserialize(src,ref size_key,total_size);
            total_size += xde_types.xde_vector3d.deserialize(src,ref p_damping,total_size);
            
            total_size += xde_types.xde_string.deserialize(src,ref size_key,total_size);
            total_size += xde_types.xde_bool.deserialize(src,ref p_use_friction,total_size);
            
            total_size += xde_types.xde_string.deserialize(src,ref size_key,total_size);
            total_size += xde_types.xde_vector3d.deserialize(src,ref p_dry_friction_limit,total_size);

            
            return total_size-offset;
        }

        /// <summary>
        /// The joint has no references of its own, so only the base class links are set up.
        /// </summary>
        public override void setup_references()
        {
            base.setup_references();
        }

        public override int update_state(byte[] buffer, int offset)
        {
            // Returns zero bytes consumed, because this joint carries no state updates in the
            // buffer.
            return 0; // garanteed synchronous
        }
		/// <summary>
		/// Only stores the flag; nothing in this class reads it.
		/// </summary>
		public bool Published { get { return new_published; } set { new_published = value; } }
		/// <summary>
		/// Each call raises the started event, waits for the simulator's reply and then raises the
		/// ended event. If the awaited call throws, the ended event is not raised.
		/// </summary>
		public async Task<Vector3d> call_getPositionsAsync()
		{
            m_client.onOperationStarted.Invoke("getPositions");
            Vector3d result = await m_client.XsmClient.call_operation<Vector3d>(op_key_getPositions);
            m_client.onOperationEnded.Invoke("getPositions");
            return result;
        }		
		public async Task<Vector3d> call_getVelocityAsync()
		{
            m_client.onOperationStarted.Invoke("getVelocity");
            Vector3d result = await m_client.XsmClient.call_operation<Vector3d>(op_key_getVelocity);
            m_client.onOperationEnded.Invoke("getVelocity");
            return result;
        }		
		public async Task<int> call_setDampingAsync(Vector3d arg_1)
		{
            m_client.onOperationStarted.Invoke("setDamping");
            int result = await m_client.XsmClient.call_operation<int, Vector3d>(op_key_setDamping, arg_1);
            m_client.onOperationEnded.Invoke("setDamping");
            return result;
        }		
		public async Task<int> call_setDryFrictionLimitAsync(Vector3d arg_1)
		{
            m_client.onOperationStarted.Invoke("setDryFrictionLimit");
            int result = await m_client.XsmClient.call_operation<int, Vector3d>(op_key_setDryFrictionLimit, arg_1);
            m_client.onOperationEnded.Invoke("setDryFrictionLimit");
            return result;
        }		
		public async Task<int> call_setPositionsAsync(Vector3d arg_1)
		{
            m_client.onOperationStarted.Invoke("setPositions");
            int result = await m_client.XsmClient.call_operation<int, Vector3d>(op_key_setPositions, arg_1);
            m_client.onOperationEnded.Invoke("setPositions");
            return result;
        }		
		/// <summary>
		/// Unlike the other setters, which return an int, this one returns the simulator's bool
		/// reply.
		/// </summary>
		public async Task<bool> call_setUseDampingAsync(bool arg_1)
		{
            m_client.onOperationStarted.Invoke("setUseDamping");
            bool result = await m_client.XsmClient.call_operation<bool, bool>(op_key_setUseDamping, arg_1);
            m_client.onOperationEnded.Invoke("setUseDamping");
            return result;
        }		
		public async Task<int> call_setVelocityAsync(Vector3d arg_1)
		{
            m_client.onOperationStarted.Invoke("setVelocity");
            int result = await m_client.XsmClient.call_operation<int, Vector3d>(op_key_setVelocity, arg_1);
            m_client.onOperationEnded.Invoke("setVelocity");
            return result;
        }
    }
}
