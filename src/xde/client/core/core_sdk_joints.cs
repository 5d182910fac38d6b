/*
 * Keeps client-side copies of the settings of two joint kinds, converts them to and from
 * msgpack-style maps, and sends named remote operations through the owning client. Each class
 * writes an outer map of five entries: component_data, parent, references, sub_components and
 * parameters. The parent entry is the base Joint's own encoding, and parameters holds nine values
 * specific to the joint. size() must predict exactly what serialize() writes, and deserialize()
 * reads the same layout back in the same order. The constructors build operation keys for each
 * instance from the component id, and the async call_ methods send those keys through XsmClient,
 * raising the client's start and end events around each call.
 */
using System;
using System.Collections.Generic;
using xsm;
using xsm.serialization.msgpack;
using xde.unity.math;
using xde_types;

namespace xde.client.core
{
    /// <summary>
    /// Joint with a center point, two axes U and V, two-component positions, translational
    /// velocities, reference positions and damping, and a three-component rotational velocity; its
    /// remote getters and setters exchange vector_double values.
    /// </summary>
    public class PointOnPlaneJoint : Joint
    {
        /// <summary>
        /// Static tag so the type string can be read without an instance; getType returns the same
        /// string for an existing one.
        /// </summary>
        public static string Type { get { return "core/PointOnPlaneJoint"; } }
        public override string getType() { return Type; }

        /// <summary>
        /// Replaces the inherited component data that size and serialize both emit under the
        /// component_data key, so set it before sizing a buffer or the computed length can differ
        /// from what is written.
        /// </summary>
        public void FillComponentData(component_data data)
        {
            m_xsm_component_data = data;
        }

        /// <summary>
        /// Parameter fields start from the xde_* defaults until deserialize overwrites them; each
        /// is written under its name without the p_ prefix, e.g. p_initial_rotVelocity under
        /// initial_rotVelocity.
        /// </summary>
        public xde.unity.math.Vector3d p_center = xde_vector3d.default_value();
        public xde.unity.math.Vector3d p_axisU = xde_vector3d.default_value();
        public xde.unity.math.Vector3d p_axisV = xde_vector3d.default_value();
        /// <summary>
        /// These three and p_damping are two-component, while p_initial_rotVelocity is
        /// three-component, so the vector2d and vector3d writers must stay paired with the right
        /// fields in size, serialize and deserialize.
        /// </summary>
        public xde.unity.math.Vector2d p_initial_positions = xde_vector2d.default_value();
        public xde.unity.math.Vector2d p_initial_transVelocity = xde_vector2d.default_value();
        public xde.unity.math.Vector3d p_initial_rotVelocity = xde_vector3d.default_value();
        public xde.unity.math.Vector2d p_reference_positions = xde_vector2d.default_value();
        public bool p_use_damping = xde_bool.default_value();
        public xde.unity.math.Vector2d p_damping = xde_vector2d.default_value();

        /// <summary>
        /// Builds the four operation keys once from the component id; if getId() returns 7, the
        /// getPositions key becomes xsm.core.PointOnPlaneJoint.7.operation.getPositions.
        /// </summary>
        public PointOnPlaneJoint(XdeClient client, long id) 
        : base(client, id)
        {
            this.op_key_getPositions = "xsm.core.PointOnPlaneJoint." + getId().ToString() + ".operation.getPositions";
            this.op_key_getVelocity = "xsm.core.PointOnPlaneJoint." + getId().ToString() + ".operation.getVelocity";
            this.op_key_setPositions = "xsm.core.PointOnPlaneJoint." + getId().ToString() + ".operation.setPositions";
            this.op_key_setVelocity = "xsm.core.PointOnPlaneJoint." + getId().ToString() + ".operation.setVelocity";
        }

        /// <summary>
        /// Returns a new empty list on each call, matching the zero-entry sub_components map that
        /// serialize writes.
        /// </summary>
        public override List<IClientComponent> getSubComponents() { return new List<IClientComponent>(); } 

        public override List<string> getSubComponentsEntities() { return new List<string>(); }        

        /// <summary>
        /// Sums the byte length of everything serialize writes, key strings included, grouped in
        /// the same way; any entry added to or removed from serialize needs the matching term here,
        /// or a buffer sized from this result will be wrong.
        /// </summary>
        public override int size() { 
            // headerSize3(5) counts the outer map header; the nested parameters block below opens
            // with its own header for nine entries and runs until the closing brace before the
            // return.
            int size = 0 + xsm_headers.headerSize3(5); // 5 members 
            { string key = "component_data"; size += xde_string.size(ref key) + xde_component_data.size(ref this.m_xsm_component_data); } 
            { string key = "parent"; size += xde_string.size(ref key) + base.size(); } 
            { string key = "references"; size += xde_string.size(ref key) + xsm_headers.headerSize3(0); } // empty 
            { string key = "sub_components"; size += xde_string.size(ref key) + xsm_headers.headerSize3(0); } // empty 
            { string parameters_key = "parameters"; size += xde_string.size(ref parameters_key) + xsm_headers.headerSize3(9); // 9 members
            { string key = "center"; size += xde_string.size(ref key) + xde_vector3d.size(ref this.p_center); }
            { string key = "axisU"; size += xde_string.size(ref key) + xde_vector3d.size(ref this.p_axisU); }
            { string key = "axisV"; size += xde_string.size(ref key) + xde_vector3d.size(ref this.p_axisV); }
            { string key = "initial_positions"; size += xde_string.size(ref key) + xde_vector2d.size(ref this.p_initial_positions); }
            { string key = "initial_transVelocity"; size += xde_string.size(ref key) + xde_vector2d.size(ref this.p_initial_transVelocity); }
            { string key = "initial_rotVelocity"; size += xde_string.size(ref key) + xde_vector3d.size(ref this.p_initial_rotVelocity); }
            { string key = "reference_positions"; size += xde_string.size(ref key) + xde_vector2d.size(ref this.p_reference_positions); }
            { string key = "use_damping"; size += xde_string.size(ref key) + xde_bool.size(ref this.p_use_damping); }
            { string key = "damping"; size += xde_string.size(ref key) + xde_vector2d.size(ref this.p_damping); }
            } 
            // Covers the outer header through the last parameter, damping, so it equals the count
            // serialize returns for the same field values.
            return size;
        }

        /// <summary>
        /// Writes from offset forward, advancing xsm_bytes by the count each writer returns; parent
        /// is filled by base.serialize, so the base Joint's encoding is nested inside this map, and
        /// references and sub_components are written as zero-entry maps.
        /// </summary>
        public override int serialize(byte[] dest, int offset)	
        {
            // The header count 5 must match the number of key/value pairs that follow, and the 9
            // written for parameters must match its nine pairs, or a reader would misplace every
            // later entry.
            int xsm_bytes = offset; xsm_bytes += xsm_headers.serializeMapHeader(dest, 5, xsm_bytes); // 5 members 
            { string key = "component_data"; xsm_bytes += xde_string.serialize(dest, key, xsm_bytes); xsm_bytes += xde_component_data.serialize(dest, this.m_xsm_component_data, xsm_bytes); } 
            { string key = "parent"; xsm_bytes += xde_string.serialize(dest, key, xsm_bytes); xsm_bytes += base.serialize(dest, xsm_bytes); } 
            { string key = "references"; xsm_bytes += xde_string.serialize(dest, key, xsm_bytes); xsm_bytes += xsm_headers.serializeMapHeader(dest, 0, xsm_bytes); } // empty 
            { string key = "sub_components"; xsm_bytes += xde_string.serialize(dest, key, xsm_bytes); xsm_bytes += xsm_headers.serializeMapHeader(dest, 0, xsm_bytes); } // empty 
            { string parameters_key = "parameters"; xsm_bytes += xde_string.serialize(dest, parameters_key, xsm_bytes); xsm_bytes += xsm_headers.serializeMapHeader(dest, 9, xsm_bytes); // 9 members
            { string key = "center"; xsm_bytes += xde_string.serialize(dest, key, xsm_bytes); xsm_bytes += xde_vector3d.serialize(dest, this.p_center, xsm_bytes); }
            { string key = "axisU"; xsm_bytes += xde_string.serialize(dest, key, xsm_bytes); xsm_bytes += xde_vector3d.serialize(dest, this.p_axisU, xsm_bytes); }
            { string key = "axisV"; xsm_bytes += xde_string.serialize(dest, key, xsm_bytes); xsm_bytes += xde_vector3d.serialize(dest, this.p_axisV, xsm_bytes); }
            { string key = "initial_positions"; xsm_bytes += xde_string.serialize(dest, key, xsm_bytes); xsm_bytes += xde_vector2d.serialize(dest, this.p_initial_positions, xsm_bytes); }
            { string key = "initial_transVelocity"; xsm_bytes += xde_string.serialize(dest, key, xsm_bytes); xsm_bytes += xde_vector2d.serialize(dest, this.p_initial_transVelocity, xsm_bytes); }
            { string key = "initial_rotVelocity"; xsm_bytes += xde_string.serialize(dest, key, xsm_bytes); xsm_bytes += xde_vector3d.serialize(dest, this.p_initial_rotVelocity, xsm_bytes); }
            { string key = "reference_positions"; xsm_bytes += xde_string.serialize(dest, key, xsm_bytes); xsm_bytes += xde_vector2d.serialize(dest, this.p_reference_positions, xsm_bytes); }
            { string key = "use_damping"; xsm_bytes += xde_string.serialize(dest, key, xsm_bytes); xsm_bytes += xde_bool.serialize(dest, this.p_use_damping, xsm_bytes); }
            { string key = "damping"; xsm_bytes += xde_string.serialize(dest, key, xsm_bytes); xsm_bytes += xde_vector2d.serialize(dest, this.p_damping, xsm_bytes); }
            } 
            // Returns the bytes written rather than the end position: starting at offset 100 and
            // finishing with xsm_bytes at 340 gives 240.
            return xsm_bytes - offset;
        }

        /// <summary>
        /// Reads strictly by position in the order serialize writes: each key string is read only
        /// to step past it, and fields are filled in the fixed sequence, so the incoming data must
        /// list entries in exactly that order.
        /// </summary>
        public override int deserialize(byte[] src, int offset)
        {
            // key is reused for the five outer entries and overwritten each time; no comparison is
            // made against it.
            int xsm_bytes = offset; int len = 0; string key = "";
            // len receives the outer entry count, but the code goes on to read exactly five
            // entries whatever its value; the nReferences, nSubComponents and nParameters counts
            // below are likewise read and then dropped.
            xsm_bytes += xsm_headers.deserializeMapHeader(src, xsm_bytes, ref len); // 5 members 
            { xsm_bytes += xde_string.deserialize(src, ref key, xsm_bytes); xsm_bytes += xde_component_data.deserialize(src, ref this.m_xsm_component_data, xsm_bytes); } 
            { xsm_bytes += xde_string.deserialize(src, ref key, xsm_bytes); xsm_bytes += base.deserialize(src, xsm_bytes); } 
            { xsm_bytes += xde_string.deserialize(src, ref key, xsm_bytes); { int nReferences = 0; xsm_bytes += xsm_headers.deserializeMapHeader(src, xsm_bytes, ref nReferences); } } // empty 
            { xsm_bytes += xde_string.deserialize(src, ref key, xsm_bytes); { int nSubComponents = 0; xsm_bytes += xsm_headers.deserializeMapHeader(src, xsm_bytes, ref nSubComponents); } } // empty 
            { xsm_bytes += xde_string.deserialize(src, ref key, xsm_bytes); { int nParameters = 0; xsm_bytes += xsm_headers.deserializeMapHeader(src, xsm_bytes, ref nParameters); } // 9 members
            { string ignorekey = ""; xsm_bytes += xde_string.deserialize(src, ref ignorekey, xsm_bytes); }	xsm_bytes += xde_vector3d.deserialize(src, ref this.p_center, xsm_bytes);
            { string ignorekey = ""; xsm_bytes += xde_string.deserialize(src, ref ignorekey, xsm_bytes); }	xsm_bytes += xde_vector3d.deserialize(src, ref this.p_axisU, xsm_bytes);
            { string ignorekey = ""; xsm_bytes += xde_string.deserialize(src, ref ignorekey, xsm_bytes); }	xsm_bytes += xde_vector3d.deserialize(src, ref this.p_axisV, xsm_bytes);
            { string ignorekey = ""; xsm_bytes += xde_string.deserialize(src, ref ignorekey, xsm_bytes); }	xsm_bytes += xde_vector2d.deserialize(src, ref this.p_initial_positions, xsm_bytes);
            { string ignorekey = ""; xsm_bytes += xde_string.deserialize(src, ref ignorekey, xsm_bytes); }	xsm_bytes += xde_vector2d.deserialize(src, ref this.p_initial_transVelocity, xsm_bytes);
            { string ignorekey = ""; xsm_bytes += xde_string.deserialize(src, ref ignorekey, xsm_bytes); }	xsm_bytes += xde_vector3d.deserialize(src, ref this.p_initial_rotVelocity, xsm_bytes);
            { string ignorekey = ""; xsm_bytes += xde_string.deserialize(src, ref ignorekey, xsm_bytes); }	xsm_bytes += xde_vector2d.deserialize(src, ref this.p_reference_positions, xsm_bytes);
            { string ignorekey = ""; xsm_bytes += xde_string.deserialize(src, ref ignorekey, xsm_bytes); }	xsm_bytes += xde_bool.deserialize(src, ref this.p_use_damping, xsm_bytes);
            { string ignorekey = ""; xsm_bytes += xde_string.deserialize(src, ref ignorekey, xsm_bytes); }	xsm_bytes += xde_vector2d.deserialize(src, ref this.p_damping, xsm_bytes);
            } 
            // Returns the bytes consumed from offset, which for data produced by serialize equals
            // the count serialize returned.
            return xsm_bytes - offset;
        }

        /// <summary>
        /// Adds nothing beyond the base joint's reference setup, consistent with the empty
        /// references map this class writes.
        /// </summary>
        public override void setup_references()
        {
            base.setup_references();

        }

        /// <summary>
        /// Reads nothing from buffer and returns 0, in line with the other methods that return byte
        /// counts.
        /// </summary>
        public override int update_state(byte[] buffer, int offset)
        {
            

            return 0;
        }

		 /// <summary>
		 /// Simple get/set over the new_published flag, with no side effects and no effect on
		 /// serialization.
		 /// </summary>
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
/// Set only in the constructor, so each key stays fixed for the life of the instance.
/// </summary>
private string op_key_getPositions;
private string op_key_getVelocity;
private string op_key_setPositions;
private string op_key_setVelocity;
private bool new_published;
/// <summary>
/// Raises onOperationStarted with the bare name, awaits the remote getPositions call on this
/// joint's key, then raises onOperationEnded; listeners get the operation name but not the joint
/// id, and if the awaited call throws, the exception propagates and onOperationEnded is not raised.
/// </summary>
public async System.Threading.Tasks.Task<vector_double> call_getPositionsAsync()
{
m_client.onOperationStarted.Invoke("getPositions");
vector_double value = await m_client.XsmClient.call_operation<vector_double>(op_key_getPositions);
m_client.onOperationEnded.Invoke("getPositions");
return value;
}
/// <summary>
/// Same start, await, end sequence as call_getPositionsAsync, using the getVelocity key and
/// returning the vector_double reply unchanged.
/// </summary>
public async System.Threading.Tasks.Task<vector_double> call_getVelocityAsync()
{
m_client.onOperationStarted.Invoke("getVelocity");
vector_double value = await m_client.XsmClient.call_operation<vector_double>(op_key_getVelocity);
m_client.onOperationEnded.Invoke("getVelocity");
return value;
}
/// <summary>
/// Sends arg_1 as the single argument of setPositions and returns the remote int reply as is;
/// nothing here checks arg_1's length or the meaning of the result.
/// </summary>
public async System.Threading.Tasks.Task<int> call_setPositionsAsync(vector_double arg_1)
{
m_client.onOperationStarted.Invoke("setPositions");
int value = await m_client.XsmClient.call_operation<int, vector_double>(op_key_setPositions, arg_1);
m_client.onOperationEnded.Invoke("setPositions");
return value;
}
/// <summary>
/// Same pattern as call_setPositionsAsync for setVelocity, taking and forwarding a vector_double.
/// </summary>
public async System.Threading.Tasks.Task<int> call_setVelocityAsync(vector_double arg_1)
{
m_client.onOperationStarted.Invoke("setVelocity");
int value = await m_client.XsmClient.call_operation<int, vector_double>(op_key_setVelocity, arg_1);
m_client.onOperationEnded.Invoke("setVelocity");
return value;
}
    } // class PointOnPlaneJoint

    /// <summary>
    /// Joint with two axes U and V and two-component positions, velocities, damping and dry
    /// friction limit; compared with PointOnPlaneJoint it has no center or rotational velocity,
    /// adds use_friction and dry_friction_limit, and its remote methods use Vector2d in place of
    /// vector_double.
    /// </summary>
    public class RectangularJoint : Joint
    {
        /// <summary>
        /// Static tag readable without an instance; getType returns the same string.
        /// </summary>
        public static string Type { get { return "core/RectangularJoint"; } }
        public override string getType() { return Type; }

        /// <summary>
        /// Replaces the inherited component data written under component_data; set it before
        /// calling size so the length matches what serialize writes.
        /// </summary>
        public void FillComponentData(component_data data)
        {
            m_xsm_component_data = data;
        }

        /// <summary>
        /// Nine parameter fields, listed in the order they are serialized; the header count of 9
        /// for parameters in size and serialize depends on there being exactly these nine.
        /// </summary>
        public xde.unity.math.Vector3d p_axisU = xde_vector3d.default_value();
        public xde.unity.math.Vector3d p_axisV = xde_vector3d.default_value();
        public xde.unity.math.Vector2d p_initial_positions = xde_vector2d.default_value();
        public xde.unity.math.Vector2d p_initial_transVelocity = xde_vector2d.default_value();
        public xde.unity.math.Vector2d p_reference_positions = xde_vector2d.default_value();
        public bool p_use_damping = xde_bool.default_value();
        public xde.unity.math.Vector2d p_damping = xde_vector2d.default_value();
        /// <summary>
        /// The friction flag and its limit come after damping in the parameters map, so deserialize
        /// must fill them last.
        /// </summary>
        public bool p_use_friction = xde_bool.default_value();
        public xde.unity.math.Vector2d p_dry_friction_limit = xde_vector2d.default_value();

        /// <summary>
        /// Builds seven operation keys from the id; if getId() returns 3, the setDryFrictionLimit
        /// key becomes xsm.core.RectangularJoint.3.operation.setDryFrictionLimit.
        /// </summary>
        public RectangularJoint(XdeClient client, long id) 
        : base(client, id)
        {
            this.op_key_getPositions = "xsm.core.RectangularJoint." + getId().ToString() + ".operation.getPositions";
            this.op_key_getVelocity = "xsm.core.RectangularJoint." + getId().ToString() + ".operation.getVelocity";
            this.op_key_setDamping = "xsm.core.RectangularJoint." + getId().ToString() + ".operation.setDamping";
            this.op_key_setDryFrictionLimit = "xsm.core.RectangularJoint." + getId().ToString() + ".operation.setDryFrictionLimit";
            this.op_key_setPositions = "xsm.core.RectangularJoint." + getId().ToString() + ".operation.setPositions";
            this.op_key_setUseDamping = "xsm.core.RectangularJoint." + getId().ToString() + ".operation.setUseDamping";
            this.op_key_setVelocity = "xsm.core.RectangularJoint." + getId().ToString() + ".operation.setVelocity";
        }

        /// <summary>
        /// A new empty list on every call, matching the zero-entry sub_components map.
        /// </summary>
        public override List<IClientComponent> getSubComponents() { return new List<IClientComponent>(); } 

        public override List<string> getSubComponentsEntities() { return new List<string>(); }        

        /// <summary>
        /// Mirrors serialize term by term, with axisU as the first parameter since this joint has
        /// no center.
        /// </summary>
        public override int size() { 
            // The outer header counts five entries; the parameters block below adds its own header
            // for nine entries before the nine key/value terms.
            int size = 0 + xsm_headers.headerSize3(5); // 5 members 
            { string key = "component_data"; size += xde_string.size(ref key) + xde_component_data.size(ref this.m_xsm_component_data); } 
            { string key = "parent"; size += xde_string.size(ref key) + base.size(); } 
            { string key = "references"; size += xde_string.size(ref key) + xsm_headers.headerSize3(0); } // empty 
            { string key = "sub_components"; size += xde_string.size(ref key) + xsm_headers.headerSize3(0); } // empty 
            { string parameters_key = "parameters"; size += xde_string.size(ref parameters_key) + xsm_headers.headerSize3(9); // 9 members
            { string key = "axisU"; size += xde_string.size(ref key) + xde_vector3d.size(ref this.p_axisU); }
            { string key = "axisV"; size += xde_string.size(ref key) + xde_vector3d.size(ref this.p_axisV); }
            { string key = "initial_positions"; size += xde_string.size(ref key) + xde_vector2d.size(ref this.p_initial_positions); }
            { string key = "initial_transVelocity"; size += xde_string.size(ref key) + xde_vector2d.size(ref this.p_initial_transVelocity); }
            { string key = "reference_positions"; size += xde_string.size(ref key) + xde_vector2d.size(ref this.p_reference_positions); }
            { string key = "use_damping"; size += xde_string.size(ref key) + xde_bool.size(ref this.p_use_damping); }
            { string key = "damping"; size += xde_string.size(ref key) + xde_vector2d.size(ref this.p_damping); }
            { string key = "use_friction"; size += xde_string.size(ref key) + xde_bool.size(ref this.p_use_friction); }
            { string key = "dry_friction_limit"; size += xde_string.size(ref key) + xde_vector2d.size(ref this.p_dry_friction_limit); }
            } 
            // Ends after dry_friction_limit, the last parameter written, and equals serialize's
            // return for the same state.
            return size;
        }

        /// <summary>
        /// Same outer layout as PointOnPlaneJoint.serialize, with base.serialize nested under
        /// parent and the nine rectangular-joint parameters under parameters.
        /// </summary>
        public override int serialize(byte[] dest, int offset)	
        {
            // The counts 5 and 9 must equal the entries actually written, or a reader would
            // mis-align.
            int xsm_bytes = offset; xsm_bytes += xsm_headers.serializeMapHeader(dest, 5, xsm_bytes); // 5 members 
            { string key = "component_data"; xsm_bytes += xde_string.serialize(dest, key, xsm_bytes); xsm_bytes += xde_component_data.serialize(dest, this.m_xsm_component_data, xsm_bytes); } 
            { string key = "parent"; xsm_bytes += xde_string.serialize(dest, key, xsm_bytes); xsm_bytes += base.serialize(dest, xsm_bytes); } 
            { string key = "references"; xsm_bytes += xde_string.serialize(dest, key, xsm_bytes); xsm_bytes += xsm_headers.serializeMapHeader(dest, 0, xsm_bytes); } // empty 
            { string key = "sub_components"; xsm_bytes += xde_string.serialize(dest, key, xsm_bytes); xsm_bytes += xsm_headers.serializeMapHeader(dest, 0, xsm_bytes); } // empty 
            { string parameters_key = "parameters"; xsm_bytes += xde_string.serialize(dest, parameters_key, xsm_bytes); xsm_bytes += xsm_headers.serializeMapHeader(dest, 9, xsm_bytes); // 9 members
            { string key = "axisU"; xsm_bytes += xde_string.serialize(dest, key, xsm_bytes); xsm_bytes += xde_vector3d.serialize(dest, this.p_axisU, xsm_bytes); }
            { string key = "axisV"; xsm_bytes += xde_string.serialize(dest, key, xsm_bytes); xsm_bytes += xde_vector3d.serialize(dest, this.p_axisV, xsm_bytes); }
            { string key = "initial_positions"; xsm_bytes += xde_string.serialize(dest, key, xsm_bytes); xsm_bytes += xde_vector2d.serialize(dest, this.p_initial_positions, xsm_bytes); }
            { string key = "initial_transVelocity"; xsm_bytes += xde_string.serialize(dest, key, xsm_bytes); xsm_bytes += xde_vector2d.serialize(dest, this.p_initial_transVelocity, xsm_bytes); }
            { string key = "reference_positions"; xsm_bytes += xde_string.serialize(dest, key, xsm_bytes); xsm_bytes += xde_vector2d.serialize(dest, this.p_reference_positions, xsm_bytes); }
            { string key = "use_damping"; xsm_bytes += xde_string.serialize(dest, key, xsm_bytes); xsm_bytes += xde_bool.serialize(dest, this.p_use_damping, xsm_bytes); }
            { string key = "damping"; xsm_bytes += xde_string.serialize(dest, key, xsm_bytes); xsm_bytes += xde_vector2d.serialize(dest, this.p_damping, xsm_bytes); }
            { string key = "use_friction"; xsm_bytes += xde_string.serialize(dest, key, xsm_bytes); xsm_bytes += xde_bool.serialize(dest, this.p_use_friction, xsm_bytes); }
            { string key = "dry_friction_limit"; xsm_bytes += xde_string.serialize(dest, key, xsm_bytes); xsm_bytes += xde_vector2d.serialize(dest, this.p_dry_friction_limit, xsm_bytes); }
            } 
            // Returns the bytes written from offset, not the end position.
            return xsm_bytes - offset;
        }

        /// <summary>
        /// Reads positionally in serialize's order, skipping each key string, so a field added to
        /// serialize needs a read inserted at the same spot here.
        /// </summary>
        public override int deserialize(byte[] src, int offset)
        {
            // key is overwritten by each outer entry's key and never compared.
            int xsm_bytes = offset; int len = 0; string key = "";
            // len holds the outer count but does not steer the reads; exactly five entries are
            // read, then exactly nine parameters.
            xsm_bytes += xsm_headers.deserializeMapHeader(src, xsm_bytes, ref len); // 5 members 
            { xsm_bytes += xde_string.deserialize(src, ref key, xsm_bytes); xsm_bytes += xde_component_data.deserialize(src, ref this.m_xsm_component_data, xsm_bytes); } 
            { xsm_bytes += xde_string.deserialize(src, ref key, xsm_bytes); xsm_bytes += base.deserialize(src, xsm_bytes); } 
            { xsm_bytes += xde_string.deserialize(src, ref key, xsm_bytes); { int nReferences = 0; xsm_bytes += xsm_headers.deserializeMapHeader(src, xsm_bytes, ref nReferences); } } // empty 
            { xsm_bytes += xde_string.deserialize(src, ref key, xsm_bytes); { int nSubComponents = 0; xsm_bytes += xsm_headers.deserializeMapHeader(src, xsm_bytes, ref nSubComponents); } } // empty 
            { xsm_bytes += xde_string.deserialize(src, ref key, xsm_bytes); { int nParameters = 0; xsm_bytes += xsm_headers.deserializeMapHeader(src, xsm_bytes, ref nParameters); } // 9 members
            { string ignorekey = ""; xsm_bytes += xde_string.deserialize(src, ref ignorekey, xsm_bytes); }	xsm_bytes += xde_vector3d.deserialize(src, ref this.p_axisU, xsm_bytes);
            { string ignorekey = ""; xsm_bytes += xde_string.deserialize(src, ref ignorekey, xsm_bytes); }	xsm_bytes += xde_vector3d.deserialize(src, ref this.p_axisV, xsm_bytes);
            { string ignorekey = ""; xsm_bytes += xde_string.deserialize(src, ref ignorekey, xsm_bytes); }	xsm_bytes += xde_vector2d.deserialize(src, ref this.p_initial_positions, xsm_bytes);
            { string ignorekey = ""; xsm_bytes += xde_string.deserialize(src, ref ignorekey, xsm_bytes); }	xsm_bytes += xde_vector2d.deserialize(src, ref this.p_initial_transVelocity, xsm_bytes);
            { string ignorekey = ""; xsm_bytes += xde_string.deserialize(src, ref ignorekey, xsm_bytes); }	xsm_bytes += xde_vector2d.deserialize(src, ref this.p_reference_positions, xsm_bytes);
            { string ignorekey = ""; xsm_bytes += xde_string.deserialize(src, ref ignorekey, xsm_bytes); }	xsm_bytes += xde_bool.deserialize(src, ref this.p_use_damping, xsm_bytes);
            { string ignorekey = ""; xsm_bytes += xde_string.deserialize(src, ref ignorekey, xsm_bytes); }	xsm_bytes += xde_vector2d.deserialize(src, ref this.p_damping, xsm_bytes);
            { string ignorekey = ""; xsm_bytes += xde_string.deserialize(src, ref ignorekey, xsm_bytes); }	xsm_bytes += xde_bool.deserialize(src, ref this.p_use_friction, xsm_bytes);
            { string ignorekey = ""; xsm_bytes += xde_string.deserialize(src, ref ignorekey, xsm_bytes); }	xsm_bytes += xde_vector2d.deserialize(src, ref this.p_dry_friction_limit, xsm_bytes);
            } 
            // Bytes consumed from offset, equal to serialize's result for data it produced.
            return xsm_bytes - offset;
        }

        /// <summary>
        /// Only delegates to the base joint, matching the empty references map.
        /// </summary>
        public override void setup_references()
        {
            base.setup_references();

        }

        /// <summary>
        /// Returns 0 without reading buffer.
        /// </summary>
        public override int update_state(byte[] buffer, int offset)
        {
            

            return 0;
        }

		 /// <summary>
		 /// Plain wrapper over new_published with no side effects.
		 /// </summary>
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
/// Assigned only in the constructor, one key per remote operation.
/// </summary>
private string op_key_getPositions;
private string op_key_getVelocity;
private string op_key_setDamping;
private string op_key_setDryFrictionLimit;
private string op_key_setPositions;
private string op_key_setUseDamping;
private string op_key_setVelocity;
private bool new_published;
/// <summary>
/// Raises start, awaits getPositions on this joint's key, raises end, and returns the Vector2d
/// reply; an exception from the await skips onOperationEnded.
/// </summary>
public async System.Threading.Tasks.Task<Vector2d> call_getPositionsAsync()
{
m_client.onOperationStarted.Invoke("getPositions");
Vector2d value = await m_client.XsmClient.call_operation<Vector2d>(op_key_getPositions);
m_client.onOperationEnded.Invoke("getPositions");
return value;
}
/// <summary>
/// Same sequence for getVelocity, returning a Vector2d.
/// </summary>
public async System.Threading.Tasks.Task<Vector2d> call_getVelocityAsync()
{
m_client.onOperationStarted.Invoke("getVelocity");
Vector2d value = await m_client.XsmClient.call_operation<Vector2d>(op_key_getVelocity);
m_client.onOperationEnded.Invoke("getVelocity");
return value;
}
/// <summary>
/// Sends the two-component damping value and returns the remote int reply unchanged.
/// </summary>
public async System.Threading.Tasks.Task<int> call_setDampingAsync(Vector2d arg_1)
{
m_client.onOperationStarted.Invoke("setDamping");
int value = await m_client.XsmClient.call_operation<int, Vector2d>(op_key_setDamping, arg_1);
m_client.onOperationEnded.Invoke("setDamping");
return value;
}
/// <summary>
/// Sends the two-component dry friction limit and returns the int reply as is.
/// </summary>
public async System.Threading.Tasks.Task<int> call_setDryFrictionLimitAsync(Vector2d arg_1)
{
m_client.onOperationStarted.Invoke("setDryFrictionLimit");
int value = await m_client.XsmClient.call_operation<int, Vector2d>(op_key_setDryFrictionLimit, arg_1);
m_client.onOperationEnded.Invoke("setDryFrictionLimit");
return value;
}
/// <summary>
/// Sends a Vector2d position and returns the int reply; the local p_ fields are not updated by this
/// call.
/// </summary>
public async System.Threading.Tasks.Task<int> call_setPositionsAsync(Vector2d arg_1)
{
m_client.onOperationStarted.Invoke("setPositions");
int value = await m_client.XsmClient.call_operation<int, Vector2d>(op_key_setPositions, arg_1);
m_client.onOperationEnded.Invoke("setPositions");
return value;
}
/// <summary>
/// Unlike the other setters, this one sends and receives a bool, so its reply is a bool and not an
/// int status.
/// </summary>
public async System.Threading.Tasks.Task<bool> call_setUseDampingAsync(bool arg_1)
{
m_client.onOperationStarted.Invoke("setUseDamping");
bool value = await m_client.XsmClient.call_operation<bool, bool>(op_key_setUseDamping, arg_1);
m_client.onOperationEnded.Invoke("setUseDamping");
return value;
}
/// <summary>
/// Sends a Vector2d velocity and returns the int reply unchanged, using the same start and end
/// events as the other calls.
/// </summary>
public async System.Threading.Tasks.Task<int> call_setVelocityAsync(Vector2d arg_1)
{
m_client.onOperationStarted.Invoke("setVelocity");
int value = await m_client.XsmClient.call_operation<int, Vector2d>(op_key_setVelocity, arg_1);
m_client.onOperationEnded.Invoke("setVelocity");
return value;
}
    } // class RectangularJoint
} // package xde.client.core
