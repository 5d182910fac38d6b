/*
 * Holds a ball joint's parameters on the client, encodes and decodes them as a nested msgpack map,
 * and forwards six remote operations through the owning client. size, serialize and deserialize
 * all walk the same fixed sequence. It is a five-entry outer map whose "parent" value is the base
 * class's own encoding and whose "parameters" value is a four-entry map of the p_ fields. The
 * constructor builds one operation key per remote call from the component id. Each call_ method
 * raises the client's start and end events around one awaited call_operation. update_state reads
 * nothing, so the fields change through deserialize, FillComponentData or direct writes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace xde.client.core
{
    /**
    * Ball joint class.
    * Ball joint allows free rotation in three axis. There is no allowed translation.
    
    * @param center is the origine local frame of the joint.
    * @param initial_velocity is the rotational velocity (angular velocity) applied initially.
    * @param use_damping tells if we use damping.
    * @param rotation_damping is the factor of rotation damping.
    */

    public class BallJoint : Joint
    {
        /// <summary>
        /// Hides the base class's static Type with this class's string; getType returns it, so code
        /// holding a base reference still gets "core/BallJoint".
        /// </summary>
        public static new string Type => "core/BallJoint";
        public override string getType() => Type;


    

        /// <summary>
        /// Stores the given value as is, with no checks; it is encoded first, under the
        /// "component_data" key, the next time serialize runs.
        /// </summary>
        public void FillComponentData(xde_types.component_data data)
        {
            m_xsm_component_data = data;
        }


        #region Attributes

        /// <summary>
        /// Each parameter starts from its xde_types default and is written, in declaration order,
        /// into the "parameters" map; deserialize overwrites them in that same order.
        /// </summary>
        public xde.unity.math.Vector3d p_center = xde_types.xde_vector3d.default_value();

      
        public xde.unity.math.Vector3d p_initial_velocity = xde_types.xde_vector3d.default_value();

      
        public bool p_use_damping = xde_types.xde_bool.default_value();

      
        public double p_rotation_damping = xde_types.xde_double.default_value();

        #endregion

        #region Constructor

        /// <summary>
        /// Operation keys are built once from getId(), so a joint with id 7 gets
        /// "xsm.core.BallJoint.7.operation.getPosition" and likewise for the other five; they stay
        /// fixed after construction.
        /// </summary>
        public BallJoint(XdeClient client, System.Int64 id) : base(client, id)
        {
            op_key_getPosition = "xsm.core.BallJoint." + this.getId().ToString() + ".operation.getPosition";
            op_key_getVelocities = "xsm.core.BallJoint." + this.getId().ToString() + ".operation.getVelocities";
            op_key_setDamping = "xsm.core.BallJoint." + this.getId().ToString() + ".operation.setDamping";
            op_key_setPosition = "xsm.core.BallJoint." + this.getId().ToString() + ".operation.setPosition";
            op_key_setUseDamping = "xsm.core.BallJoint." + this.getId().ToString() + ".operation.setUseDamping";
            op_key_setVelocities = "xsm.core.BallJoint." + this.getId().ToString() + ".operation.setVelocities";
        }

        #endregion

        #region IClientComponent

        /// <summary>
        /// A ball joint has no child components; a new empty list is returned on each call, so
        /// callers may change it without affecting this joint.
        /// </summary>
        public override List<IClientComponent> getSubComponents()
        {
            return new List<IClientComponent>();
        }

        public override List<string> getSubComponentsEntities() => new List<string>();


        /// <summary>
        /// Returns the exact byte length serialize will write for the current state, by summing
        /// header, key and value sizes in the same order. Any key added, removed or reordered in
        /// serialize must be mirrored here and in deserialize, with the header counts (5 outer, 4
        /// parameters) changed to match, or the computed size and the written bytes will disagree.
        /// </summary>
        public override int size()
        {
            int count = 0;
            count += xsm.serialization.msgpack.xsm_headers.headerSize3(5);
            string mkey = "component_data";
            count += xde_types.xde_string.size(ref mkey); count += xde_types.xde_component_data.size(ref m_xsm_component_data);
            mkey = "parent";
            // The "parent" value is the base joint's whole encoding, so its length comes from
            // base.size().
            count += xde_types.xde_string.size(ref mkey); count += base.size();
            mkey = "references";
            // References and sub-components are both encoded as empty maps, each costing only a
            // zero-entry header.
            count += xde_types.xde_string.size(ref mkey); count += xsm.serialization.msgpack.xsm_headers.headerSize3(0);
            mkey = "sub_components";
            count += xde_types.xde_string.size(ref mkey); count += xsm.serialization.msgpack.xsm_headers.headerSize3(0);
            mkey = "parameters";
            count += xde_types.xde_string.size(ref mkey); count += xsm.serialization.msgpack.xsm_headers.headerSize3(4);
            mkey = "center";
            count += xde_types.xde_string.size(ref mkey); count += xde_types.xde_vector3d.size(ref p_center);
            mkey = "initial_velocity";
            count += xde_types.xde_string.size(ref mkey); count += xde_types.xde_vector3d.size(ref p_initial_velocity);
            mkey = "use_damping";
            count += xde_types.xde_string.size(ref mkey); count += xde_types.xde_bool.size(ref p_use_damping);
            mkey = "rotation_damping";
            count += xde_types.xde_string.size(ref mkey); count += xde_types.xde_double.size(ref p_rotation_damping);

            return count;
        }


        /// <summary>
        /// Writes at dest from offset and returns the number of bytes written. count holds an
        /// absolute position: with offset 10 and a 200-byte encoding it ends at 210, and 200 is
        /// returned. Each writer is handed dest directly, so it needs room for size() bytes past
        /// offset.
        /// </summary>
        public override int serialize(byte[] dest, int offset)
        {
            int count = offset;
            count += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, count);
            count += xde_types.xde_string.serialize(dest, "component_data", count);
            count += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, count);
            count += xde_types.xde_string.serialize(dest, "parent", count);
            // The base class writes its own map here as the value of "parent", nesting the
            // inherited joint data inside this one.
            count += base.serialize(dest, count);
            count += xde_types.xde_string.serialize(dest, "references", count);
            count += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, count);
            count += xde_types.xde_string.serialize(dest, "sub_components", count);
            count += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, count);
            count += xde_types.xde_string.serialize(dest, "parameters", count);
            // This 4 must equal the number of key/value pairs written after it.
            count += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 4, count);
            count += xde_types.xde_string.serialize(dest, "center", count);
            count += xde_types.xde_vector3d.serialize(dest, p_center, count);
            count += xde_types.xde_string.serialize(dest, "initial_velocity", count);
            count += xde_types.xde_vector3d.serialize(dest, p_initial_velocity, count);
            count += xde_types.xde_string.serialize(dest, "use_damping", count);
            count += xde_types.xde_bool.serialize(dest, p_use_damping, count);
            count += xde_types.xde_string.serialize(dest, "rotation_damping", count);
            count += xde_types.xde_double.serialize(dest, p_rotation_damping, count);

            return count - offset;
        }


        /// <summary>
        /// Reads purely by position: each key string is read into key or f and then ignored, so the
        /// input must hold its entries in exactly the order serialize writes them. The return value
        /// is the number of bytes consumed from offset, counted as in serialize.
        /// </summary>
        public override int deserialize(byte[] src, int offset)
        {
            int count = offset;
            int map_size = 0;
            string key = "";
            count += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, count, ref map_size);
            count += xde_types.xde_string.deserialize(src, ref key, count); count += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, count);
            // base.deserialize consumes the nested parent map and advances count past it.
            count += xde_types.xde_string.deserialize(src, ref key, count); count += base.deserialize(src, count);
            // The empty references and sub_components maps and the parameters header are read only
            // to step past them.
            count += xde_types.xde_string.deserialize(src, ref key, count); count += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, count, ref map_size);
            count += xde_types.xde_string.deserialize(src, ref key, count); count += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, count, ref map_size);
            count += xde_types.xde_string.deserialize(src, ref key, count); count += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, count, ref map_size);
            string f = "";
            count += xde_types.xde_string.deserialize(src, ref f, count); count += xde_types.xde_vector3d.deserialize(src, ref p_center, count);
            count += xde_types.xde_string.deserialize(src, ref f, count); count += xde_types.xde_vector3d.deserialize(src, ref p_initial_velocity, count);
            count += xde_types.xde_string.deserialize(src, ref f, count); count += xde_types.xde_bool.deserialize(src, ref p_use_damping, count);
            count += xde_types.xde_string.deserialize(src, ref f, count); count += xde_types.xde_double.deserialize(src, ref p_rotation_damping, count);

            return count - offset;
        }

        // Reference setup
        public override void setup_references()
        {
            // Only delegates; this class adds no references of its own.
            base.setup_references();
        }

        // State update from buffer
        public override int update_state(byte[] buffer, int offset)
        {
            // Nothing is read from buffer, so 0 is returned and every field keeps its value.
            int count = offset;

            return count - offset;
        }

        /// <summary>
        /// Backing flag for Published; only the property reads or writes it, and no method in this
        /// class sets it.
        /// </summary>
        private bool new_published;
        public bool Published
        {
            get { return new_published; }
            set { new_published = value; }
        }

        #endregion

        #region Operations
		/// <summary>
		/// Raises onOperationStarted with the operation name, awaits the remote call on this
		/// joint's key, then raises onOperationEnded and returns the reply. An exception from the
		/// awaited call propagates before the ended event is raised. The other five call_ methods
		/// follow the same pattern.
		/// </summary>
		public async Task<xde.unity.math.Quaterniond> call_getPositionAsync()
        {
            m_client.onOperationStarted.Invoke("getPosition");
            var ret = await m_client.XsmClient.call_operation<xde.unity.math.Quaterniond>(op_key_getPosition);
            m_client.onOperationEnded.Invoke("getPosition");

            return ret;
        }

		
		public async Task<xde.unity.math.Vector3d> call_getVelocitiesAsync()
        {
            m_client.onOperationStarted.Invoke("getVelocities");
            var ret = await m_client.XsmClient.call_operation<xde.unity.math.Vector3d>(op_key_getVelocities);
            m_client.onOperationEnded.Invoke("getVelocities");

            return ret;
        }

		
		/// <summary>
		/// Sends one double and returns the remote int reply unchanged; p_rotation_damping is not
		/// updated here.
		/// </summary>
		public async Task<int> call_setDampingAsync(double arg_1)
        {
            m_client.onOperationStarted.Invoke("setDamping");
            var ret = await m_client.XsmClient.call_operation<int, double>(op_key_setDamping, arg_1);
            m_client.onOperationEnded.Invoke("setDamping");

            return ret;
        }

		
		public async Task<int> call_setPositionAsync(xde.unity.math.Quaterniond arg_1)
        {
            m_client.onOperationStarted.Invoke("setPosition");
            var ret = await m_client.XsmClient.call_operation<int, xde.unity.math.Quaterniond>(op_key_setPosition, arg_1);
            m_client.onOperationEnded.Invoke("setPosition");

            return ret;
        }

		
		/// <summary>
		/// This setter returns the remote bool reply instead of an int; p_use_damping keeps its
		/// local value.
		/// </summary>
		public async Task<bool> call_setUseDampingAsync(bool arg_1)
        {
            m_client.onOperationStarted.Invoke("setUseDamping");
            var ret = await m_client.XsmClient.call_operation<bool, bool>(op_key_setUseDamping, arg_1);
            m_client.onOperationEnded.Invoke("setUseDamping");

            return ret;
        }

		
		public async Task<int> call_setVelocitiesAsync(xde.unity.math.Vector3d arg_1)
        {
            m_client.onOperationStarted.Invoke("setVelocities");
            var ret = await m_client.XsmClient.call_operation<int, xde.unity.math.Vector3d>(op_key_setVelocities, arg_1);
            m_client.onOperationEnded.Invoke("setVelocities");

            return ret;
        }

        /// <summary>
        /// Set once by the constructor; each holds the id-specific key that its matching call_
        /// method passes to call_operation.
        /// </summary>
        private string op_key_getPosition;
        private string op_key_getVelocities;
        private string op_key_setDamping;
        private string op_key_setPosition;
        private string op_key_setUseDamping;
        private string op_key_setVelocities;
        #endregion
    }
}
