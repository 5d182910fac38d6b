/*
 * Holds a helical joint's parameters on the client, encodes and decodes them as a nested msgpack
 * map, and forwards fourteen remote operations through the owning client. size, serialize and
 * deserialize follow one fixed sequence. It is a five-entry outer map: component data, the base
 * class's encoding under "parent", two empty maps, and a thirteen-entry "parameters" map of the p_
 * fields in declaration order. The constructor derives every operation key from the component id.
 * Each call_ method raises the client's start and end events around a single awaited
 * call_operation. None of these methods writes the p_ fields, so remote changes are not mirrored
 * locally.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace xde.client.core
{
    /**
    * Helical joint class.
    
    * @param center is the origine of the axis
    * @param axis is the vector of the axis, it defines the orientation and create an infinity line along its direction.
    */
    public class HelicalJoint : UnitJoint
    {
        /// <summary>
        /// Hides the base class's static Type; getType returns it, so a base reference still
        /// reports "core/HelicalJoint".
        /// </summary>
        public static new string Type => "core/HelicalJoint";
        public override string getType() => Type;


    

        /// <summary>
        /// Stores the given value as is; it is encoded first, under "component_data", by the next
        /// serialize.
        /// </summary>
        public void FillComponentData(xde_types.component_data data)
        {
            m_xsm_component_data = data;
        }


        #region Attributes

        /// <summary>
        /// Each parameter starts from its xde_types default. The declaration order here matches the
        /// order of keys in size, serialize and deserialize, and reordering one without the others
        /// breaks decoding.
        /// </summary>
        public xde.unity.math.Vector3d p_center = xde_types.xde_vector3d.default_value();

      
        public xde.unity.math.Vector3d p_axis = xde_types.xde_vector3d.default_value();

      
        public double p_h = xde_types.xde_double.default_value();

      
        public double p_initial_angle = xde_types.xde_double.default_value();

      
        public double p_initial_velocity = xde_types.xde_double.default_value();

      
        public double p_reference_angle = xde_types.xde_double.default_value();

      
        /// <summary>
        /// Encoded and decoded as a whole by xde_limit_data, so its byte length comes from that
        /// type rather than from a fixed size.
        /// </summary>
        public xde_types.core.limit_data p_limits = xde_types.core.xde_limit_data.default_value();

      
        /// <summary>
        /// Handled like p_limits, through xde_tolerance_data's own size, serialize and deserialize.
        /// </summary>
        public xde_types.core.tolerance_data p_tolerance = xde_types.core.xde_tolerance_data.default_value();

      
        public bool p_use_damping = xde_types.xde_bool.default_value();

      
        public double p_damping = xde_types.xde_double.default_value();

      
        public bool p_use_friction = xde_types.xde_bool.default_value();

      
        public double p_dry_friction_limit = xde_types.xde_double.default_value();

      
        /// <summary>
        /// The last parameter written and read; anything appended after it needs the parameters
        /// header count raised from 13.
        /// </summary>
        public bool p_weld_at_start = xde_types.xde_bool.default_value();

        #endregion

        #region Constructor

        /// <summary>
        /// Builds fourteen keys of the form
        /// "xsm.core.HelicalJoint.&lt;id&gt;.operation.&lt;name&gt;", for example
        /// "xsm.core.HelicalJoint.3.operation.weld" for id 3. getId() is read once, so the keys
        /// stay fixed after construction.
        /// </summary>
        public HelicalJoint(XdeClient client, System.Int64 id) : base(client, id)
        {
            op_key_getPosition = "xsm.core.HelicalJoint." + this.getId().ToString() + ".operation.getPosition";
            op_key_getVelocity = "xsm.core.HelicalJoint." + this.getId().ToString() + ".operation.getVelocity";
            op_key_setDamping = "xsm.core.HelicalJoint." + this.getId().ToString() + ".operation.setDamping";
            op_key_setDryFrictionLimit = "xsm.core.HelicalJoint." + this.getId().ToString() + ".operation.setDryFrictionLimit";
            op_key_setMaxValue = "xsm.core.HelicalJoint." + this.getId().ToString() + ".operation.setMaxValue";
            op_key_setMinValue = "xsm.core.HelicalJoint." + this.getId().ToString() + ".operation.setMinValue";
            op_key_setPosition = "xsm.core.HelicalJoint." + this.getId().ToString() + ".operation.setPosition";
            op_key_setUseDamping = "xsm.core.HelicalJoint." + this.getId().ToString() + ".operation.setUseDamping";
            op_key_setUseMax = "xsm.core.HelicalJoint." + this.getId().ToString() + ".operation.setUseMax";
            op_key_setUseMin = "xsm.core.HelicalJoint." + this.getId().ToString() + ".operation.setUseMin";
            op_key_setVelocity = "xsm.core.HelicalJoint." + this.getId().ToString() + ".operation.setVelocity";
            op_key_unweld = "xsm.core.HelicalJoint." + this.getId().ToString() + ".operation.unweld";
            op_key_weld = "xsm.core.HelicalJoint." + this.getId().ToString() + ".operation.weld";
            op_key_welded = "xsm.core.HelicalJoint." + this.getId().ToString() + ".operation.welded";
        }

        #endregion

        #region IClientComponent

        /// <summary>
        /// A helical joint has no child components; each call returns a new empty list that callers
        /// may change freely.
        /// </summary>
        public override List<IClientComponent> getSubComponents()
        {
            return new List<IClientComponent>();
        }

        public override List<string> getSubComponentsEntities() => new List<string>();


        /// <summary>
        /// Returns the byte length serialize writes for the current state, by adding each header,
        /// key and value size in serialize's order. size, serialize and deserialize must change
        /// together. Adding a parameter means a new key/value step in all three and raising the 13
        /// in both headers; otherwise the computed size and the bytes written differ.
        /// </summary>
        public override int size()
        {
            int count = 0;
            count += xsm.serialization.msgpack.xsm_headers.headerSize3(5);
            string mkey = "component_data";
            count += xde_types.xde_string.size(ref mkey); count += xde_types.xde_component_data.size(ref m_xsm_component_data);
            mkey = "parent";
            // The "parent" value is the base joint's entire encoding, so its length is whatever
            // base.size() reports.
            count += xde_types.xde_string.size(ref mkey); count += base.size();
            mkey = "references";
            // References and sub-components add only a zero-entry map header each.
            count += xde_types.xde_string.size(ref mkey); count += xsm.serialization.msgpack.xsm_headers.headerSize3(0);
            mkey = "sub_components";
            count += xde_types.xde_string.size(ref mkey); count += xsm.serialization.msgpack.xsm_headers.headerSize3(0);
            mkey = "parameters";
            // Header for the thirteen parameter pairs that follow; the same count appears in
            // serialize.
            count += xde_types.xde_string.size(ref mkey); count += xsm.serialization.msgpack.xsm_headers.headerSize3(13);
            mkey = "center";
            count += xde_types.xde_string.size(ref mkey); count += xde_types.xde_vector3d.size(ref p_center);
            mkey = "axis";
            count += xde_types.xde_string.size(ref mkey); count += xde_types.xde_vector3d.size(ref p_axis);
            mkey = "h";
            count += xde_types.xde_string.size(ref mkey); count += xde_types.xde_double.size(ref p_h);
            mkey = "initial_angle";
            count += xde_types.xde_string.size(ref mkey); count += xde_types.xde_double.size(ref p_initial_angle);
            mkey = "initial_velocity";
            count += xde_types.xde_string.size(ref mkey); count += xde_types.xde_double.size(ref p_initial_velocity);
            mkey = "reference_angle";
            count += xde_types.xde_string.size(ref mkey); count += xde_types.xde_double.size(ref p_reference_angle);
            mkey = "limits";
            // Structured values contribute their own variable size; only the key cost is computed
            // here.
            count += xde_types.xde_string.size(ref mkey); count += xde_types.core.xde_limit_data.size(ref p_limits);
            mkey = "tolerance";
            count += xde_types.xde_string.size(ref mkey); count += xde_types.core.xde_tolerance_data.size(ref p_tolerance);
            mkey = "use_damping";
            count += xde_types.xde_string.size(ref mkey); count += xde_types.xde_bool.size(ref p_use_damping);
            mkey = "damping";
            count += xde_types.xde_string.size(ref mkey); count += xde_types.xde_double.size(ref p_damping);
            mkey = "use_friction";
            count += xde_types.xde_string.size(ref mkey); count += xde_types.xde_bool.size(ref p_use_friction);
            mkey = "dry_friction_limit";
            count += xde_types.xde_string.size(ref mkey); count += xde_types.xde_double.size(ref p_dry_friction_limit);
            mkey = "weld_at_start";
            count += xde_types.xde_string.size(ref mkey); count += xde_types.xde_bool.size(ref p_weld_at_start);

            return count;
        }


        /// <summary>
        /// Writes at dest from offset and returns the number of bytes written. count advances as an
        /// absolute index: starting at 40 and writing 350 bytes, it ends at 390 and 350 is
        /// returned. dest is passed to every writer directly, so it needs size() bytes of room past
        /// offset.
        /// </summary>
        public override int serialize(byte[] dest, int offset)
        {
            int count = offset;
            count += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, count);
            count += xde_types.xde_string.serialize(dest, "component_data", count);
            count += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, count);
            count += xde_types.xde_string.serialize(dest, "parent", count);
            // The base class writes its own map as the "parent" value, nesting the inherited joint
            // data here.
            count += base.serialize(dest, count);
            count += xde_types.xde_string.serialize(dest, "references", count);
            // Both empty maps are still written so the outer map really holds the five entries its
            // header declares.
            count += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, count);
            count += xde_types.xde_string.serialize(dest, "sub_components", count);
            count += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, count);
            count += xde_types.xde_string.serialize(dest, "parameters", count);
            // Must equal the number of parameter pairs written below, currently thirteen.
            count += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 13, count);
            count += xde_types.xde_string.serialize(dest, "center", count);
            count += xde_types.xde_vector3d.serialize(dest, p_center, count);
            count += xde_types.xde_string.serialize(dest, "axis", count);
            count += xde_types.xde_vector3d.serialize(dest, p_axis, count);
            count += xde_types.xde_string.serialize(dest, "h", count);
            count += xde_types.xde_double.serialize(dest, p_h, count);
            count += xde_types.xde_string.serialize(dest, "initial_angle", count);
            count += xde_types.xde_double.serialize(dest, p_initial_angle, count);
            count += xde_types.xde_string.serialize(dest, "initial_velocity", count);
            count += xde_types.xde_double.serialize(dest, p_initial_velocity, count);
            count += xde_types.xde_string.serialize(dest, "reference_angle", count);
            count += xde_types.xde_double.serialize(dest, p_reference_angle, count);
            count += xde_types.xde_string.serialize(dest, "limits", count);
            count += xde_types.core.xde_limit_data.serialize(dest, p_limits, count);
            count += xde_types.xde_string.serialize(dest, "tolerance", count);
            count += xde_types.core.xde_tolerance_data.serialize(dest, p_tolerance, count);
            count += xde_types.xde_string.serialize(dest, "use_damping", count);
            count += xde_types.xde_bool.serialize(dest, p_use_damping, count);
            count += xde_types.xde_string.serialize(dest, "damping", count);
            count += xde_types.xde_double.serialize(dest, p_damping, count);
            count += xde_types.xde_string.serialize(dest, "use_friction", count);
            count += xde_types.xde_bool.serialize(dest, p_use_friction, count);
            count += xde_types.xde_string.serialize(dest, "dry_friction_limit", count);
            count += xde_types.xde_double.serialize(dest, p_dry_friction_limit, count);
            count += xde_types.xde_string.serialize(dest, "weld_at_start", count);
            count += xde_types.xde_bool.serialize(dest, p_weld_at_start, count);

            return count - offset;
        }


        /// <summary>
        /// Decodes by position only: each key string is read into key or f and never compared, so
        /// entries must arrive in exactly serialize's order. A reordered stream would put values
        /// into the wrong fields or read a value with the wrong decoder. Returns the bytes consumed
        /// from offset.
        /// </summary>
        public override int deserialize(byte[] src, int offset)
        {
            int count = offset;
            int map_size = 0;
            string key = "";
            // The header counts read into map_size are discarded, so a map with a different entry count
            // than expected is not detected here.
            count += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, count, ref map_size);
            count += xde_types.xde_string.deserialize(src, ref key, count); count += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, count);
            // base.deserialize reads the nested parent map and advances count past it.
            count += xde_types.xde_string.deserialize(src, ref key, count); count += base.deserialize(src, count);
            // The references and sub_components maps are read only to skip their headers, which
            // works because serialize leaves them empty.
            count += xde_types.xde_string.deserialize(src, ref key, count); count += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, count, ref map_size);
            count += xde_types.xde_string.deserialize(src, ref key, count); count += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, count, ref map_size);
            // Reads the parameters header; the thirteen pairs after it are then read one by one.
            count += xde_types.xde_string.deserialize(src, ref key, count); count += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, count, ref map_size);
            string f = "";
            count += xde_types.xde_string.deserialize(src, ref f, count); count += xde_types.xde_vector3d.deserialize(src, ref p_center, count);
            count += xde_types.xde_string.deserialize(src, ref f, count); count += xde_types.xde_vector3d.deserialize(src, ref p_axis, count);
            count += xde_types.xde_string.deserialize(src, ref f, count); count += xde_types.xde_double.deserialize(src, ref p_h, count);
            count += xde_types.xde_string.deserialize(src, ref f, count); count += xde_types.xde_double.deserialize(src, ref p_initial_angle, count);
            count += xde_types.xde_string.deserialize(src, ref f, count); count += xde_types.xde_double.deserialize(src, ref p_initial_velocity, count);
            count += xde_types.xde_string.deserialize(src, ref f, count); count += xde_types.xde_double.deserialize(src, ref p_reference_angle, count);
            // The limit and tolerance decoders consume as many bytes as their encoded form holds
            // and report that length back into count.
            count += xde_types.xde_string.deserialize(src, ref f, count); count += xde_types.core.xde_limit_data.deserialize(src, ref p_limits, count);
            count += xde_types.xde_string.deserialize(src, ref f, count); count += xde_types.core.xde_tolerance_data.deserialize(src, ref p_tolerance, count);
            count += xde_types.xde_string.deserialize(src, ref f, count); count += xde_types.xde_bool.deserialize(src, ref p_use_damping, count);
            count += xde_types.xde_string.deserialize(src, ref f, count); count += xde_types.xde_double.deserialize(src, ref p_damping, count);
            count += xde_types.xde_string.deserialize(src, ref f, count); count += xde_types.xde_bool.deserialize(src, ref p_use_friction, count);
            count += xde_types.xde_string.deserialize(src, ref f, count); count += xde_types.xde_double.deserialize(src, ref p_dry_friction_limit, count);
            count += xde_types.xde_string.deserialize(src, ref f, count); count += xde_types.xde_bool.deserialize(src, ref p_weld_at_start, count);

            return count - offset;
        }

        // Reference setup
        public override void setup_references()
        {
            // Only delegates; this class declares no references of its own.
            base.setup_references();
        }

        // State update from buffer
        public override int update_state(byte[] buffer, int offset)
        {
            // Nothing is read from buffer, so 0 bytes are consumed and the parameters stay as they
            // were.
            int count = offset;

            return count - offset;
        }

        /// <summary>
        /// Backing flag for Published; only the property accessors touch it.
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
		/// awaited call propagates before the ended event runs. Every call_ method below follows
		/// this pattern.
		/// </summary>
		public async Task<double> call_getPositionAsync()
        {
            m_client.onOperationStarted.Invoke("getPosition");
            var ret = await m_client.XsmClient.call_operation<double>(op_key_getPosition);
            m_client.onOperationEnded.Invoke("getPosition");

            return ret;
        }

		
		/// <summary>
		/// Returns a single double, unlike a ball joint's velocity query, which returns a vector.
		/// </summary>
		public async Task<double> call_getVelocityAsync()
        {
            m_client.onOperationStarted.Invoke("getVelocity");
            var ret = await m_client.XsmClient.call_operation<double>(op_key_getVelocity);
            m_client.onOperationEnded.Invoke("getVelocity");

            return ret;
        }

		
		/// <summary>
		/// Returns the remote int reply as is; p_damping is not changed locally.
		/// </summary>
		public async Task<int> call_setDampingAsync(double arg_1)
        {
            m_client.onOperationStarted.Invoke("setDamping");
            var ret = await m_client.XsmClient.call_operation<int, double>(op_key_setDamping, arg_1);
            m_client.onOperationEnded.Invoke("setDamping");

            return ret;
        }

		
		/// <summary>
		/// Sends one double and returns the remote int reply; p_dry_friction_limit keeps its local
		/// value.
		/// </summary>
		public async Task<int> call_setDryFrictionLimitAsync(double arg_1)
        {
            m_client.onOperationStarted.Invoke("setDryFrictionLimit");
            var ret = await m_client.XsmClient.call_operation<int, double>(op_key_setDryFrictionLimit, arg_1);
            m_client.onOperationEnded.Invoke("setDryFrictionLimit");

            return ret;
        }

		
		/// <summary>
		/// Returns the remote bool reply; p_limits is not updated by this call.
		/// </summary>
		public async Task<bool> call_setMaxValueAsync(double arg_1)
        {
            m_client.onOperationStarted.Invoke("setMaxValue");
            var ret = await m_client.XsmClient.call_operation<bool, double>(op_key_setMaxValue, arg_1);
            m_client.onOperationEnded.Invoke("setMaxValue");

            return ret;
        }

		
		/// <summary>
		/// Same shape as call_setMaxValueAsync, with its own key; the local limits are left
		/// unchanged.
		/// </summary>
		public async Task<bool> call_setMinValueAsync(double arg_1)
        {
            m_client.onOperationStarted.Invoke("setMinValue");
            var ret = await m_client.XsmClient.call_operation<bool, double>(op_key_setMinValue, arg_1);
            m_client.onOperationEnded.Invoke("setMinValue");

            return ret;
        }

		
		/// <summary>
		/// Sends a single double and returns the remote int reply unchanged.
		/// </summary>
		public async Task<int> call_setPositionAsync(double arg_1)
        {
            m_client.onOperationStarted.Invoke("setPosition");
            var ret = await m_client.XsmClient.call_operation<int, double>(op_key_setPosition, arg_1);
            m_client.onOperationEnded.Invoke("setPosition");

            return ret;
        }

		
		/// <summary>
		/// Returns the remote bool reply; p_use_damping keeps its local value.
		/// </summary>
		public async Task<bool> call_setUseDampingAsync(bool arg_1)
        {
            m_client.onOperationStarted.Invoke("setUseDamping");
            var ret = await m_client.XsmClient.call_operation<bool, bool>(op_key_setUseDamping, arg_1);
            m_client.onOperationEnded.Invoke("setUseDamping");

            return ret;
        }

		
		/// <summary>
		/// Sends one bool on the setUseMax key and returns the bool reply.
		/// </summary>
		public async Task<bool> call_setUseMaxAsync(bool arg_1)
        {
            m_client.onOperationStarted.Invoke("setUseMax");
            var ret = await m_client.XsmClient.call_operation<bool, bool>(op_key_setUseMax, arg_1);
            m_client.onOperationEnded.Invoke("setUseMax");

            return ret;
        }

		
		/// <summary>
		/// Sends one bool on the setUseMin key and returns the bool reply.
		/// </summary>
		public async Task<bool> call_setUseMinAsync(bool arg_1)
        {
            m_client.onOperationStarted.Invoke("setUseMin");
            var ret = await m_client.XsmClient.call_operation<bool, bool>(op_key_setUseMin, arg_1);
            m_client.onOperationEnded.Invoke("setUseMin");

            return ret;
        }

		
		/// <summary>
		/// Sends one double on the setVelocity key; p_initial_velocity is not touched.
		/// </summary>
		public async Task<int> call_setVelocityAsync(double arg_1)
        {
            m_client.onOperationStarted.Invoke("setVelocity");
            var ret = await m_client.XsmClient.call_operation<int, double>(op_key_setVelocity, arg_1);
            m_client.onOperationEnded.Invoke("setVelocity");

            return ret;
        }

		
		/// <summary>
		/// Takes no argument, so the single-type call_operation overload is used; the bool reply is
		/// returned as is.
		/// </summary>
		public async Task<bool> call_unweldAsync()
        {
            m_client.onOperationStarted.Invoke("unweld");
            var ret = await m_client.XsmClient.call_operation<bool>(op_key_unweld);
            m_client.onOperationEnded.Invoke("unweld");

            return ret;
        }

		
		/// <summary>
		/// Sends no argument and returns the remote bool reply; p_weld_at_start is not changed.
		/// </summary>
		public async Task<bool> call_weldAsync()
        {
            m_client.onOperationStarted.Invoke("weld");
            var ret = await m_client.XsmClient.call_operation<bool>(op_key_weld);
            m_client.onOperationEnded.Invoke("weld");

            return ret;
        }

		
		/// <summary>
		/// Sends no argument and returns the bool reply as is; nothing is cached locally.
		/// </summary>
		public async Task<bool> call_weldedAsync()
        {
            m_client.onOperationStarted.Invoke("welded");
            var ret = await m_client.XsmClient.call_operation<bool>(op_key_welded);
            m_client.onOperationEnded.Invoke("welded");

            return ret;
        }

        /// <summary>
        /// Set once in the constructor; each is the id-specific key its matching call_ method
        /// passes to call_operation.
        /// </summary>
        private string op_key_getPosition;
        private string op_key_getVelocity;
        private string op_key_setDamping;
        private string op_key_setDryFrictionLimit;
        private string op_key_setMaxValue;
        private string op_key_setMinValue;
        private string op_key_setPosition;
        private string op_key_setUseDamping;
        private string op_key_setUseMax;
        private string op_key_setUseMin;
        private string op_key_setVelocity;
        private string op_key_unweld;
        private string op_key_weld;
        private string op_key_welded;
        #endregion
    }
}
