using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using xsm.serialization.msgpack;
using xde_types;

namespace xde.client
{
    /// <summary>
    /// A client-side mirror of one server component: its id, its parameters (size, serialize,
    /// deserialize in msgpack), the references it resolves once all components exist, and the state
    /// the server publishes for it.
    /// </summary>
    public interface IClientComponent
    {
        long getId();
        int getClientId();
        void setClientId(int id);
        string getType();
        List<IClientComponent> getSubComponents();
        List<string> getSubComponentsEntities();
        int size();
        int serialize(byte[] dest, int offset);
        int deserialize(byte[] src, int offset);
        void setup_references();
        int update_state(byte[] buffer, int offset);
        bool Published { get; set; }
    }

    /// <summary>
    /// Makes the components of one module from their type string ("module/Type"); null for a type
    /// it does not know.
    /// </summary>
    public interface IModuleFactory
    {
        IClientComponent createComponent(string type, XdeClient client, long id);
    }

    /// <summary>
    /// A plugin of the client: its module factories. The class is xde.client.&lt;plugin&gt;.PluginFactory
    /// with a static pluginName.
    /// </summary>
    public interface IPluginFactory
    {
        string name { get; }
        void loadFactories(List<IModuleFactory> factories);
    }

    /// <summary>
    /// The simulation client over the messaging client: it creates the components through the
    /// plugins' module factories, keeps them by id, sends the scene to the server and asks it to
    /// create, configure, register, start, pause, step and stop them, and applies the state the
    /// server publishes. Server operations are calls "xsm.scene.&lt;OPERATION&gt;" on the session.
    /// </summary>
    public class XdeClient : IDisposable
    {
        /// <summary>Topic on which the server publishes the components' state after each step.</summary>
        public const string StateTopic = "xsm.scene.state";
        /// <summary>Topic on which the server tells every peer, also one that binds it later, whether the session's components are registered.</summary>
        public const string RegisteredTopic = "xsm.scene.registered";

        private static readonly List<string> s_basePlugins = new List<string> { "core" };

        private readonly xsm2.XsmClient m_xsm_client;
        private readonly List<IModuleFactory> m_factories = new List<IModuleFactory>();
        private readonly List<string> m_plugins = new List<string>();
        private readonly Dictionary<long, IClientComponent> m_components = new Dictionary<long, IClientComponent>();
        private readonly List<IClientComponent> m_order = new List<IClientComponent>();
        private long m_next_id = 0;
        private byte[] m_state;
        private frame_stats m_frame_stats;
        private bool m_state_new;
        private Task<xsm.wamp.Id> m_state_subscription;
        private Task<xsm.wamp.Id> m_registered_binding;
        private bool m_server_registered;

        public XdeClient(xsm2.XsmClient client)
        {
            m_xsm_client = client;
        }

        public xsm2.XsmClient XsmClient { get { return m_xsm_client; } }

        public Action<string> onOperationStarted = (string op) => { };
        public Action<string> onOperationEnded = (string op) => { };

        /// <summary>
        /// True between REGISTER_COMPONENTS and UNREGISTER_COMPONENTS (or Clear); on a replica, while the server says
        /// that the primary registered the session's components (RegisteredTopic), which Clear keeps.
        /// </summary>
        public bool ComponentsRegistered { get; private set; }

        /// <summary>The last error the server reported on a scene operation.</summary>
        public string RpcError { get; private set; } = "";

        #region plugins

        /// <summary>Names a plugin that loadPlugins loads first (the core plugin always is).</summary>
        public static void AddBasePlugin(string pluginName)
        {
            lock (s_basePlugins)
            {
                if (!s_basePlugins.Contains(pluginName))
                    s_basePlugins.Add(pluginName);
            }
        }

        /// <summary>
        /// Loads the plugins whose client code is among the loaded assemblies (classes
        /// xde.client.&lt;name&gt;.PluginFactory): the base plugins first, in the order they were
        /// added, then the others. Returns the names of those loaded.
        /// </summary>
        public List<string> loadPlugins()
        {
            var found = new Dictionary<string, Type>();
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                foreach (Type t in types)
                {
                    string name = PluginName(t);
                    if (name != null && !found.ContainsKey(name))
                        found.Add(name, t);
                }
            }
            List<string> names;
            lock (s_basePlugins)
                names = s_basePlugins.Concat(found.Keys.OrderBy(n => n, StringComparer.Ordinal)).Distinct().ToList();
            var loaded = new List<string>();
            foreach (string name in names)
            {
                if (m_plugins.Contains(name) || !found.ContainsKey(name))
                    continue;
                Load(name, (IPluginFactory)Activator.CreateInstance(found[name]));
                loaded.Add(name);
            }
            return loaded;
        }

        /// <summary>The plugin name of a xde.client.&lt;name&gt;.PluginFactory class, else null.</summary>
        private static string PluginName(Type t)
        {
            if (t.Name != "PluginFactory" || !t.IsClass || t.IsAbstract || !typeof(IPluginFactory).IsAssignableFrom(t))
                return null;
            PropertyInfo p = t.GetProperty("pluginName", BindingFlags.Public | BindingFlags.Static);
            return p != null ? (string)p.GetValue(null) : null;
        }

        /// <summary>
        /// Loads the client plugins of the SDK assemblies (*_sdk_cs.dll) of a folder; failed gets
        /// one message per assembly that could not be loaded.
        /// </summary>
        public List<string> LoadPluginsInFolder(string path, out List<string> failed, bool recursive)
        {
            var loaded = new List<string>();
            failed = new List<string>();
            if (!Directory.Exists(path))
                return loaded;
            var files = Directory.GetFiles(path, "*_sdk_cs.dll", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
            foreach (string file in files)
            {
                try
                {
                    string assemblyName = Path.GetFileNameWithoutExtension(file);
                    Assembly a = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => x.GetName().Name == assemblyName)
                        ?? Assembly.LoadFrom(file);
                    foreach (Type t in a.GetTypes())
                    {
                        string name = PluginName(t);
                        if (name == null || m_plugins.Contains(name))
                            continue;
                        Load(name, (IPluginFactory)Activator.CreateInstance(t));
                        loaded.Add(name);
                    }
                }
                catch (Exception e)
                {
                    failed.Add("could not load plugin " + file + ": " + e.Message);
                }
            }
            return loaded;
        }

        private void Load(string name, IPluginFactory plugin)
        {
            plugin.loadFactories(m_factories);
            m_plugins.Add(name);
        }

        #endregion

        #region components

        /// <summary>
        /// Creates a component of the given type ("module/Type") with the next id, through the first
        /// module factory that knows the type.
        /// </summary>
        public IClientComponent CreateComponent(string type)
        {
            long id = m_next_id++;
            foreach (IModuleFactory f in m_factories)
            {
                IClientComponent c = f.createComponent(type, this, id);
                if (c != null)
                {
                    m_components[id] = c;
                    m_order.Add(c);
                    return c;
                }
            }
            m_next_id--;
            throw new ArgumentException("no loaded plugin makes components of type '" + type + "'");
        }

        /// <summary>The component of that id, or null (for -1 or an unknown id).</summary>
        public IClientComponent getComponent(long id)
        {
            IClientComponent c;
            return m_components.TryGetValue(id, out c) ? c : null;
        }

        /// <summary>Forgets every component; ids start again from 0.</summary>
        public void Clear()
        {
            m_components.Clear();
            m_order.Clear();
            m_next_id = 0;
            m_state = null;
            m_state_new = false;
            m_frame_stats = null;
            ComponentsRegistered = m_server_registered;
        }

        /// <summary>
        /// The scene as msgpack: an array with, for each component in creation order, a map of its
        /// "type", "id" and "data" (the component's own encoding).
        /// </summary>
        public byte[] SerializeScene()
        {
            int size = xsm.serialization.msgpack.xsm_headers.headerSize3(m_order.Count);
            foreach (IClientComponent c in m_order)
            {
                string type = c.getType();
                long id = c.getId();
                size += xsm_headers.headerSize3(3) + Key("type") + xde_string.size(ref type) + Key("id") + xde_ref.size(ref id) + Key("data") + c.size();
            }
            var buffer = new byte[size];
            int r = xsm_headers.serializeArrayHeader(buffer, m_order.Count, 0);
            foreach (IClientComponent c in m_order)
            {
                r += xsm_headers.serializeMapHeader(buffer, 3, r);
                r += xde_string.serialize(buffer, "type", r);
                r += xde_string.serialize(buffer, c.getType(), r);
                r += xde_string.serialize(buffer, "id", r);
                r += xde_ref.serialize(buffer, c.getId(), r);
                r += xde_string.serialize(buffer, "data", r);
                r += c.serialize(buffer, r);
            }
            return buffer;
        }

        private static int Key(string key)
        {
            return xde_string.size(ref key);
        }

        /// <summary>
        /// Applies the last state the server published, if it is new. The message is an array of
        /// two: the frame statistics, then the components' states as an array of [id, state] pairs,
        /// each state read by its component's update_state (and the component marked Published).
        /// Returns whether a new state was applied.
        /// </summary>
        public bool update_components_state()
        {
            byte[] state;
            lock (this)
            {
                if (!m_state_new)
                    return false;
                state = m_state;
                m_state_new = false;
            }
            int n = 0;
            int r = xsm_headers.deserializeArrayHeader(state, 0, ref n);
            int parts = n;
            var stats = new frame_stats();
            r += xde_frame_stats.deserialize(state, ref stats, r);
            m_frame_stats = stats;
            r += xsm_headers.deserializeArrayHeader(state, r, ref n);
            for (int i = 0; i < n; i++)
            {
                int pair = 0;
                long id = -1;
                r += xsm_headers.deserializeArrayHeader(state, r, ref pair);
                r += xde_ref.deserialize(state, ref id, r);
                IClientComponent c = getComponent(id);
                if (c == null)
                    throw new InvalidDataException("state received for unknown component " + id);
                r += c.update_state(state, r);
                c.Published = true;
            }
            var leap = new Dictionary<int, leap_frame>();
            if (parts > 2)
                r += ReadLeapFrames(state, r, leap);
            lock (m_leap_frames)
            {
                m_leap_frames.Clear();
                foreach (var f in leap)
                    m_leap_frames[f.Key] = f.Value;
            }
            return true;
        }

        /// <summary>
        /// Lower corner of the box that compressed node positions of a body are normalized in (a compressed
        /// coordinate c stands for min + c * size). The state the server publishes carries no box for
        /// uncompressed positions, so the box is the unit box at the origin, which leaves positions as they are.
        /// </summary>
        public UnityEngine.Vector3 BoundingBoxMin(long id)
        {
            return UnityEngine.Vector3.zero;
        }

        /// <summary>Size of the box of BoundingBoxMin (the unit box: see there).</summary>
        public UnityEngine.Vector3 BoundingBoxSize(long id)
        {
            return UnityEngine.Vector3.one;
        }

        /// <summary>Copies the statistics of the last frame received; false while none has been.</summary>
        public bool GetFrameStats(ref frame_stats stats)
        {
            if (m_frame_stats == null)
                return false;
            stats = m_frame_stats;
            return true;
        }

        /// <summary>
        /// The server's word on RegisteredTopic: once the session's components are registered (by the primary), a
        /// replica receives their state as REGISTER_COMPONENTS does, until they are unregistered.
        /// </summary>
        private void OnRegistered(bool registered)
        {
            if (registered && m_state_subscription == null)
                m_state_subscription = m_xsm_client.subscribe(StateTopic, OnState);
            m_server_registered = ComponentsRegistered = registered;
        }

        /// <summary>Keeps a state message published on StateTopic, for update_components_state.</summary>
        private void OnState(byte[] state)
        {
            lock (this)
            {
                m_state = state;
                m_state_new = true;
            }
        }

        #endregion

        #region Leap Motion devices

        /// <summary>The last frame of each Leap device the server tracks, from the state it published last.</summary>
        private readonly Dictionary<int, leap_frame> m_leap_frames = new Dictionary<int, leap_frame>();

        /// <summary>
        /// The Leap devices' frames after the components' states: {device: [[hand...]]}, a hand being [is_left,
        /// confidence, wrist, palm, elbow, [[[next_joint, length, width]...]...]] (poses [[x, y, z], [qx, qy, qz, qw]]).
        /// </summary>
        private static int ReadLeapFrames(byte[] src, int offset, Dictionary<int, leap_frame> frames)
        {
            int r = offset, n = 0;
            r += xsm_headers.deserializeMapHeader(src, r, ref n);
            for (int d = 0; d < n; d++)
            {
                int device = 0, hands = 0, k = 0;
                r += xde_int.deserialize(src, ref device, r);
                r += xsm_headers.deserializeArrayHeader(src, r, ref k);
                r += xsm_headers.deserializeArrayHeader(src, r, ref hands);
                var frame = new leap_frame();
                for (int h = 0; h < hands; h++)
                {
                    var hand = new leap_hand_data();
                    int fingers = 0;
                    r += xsm_headers.deserializeArrayHeader(src, r, ref k);
                    r += xde_bool.deserialize(src, ref hand.is_left, r);
                    r += xde_float.deserialize(src, ref hand.confidence, r);
                    r += ReadPose(src, r, out hand.wrist_position);
                    r += ReadPose(src, r, out hand.palm_position);
                    r += ReadPose(src, r, out hand.elbow_position);
                    r += xsm_headers.deserializeArrayHeader(src, r, ref fingers);
                    for (int f = 0; f < fingers; f++)
                    {
                        var finger = new leap_finger_data();
                        int bones = 0;
                        r += xsm_headers.deserializeArrayHeader(src, r, ref k);
                        r += xsm_headers.deserializeArrayHeader(src, r, ref bones);
                        for (int b = 0; b < bones; b++)
                        {
                            var bone = new leap_bone_data();
                            r += xsm_headers.deserializeArrayHeader(src, r, ref k);
                            r += ReadPose(src, r, out bone.next_joint);
                            r += xde_float.deserialize(src, ref bone.length, r);
                            r += xde_float.deserialize(src, ref bone.width, r);
                            finger.bones.Add(bone);
                        }
                        hand.fingers.Add(finger);
                    }
                    frame.hands.Add(hand);
                }
                frames[device] = frame;
            }
            return r - offset;
        }

        private static int ReadPose(byte[] src, int offset, out xde.unity.math.Displacement pose)
        {
            int r = offset, n = 0;
            var v = new double[7];
            r += xsm_headers.deserializeArrayHeader(src, r, ref n);
            r += xsm_headers.deserializeArrayHeader(src, r, ref n);
            for (int i = 0; i < 3; i++) r += xde_double.deserialize(src, ref v[i], r);
            r += xsm_headers.deserializeArrayHeader(src, r, ref n);
            for (int i = 3; i < 7; i++) r += xde_double.deserialize(src, ref v[i], r);
            pose = new xde.unity.math.Displacement(new UnityEngine.Vector3((float)v[0], (float)v[1], (float)v[2]),
                new UnityEngine.Quaternion((float)v[3], (float)v[4], (float)v[5], (float)v[6]));
            return r - offset;
        }

        /// <summary>Ids of the connected Leap devices, in increasing order.</summary>
        public List<int> leap_ids
        {
            get
            {
                lock (m_leap_frames)
                    return m_leap_frames.Keys.OrderBy(id => id).ToList();
            }
        }

        /// <summary>The last frame of Leap device deviceId; false when that device is not connected.</summary>
        public bool get_leap_frame(ref leap_frame frame, int deviceId)
        {
            lock (m_leap_frames)
            {
                if (!m_leap_frames.TryGetValue(deviceId, out leap_frame f))
                    return false;
                frame = f;
                return true;
            }
        }

        #endregion

        #region scene operations

        private async Task<R> SceneOperation<R>(string op)
        {
            onOperationStarted.Invoke(op);
            R r = await m_xsm_client.call_operation<R>("xsm.scene." + op);
            onOperationEnded.Invoke(op);
            return r;
        }

        private async Task<R> SceneOperation<R, A1>(string op, A1 a1)
        {
            onOperationStarted.Invoke(op);
            R r = await m_xsm_client.call_operation<R, A1>("xsm.scene." + op, a1);
            onOperationEnded.Invoke(op);
            return r;
        }

        private async Task<R> SceneOperation<R, A1, A2>(string op, A1 a1, A2 a2)
        {
            onOperationStarted.Invoke(op);
            R r = await m_xsm_client.call_operation<R, A1, A2>("xsm.scene." + op, a1, a2);
            onOperationEnded.Invoke(op);
            return r;
        }

        private async Task<R> SceneOperation<R, A1, A2, A3>(string op, A1 a1, A2 a2, A3 a3)
        {
            onOperationStarted.Invoke(op);
            R r = await m_xsm_client.call_operation<R, A1, A2, A3>("xsm.scene." + op, a1, a2, a3);
            onOperationEnded.Invoke(op);
            return r;
        }

        private async Task<R> SceneOperation<R, A1, A2, A3, A4>(string op, A1 a1, A2 a2, A3 a3, A4 a4)
        {
            onOperationStarted.Invoke(op);
            R r = await m_xsm_client.call_operation<R, A1, A2, A3, A4>("xsm.scene." + op, a1, a2, a3, a4);
            onOperationEnded.Invoke(op);
            return r;
        }

        /// <summary>
        /// Listens to the server's word on the components' registration (OnRegistered), then tells it which client plugins
        /// are loaded; RpcError holds its answer when it refuses.
        /// </summary>
        public async Task init()
        {
            if (m_registered_binding == null)
                m_registered_binding = m_xsm_client.bind_rpc<bool>(RegisteredTopic, OnRegistered);
            await m_registered_binding;
            var plugins = new vector_string() { data = new XSMList<string>() };
            foreach (string p in m_plugins)
                plugins.data.Add(p);
            int r = await SceneOperation<int, vector_string>("INIT", plugins);
            RpcError = r == -1 ? "server refused the client plugins " + string.Join(", ", m_plugins) : "";
        }

        /// <summary>Sends every component's description (see SerializeScene); -1 on failure.</summary>
        public Task<int> send_scene_to_server()
        {
            return SceneOperation<int, byte[]>("SEND_SCENE", SerializeScene());
        }

        public Task<int> CREATE_COMPONENTSAsync() { return SceneOperation<int>("CREATE_COMPONENTS"); }
        public Task<int> CONFIGURE_COMPONENTSAsync() { return SceneOperation<int>("CONFIGURE_COMPONENTS"); }

        /// <summary>Registers the components on the server and starts receiving their state.</summary>
        public async Task<int> REGISTER_COMPONENTS()
        {
            if (m_state_subscription == null)
                m_state_subscription = m_xsm_client.subscribe(StateTopic, OnState);
            await m_state_subscription;
            int r = await SceneOperation<int>("REGISTER_COMPONENTS");
            ComponentsRegistered = r != -1;
            return r;
        }

        public async Task<int> UNREGISTER_COMPONENTS()
        {
            ComponentsRegistered = false;
            return await SceneOperation<int>("UNREGISTER_COMPONENTS");
        }

        public Task<int> START_SIMULATIONAsync() { return SceneOperation<int>("START_SIMULATION"); }
        public Task<int> STOP_SIMULATIONAsync() { return SceneOperation<int>("STOP_SIMULATION"); }
        public Task<int> PAUSE_SIMULATIONAsync() { return SceneOperation<int>("PAUSE_SIMULATION"); }
        public Task<int> RESUME_SIMULATIONAsync() { return SceneOperation<int>("RESUME_SIMULATION"); }
        public Task<int> ENABLE_SCHEDULINGAsync(bool enabled) { return SceneOperation<int, bool>("ENABLE_SCHEDULING", enabled); }
        /// <summary>One simulation step (while paused).</summary>
        public Task<int> sync_step() { return SceneOperation<int>("STEP"); }
        public Task<int> LOCK_PHYSICAsync() { return SceneOperation<int>("LOCK_PHYSIC"); }
        public Task<int> UNLOCK_PHYSICAsync() { return SceneOperation<int>("UNLOCK_PHYSIC"); }
        public Task<int> CLEAR_SCENEAsync() { return SceneOperation<int>("CLEAR_SCENE"); }
        public Task<int> DUMPAsync() { return SceneOperation<int>("DUMP"); }
        public Task<vector_string> GET_LAST_ERRORSAsync(bool clear) { return SceneOperation<vector_string, bool>("GET_LAST_ERRORS", clear); }

        /// <summary>Declares a trimesh of that size; returns its id, to which UPDATE_TRIMESHAsync sends the data.</summary>
        public Task<int> CREATE_TRIMESHAsync(string name, int n_vertices, int n_triangles, int n_edges)
        {
            return SceneOperation<int, string, int, int, int>("CREATE_TRIMESH", name, n_vertices, n_triangles, n_edges);
        }

        public Task<int> UPDATE_TRIMESHAsync(int trimesh_id, int first_vertex, int first_triangle, mesh_batch batch)
        {
            return SceneOperation<int, int, int, int, mesh_batch>("UPDATE_TRIMESH", trimesh_id, first_vertex, first_triangle, batch);
        }

        public Task<int> CLEAR_TRIMESHESAsync() { return SceneOperation<int>("CLEAR_TRIMESHES"); }
        public Task<int> SET_PUBLISH_PERIOD_MSAsync(double period_ms) { return SceneOperation<int, double>("SET_PUBLISH_PERIOD_MS", period_ms); }
        public Task<int> SET_PUBLISH_COMPRESSION_LEVELAsync(int level) { return SceneOperation<int, int>("SET_PUBLISH_COMPRESSION_LEVEL", level); }
        public Task<bool> HAS_PROPERTYAsync(string property) { return SceneOperation<bool, string>("HAS_PROPERTY", property); }
        public Task<string> GET_PROPERTYAsync(string property) { return SceneOperation<string, string>("GET_PROPERTY", property); }

        public Task<bool> CLEAR_PERSISTENCESAsync() { return SceneOperation<bool>("CLEAR_PERSISTENCES"); }
        public Task<bool> CLEAR_SCENE_PERSISTENCESAsync(string subfolder, bool allButThisScene) { return SceneOperation<bool, string, bool>("CLEAR_SCENE_PERSISTENCES", subfolder, allButThisScene); }
        public Task<vector_bool> CLEAR_BODIES_PERSISTENCESAsync(string subfolder, vector_string bodies, bool onlyDeprecated) { return SceneOperation<vector_bool, string, vector_string, bool>("CLEAR_BODIES_PERSISTENCES", subfolder, bodies, onlyDeprecated); }
        public Task<vector_pair_string_double> BROWSE_PERSISTENCESAsync() { return SceneOperation<vector_pair_string_double>("BROWSE_PERSISTENCES"); }
        public Task<int> GET_PERSISTENCE_MODEAsync() { return SceneOperation<int>("GET_PERSISTENCE_MODE"); }
        public Task<bool> SET_PERSISTENCE_MODEAsync(int mode) { return SceneOperation<bool, int>("SET_PERSISTENCE_MODE", mode); }

        #endregion

        public void Dispose()
        {
            Clear();
            m_factories.Clear();
            m_plugins.Clear();
        }
    }
}
