/*
 * Client-side proxy for a remote trajectory-recording component: it carries the component's
 * parameters and robot references, and forwards recording commands to the server. The constructor
 * builds one operation key per command from the component id, and each call_*Async method sends
 * its key through the client's XsmClient. size, serialize and deserialize handle the same
 * five-entry msgpack map in the same key order. deserialize only records robot ids, which
 * setup_references later resolves into Robot objects through the client. update_state refreshes
 * the published duration that read_duration returns.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace xde.client.robots
{
   using xde_int8 = SByte;
   using xde_int16 = Int16;
   using xde_int32 = Int32;
   using xde_int64 = Int64;
   using xde_uint8 = Byte;
   using xde_uint16 = UInt16;
   using xde_uint32 = UInt32;
   using xde_uint64 = UInt64;
   using xde_float32 = Single;
   using xde_float64 = Double;
   using xde_char8 = Char;
   using xde_char16 = String;
   using xde_bool = Boolean;
   using xde_null = Object;
   using xde_string = String;

    /// <summary>
    /// Holds two views of the robot references: robots is what serialize writes, while m_robots_id
    /// is what deserialize fills, and the two meet only in setup_references.
    /// </summary>
    public class TrajectoryRecorder : IClientComponent
    {
        public List<Robot> robots;
        public List<long> m_robots_id;

        public long getId() { return m_id; }
        protected long m_id;

        protected XdeClient m_client;
        public int getClientId()
        {
            return m_client_id;
        }
        public void setClientId(int id)
        {
            m_client_id = id;
        }
        protected int m_client_id;
        public static string Type
        {
            get { return "robots/TrajectoryRecorder"; }
        }
        public virtual string getType()
        {
            return Type;
        }

        public void FillComponentData(xde_types.component_data data)
        {
            m_xsm_component_data = data;
        }
        /// <summary>
        /// Parameters written under the "parameters" map and read back by position in deserialize;
        /// they start at the xde_types default values.
        /// </summary>
        public bool p_record_at_startup = xde_types.xde_bool.default_value();
        public bool p_save_at_stop = xde_types.xde_bool.default_value();
        public string p_filename = xde_types.xde_string.default_value();
        public double p_period = xde_types.xde_double.default_value();

        protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();
        /// <summary>
        /// Last duration decoded by update_state, handed out by read_duration.
        /// </summary>
        private double m_published_duration = xde_types.xde_double.default_value();

        string op_key_enable_save_at_stop;
        string op_key_is_recording;
        string op_key_reset_recording;
        string op_key_save_recording;
        string op_key_set_filename;
        string op_key_start_recording;
        string op_key_stop_recording;

        public TrajectoryRecorder(XdeClient client, long id)
        {
            m_client = client;
            m_id = id;

            robots = new List<Robot>();
            m_robots_id = new List<long>();


            // Keys follow "xsm.robots.TrajectoryRecorder.<id>.operation.<name>", so id 7 gives
            // "xsm.robots.TrajectoryRecorder.7.operation.enable_save_at_stop"; m_id must already
            // be set here because getId reads it.
            op_key_enable_save_at_stop = "xsm.robots.TrajectoryRecorder." + getId().ToString() + ".operation.enable_save_at_stop";
            op_key_is_recording = "xsm.robots.TrajectoryRecorder." + getId().ToString() + ".operation.is_recording";
            op_key_reset_recording = "xsm.robots.TrajectoryRecorder." + getId().ToString() + ".operation.reset_recording";
            op_key_save_recording = "xsm.robots.TrajectoryRecorder." + getId().ToString() + ".operation.save_recording";
            op_key_set_filename = "xsm.robots.TrajectoryRecorder." + getId().ToString() + ".operation.set_filename";
            op_key_start_recording = "xsm.robots.TrajectoryRecorder." + getId().ToString() + ".operation.start_recording";
            op_key_stop_recording = "xsm.robots.TrajectoryRecorder." + getId().ToString() + ".operation.stop_recording";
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
        /// Returns the exact byte count serialize will write, by summing the same headers, keys and
        /// values in the same order; any change to serialize must be mirrored here or the two
        /// disagree.
        /// </summary>
        public virtual int size()
        {
            int res = 0;
            res += xsm.serialization.msgpack.xsm_headers.headerSize3(5);
            xde_string key = "component_data";
            res += xde_types.xde_string.size(ref key);
            res += xde_types.xde_component_data.size(ref m_xsm_component_data);
            key = "parent";
            res += xde_types.xde_string.size(ref key);
            // The parent entry is always an empty map.
            res += xsm.serialization.msgpack.xsm_headers.headerSize3(0);
            key = "references";
            res += xde_types.xde_string.size(ref key);
            res += xsm.serialization.msgpack.xsm_headers.headerSize3(1);
            xde_string fieldname = "robots";
            res += xde_types.xde_string.size(ref fieldname);
            // Example: with two robots this adds an array header for 2 plus two reference sizes; a
            // null entry is sized as id -1, matching what serialize writes.
            res += xsm.serialization.msgpack.xsm_headers.headerSize3(this.robots.Count);
            for (int i = 0; i < this.robots.Count; i++)
            {
                long _tmp = (this.robots[i] != null ? this.robots[i].getId() : -1L);
                res += xde_types.xde_ref.size(ref _tmp);
            }
            key = "sub_components";
            res += xde_types.xde_string.size(ref key);
            res += xsm.serialization.msgpack.xsm_headers.headerSize3(0);
            key = "parameters";
            res += xde_types.xde_string.size(ref key);
            res += xsm.serialization.msgpack.xsm_headers.headerSize3(4);
            fieldname = "record_at_startup";
            res += xde_types.xde_string.size(ref fieldname);
            res += xde_types.xde_bool.size(ref p_record_at_startup);
            fieldname = "save_at_stop";
            res += xde_types.xde_string.size(ref fieldname);
            res += xde_types.xde_bool.size(ref p_save_at_stop);
            fieldname = "filename";
            res += xde_types.xde_string.size(ref fieldname);
            res += xde_types.xde_string.size(ref p_filename);
            fieldname = "period";
            res += xde_types.xde_string.size(ref fieldname);
            res += xde_types.xde_double.size(ref p_period);
            return res;
        }
        /// <summary>
        /// Writes the map {component_data, parent, references, sub_components, parameters} at
        /// offset and returns the number of bytes written; dest must already have the room size()
        /// reports. Each write starts where the previous one ended, so reordering steps changes the
        /// layout deserialize expects.
        /// </summary>
        public virtual int serialize(byte[] dest, int offset)
        {
            int newoffset = offset;
            newoffset += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, newoffset);
            newoffset += xde_types.xde_string.serialize(dest, "component_data", newoffset);
            newoffset += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, newoffset);
            newoffset += xde_types.xde_string.serialize(dest, "parent", newoffset);
            newoffset += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, newoffset);
            newoffset += xde_types.xde_string.serialize(dest, "references", newoffset);
            newoffset += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 1, newoffset);
            newoffset += xde_types.xde_string.serialize(dest, "robots", newoffset);
            // The count is captured once so the array header and the loop agree.
            int _robots_count = this.robots.Count;
            newoffset += xsm.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, _robots_count, newoffset);
            for (int i = 0; i < _robots_count; i++)
            {
                // Null robot entries are written as reference -1 so the array length still matches
                // its header.
                long _tmp = (this.robots[i] != null ? this.robots[i].getId() : -1L);
                newoffset += xde_types.xde_ref.serialize(dest, _tmp, newoffset);
            }
            newoffset += xde_types.xde_string.serialize(dest, "sub_components", newoffset);
            newoffset += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, newoffset);
            newoffset += xde_types.xde_string.serialize(dest, "parameters", newoffset);
            newoffset += xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 4, newoffset);
            newoffset += xde_types.xde_string.serialize(dest, "record_at_startup", newoffset);
            newoffset += xde_types.xde_bool.serialize(dest, p_record_at_startup, newoffset);
            newoffset += xde_types.xde_string.serialize(dest, "save_at_stop", newoffset);
            newoffset += xde_types.xde_bool.serialize(dest, p_save_at_stop, newoffset);
            newoffset += xde_types.xde_string.serialize(dest, "filename", newoffset);
            newoffset += xde_types.xde_string.serialize(dest, p_filename, newoffset);
            newoffset += xde_types.xde_string.serialize(dest, "period", newoffset);
            newoffset += xde_types.xde_double.serialize(dest, p_period, newoffset);
            return newoffset - offset;
        }
        /// <summary>
        /// Reads the layout serialize produces purely by position: each key string is read into a
        /// scratch variable and discarded, and map header counts go unchecked. The keys must
        /// therefore arrive in exactly the order serialize writes them. Returns the number of bytes
        /// consumed from offset.
        /// </summary>
        public virtual int deserialize(byte[] src, int offset)
        {
            int newoffset = offset;
            int n = 0;
            xde_string key = "";
            newoffset += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, newoffset, ref n);
            newoffset += xde_types.xde_string.deserialize(src, ref key, newoffset);
            newoffset += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, newoffset);
            newoffset += xde_types.xde_string.deserialize(src, ref key, newoffset);
            newoffset += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, newoffset, ref n);
            newoffset += xde_types.xde_string.deserialize(src, ref key, newoffset);
            newoffset += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, newoffset, ref n);
            xde_string fieldname = "";
            newoffset += xde_types.xde_string.deserialize(src, ref fieldname, newoffset);
            int _robots_count = -1;
            newoffset += xsm.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, newoffset, ref _robots_count);
            long _robots_tmp = -1L;
            // Growing capacity before Clear lets the following Adds, say for 10 ids, fit without
            // repeated reallocation; previously held ids are discarded.
            if (m_robots_id.Capacity < _robots_count) m_robots_id.Capacity = _robots_count;
            m_robots_id.Clear();
            for (int i = 0; i < _robots_count; i++)
            {
                newoffset += xde_types.xde_ref.deserialize(src, ref _robots_tmp, newoffset);
                // Only ids are stored here; robots is left untouched until setup_references looks
                // them up.
                m_robots_id.Add(_robots_tmp);
            }
            newoffset += xde_types.xde_string.deserialize(src, ref key, newoffset);
            newoffset += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, newoffset, ref n);
            newoffset += xde_types.xde_string.deserialize(src, ref key, newoffset);
            newoffset += xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, newoffset, ref n);
            xde_string param_name = "";
            newoffset += xde_types.xde_string.deserialize(src, ref param_name, newoffset);
            newoffset += xde_types.xde_bool.deserialize(src, ref p_record_at_startup, newoffset);
            newoffset += xde_types.xde_string.deserialize(src, ref param_name, newoffset);
            newoffset += xde_types.xde_bool.deserialize(src, ref p_save_at_stop, newoffset);
            newoffset += xde_types.xde_string.deserialize(src, ref param_name, newoffset);
            newoffset += xde_types.xde_string.deserialize(src, ref p_filename, newoffset);
            newoffset += xde_types.xde_string.deserialize(src, ref param_name, newoffset);
            newoffset += xde_types.xde_double.deserialize(src, ref p_period, newoffset);
            return newoffset - offset;
        }
        /// <summary>
        /// Resolves each stored id through the client and appends the result to robots, in id
        /// order. It needs deserialize to have run first and the referenced components to be known
        /// to the client. The cast throws InvalidCastException if a component is not a Robot.
        /// </summary>
        public virtual void setup_references()
        {
            for (int i = 0; i < m_robots_id.Count; i++)
            {
                this.robots.Add((Robot)m_client.getComponent(m_robots_id[i]));
            }
        }

        /// <summary>
        /// Decodes a state update at offset: an array header followed by one double, stored as the
        /// published duration. The returned value is the bytes consumed, counted from offset like
        /// the other deserializers.
        /// </summary>
        public virtual int update_state(byte[] buffer, int offset)
        {
            int newoffset = 0;
            int size = 0;
            newoffset += xsm.serialization.msgpack.xsm_headers.deserializeArrayHeader(buffer, offset + newoffset, ref size);
            newoffset += xde_types.xde_double.deserialize(buffer, ref m_published_duration, offset + newoffset);

            return newoffset;
        }

        bool new_published;
        public bool Published { get { return new_published; } set { new_published = value; } }

        /// <summary>
        /// Copies the last duration decoded by update_state into value; before any update it holds
        /// the xde_double default.
        /// </summary>
        public void read_duration(ref double value)
        {
            value = m_published_duration;
        }

        /// <summary>
        /// Each call_*Async method follows the same pattern: notify the client that the named
        /// operation started, await the remote call on its precomputed key, notify that it ended,
        /// and return the remote result. If the awaited call throws, the exception propagates and
        /// onOperationEnded is not called.
        /// </summary>
        async public Task<xde_int32> call_enable_save_at_stopAsync(xde_bool arg_1)
        {
            m_client.onOperationStarted("enable_save_at_stop");
            var result = await m_client.XsmClient.call_operation<xde_int32, xde_bool>(op_key_enable_save_at_stop, arg_1);
            m_client.onOperationEnded("enable_save_at_stop");
            return result;
        }

        /// <summary>
        /// Sends no argument and returns the remote bool result unchanged.
        /// </summary>
        async public Task<xde_bool> call_is_recordingAsync()
        {
            m_client.onOperationStarted("is_recording");
            var result = await m_client.XsmClient.call_operation<xde_bool>(op_key_is_recording);
            m_client.onOperationEnded("is_recording");
            return result;
        }

        async public Task<xde_int32> call_reset_recordingAsync()
        {
            m_client.onOperationStarted("reset_recording");
            var result = await m_client.XsmClient.call_operation<xde_int32>(op_key_reset_recording);
            m_client.onOperationEnded("reset_recording");
            return result;
        }

        /// <summary>
        /// arg_1 is passed to the remote save operation as its only argument.
        /// </summary>
        async public Task<xde_int32> call_save_recordingAsync(xde_string arg_1)
        {
            m_client.onOperationStarted("save_recording");
            var result = await m_client.XsmClient.call_operation<xde_int32, xde_string>(op_key_save_recording, arg_1);
            m_client.onOperationEnded("save_recording");
            return result;
        }

        async public Task<xde_int32> call_set_filenameAsync(xde_string arg_1)
        {
            m_client.onOperationStarted("set_filename");
            var result = await m_client.XsmClient.call_operation<xde_int32, xde_string>(op_key_set_filename, arg_1);
            m_client.onOperationEnded("set_filename");
            return result;
        }

        async public Task<xde_int32> call_start_recordingAsync()
        {
            m_client.onOperationStarted("start_recording");
            var result = await m_client.XsmClient.call_operation<xde_int32>(op_key_start_recording);
            m_client.onOperationEnded("start_recording");
            return result;
        }

        async public Task<xde_int32> call_stop_recordingAsync()
        {
            m_client.onOperationStarted("stop_recording");
            var result = await m_client.XsmClient.call_operation<xde_int32>(op_key_stop_recording);
            m_client.onOperationEnded("stop_recording");
            return result;
        }
    }
}
