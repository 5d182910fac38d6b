/*
 * Client-side proxy for one remote haptic manipulator, addressed by the numeric id given at
 * construction, from which every message key is built. Incoming updates arrive through
 * update_state, and callers read them with read_force and read_state. write_state sends a state
 * back under the subscription key and skips values unchanged since the last send. The packing
 * methods encode the component as a five-entry map whose only filled entry is component_data, and
 * deserialize expects exactly that order. Each async operation brackets its remote call with
 * onOperationStarted and onOperationEnded on the shared client.
 */
using System;
using System.Collections.Generic;

using xde.client;
using System.Threading.Tasks;
using xsm;
using xde_types.haptic;

using xde.unity.math;


namespace xde.client.haptic
{
    public class HapticManipulator : IClientComponent
    {
        /// <summary>
        /// Remote identity, set in the constructor and built into every key string; the keys are
        /// not rebuilt if this value changes later.
        /// </summary>
        protected long m_id;
        
        protected XdeClient m_client;
        /// <summary>
        /// Separate from m_id: setClientId changes only this value and leaves all subscription and
        /// operation keys untouched.
        /// </summary>
        protected int m_client_id;

        private string subscription_key_state;

        private string op_key_attach;
        private string op_key_attachAutoGains;
        private string op_key_detach;
        private string op_key_isAttached;
        private string op_key_setDevice;
        private string op_key_set_manipulator_rotation_coefficient;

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
            m_client_id = id;
        }

        public static string Type { get { return "haptic/HapticManipulator"; } }

        public virtual string getType()
        {
            return Type;
        }

        public void FillComponentData(xde_types.component_data data)
        {
            m_xsm_component_data = data;
        }

        protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();

        bool new_published = false;

        /// <summary>
        /// Latest force and state decoded by update_state; read_force and read_state return these
        /// as they stand.
        /// </summary>
        xde.unity.math.Wrench m_published_force = xde_types.xde_wrenchd.default_value();
        xde_types.pair_Displacementd_Twistd m_published_state = xde_types.xde_pair_Displacementd_Twistd.default_value();

        /// <summary>
        /// Makes the first registered write_state call send even when the value equals
        /// previous_value_state.
        /// </summary>
        bool state_first_write = true;
        /// <summary>
        /// Last state sent by write_state, held as a decoded copy so change detection compares
        /// against what was actually sent.
        /// </summary>
        xde_types.pair_Displacementd_Twistd previous_value_state = xde_types.xde_pair_Displacementd_Twistd.default_value();
        /// <summary>
        /// Scratch buffer for that copy; it starts at 255 bytes, grows to the encoded size when a
        /// state needs more, and never shrinks.
        /// </summary>
        byte[] clone_state = new byte[255];

        public HapticManipulator(XdeClient client, long id)
        {
            m_client = client;
            m_id = id;

            // For id 7 this yields "xsm.haptic.HapticManipulator.7.subscribe.state"; the operation
            // keys below follow the same pattern, ending in ".operation." plus the operation name.
            subscription_key_state = "xsm.haptic." + "HapticManipulator" + "." + m_id.ToString() + ".subscribe.state";

            op_key_attach = "xsm.haptic." + "HapticManipulator" + "." + getId().ToString() + ".operation.attach";
            op_key_attachAutoGains = "xsm.haptic." + "HapticManipulator" + "." + getId().ToString() + ".operation.attachAutoGains";
            op_key_detach = "xsm.haptic." + "HapticManipulator" + "." + getId().ToString() + ".operation.detach";
            op_key_isAttached = "xsm.haptic." + "HapticManipulator" + "." + getId().ToString() + ".operation.isAttached";
            op_key_setDevice = "xsm.haptic." + "HapticManipulator" + "." + getId().ToString() + ".operation.setDevice";
            op_key_set_manipulator_rotation_coefficient = "xsm.haptic." + "HapticManipulator" + "." + getId().ToString() + ".operation.set_manipulator_rotation_coefficient";

        }


        #region Packing

        /// <summary>
        /// Always a new empty list, matching the zero-entry sub_components map that serialize
        /// writes.
        /// </summary>
        virtual public List<IClientComponent> getSubComponents()
        {
            return new List<IClientComponent>();
        }

        virtual public List<String> getSubComponentsEntities()
        {
            return new List<String>();
        }

        /// <summary>
        /// Counts the bytes serialize writes: a five-entry map header, then each key string with
        /// its value. component_data is the only non-empty value, and the other four are zero-entry
        /// map headers. Any entry added to serialize must be counted here too, or the two will
        /// disagree.
        /// </summary>
        virtual public int size()
        {
            int __BYTE_ARRAY_SIZE__ = 0;

            __BYTE_ARRAY_SIZE__ += xsm.serialization.msgpack.xsm_headers.headerSize3(5);
            var __sz_tmp_component_data__ = "" + "component_data";
            __BYTE_ARRAY_SIZE__ += xde_types.xde_string.size(ref __sz_tmp_component_data__);
            __BYTE_ARRAY_SIZE__ += xde_types.xde_component_data.size(ref m_xsm_component_data);
            var __sz_tmp_parent__ = "" + "parent";
            __BYTE_ARRAY_SIZE__ += xde_types.xde_string.size(ref __sz_tmp_parent__);
            __BYTE_ARRAY_SIZE__ += xsm.serialization.msgpack.xsm_headers.headerSize3(0);
            var __sz_tmp_references__ = "" + "references";
            __BYTE_ARRAY_SIZE__ += xde_types.xde_string.size(ref __sz_tmp_references__);
            __BYTE_ARRAY_SIZE__ += xsm.serialization.msgpack.xsm_headers.headerSize3(0);
            var __sz_tmp_sub_components__ = "" + "sub_components";
            __BYTE_ARRAY_SIZE__ += xde_types.xde_string.size(ref __sz_tmp_sub_components__);
            __BYTE_ARRAY_SIZE__ += xsm.serialization.msgpack.xsm_headers.headerSize3(0);
            var __sz_tmp_parameters__ = "" + "parameters";
            __BYTE_ARRAY_SIZE__ += xde_types.xde_string.size(ref __sz_tmp_parameters__);
            __BYTE_ARRAY_SIZE__ += xsm.serialization.msgpack.xsm_headers.headerSize3(0);


            return __BYTE_ARRAY_SIZE__;
        }

        /// <summary>
        /// Writes starting at offset and returns the number of bytes written, not the end position,
        /// so dest needs size() free bytes from offset.
        /// </summary>
        virtual public int serialize(byte[] dest, int offset)
        {

            int __BYTE_ARRAY_START__ = offset;

            offset += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, offset);

            offset += xde_types.xde_string.serialize(dest, "component_data", offset);
            offset += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, offset);
            offset += xde_types.xde_string.serialize(dest, "parent", offset);
            offset += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, offset);
            offset += xde_types.xde_string.serialize(dest, "references", offset);
            offset += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, offset);
            offset += xde_types.xde_string.serialize(dest, "sub_components", offset);
            offset += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, offset);
            offset += xde_types.xde_string.serialize(dest, "parameters", offset);
            offset += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, offset);
            return offset - __BYTE_ARRAY_START__;
        }


        virtual public int deserialize(byte[] src, int offset)
        {
            int __BYTE_ARRAY_START__ = offset;

            int __MAP_HEADER_SIZE__ = 0;
            string __KEY_TEMP__ = "";

            // Map sizes and key strings are read only to step past them and are never checked, so
            // the input must list the five entries in exactly the order serialize writes them.
            offset += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, offset, out __MAP_HEADER_SIZE__);
            offset += xde_types.xde_string.deserialize(src, out __KEY_TEMP__, offset);
            // no possible hash collision in base class
            offset += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, offset); 
            offset += xde_types.xde_string.deserialize(src, out __KEY_TEMP__, offset);
            offset += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, offset, out __MAP_HEADER_SIZE__);
            offset += xde_types.xde_string.deserialize(src, out __KEY_TEMP__, offset);
            offset += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, offset, out __MAP_HEADER_SIZE__);
            offset += xde_types.xde_string.deserialize(src, out __KEY_TEMP__, offset);
            offset += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, offset, out __MAP_HEADER_SIZE__);
            offset += xde_types.xde_string.deserialize(src, out __KEY_TEMP__, offset);
            offset += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, offset, out __MAP_HEADER_SIZE__);



            return offset - __BYTE_ARRAY_START__;
        }

        #endregion

        /// <summary>
        /// Nothing to resolve, since this component serializes an empty references map.
        /// </summary>
        virtual public void setup_references()
        {
        }

        /// <summary>
        /// Reads an array header, then the force wrench, then the state pair, in that order, into
        /// the published fields. The header's element count is ignored. The return value is bytes
        /// consumed relative to offset: a caller at offset 40 that gets 30 back continues at 70.
        /// </summary>
        virtual public int update_state(byte[] buffer, int offset)
        {
            int __TEMP_OFFSET__ = 0;
            int __ARRAY_HEADER_SIZE__ = 0;

            __TEMP_OFFSET__ += xsm.serialization.msgpack.xsm_headers.deserializeArrayHeader(buffer, offset + __TEMP_OFFSET__, out __ARRAY_HEADER_SIZE__);


            __TEMP_OFFSET__ += xde_types.xde_wrenchd.deserialize(buffer, ref m_published_force, offset + __TEMP_OFFSET__);
            __TEMP_OFFSET__ += xde_types.xde_pair_Displacementd_Twistd.deserialize(buffer, ref m_published_state, offset + __TEMP_OFFSET__);

            return __TEMP_OFFSET__;
        }

        public bool Published
        {
            get { return new_published; }
            set { new_published = value; }
        }

        public void read_force(ref xde.unity.math.Wrench value)
        {
            value = m_published_force;
        }
        public void read_state(ref xde_types.pair_Displacementd_Twistd value)
        {
            value = m_published_state;
        }

        public void write_state(xde_types.pair_Displacementd_Twistd value, bool force = false)
        {
            // Writes made before the client reports its components registered are dropped.
            // state_first_write stays set, so the first registered write still goes out.
            if (!m_client.ComponentsRegistered)
            {
                return;
            }
            // Sends when the value is non-null and either force is set or it differs from the last
            // sent value; the very first call sends regardless.
            if (((value != null) && (force || (value != previous_value_state))) || (state_first_write))
            {
                state_first_write = false;
                var size1 = xde_types.xde_pair_Displacementd_Twistd.size(ref value);
                if (clone_state.Length < size1)
                {
                    clone_state = new byte[size1];
                }
                // Round-tripping through clone_state fills previous_value_state from the encoded
                // bytes, so the next comparison is against the contents at send time rather than
                // against the caller's object.
                xde_types.xde_pair_Displacementd_Twistd.serialize(clone_state, value, 0);
                xde_types.xde_pair_Displacementd_Twistd.deserialize(clone_state, ref previous_value_state, 0);
                m_client.XsmClient.send_subscribe<xde_types.pair_Displacementd_Twistd>(subscription_key_state, value);
            }
        }


        /// <summary>
        /// Each call_*Async method follows this pattern: it reports the named operation as started,
        /// awaits the remote call on its key with the given arguments, reports it as ended, and
        /// returns the boolean the remote side produced.
        /// </summary>
        public async Task<bool> call_attachAsync(long arg_1, bool arg_2)
        {
            m_client.onOperationStarted("attach");
            var res = await m_client.XsmClient.call_operation<bool, long, bool>(op_key_attach, arg_1, arg_2);
            m_client.onOperationEnded("attach");
            return res;
        }

        public async Task<bool> call_attachAutoGainsAsync(long arg_1, bool arg_2)
        {
            m_client.onOperationStarted("attachAutoGains");
            var res = await m_client.XsmClient.call_operation<bool, long, bool>(op_key_attachAutoGains, arg_1, arg_2);
            m_client.onOperationEnded("attachAutoGains");
            return res;
        }

        public async Task<bool> call_detachAsync()
        {
            m_client.onOperationStarted("detach");
            var res = await m_client.XsmClient.call_operation<bool>(op_key_detach);
            m_client.onOperationEnded("detach");
            return res;
        }

        public async Task<bool> call_isAttachedAsync()
        {
            m_client.onOperationStarted("isAttached");
            var res = await m_client.XsmClient.call_operation<bool>(op_key_isAttached);
            m_client.onOperationEnded("isAttached");
            return res;
        }

        public async Task<bool> call_setDeviceAsync(long arg_1)
        {
            m_client.onOperationStarted("setDevice");
            var res = await m_client.XsmClient.call_operation<bool, long>(op_key_setDevice, arg_1);
            m_client.onOperationEnded("setDevice");
            return res;
        }

        public async Task<bool> call_set_manipulator_rotation_coefficientAsync(double arg_1)
        {
            m_client.onOperationStarted("set_manipulator_rotation_coefficient");
            var res = await m_client.XsmClient.call_operation<bool, double>(op_key_set_manipulator_rotation_coefficient, arg_1);
            m_client.onOperationEnded("set_manipulator_rotation_coefficient");
            return res;
        }


    }

}
