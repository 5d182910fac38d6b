/*
 * Mirrors one remote swept-volume component on the client and forwards its operations by key.
 * size, serialize and deserialize share one fixed layout: component_data, an empty parent map, a
 * single body reference, an empty sub_components map, then three parameters. deserialize keeps
 * only the body id, and setup_references must run afterwards to turn that id into a Body object.
 * Each call_*Async method notifies the client that the operation has started, awaits the remote
 * call through XsmClient, then notifies it that the operation has ended. The class publishes no
 * data of its own, and update_state reads nothing.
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
    /// Client-side proxy for a remote swept-volume component. It mirrors three parameters and a
    /// reference to a Body, and forwards operations by key.
    /// </summary>
    public class SweptVolume : IClientComponent
    {
        // component id is fixed for this client
        protected long m_id;

        /// <summary>
        /// The shared client is used for three things: setup_references looks up components through
        /// it, operations are reported through onOperationStarted and onOperationEnded, and remote
        /// calls go through its XsmClient.
        /// </summary>
        protected XdeClient m_client;

        /// <summary>
        /// Filled by setup_references from m_body_id. It stays null if that id matches no
        /// component.
        /// </summary>
        public Body body = null;

        // client processor assigned id of the component for ordering
        protected int m_client_id;


        /// <summary>
        /// Each key embeds m_id and is built once in the constructor. The keys stay correct only
        /// because m_id is never reassigned.
        /// </summary>
        string op_key_compute;
        string op_key_computeFromTrajectory;
        string op_key_getSweptVolumeMesh;
        string op_key_set_target;
        string op_key_start_recording;
        string op_key_stop_recording;

        public long getId()    { return m_id; }
        public int getClientId() { return m_client_id; }
        public void setClientId(int id) { m_client_id = id; }
        /// <summary>
        /// Static type name. getType returns it, and subclasses can override getType.
        /// </summary>
        public static string Type { get{ return "core/SweptVolume"; } }
        public virtual string getType() { return Type; }

        /// <summary>
        /// Replaces m_xsm_component_data. The new value is written out by the next serialize and is
        /// overwritten by the next deserialize.
        /// </summary>
        public void FillComponentData(xdeint.component_data data) { m_xsm_component_data = data; }

        /// <summary>
        /// The three parameters are handled by size, serialize and deserialize in this order, and
        /// header_map_parameters_size must stay 3.
        /// </summary>
        public double   p_voxel_res = xdeint.xde_double.default_value();
        public bool     p_only_consider_target = xdeint.xde_bool.default_value();
        public bool     p_interpolate_trajectory = xdeint.xde_bool.default_value();
        /// <summary>
        /// Raw body reference, with -1 meaning none. deserialize sets it, setup_references resolves
        /// it, and size and serialize fall back to it while body is null.
        /// </summary>
        public long m_body_id = -1;
        protected xdeint.component_data m_xsm_component_data = xdeint.xde_component_data.default_value();

        public SweptVolume(XdeClient client, long id)
        {
            m_client = client;
            m_id = id;

            body = null;

            // For id 7 this builds "xsm.core.SweptVolume.7.operation.compute". Every key follows
            // this pattern with its own operation name.
            op_key_compute = "xsm.core.SweptVolume." + getId().ToString() + ".operation.compute";
            op_key_computeFromTrajectory = "xsm.core.SweptVolume." + getId().ToString() + ".operation.computeFromTrajectory";
            op_key_getSweptVolumeMesh = "xsm.core.SweptVolume." + getId().ToString() + ".operation.getSweptVolumeMesh";
            op_key_set_target = "xsm.core.SweptVolume." + getId().ToString() + ".operation.set_target";
            op_key_start_recording = "xsm.core.SweptVolume." + getId().ToString() + ".operation.start_recording";
            op_key_stop_recording = "xsm.core.SweptVolume." + getId().ToString() + ".operation.stop_recording";

        }

        /// <summary>
        /// Returns a new empty list on every call. This agrees with the sub_components map, which
        /// size and serialize always write with a count of 0.
        /// </summary>
        public virtual List<IClientComponent> getSubComponents()
        {
            return new List<IClientComponent>();
        }
        public virtual List<string> getSubComponentsEntities(){
             return new List<string>();
        }

        /// <summary>
        /// Must match serialize byte for byte. This means five top-level entries, one reference and
        /// three parameters.
        /// </summary>
        public virtual int size()
        {
            // The five top-level entries are component_data, parent, references, sub_components
            // and parameters.
            const int header_map_size = 5;

            int res = 0;
            res += msgpack.xsm_headers.headerSize3(header_map_size);

            string key_component_data = "component_data";
            res += xdeint.xde_string.size(ref key_component_data); res += xdeint.xde_component_data.size(ref m_xsm_component_data);

            string key_parent = "parent";
            res += xdeint.xde_string.size(ref key_parent);
            // The parent map is written with zero entries, so only its header and key are counted.
            res += msgpack.xsm_headers.headerSize3(0); // map parent size is fixed


            string key_references = "references";
            res += xdeint.xde_string.size(ref key_references);
            // The count is 1 because body is the only entry in references.
            res += msgpack.xsm_headers.headerSize3(1); // map references size is fixed

            string key_body = "body";
            res += xdeint.xde_string.size(ref key_body);
            // With no body resolved yet, the id Configure set (-1 for none).
            long val_body = this.body != null ? this.body.getId() : m_body_id;
            // Counts the encoded id. Since the id value itself is measured, size can vary with the
            // id.
            res += xdeint.xde_ref.size(ref val_body);

            string key_sub_components = "sub_components";
            res += xdeint.xde_string.size(ref key_sub_components);
            res += msgpack.xsm_headers.headerSize3(0); // map sub_components size is fixed

            string key_parameters = "parameters";
            res += xdeint.xde_string.size(ref key_parameters);
            // One entry each for voxel_res, only_consider_target and interpolate_trajectory.
            const int header_map_parameters_size = 3;
            res += msgpack.xsm_headers.headerSize3(header_map_parameters_size);

            string key_voxel_res = "voxel_res";
            res += xdeint.xde_string.size(ref key_voxel_res); res += xdeint.xde_double.size(ref p_voxel_res);


            string key_only_consider_target = "only_consider_target";
            res += xdeint.xde_string.size(ref key_only_consider_target); res += xdeint.xde_bool.size(ref p_only_consider_target);


            string key_interpolate_trajectory = "interpolate_trajectory";
            res += xdeint.xde_string.size(ref key_interpolate_trajectory); res += xdeint.xde_bool.size(ref p_interpolate_trajectory);


            // The total includes all keys and headers. serialize must return the same number for
            // the same state.
            return res;
        }
        /// <summary>
        /// dest must hold size() bytes from offset. Returns the number of bytes written.
        /// </summary>
        public virtual int serialize(byte[] dest, int offset)
        {
            // Header counts and the order of entries must match size exactly. Otherwise the
            // caller's buffer may be too small or the bytes may be misread.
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
            res += msgpack.xsm_headers.serializeMapHeader(dest, 1, offset + res); // map references size is fixed

            string key_body = "body";
            res += xdeint.xde_string.serialize(dest, key_body, offset + res);
            // Uses the same fallback as size, so both encode the same id. If body is assigned
            // between the two calls, the sizes may no longer agree.
            long val_body = this.body != null ? this.body.getId() : m_body_id;
            res += xdeint.xde_ref.serialize(dest, val_body, offset + res);

            string key_sub_components = "sub_components";
            res += xdeint.xde_string.serialize(dest, key_sub_components, offset + res);
            res += msgpack.xsm_headers.serializeMapHeader(dest, 0, offset + res); // map sub_components size is fixed

            string key_parameters = "parameters";
            res += xdeint.xde_string.serialize(dest, key_parameters, offset + res);
            const int header_map_parameters_size = 3;
            res += msgpack.xsm_headers.serializeMapHeader(dest, header_map_parameters_size, offset + res);

            string key_voxel_res = "voxel_res";
            res += xdeint.xde_string.serialize(dest, key_voxel_res, offset + res); res += xdeint.xde_double.serialize(dest, p_voxel_res, offset + res);


            string key_only_consider_target = "only_consider_target";
            res += xdeint.xde_string.serialize(dest, key_only_consider_target, offset + res); res += xdeint.xde_bool.serialize(dest, p_only_consider_target, offset + res);


            string key_interpolate_trajectory = "interpolate_trajectory";
            res += xdeint.xde_string.serialize(dest, key_interpolate_trajectory, offset + res); res += xdeint.xde_bool.serialize(dest, p_interpolate_trajectory, offset + res);


            // Bytes written from offset. For unchanged state this equals size().
            return res;
        }

        /// <summary>
        /// Reads purely by position. Key strings and map counts are read but never checked, so the
        /// layout must match serialize exactly.
        /// </summary>
        public virtual int deserialize(byte[] src, int offset)
        {
            // Running count of consumed bytes. Each read starts at offset + res, so every step
            // depends on the exact length of the one before it.
            int res = 0;
            // Each header read overwrites this value, and nothing checks it against the expected
            // count.
            int header_map_size = 0;
            // Receives the parameter key names, which are read only so they can be skipped.
            string map_key = "";

            res += msgpack.xsm_headers.deserializeMapHeader(src, offset + res, ref header_map_size);

            string key_component_data = "component_data";
            res += xdeint.xde_string.deserialize(src, ref key_component_data, offset + res);
            res += xdeint.xde_component_data.deserialize(src, ref m_xsm_component_data, offset + res);

            string key_parent = "parent";
            res += xdeint.xde_string.deserialize(src, ref key_parent, offset + res);
            res += msgpack.xsm_headers.deserializeMapHeader(src, offset + res, ref header_map_size);

            string key_references = "references";
            res += xdeint.xde_string.deserialize(src, ref key_references, offset + res);
            res += msgpack.xsm_headers.deserializeMapHeader(src, offset + res, ref header_map_size);

            // The key name goes into map_key and is discarded. The single reference entry is
            // assumed to be body.
            res += xdeint.xde_string.deserialize(src, ref map_key, offset + res);
            // Only the id is kept here. setup_references turns it into a Body after all components
            // exist.
            res += xdeint.xde_ref.deserialize(src, ref m_body_id, offset + res);

            string key_sub_components = "sub_components";
            res += xdeint.xde_string.deserialize(src, ref key_sub_components, offset + res);
            res += msgpack.xsm_headers.deserializeMapHeader(src, offset + res, ref header_map_size);

            string key_parameters = "parameters";
            res += xdeint.xde_string.deserialize(src, ref key_parameters, offset + res);
            res += msgpack.xsm_headers.deserializeMapHeader(src, offset + res, ref header_map_size);

            // Parameters are matched by position: voxel_res first, then the two flags, in the same
            // order serialize writes them.
            res += xdeint.xde_string.deserialize(src, ref map_key, offset + res);
            res += xdeint.xde_double.deserialize(src, ref p_voxel_res, offset + res);

            res += xdeint.xde_string.deserialize(src, ref map_key, offset + res);
            res += xdeint.xde_bool.deserialize(src, ref p_only_consider_target, offset + res);

            res += xdeint.xde_string.deserialize(src, ref map_key, offset + res);
            res += xdeint.xde_bool.deserialize(src, ref p_interpolate_trajectory, offset + res);


            // Bytes consumed. A caller reading several components in sequence can advance its
            // offset by this amount.
            return res;
        }

        /// <summary>
        /// The cast throws if the id refers to a component that is not a Body.
        /// </summary>
        public virtual void setup_references()
        {
            // Resolves from the current m_body_id and overwrites body, including any Body assigned
            // directly since the last call.
            this.body = (Body)this.m_client.getComponent(m_body_id);
        }
        /// <summary>
        /// Consumes no bytes of the state buffer.
        /// </summary>
        public virtual int update_state(byte[] buffer, int offset)
        {
            // Returning 0 means this component takes no bytes of the state buffer, so the caller's
            // offset does not move.
            return 0;
        }

        /// <summary>
        /// Backing field for Published. This class only stores the flag and never reads it.
        /// </summary>
        bool new_published;
        public bool Published
        {
            get { return new_published; }
            set { new_published = value; }
        }

        /// <summary>
        /// The float and bool are forwarded unchanged, and the remote side defines what they mean.
        /// </summary>
        public async Task<bool> call_computeAsync(float arg_1, bool arg_2)
        {
            // Reported before the await. If the remote call throws, onOperationEnded is skipped,
            // so the start has no matching end.
            m_client.onOperationStarted("compute");
            var op_result = await m_client.XsmClient.call_operation<bool, float, bool>(this.op_key_compute, arg_1, arg_2);
            m_client.onOperationEnded("compute");

            return op_result;
        }

        /// <summary>
        /// Same argument types as compute, sent on a different key. arg_2 defaults to false when
        /// omitted.
        /// </summary>
        public async Task<bool> call_computeFromTrajectoryAsync(float arg_1, bool arg_2 = false)
        {
            m_client.onOperationStarted("computeFromTrajectory");
            var op_result = await m_client.XsmClient.call_operation<bool, float, bool>(this.op_key_computeFromTrajectory, arg_1, arg_2);
            m_client.onOperationEnded("computeFromTrajectory");

            return op_result;
        }

        /// <summary>
        /// Returns whatever mesh batch the remote call yields, without local processing.
        /// </summary>
        public async Task<xdeint.mesh_batch> call_getSweptVolumeMeshAsync()
        {
            m_client.onOperationStarted("getSweptVolumeMesh");
            // Takes no arguments and returns the deserialized mesh_batch as it arrives.
            var op_result = await m_client.XsmClient.call_operation<xdeint.mesh_batch>(this.op_key_getSweptVolumeMesh);
            m_client.onOperationEnded("getSweptVolumeMesh");

            return op_result;
        }

        /// <summary>
        /// The long is sent unchanged. Its meaning is defined by the remote side.
        /// </summary>
        public async Task<bool> call_set_targetAsync(long arg_1)
        {
            m_client.onOperationStarted("set_target");
            var op_result = await m_client.XsmClient.call_operation<bool, long>(this.op_key_set_target, arg_1);
            m_client.onOperationEnded("set_target");

            return op_result;
        }

        /// <summary>
        /// The bool is sent as the only argument. The remote bool result is returned.
        /// </summary>
        public async Task<bool> call_start_recordingAsync(bool arg_1)
        {
            m_client.onOperationStarted("start_recording");
            var op_result = await m_client.XsmClient.call_operation<bool, bool>(this.op_key_start_recording, arg_1);
            m_client.onOperationEnded("start_recording");

            return op_result;
        }

        public async Task<bool> call_stop_recordingAsync()
        {
            m_client.onOperationStarted("stop_recording");
            // Takes no arguments, and follows the same start, await and end sequence as the other
            // operations.
            var op_result = await m_client.XsmClient.call_operation<bool>(this.op_key_stop_recording);
            m_client.onOperationEnded("stop_recording");

            return op_result;
        }

    }
}
