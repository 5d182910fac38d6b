/*
 * Mirrors one remote skeleton tracker component on the client, addressed by the fixed id given at
 * construction. The constructor derives every subscription and operation key from that id. size(),
 * serialize() and deserialize() walk one fixed msgpack layout: a five-entry map holding component
 * data, an empty parent map, a one-entry references map, an empty sub_components map and a
 * fourteen-entry parameters map. deserialize() stores only the device id, and setup_references()
 * must run afterwards to turn it into a SkeletonDevice. The write_* methods push changed values on
 * subscription keys, and the call_*Async methods forward remote operations between start and end
 * notifications to the client.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using msgpack = xsm.serialization.msgpack;
using xsm.serialization.msgpack;

using UnityEngine;

using xdeint = xde_types;

using xde.unity.math;
using xdevec3 = xde.unity.math.Vector3d;
using xdequat = xde.unity.math.Quaterniond;
using xdedisplacement = xde.unity.math.Displacementd;
using TransformEventArgs = xde.client.core.TransformEventArgs;

namespace xde.client.core
{
    /// <summary>
    /// Fulfils the IClientComponent contract; the string returned by getType() is the one the
    /// module factory matches to create this class.
    /// </summary>
    public class SkeletonTracker : IClientComponent
    {
        // component id is fixed for this client
        protected long m_id;

        /// <summary>
        /// Owning client, used here for four things: the registration check, sending subscriptions,
        /// calling operations and looking up the referenced device.
        /// </summary>
        protected XdeClient m_client;

        /// <summary>
        /// Stays null until setup_references() resolves m_skeleton_device_id; while it is null,
        /// size() and serialize() write -1 as the reference.
        /// </summary>
        public SkeletonDevice skeleton_device = null;

        // client processor assigned id of the component for ordering
        protected int m_client_id;


        /// <summary>
        /// Built once in the constructor as
        /// "xsm.core.SkeletonTracker.&lt;id&gt;.subscribe.&lt;name&gt;"; for id 7 this gives
        /// "xsm.core.SkeletonTracker.7.subscribe.base_frame".
        /// </summary>
        string subscription_key_base_frame;
        string subscription_key_sensors_data;
        /// <summary>
        /// Operation keys follow the pattern
        /// "xsm.core.SkeletonTracker.&lt;id&gt;.operation.&lt;name&gt;", one per call_*Async method
        /// below.
        /// </summary>
        string op_key_attach;
        string op_key_calibrateRotationOffsets;
        string op_key_clearRotationOffsets;
        string op_key_detach;
        string op_key_isAttached;
        string op_key_setBoneMapping;
        string op_key_setColocation;
        string op_key_setDevice;
        string op_key_setSaturation;
        string op_key_setTaus;
        string op_key_setUntrackedBoneGains;

        public long getId()    { return m_id; }
        public int getClientId() { return m_client_id; }
        public void setClientId(int id) { m_client_id = id; }
        public static string Type { get{ return "core/SkeletonTracker"; } }
        public virtual string getType() { return Type; }

        /// <summary>
        /// Keeps the given object as is; it is written and read under the "component_data" key.
        /// </summary>
        public void FillComponentData(xdeint.component_data data) { m_xsm_component_data = data; }

        /// <summary>
        /// The fourteen p_ fields are the "parameters" map entries, and serialize() and
        /// deserialize() handle them in this declaration order; because deserialize() reads by
        /// position, the order here, in size() and in serialize() must stay identical.
        /// </summary>
        public xdeint.vector_pair_int_string    p_bone_mapping = xdeint.xde_vector_pair_int_string.default_value();
        public bool                             p_use_colocation = xdeint.xde_bool.default_value();
        public xde.unity.math.Displacementd     p_default_target_offset = xdeint.xde_displacementd.default_value();
        public xdeint.vector_pair_int_Displacementd p_custom_target_offsets = xdeint.xde_vector_pair_int_Displacementd.default_value();
        public bool                             p_use_taus = xdeint.xde_bool.default_value();
        public double                           p_trans_tau = xdeint.xde_double.default_value();
        public double                           p_rot_tau = xdeint.xde_double.default_value();
        public bool                             p_use_saturation = xdeint.xde_bool.default_value();
        public double                           p_trans_saturation = xdeint.xde_double.default_value();
        public double                           p_rot_saturation = xdeint.xde_double.default_value();
        public bool                             p_use_predefined_untracked_bone_gains = xdeint.xde_bool.default_value();
        public double                           p_default_untracked_bone_gain = xdeint.xde_double.default_value();
        public xdeint.vector_pair_string_double p_custom_untracked_bone_gains = xdeint.xde_vector_pair_string_double.default_value();
        public bool                             p_reset_on_detach = xdeint.xde_bool.default_value();
        /// <summary>
        /// Raw device reference filled by deserialize(); -1 until then. It is only turned into a
        /// component by setup_references().
        /// </summary>
        public long m_skeleton_device_id = -1;
        protected xdeint.component_data m_xsm_component_data = xdeint.xde_component_data.default_value();
        /// <summary>
        /// True until the first base_frame send, so the first write after registration goes out
        /// even when it equals the default-initialised previous value.
        /// </summary>
        bool base_frame_first_write = true;
        /// <summary>
        /// Last value sent on the base_frame key, compared against in write_base_frame() to drop
        /// unchanged writes.
        /// </summary>
        xde.unity.math.Displacementd previous_value_base_frame = xdeint.xde_displacementd.default_value();
        /// <summary>
        /// Scratch buffer for the serialize/deserialize round trip that sets
        /// previous_value_base_frame; it starts at 255 bytes and is replaced by a larger array when
        /// a value needs more, never shrinking.
        /// </summary>
        byte[] clone_base_frame = new byte[sizeof(byte) * 255]; // Variable size type

        /// <summary>
        /// Same first-write rule as base_frame_first_write, for the sensors_data key.
        /// </summary>
        bool sensors_data_first_write = true;
        xdeint.vector_position_sensor_data previous_value_sensors_data = xdeint.xde_vector_position_sensor_data.default_value();
        /// <summary>
        /// Scratch buffer for the sensors_data round trip, grown on demand like clone_base_frame.
        /// </summary>
        byte[] clone_sensors_data = new byte[sizeof(byte) * 255]; // Variable size type

        /// <summary>
        /// Stores the client and id, then precomputes all keys so the write and call methods only
        /// reuse strings.
        /// </summary>
        public SkeletonTracker(XdeClient client, long id)
        {
            m_client = client;
            m_id = id;

            skeleton_device = null;

            subscription_key_base_frame = "xsm.core.SkeletonTracker." + m_id.ToString() + ".subscribe.base_frame";
            subscription_key_sensors_data = "xsm.core.SkeletonTracker." + m_id.ToString() + ".subscribe.sensors_data";

            op_key_attach = "xsm.core.SkeletonTracker." + getId().ToString() + ".operation.attach";
            op_key_calibrateRotationOffsets = "xsm.core.SkeletonTracker." + getId().ToString() + ".operation.calibrateRotationOffsets";
            op_key_clearRotationOffsets = "xsm.core.SkeletonTracker." + getId().ToString() + ".operation.clearRotationOffsets";
            op_key_detach = "xsm.core.SkeletonTracker." + getId().ToString() + ".operation.detach";
            op_key_isAttached = "xsm.core.SkeletonTracker." + getId().ToString() + ".operation.isAttached";
            op_key_setBoneMapping = "xsm.core.SkeletonTracker." + getId().ToString() + ".operation.setBoneMapping";
            op_key_setColocation = "xsm.core.SkeletonTracker." + getId().ToString() + ".operation.setColocation";
            op_key_setDevice = "xsm.core.SkeletonTracker." + getId().ToString() + ".operation.setDevice";
            op_key_setSaturation = "xsm.core.SkeletonTracker." + getId().ToString() + ".operation.setSaturation";
            op_key_setTaus = "xsm.core.SkeletonTracker." + getId().ToString() + ".operation.setTaus";
            op_key_setUntrackedBoneGains = "xsm.core.SkeletonTracker." + getId().ToString() + ".operation.setUntrackedBoneGains";

        }

        /// <summary>
        /// Returns a new empty list on every call; this matches the empty "sub_components" map that
        /// serialize() writes.
        /// </summary>
        public virtual List<IClientComponent> getSubComponents()
        {
            return new List<IClientComponent>();
        }
        public virtual List<string> getSubComponentsEntities(){
             return new List<string>();
        }

        /// <summary>
        /// Counts the bytes serialize() would write for the current state by summing every header,
        /// key and value size in the same order. Any field added to or removed from serialize()
        /// must be mirrored here, or the count will disagree with what is written.
        /// </summary>
        public virtual int size()
        {
            // Top-level entries: component_data, parent, references, sub_components and
            // parameters.
            const int header_map_size = 5;

            int res = 0;
            res += msgpack.xsm_headers.headerSize3(header_map_size);

            string key_component_data = "component_data";
            res += xdeint.xde_string.size(ref key_component_data); res += xdeint.xde_component_data.size(ref m_xsm_component_data);

            string key_parent = "parent";
            res += xdeint.xde_string.size(ref key_parent);
            res += msgpack.xsm_headers.headerSize3(0); // map parent size is fixed


            string key_references = "references";
            res += xdeint.xde_string.size(ref key_references);
            res += msgpack.xsm_headers.headerSize3(1); // map references size is fixed

            string key_skeleton_device = "skeleton_device";
            res += xdeint.xde_string.size(ref key_skeleton_device);
            // Same -1 fallback as serialize(), so the counted reference size matches the written
            // one.
            long val_skeleton_device = this.skeleton_device != null ? this.skeleton_device.getId() : -1;
            res += xdeint.xde_ref.size(ref val_skeleton_device);

            string key_sub_components = "sub_components";
            res += xdeint.xde_string.size(ref key_sub_components);
            res += msgpack.xsm_headers.headerSize3(0); // map sub_components size is fixed

            string key_parameters = "parameters";
            res += xdeint.xde_string.size(ref key_parameters);
            // Must equal the number of key/value pairs that follow; adding a parameter means
            // changing this constant here, in serialize() and in what deserialize() reads.
            const int header_map_parameters_size = 14;
            res += msgpack.xsm_headers.headerSize3(header_map_parameters_size);

            string key_bone_mapping = "bone_mapping";
            res += xdeint.xde_string.size(ref key_bone_mapping); res += xdeint.xde_vector_pair_int_string.size(ref p_bone_mapping);


            string key_use_colocation = "use_colocation";
            res += xdeint.xde_string.size(ref key_use_colocation); res += xdeint.xde_bool.size(ref p_use_colocation);


            string key_default_target_offset = "default_target_offset";
            res += xdeint.xde_string.size(ref key_default_target_offset); res += xdeint.xde_displacementd.size(ref p_default_target_offset);


            string key_custom_target_offsets = "custom_target_offsets";
            res += xdeint.xde_string.size(ref key_custom_target_offsets); res += xdeint.xde_vector_pair_int_Displacementd.size(ref p_custom_target_offsets);


            string key_use_taus = "use_taus";
            res += xdeint.xde_string.size(ref key_use_taus); res += xdeint.xde_bool.size(ref p_use_taus);


            string key_trans_tau = "trans_tau";
            res += xdeint.xde_string.size(ref key_trans_tau); res += xdeint.xde_double.size(ref p_trans_tau);


            string key_rot_tau = "rot_tau";
            res += xdeint.xde_string.size(ref key_rot_tau); res += xdeint.xde_double.size(ref p_rot_tau);


            string key_use_saturation = "use_saturation";
            res += xdeint.xde_string.size(ref key_use_saturation); res += xdeint.xde_bool.size(ref p_use_saturation);


            string key_trans_saturation = "trans_saturation";
            res += xdeint.xde_string.size(ref key_trans_saturation); res += xdeint.xde_double.size(ref p_trans_saturation);


            string key_rot_saturation = "rot_saturation";
            res += xdeint.xde_string.size(ref key_rot_saturation); res += xdeint.xde_double.size(ref p_rot_saturation);


            string key_use_predefined_untracked_bone_gains = "use_predefined_untracked_bone_gains";
            res += xdeint.xde_string.size(ref key_use_predefined_untracked_bone_gains); res += xdeint.xde_bool.size(ref p_use_predefined_untracked_bone_gains);


            string key_default_untracked_bone_gain = "default_untracked_bone_gain";
            res += xdeint.xde_string.size(ref key_default_untracked_bone_gain); res += xdeint.xde_double.size(ref p_default_untracked_bone_gain);


            string key_custom_untracked_bone_gains = "custom_untracked_bone_gains";
            res += xdeint.xde_string.size(ref key_custom_untracked_bone_gains); res += xdeint.xde_vector_pair_string_double.size(ref p_custom_untracked_bone_gains);


            string key_reset_on_detach = "reset_on_detach";
            res += xdeint.xde_string.size(ref key_reset_on_detach); res += xdeint.xde_bool.size(ref p_reset_on_detach);


            return res;
        }
        /// <summary>
        /// Writes the layout into dest starting at offset and returns the byte count. Each helper
        /// returns the bytes it wrote, which are added to res, so the next item lands at offset +
        /// res. For the same state the total equals size(), and dest needs that many bytes free
        /// past offset.
        /// </summary>
        public virtual int serialize(byte[] dest, int offset)
        {
            const int header_map_size = 5;

            int res = 0;
            res += msgpack.xsm_headers.serializeMapHeader(dest, header_map_size, offset + res);

            string key_component_data = "component_data";
            res += xdeint.xde_string.serialize(dest, key_component_data, offset + res);
            res += xdeint.xde_component_data.serialize(dest, m_xsm_component_data, offset + res);

            string key_parent = "parent";
            res += xdeint.xde_string.serialize(dest, key_parent, offset + res);
            res += msgpack.xsm_headers.serializeMapHeader(dest, 0, offset + res); // map parent size is fixed

            string key_references = "references";
            res += xdeint.xde_string.serialize(dest, key_references, offset + res);
            // The one entry in references is the skeleton_device key written just below.
            res += msgpack.xsm_headers.serializeMapHeader(dest, 1, offset + res); // map references size is fixed

            string key_skeleton_device = "skeleton_device";
            res += xdeint.xde_string.serialize(dest, key_skeleton_device, offset + res);
            // Only the device id is written, never the device itself; -1 stands for no device.
            long val_skeleton_device = this.skeleton_device != null ? this.skeleton_device.getId() : -1;
            res += xdeint.xde_ref.serialize(dest, val_skeleton_device, offset + res);

            string key_sub_components = "sub_components";
            res += xdeint.xde_string.serialize(dest, key_sub_components, offset + res);
            res += msgpack.xsm_headers.serializeMapHeader(dest, 0, offset + res); // map sub_components size is fixed

            string key_parameters = "parameters";
            res += xdeint.xde_string.serialize(dest, key_parameters, offset + res);
            const int header_map_parameters_size = 14;
            // Fourteen entries, the same constant as in size().
            res += msgpack.xsm_headers.serializeMapHeader(dest, header_map_parameters_size, offset + res);

            string key_bone_mapping = "bone_mapping";
            res += xdeint.xde_string.serialize(dest, key_bone_mapping, offset + res); res += xdeint.xde_vector_pair_int_string.serialize(dest, p_bone_mapping, offset + res);


            string key_use_colocation = "use_colocation";
            res += xdeint.xde_string.serialize(dest, key_use_colocation, offset + res); res += xdeint.xde_bool.serialize(dest, p_use_colocation, offset + res);


            string key_default_target_offset = "default_target_offset";
            res += xdeint.xde_string.serialize(dest, key_default_target_offset, offset + res); res += xdeint.xde_displacementd.serialize(dest, p_default_target_offset, offset + res);


            string key_custom_target_offsets = "custom_target_offsets";
            res += xdeint.xde_string.serialize(dest, key_custom_target_offsets, offset + res); res += xdeint.xde_vector_pair_int_Displacementd.serialize(dest, p_custom_target_offsets, offset + res);


            string key_use_taus = "use_taus";
            res += xdeint.xde_string.serialize(dest, key_use_taus, offset + res); res += xdeint.xde_bool.serialize(dest, p_use_taus, offset + res);


            string key_trans_tau = "trans_tau";
            res += xdeint.xde_string.serialize(dest, key_trans_tau, offset + res); res += xdeint.xde_double.serialize(dest, p_trans_tau, offset + res);


            string key_rot_tau = "rot_tau";
            res += xdeint.xde_string.serialize(dest, key_rot_tau, offset + res); res += xdeint.xde_double.serialize(dest, p_rot_tau, offset + res);


            string key_use_saturation = "use_saturation";
            res += xdeint.xde_string.serialize(dest, key_use_saturation, offset + res); res += xdeint.xde_bool.serialize(dest, p_use_saturation, offset + res);


            string key_trans_saturation = "trans_saturation";
            res += xdeint.xde_string.serialize(dest, key_trans_saturation, offset + res); res += xdeint.xde_double.serialize(dest, p_trans_saturation, offset + res);


            string key_rot_saturation = "rot_saturation";
            res += xdeint.xde_string.serialize(dest, key_rot_saturation, offset + res); res += xdeint.xde_double.serialize(dest, p_rot_saturation, offset + res);


            string key_use_predefined_untracked_bone_gains = "use_predefined_untracked_bone_gains";
            res += xdeint.xde_string.serialize(dest, key_use_predefined_untracked_bone_gains, offset + res); res += xdeint.xde_bool.serialize(dest, p_use_predefined_untracked_bone_gains, offset + res);


            string key_default_untracked_bone_gain = "default_untracked_bone_gain";
            res += xdeint.xde_string.serialize(dest, key_default_untracked_bone_gain, offset + res); res += xdeint.xde_double.serialize(dest, p_default_untracked_bone_gain, offset + res);


            string key_custom_untracked_bone_gains = "custom_untracked_bone_gains";
            res += xdeint.xde_string.serialize(dest, key_custom_untracked_bone_gains, offset + res); res += xdeint.xde_vector_pair_string_double.serialize(dest, p_custom_untracked_bone_gains, offset + res);


            string key_reset_on_detach = "reset_on_detach";
            res += xdeint.xde_string.serialize(dest, key_reset_on_detach, offset + res); res += xdeint.xde_bool.serialize(dest, p_reset_on_detach, offset + res);


            return res;
        }

        /// <summary>
        /// Reads the exact sequence serialize() writes and returns the bytes consumed. The map
        /// sizes it decodes go into header_map_size, and the keys into throwaway strings; neither
        /// decides which field is read next, so the input must follow the fixed order.
        /// </summary>
        public virtual int deserialize(byte[] src, int offset)
        {
            int res = 0;
            int header_map_size = 0;
            string map_key = "";

            res += msgpack.xsm_headers.deserializeMapHeader(src, offset + res, ref header_map_size);

            string key_component_data = "component_data";
            // The key text decoded here only overwrites the local; it is not compared against
            // "component_data".
            res += xdeint.xde_string.deserialize(src, ref key_component_data, offset + res);
            res += xdeint.xde_component_data.deserialize(src, ref m_xsm_component_data, offset + res);

            string key_parent = "parent";
            res += xdeint.xde_string.deserialize(src, ref key_parent, offset + res);
            res += msgpack.xsm_headers.deserializeMapHeader(src, offset + res, ref header_map_size);

            string key_references = "references";
            res += xdeint.xde_string.deserialize(src, ref key_references, offset + res);
            res += msgpack.xsm_headers.deserializeMapHeader(src, offset + res, ref header_map_size);

            // The references entry's key goes to map_key, and its value becomes
            // m_skeleton_device_id rather than skeleton_device.
            res += xdeint.xde_string.deserialize(src, ref map_key, offset + res);
            res += xdeint.xde_ref.deserialize(src, ref m_skeleton_device_id, offset + res);

            string key_sub_components = "sub_components";
            res += xdeint.xde_string.deserialize(src, ref key_sub_components, offset + res);
            res += msgpack.xsm_headers.deserializeMapHeader(src, offset + res, ref header_map_size);

            string key_parameters = "parameters";
            res += xdeint.xde_string.deserialize(src, ref key_parameters, offset + res);
            res += msgpack.xsm_headers.deserializeMapHeader(src, offset + res, ref header_map_size);

            // From here on, each pair is a key read into map_key followed by the parameter value,
            // in declaration order from bone_mapping to reset_on_detach.
            res += xdeint.xde_string.deserialize(src, ref map_key, offset + res);
            res += xdeint.xde_vector_pair_int_string.deserialize(src, ref p_bone_mapping, offset + res);

            res += xdeint.xde_string.deserialize(src, ref map_key, offset + res);
            res += xdeint.xde_bool.deserialize(src, ref p_use_colocation, offset + res);

            res += xdeint.xde_string.deserialize(src, ref map_key, offset + res);
            res += xdeint.xde_displacementd.deserialize(src, ref p_default_target_offset, offset + res);

            res += xdeint.xde_string.deserialize(src, ref map_key, offset + res);
            res += xdeint.xde_vector_pair_int_Displacementd.deserialize(src, ref p_custom_target_offsets, offset + res);

            res += xdeint.xde_string.deserialize(src, ref map_key, offset + res);
            res += xdeint.xde_bool.deserialize(src, ref p_use_taus, offset + res);

            res += xdeint.xde_string.deserialize(src, ref map_key, offset + res);
            res += xdeint.xde_double.deserialize(src, ref p_trans_tau, offset + res);

            res += xdeint.xde_string.deserialize(src, ref map_key, offset + res);
            res += xdeint.xde_double.deserialize(src, ref p_rot_tau, offset + res);

            res += xdeint.xde_string.deserialize(src, ref map_key, offset + res);
            res += xdeint.xde_bool.deserialize(src, ref p_use_saturation, offset + res);

            res += xdeint.xde_string.deserialize(src, ref map_key, offset + res);
            res += xdeint.xde_double.deserialize(src, ref p_trans_saturation, offset + res);

            res += xdeint.xde_string.deserialize(src, ref map_key, offset + res);
            res += xdeint.xde_double.deserialize(src, ref p_rot_saturation, offset + res);

            res += xdeint.xde_string.deserialize(src, ref map_key, offset + res);
            res += xdeint.xde_bool.deserialize(src, ref p_use_predefined_untracked_bone_gains, offset + res);

            res += xdeint.xde_string.deserialize(src, ref map_key, offset + res);
            res += xdeint.xde_double.deserialize(src, ref p_default_untracked_bone_gain, offset + res);

            res += xdeint.xde_string.deserialize(src, ref map_key, offset + res);
            res += xdeint.xde_vector_pair_string_double.deserialize(src, ref p_custom_untracked_bone_gains, offset + res);

            res += xdeint.xde_string.deserialize(src, ref map_key, offset + res);
            res += xdeint.xde_bool.deserialize(src, ref p_reset_on_detach, offset + res);


            return res;
        }

        /// <summary>
        /// Resolves the stored device id through the client after deserialize(), so the device
        /// component must already be known to the client. The direct cast throws
        /// InvalidCastException if the id names a component of another type; a null lookup result
        /// stays null.
        /// </summary>
        public virtual void setup_references()
        {
            this.skeleton_device = (SkeletonDevice)this.m_client.getComponent(m_skeleton_device_id);
        }
        /// <summary>
        /// Reads nothing from buffer and returns 0.
        /// </summary>
        public virtual int update_state(byte[] buffer, int offset)
        {
            return 0;
        }

        /// <summary>
        /// Backing flag for Published; nothing else in this class reads or sets it.
        /// </summary>
        bool new_published;
        public bool Published
        {
            get { return new_published; }
            set { new_published = value; }
        }

        /// <summary>
        /// Drops the write entirely until the client reports its components registered. After that
        /// it sends when forced, when the value differs from the last one sent, or on the first
        /// write. For example, the first call sends even a default value, and a second call with
        /// the same value and force false sends nothing.
        /// </summary>
        public void write_base_frame(xdedisplacement value, bool force = false)
        {
            if (!m_client.ComponentsRegistered) { return; }
            if ((force || value != previous_value_base_frame) || base_frame_first_write)
            {
                base_frame_first_write = false;
                int vsize = xdeint.xde_displacementd.size(ref value);
                // Allocates only when the current buffer is too small for this value.
                if (clone_base_frame.Length < vsize) { clone_base_frame = new byte[vsize]; }
                xdeint.xde_displacementd.serialize(clone_base_frame, value, 0);
                // previous_value_base_frame is set from the decoded bytes before the send, so the
                // next call compares against this value.
                xdeint.xde_displacementd.deserialize(clone_base_frame, ref previous_value_base_frame, 0);
                m_client.XsmClient.send_subscribe<xdedisplacement>(subscription_key_base_frame, value);
            }
        }

        /// <summary>
        /// Same gating and change detection as write_base_frame(), applied to the sensors_data key.
        /// </summary>
        public void write_sensors_data(xdeint.vector_position_sensor_data value, bool force = false)
        {
            if (!m_client.ComponentsRegistered) { return; }
            // The null test guards only the forced or changed branch; the first-write flag alone
            // is enough to enter the block.
            if (((value != null) && (force || value != previous_value_sensors_data)) || sensors_data_first_write)
            {
                sensors_data_first_write = false;
                int vsize = xdeint.xde_vector_position_sensor_data.size(ref value);
                if (clone_sensors_data.Length < vsize) { clone_sensors_data = new byte[vsize]; }
                xdeint.xde_vector_position_sensor_data.serialize(clone_sensors_data, value, 0);
                xdeint.xde_vector_position_sensor_data.deserialize(clone_sensors_data, ref previous_value_sensors_data, 0);
                m_client.XsmClient.send_subscribe<xdeint.vector_position_sensor_data>(subscription_key_sensors_data, value);
            }
        }

        /// <summary>
        /// Every call_*Async method follows this shape: report the operation name as started, await
        /// the remote call on its precomputed key, report it ended, and return the result. If the
        /// awaited call throws, the exception propagates and onOperationEnded is not reached. None
        /// of these methods change the local p_ fields or skeleton_device.
        /// </summary>
        public async Task<bool> call_attachAsync(long arg_1)
        {
            m_client.onOperationStarted("attach");
            var op_result = await m_client.XsmClient.call_operation<bool, long>(this.op_key_attach, arg_1);
            m_client.onOperationEnded("attach");

            return op_result;
        }

        /// <summary>
        /// Sends a displacement argument and returns the remote int result unchanged.
        /// </summary>
        public async Task<int> call_calibrateRotationOffsetsAsync(xde.unity.math.Displacementd arg_1)
        {
            m_client.onOperationStarted("calibrateRotationOffsets");
            var op_result = await m_client.XsmClient.call_operation<int, xde.unity.math.Displacementd>(this.op_key_calibrateRotationOffsets, arg_1);
            m_client.onOperationEnded("calibrateRotationOffsets");

            return op_result;
        }

        /// <summary>
        /// Takes no arguments; only the operation key is sent.
        /// </summary>
        public async Task<int> call_clearRotationOffsetsAsync()
        {
            m_client.onOperationStarted("clearRotationOffsets");
            var op_result = await m_client.XsmClient.call_operation<int>(this.op_key_clearRotationOffsets);
            m_client.onOperationEnded("clearRotationOffsets");

            return op_result;
        }

        /// <summary>
        /// Returns the remote bool; skeleton_device and m_skeleton_device_id are left as they are
        /// locally.
        /// </summary>
        public async Task<bool> call_detachAsync()
        {
            m_client.onOperationStarted("detach");
            var op_result = await m_client.XsmClient.call_operation<bool>(this.op_key_detach);
            m_client.onOperationEnded("detach");

            return op_result;
        }

        /// <summary>
        /// The answer comes from the remote side on each call and is not cached here.
        /// </summary>
        public async Task<bool> call_isAttachedAsync()
        {
            m_client.onOperationStarted("isAttached");
            var op_result = await m_client.XsmClient.call_operation<bool>(this.op_key_isAttached);
            m_client.onOperationEnded("isAttached");

            return op_result;
        }

        /// <summary>
        /// The argument has the same type as p_bone_mapping, but p_bone_mapping itself is not
        /// updated.
        /// </summary>
        public async Task<int> call_setBoneMappingAsync(xdeint.vector_pair_int_string arg_1)
        {
            m_client.onOperationStarted("setBoneMapping");
            var op_result = await m_client.XsmClient.call_operation<int, xdeint.vector_pair_int_string>(this.op_key_setBoneMapping, arg_1);
            m_client.onOperationEnded("setBoneMapping");

            return op_result;
        }

        /// <summary>
        /// The argument types follow p_use_colocation, p_default_target_offset and
        /// p_custom_target_offsets, in that order.
        /// </summary>
        public async Task<int> call_setColocationAsync(bool arg_1, xde.unity.math.Displacementd arg_2, xdeint.vector_pair_int_Displacementd arg_3)
        {
            m_client.onOperationStarted("setColocation");
            var op_result = await m_client.XsmClient.call_operation<int, bool, xde.unity.math.Displacementd, xdeint.vector_pair_int_Displacementd>(this.op_key_setColocation, arg_1, arg_2, arg_3);
            m_client.onOperationEnded("setColocation");

            return op_result;
        }

        /// <summary>
        /// Sends a device id; the local skeleton_device reference is not re-resolved afterwards.
        /// </summary>
        public async Task<bool> call_setDeviceAsync(long arg_1)
        {
            m_client.onOperationStarted("setDevice");
            var op_result = await m_client.XsmClient.call_operation<bool, long>(this.op_key_setDevice, arg_1);
            m_client.onOperationEnded("setDevice");

            return op_result;
        }

        /// <summary>
        /// The argument types follow p_use_saturation, p_trans_saturation and p_rot_saturation.
        /// </summary>
        public async Task<int> call_setSaturationAsync(bool arg_1, double arg_2, double arg_3)
        {
            m_client.onOperationStarted("setSaturation");
            var op_result = await m_client.XsmClient.call_operation<int, bool, double, double>(this.op_key_setSaturation, arg_1, arg_2, arg_3);
            m_client.onOperationEnded("setSaturation");

            return op_result;
        }

        /// <summary>
        /// The argument types follow p_use_taus, p_trans_tau and p_rot_tau.
        /// </summary>
        public async Task<int> call_setTausAsync(bool arg_1, double arg_2, double arg_3)
        {
            m_client.onOperationStarted("setTaus");
            var op_result = await m_client.XsmClient.call_operation<int, bool, double, double>(this.op_key_setTaus, arg_1, arg_2, arg_3);
            m_client.onOperationEnded("setTaus");

            return op_result;
        }

        /// <summary>
        /// The argument types follow p_use_predefined_untracked_bone_gains,
        /// p_default_untracked_bone_gain and p_custom_untracked_bone_gains.
        /// </summary>
        public async Task<int> call_setUntrackedBoneGainsAsync(bool arg_1, double arg_2, xdeint.vector_pair_string_double arg_3)
        {
            m_client.onOperationStarted("setUntrackedBoneGains");
            var op_result = await m_client.XsmClient.call_operation<int, bool, double, xdeint.vector_pair_string_double>(this.op_key_setUntrackedBoneGains, arg_1, arg_2, arg_3);
            m_client.onOperationEnded("setUntrackedBoneGains");

            return op_result;
        }

    }
}
