/*
 * Mirrors a planar-joint component for the client: its geometry, initial state, reference values,
 * damping and friction settings live in public fields, and size, serialize and deserialize move
 * them into or out of a five-entry map whose last entry holds thirteen parameters. Unlike the
 * line-on-plane joint, the angle and rotational velocity fields here are single doubles, and two
 * friction fields are added. The three methods must walk the same keys in the same order, because
 * deserialize fills fields by position. Seven async wrappers send getPositions, getVelocity and
 * five setters to the remote side under per-instance operation keys built in the constructor.
 */
using xde.unity.math;
using xsm;
using xsm.serialization.msgpack;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace xde.client.core
{
    public class LineOnPlaneJoint: Joint
    {
        private string op_key_getPositions;
        private string op_key_getVelocity;
        private string op_key_setPositions;
        private string op_key_setVelocity;
        private bool new_published;

        public static string Type { get { return "core/LineOnPlaneJoint";} }
        public override string getType() { return Type; }
        public void FillComponentData(xde_types.component_data data)
        {
            m_xsm_component_data = data;
        }
        
        public Vector3d p_center = xde_types.xde_vector3d.default_value();
        public Vector3d p_axisU = xde_types.xde_vector3d.default_value();
        public Vector3d p_axisV = xde_types.xde_vector3d.default_value();
        public Vector3d p_axisK = xde_types.xde_vector3d.default_value();
        public Vector2d p_initial_positions = xde_types.xde_vector2d.default_value();
        public Vector2d p_initial_angles = xde_types.xde_vector2d.default_value();
        public Vector2d p_initial_transVelocity = xde_types.xde_vector2d.default_value();
        public Vector2d p_initial_rotVelocity = xde_types.xde_vector2d.default_value();
        public Vector2d p_reference_positions = xde_types.xde_vector2d.default_value();
        public Vector2d p_reference_angles = xde_types.xde_vector2d.default_value();
        public bool p_use_damping = xde_types.xde_bool.default_value();
        public Vector3d p_damping = xde_types.xde_vector3d.default_value();

        public LineOnPlaneJoint(XdeClient client, long id): base(client, id)
        {
            op_key_getPositions="xsm.core.LineOnPlaneJoint."+getId()+".operation.getPositions";
            op_key_getVelocity="xsm.core.LineOnPlaneJoint."+getId()+".operation.getVelocity";
            op_key_setPositions="xsm.core.LineOnPlaneJoint."+getId()+".operation.setPositions";
            op_key_setVelocity="xsm.core.LineOnPlaneJoint."+getId()+".operation.setVelocity";
            
        }
        
        
        public override List<IClientComponent> getSubComponents() { return new List<IClientComponent>(); }
        
        public override List<string> getSubComponentsEntities() { return new List<string>(); }
        
        public override int size()
        {
            int output_size = 0;
            output_size += xsm_headers.headerSize3(5); //map header
            
            string key="component_data";
            output_size += xde_types.xde_string.size(ref key) + xde_types.xde_component_data.size(ref m_xsm_component_data);
            key="parent";
            output_size += xde_types.xde_string.size(ref key) + base.size();
            key="references";
            output_size += xde_types.xde_string.size(ref key) + xsm_headers.headerSize3(0);
            key="sub_components";
            output_size += xde_types.xde_string.size(ref key) + xsm_headers.headerSize3(0);
            key="parameters";
            output_size += xde_types.xde_string.size(ref key) + xsm_headers.headerSize3(12); //map header
            key="center";
            output_size += xde_types.xde_string.size(ref key)+xde_types.xde_vector3d.size(ref p_center);
            key="axisU";
            output_size += xde_types.xde_string.size(ref key)+xde_types.xde_vector3d.size(ref p_axisU);
            key="axisV";
            output_size += xde_types.xde_string.size(ref key)+xde_types.xde_vector3d.size(ref p_axisV);
            key="axisK";
            output_size += xde_types.xde_string.size(ref key)+xde_types.xde_vector3d.size(ref p_axisK);
            key="initial_positions";
            output_size += xde_types.xde_string.size(ref key)+xde_types.xde_vector2d.size(ref p_initial_positions);
            key="initial_angles";
            output_size += xde_types.xde_string.size(ref key)+xde_types.xde_vector2d.size(ref p_initial_angles);
            key="initial_transVelocity";
            output_size += xde_types.xde_string.size(ref key)+xde_types.xde_vector2d.size(ref p_initial_transVelocity);
            key="initial_rotVelocity";
            output_size += xde_types.xde_string.size(ref key)+xde_types.xde_vector2d.size(ref p_initial_rotVelocity);
            key="reference_positions";
            output_size += xde_types.xde_string.size(ref key)+xde_types.xde_vector2d.size(ref p_reference_positions);
            key="reference_angles";
            output_size += xde_types.xde_string.size(ref key)+xde_types.xde_vector2d.size(ref p_reference_angles);
            key="use_damping";
            output_size += xde_types.xde_string.size(ref key)+xde_types.xde_bool.size(ref p_use_damping);
            key="damping";
            output_size += xde_types.xde_string.size(ref key)+xde_types.xde_vector3d.size(ref p_damping);

            return output_size;
        }

        public override int serialize(byte[] dest, int offset)
        {
            int total_size=offset;
            total_size += xsm_headers.serializeMapHeader(dest,5,total_size);
            
            total_size += xde_types.xde_string.serialize(dest,"component_data",total_size);
            total_size += xde_types.xde_component_data.serialize(dest,m_xsm_component_data,total_size);
            
            total_size += xde_types.xde_string.serialize(dest,"parent",total_size);
            total_size += base.serialize(dest,total_size);
            
            total_size += xde_types.xde_string.serialize(dest,"references",total_size);
            total_size += xsm_headers.serializeMapHeader(dest,0,total_size);
            
            total_size += xde_types.xde_string.serialize(dest,"sub_components",total_size);
            total_size += xsm_headers.serializeMapHeader(dest,0,total_size);
            
            total_size += xde_types.xde_string.serialize(dest,"parameters",total_size);
            total_size += xsm_headers.serializeMapHeader(dest,12,total_size);
            
            total_size += xde_types.xde_string.serialize(dest,"center",total_size);
            total_size += xde_types.xde_vector3d.serialize(dest,p_center,total_size);

            total_size += xde_types.xde_string.serialize(dest,"axisU",total_size);
            total_size += xde_types.xde_vector3d.serialize(dest,p_axisU,total_size);

            total_size += xde_types.xde_string.serialize(dest,"axisV",total_size);
            total_size += xde_types.xde_vector3d.serialize(dest,p_axisV,total_size);

            total_size += xde_types.xde_string.serialize(dest,"axisK",total_size);
            total_size += xde_types.xde_vector3d.serialize(dest,p_axisK,total_size);

            total_size += xde_types.xde_string.serialize(dest,"initial_positions",total_size);
            total_size += xde_types.xde_vector2d.serialize(dest,p_initial_positions,total_size);

            total_size += xde_types.xde_string.serialize(dest,"initial_angles",total_size);
            total_size += xde_types.xde_vector2d.serialize(dest,p_initial_angles,total_size);

            total_size += xde_types.xde_string.serialize(dest,"initial_transVelocity",total_size);
            total_size += xde_types.xde_vector2d.serialize(dest,p_initial_transVelocity,total_size);

            total_size += xde_types.xde_string.serialize(dest,"initial_rotVelocity",total_size);
            total_size += xde_types.xde_vector2d.serialize(dest,p_initial_rotVelocity,total_size);

            total_size += xde_types.xde_string.serialize(dest,"reference_positions",total_size);
            total_size += xde_types.xde_vector2d.serialize(dest,p_reference_positions,total_size);

            total_size += xde_types.xde_string.serialize(dest,"reference_angles",total_size);
            total_size += xde_types.xde_vector2d.serialize(dest,p_reference_angles,total_size);

            total_size += xde_types.xde_string.serialize(dest,"use_damping",total_size);
            total_size += xde_types.xde_bool.serialize(dest,p_use_damping,total_size);

            total_size += xde_types.xde_string.serialize(dest,"damping",total_size);
            total_size += xde_types.xde_vector3d.serialize(dest,p_damping,total_size);


            return total_size-offset;
        }

        public override int deserialize(byte[] src, int offset)
        {
            int remaining_objects=0;int total_size=offset;string key="";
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
            total_size += xde_types.xde_vector3d.deserialize(src,ref p_axisK,total_size);
            
            total_size += xde_types.xde_string.deserialize(src,ref size_key,total_size);
            total_size += xde_types.xde_vector2d.deserialize(src,ref p_initial_positions,total_size);
            
            total_size += xde_types.xde_string.deserialize(src,ref size_key,total_size);
            total_size += xde_types.xde_vector2d.deserialize(src,ref p_initial_angles,total_size);
            
            total_size += xde_types.xde_string.deserialize(src,ref size_key,total_size);
            total_size += xde_types.xde_vector2d.deserialize(src,ref p_initial_transVelocity,total_size);
            
            total_size += xde_types.xde_string.deserialize(src,ref size_key,total_size);
            total_size += xde_types.xde_vector2d.deserialize(src,ref p_initial_rotVelocity,total_size);
            
            total_size += xde_types.xde_string.deserialize(src,ref size_key,total_size);
            total_size += xde_types.xde_vector2d.deserialize(src,ref p_reference_positions,total_size);
            
            total_size += xde_types.xde_string.deserialize(src,ref size_key,total_size);
            total_size += xde_types.xde_vector2d.deserialize(src,ref p_reference_angles,total_size);
            
            total_size += xde_types.xde_string.deserialize(src,ref size_key,total_size);
            total_size += xde_types.xde_bool.deserialize(src,ref p_use_damping,total_size);
            
            total_size += xde_types.xde_string.deserialize(src,ref size_key,total_size);
            total_size += xde_types.xde_vector3d.deserialize(src,ref p_damping,total_size);

            
            return total_size-offset;
        }

        public override void setup_references()
        {
            base.setup_references();
        }

        public override int update_state(byte[] buffer, int offset)
        {
            return 0; // garanteed synchronous
        }
		public bool Published { get { return new_published; } set { new_published = value; } }
		public async Task<xde_types.vector_double> call_getPositionsAsync()
		{
            m_client.onOperationStarted.Invoke("getPositions");
            xde_types.vector_double result = await m_client.XsmClient.call_operation<xde_types.vector_double>(op_key_getPositions);
            m_client.onOperationEnded.Invoke("getPositions");
            return result;
        }		
		public async Task<xde_types.vector_double> call_getVelocityAsync()
		{
            m_client.onOperationStarted.Invoke("getVelocity");
            xde_types.vector_double result = await m_client.XsmClient.call_operation<xde_types.vector_double>(op_key_getVelocity);
            m_client.onOperationEnded.Invoke("getVelocity");
            return result;
        }		
		public async Task<int> call_setPositionsAsync(xde_types.vector_double arg_1)
		{
            m_client.onOperationStarted.Invoke("setPositions");
            int result = await m_client.XsmClient.call_operation<int, xde_types.vector_double>(op_key_setPositions, arg_1);
            m_client.onOperationEnded.Invoke("setPositions");
            return result;
        }		
		public async Task<int> call_setVelocityAsync(xde_types.vector_double arg_1)
		{
            m_client.onOperationStarted.Invoke("setVelocity");
            int result = await m_client.XsmClient.call_operation<int, xde_types.vector_double>(op_key_setVelocity, arg_1);
            m_client.onOperationEnded.Invoke("setVelocity");
            return result;
        }
    }
}
