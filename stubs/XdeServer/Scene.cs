// Stands in for the physics server's scene: the components the client sent and their values, the scene operations, and the state published each step (no physics).
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MessagePack;
using xsm2;

namespace PhysicsServer
{
    /// <summary>
    /// The scene of the server. It keeps each component of the scene the client sent with its values (its parameters,
    /// then whatever set operations and parameter streams give it), answers the scene and component operations, and
    /// while the simulation runs publishes the components' state on xsm.scene.state every publish period (or at each
    /// STEP). Nothing moves but what the client sets (a free joint's body, a hinge's or prismatic joint's position), the
    /// devices a test or the host holds (HoldDevice) and what the manipulators and trackers attached to them carry
    /// (Follow), a position-based manipulator within the freedom of the joint of the body it holds.
    /// </summary>
    public partial class Scene : IDisposable
    {
        public const string StateTopic = "xsm.scene.state";
        /// <summary>Topic on which the server tells every peer, now or later, whether a client registered the session's components.</summary>
        public const string RegisteredTopic = "xsm.scene.registered";

        /// <summary>
        /// The values that make the state of a component type, in the order its client reads them (update_state): the
        /// state is an array of these values. A component is listed in the state once it has them all.
        /// </summary>
        private static readonly Dictionary<string, string[]> s_state = new Dictionary<string, string[]>
        {
            { "core/RigidBody", new[] { "position" } },
            { "core/PhysicalTimeMonitor", new[] { "ptime", "rtime" } },
            { "haptic/VirtuoseCartesian", new[] { "alarms", "buttons", "force", "physical_position", "power", "q_adc", "q_additional", "q_analogic", "q_articular", "sphere_position", "state" } },
            { "haptic/RaptorCartesian", new[] { "alarms", "automaton", "buttons", "force", "power", "q_articular", "state", "trigger" } },
            { "core/CollisionMonitor", new[] { "contacts", "interferences" } },
            { "core/LocalInputRecorder", new[] { "replay_completion" } },
            { "core/Beam", new[] { "positions" } },
            { "robots/TrajectoryRecorder", new[] { "duration" } },
            { "control/ControlEfforts", new[] { "efforts" } },
            { "control/RobotMonitor", new[] { "effective_mass", "force_polytope", "frame_velocity", "kinetic_energy", "manipulability_eigenvalues", "manipulability_eigenvectors", "mass_eigenvalues", "mass_eigenvectors", "max_force", "max_force_in_motion_direction", "ratios" } },
        };

        /// <summary>
        /// The state values of a haptic arm at rest, which it has until a test or the host moves it (HoldDevice) or
        /// presses its buttons (SetButtons): no alarm, its 16 buttons up, no force, powered off, no joint values read,
        /// at the origin and still.
        /// </summary>
        private static readonly Dictionary<string, byte[]> s_rest = new Dictionary<string, byte[]>
        {
            { "alarms", Ints() },
            { "buttons", Ints(new int[16]) },
            { "force", Wire.Item((ref MessagePackWriter w) => { w.WriteArrayHeader(2); Floats(ref w, 0, 0, 0); Floats(ref w, 0, 0, 0); }) },
            { "physical_position", Pose(new double[3], new double[] { 0, 0, 0, 1 }) },
            { "sphere_position", Pose(new double[3], new double[] { 0, 0, 0, 1 }) },
            { "power", Int(0) },
            { "automaton", Int(0) },
            { "q_adc", Doubles() },
            { "q_additional", Doubles() },
            { "q_analogic", Doubles() },
            { "q_articular", Doubles() },
            { "state", Still(Pose(new double[3], new double[] { 0, 0, 0, 1 })) },
            { "trigger", Wire.Item((ref MessagePackWriter w) => w.Write(0.0)) },
        };

        public class Component
        {
            public long id;
            public string type;
            /// <summary>The path of its object in the client's scene (root.child.grandchild), from its component_data.</summary>
            public string fullname;
            /// <summary>Values by name (snake case): the raw msgpack of each.</summary>
            public readonly Dictionary<string, byte[]> values = new Dictionary<string, byte[]>();
            /// <summary>References to other components by name: their raw msgpack (an id, or ids).</summary>
            public readonly Dictionary<string, byte[]> references = new Dictionary<string, byte[]>();
        }

        private readonly object m_lock = new object();
        private readonly Action<string, byte[]> m_publish;
        private readonly string m_persistence;
        private readonly Dictionary<long, Component> m_components = new Dictionary<long, Component>();
        private readonly Dictionary<string, string> m_properties = new Dictionary<string, string>();
        private readonly List<string> m_errors = new List<string>();
        private readonly List<(string name, int vertices, int triangles, int edges, List<byte[]> batches)> m_trimeshes = new List<(string, int, int, int, List<byte[]>)>();
        private readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
        private bool m_sent, m_created, m_configured, m_registered, m_running, m_paused, m_locked;
        private bool m_scheduling = true;
        private double m_period_ms = 20;
        private int m_persistence_mode = 0;
        private int m_operations = 0;
        private long m_frame = 0;
        /// <summary>The simulated time (one publish period per step) and the server's real time since the start, in seconds.</summary>
        private double m_physical_time = 0;
        private readonly Stopwatch m_clock = new Stopwatch();

        public Scene(string persistencePath, Action<string, byte[]> publish)
        {
            m_persistence = persistencePath;
            m_publish = publish;
            if (persistencePath != null)
                SetProperty("persistence_path", persistencePath);
            Task.Run(Schedule);
        }

        public void Dispose()
        {
            m_cancel.Cancel();
        }

        public void SetProperty(string name, string value)
        {
            lock (m_lock)
                m_properties[name] = value;
        }

        /// <summary>The component of that id, or null.</summary>
        public Component Get(long id)
        {
            lock (m_lock)
                return m_components.TryGetValue(id, out Component c) ? c : null;
        }

        public bool Running { get { lock (m_lock) return m_running; } }

        /// <summary>Whether the client paused the simulation, holds the physics lock, and the steps run since the scene was cleared.</summary>
        public bool Paused { get { lock (m_lock) return m_paused; } }
        public bool Locked { get { lock (m_lock) return m_locked; } }
        public long Frame { get { lock (m_lock) return m_frame; } }

        /// <summary>Stops the simulation (asked by a client, or when the last client has left).</summary>
        public void StopSimulation()
        {
            lock (m_lock)
            {
                if (m_running)
                    Console.WriteLine("simulation stopped at frame " + m_frame);
                StopTrajectories();
                m_running = false;
                m_paused = false;
                m_clock.Stop();
            }
        }

        /// <summary>
        /// The device stand-in: device id (a haptic arm, or a bone of a tracking device such as a hand's) is held at a
        /// pose (position x y z, rotation quaternion x y z w), as its hardware would report it from the next step on.
        /// An arm's pose is its state (still) and its physical position; a tracking device's is that of its bone.
        /// </summary>
        public void HoldDevice(long id, double[] position, double[] rotation, int bone = 0)
        {
            lock (m_lock)
            {
                Component c = m_components[id];
                byte[] pose = Pose(position, rotation);
                if (c.type.StartsWith("haptic/", StringComparison.Ordinal))
                {
                    c.values["state"] = Still(pose);
                    if (c.values.ContainsKey("physical_position"))
                        c.values["physical_position"] = pose;
                    RecordInput(c, "state", "physical_position");
                    return;
                }
                var bones = Bones(c);
                bones[bone] = pose;
                c.values["bones"] = Bones(bones);
                RecordInput(c, "bones");
            }
        }

        /// <summary>Sets the buttons of device id (a haptic arm): one value a button, above 0 while pressed.</summary>
        public void SetButtons(long id, params int[] buttons)
        {
            lock (m_lock)
            {
                m_components[id].values["buttons"] = Ints(buttons);
                RecordInput(m_components[id], "buttons");
            }
        }

        /// <summary>
        /// What the manipulators and trackers do in a step, put as a free joint's set puts its body (no dynamics): a
        /// haptic manipulator puts the body it holds at its device's pose; a velocity-based one moves it by its device's velocity; a skeleton tracker puts the bones of its
        /// skeleton (the bodies below it, by the names of its bone mapping, case and spaces aside) at the poses of its device's bones, in its
        /// base frame; then a grasp manipulator carries the body it holds with its main body.
        /// </summary>
        private void Follow()
        {
            List<Component> attached = m_components.Values.Where(c => c.values.TryGetValue("attached", out byte[] v) && new MessagePackReader(v).ReadBoolean()).ToList();
            foreach (Component c in attached)
            {
                if (c.type == "core/PositionBasedManipulator")
                {
                    Manipulate(c);
                    continue;
                }
                Component device = Referenced(c, "device"), target = Referenced(c, "target");
                if (device == null || target == null)
                    continue;
                if (c.type == "core/VelocityBasedManipulator" && device.values.TryGetValue("velocity", out byte[] twist) && target.values.TryGetValue("position", out byte[] at))
                    target.values["position"] = Pose(Driven(c, Pose(at), twist));
                else if (c.type == "haptic/HapticManipulator" && device.values.TryGetValue("state", out byte[] state) && target.values.ContainsKey("position"))
                {
                    var r = new MessagePackReader(state);
                    r.ReadArrayHeader();
                    target.values["position"] = r.ReadRaw().ToArray();
                }
                else if (c.type == "core/SkeletonTracker" && c.values.TryGetValue("bone_mapping", out byte[] mapping) && target.fullname != null)
                {
                    var frame = c.values.TryGetValue("base_frame", out byte[] f) ? Pose(f) : (new double[3], new double[] { 0, 0, 0, 1 });
                    var bones = Bones(device);
                    var r = new MessagePackReader(mapping);
                    r.ReadArrayHeader();
                    int n = r.ReadArrayHeader();
                    for (int i = 0; i < n; i++)
                    {
                        r.ReadArrayHeader();
                        int index = r.ReadInt32();
                        string name = Entity(target.fullname + "." + r.ReadString());
                        Component bone = m_components.Values.FirstOrDefault(b => b.type == "core/RigidBody" && b.fullname != null && Entity(b.fullname) == name);
                        if (bone != null && bones.TryGetValue(index, out byte[] pose))
                            bone.values["position"] = Pose(Compose(frame, Pose(pose)));
                    }
                }
            }
            foreach (Component c in attached.Where(c => c.type == "core/GraspManipulator" && c.values.ContainsKey("attach_offset")))
            {
                Component main = Referenced(c, "main_body"), held = Referenced(c, "target");
                if (main != null && held != null && main.values.ContainsKey("position"))
                    held.values["position"] = Pose(Compose(Pose(main.values["position"]), Pose(c.values["attach_offset"])));
            }
        }

        /// <summary>A bone's name as a skeleton's entities are named: the tracker's "Right ForeArm" is the body "right_forearm".</summary>
        private static string Entity(string name) => name.ToLowerInvariant().Replace(' ', '_');

        /// <summary>The component a value or reference of c names by its id (null when none).</summary>
        private Component Referenced(Component c, string name)
        {
            if (!c.values.TryGetValue(name, out byte[] raw) && !c.references.TryGetValue(name, out raw))
                return null;
            var r = new MessagePackReader(raw);
            return r.NextMessagePackType == MessagePackType.Integer && m_components.TryGetValue(r.ReadInt64(), out Component found) ? found : null;
        }

        /// <summary>The components a list reference of c names by their ids ([ids...], or a vector_ref [[ids...]]), those there are.</summary>
        private List<Component> ReferencedList(Component c, string name)
        {
            var found = new List<Component>();
            if (!c.references.TryGetValue(name, out byte[] raw))
                return found;
            var r = new MessagePackReader(raw);
            int n = r.ReadArrayHeader();
            if (n == 1 && r.NextMessagePackType == MessagePackType.Array)
                n = r.ReadArrayHeader();
            for (int i = 0; i < n; i++)
                if (m_components.TryGetValue(r.ReadInt64(), out Component listed))
                    found.Add(listed);
            return found;
        }

        /// <summary>The poses of the bones a tracking device holds, by bone index (a transform skeleton device streams them as a vector).</summary>
        private static Dictionary<int, byte[]> Bones(Component device)
        {
            var bones = new Dictionary<int, byte[]>();
            if (device.values.TryGetValue("bones", out byte[] raw) && new MessagePackReader(raw).NextMessagePackType == MessagePackType.Array)
            {
                var streamed = Displacements(raw);
                for (int i = 0; i < streamed.Count; i++)
                    bones[i] = Pose(streamed[i]);
            }
            else if (raw != null)
            {
                var r = new MessagePackReader(raw);
                int n = r.ReadMapHeader();
                for (int i = 0; i < n; i++)
                    bones[r.ReadInt32()] = r.ReadRaw().ToArray();
            }
            return bones;
        }

        /// <summary>A tracking device's bones value: {bone index: pose}.</summary>
        private static byte[] Bones(Dictionary<int, byte[]> bones)
        {
            return Wire.Item((ref MessagePackWriter w) =>
            {
                w.WriteMapHeader(bones.Count);
                foreach (var b in bones)
                {
                    w.Write(b.Key);
                    w.WriteRaw(b.Value);
                }
            });
        }

        /// <summary>The components the scene holds, by id.</summary>
        public List<Component> Components { get { lock (m_lock) return m_components.OrderBy(c => c.Key).Select(c => c.Value).ToList(); } }

        /// <summary>The publishing loop: one step per publish period while the simulation runs (scheduling enabled).</summary>
        private async Task Schedule()
        {
            while (!m_cancel.IsCancellationRequested)
            {
                double period;
                lock (m_lock)
                    period = m_period_ms;
                try { await Task.Delay(TimeSpan.FromMilliseconds(Math.Max(1, period)), m_cancel.Token); }
                catch (OperationCanceledException) { return; }
                bool run;
                lock (m_lock)
                    run = m_running && !m_paused && !m_locked && m_scheduling && m_registered;
                if (run)
                    Step();
            }
        }

        /// <summary>One step: the components' state is published as [frame_stats, [[id, state]...]], then the Leap devices' frames when there are any.</summary>
        private void Step()
        {
            var watch = Stopwatch.StartNew();
            byte[] message;
            lock (m_lock)
            {
                m_frame++;
                m_physical_time += m_period_ms / 1000;
                byte[] ptime = Wire.Item((ref MessagePackWriter w) => w.Write(m_physical_time));
                byte[] rtime = Wire.Item((ref MessagePackWriter w) => w.Write(m_clock.Elapsed.TotalSeconds));
                foreach (Component c in m_components.Values.Where(c => c.type == "core/PhysicalTimeMonitor"))
                {
                    c.values["ptime"] = ptime;
                    c.values["rtime"] = rtime;
                }
                Leap();
                Follow();
                Couple();
                Welds();
                Control();
                Beams();
                Replay();
                Record();
                Trajectories();
                Contacts();
                var states = new List<(long, byte[])>();
                foreach (Component c in m_components.Values.OrderBy(c => c.id))
                {
                    if (!s_state.TryGetValue(c.type, out string[] names) || !names.All(c.values.ContainsKey))
                        continue;
                    byte[] state = Wire.Item((ref MessagePackWriter w) =>
                    {
                        w.WriteArrayHeader(names.Length);
                        foreach (string n in names)
                            w.WriteRaw(c.values[n]);
                    });
                    states.Add((c.id, state));
                }
                int size = states.Sum(s => s.Item2.Length);
                int operations = m_operations;
                m_operations = 0;
                float publish = (float)watch.Elapsed.TotalMilliseconds;
                float period = (float)m_period_ms;
                message = Wire.Item((ref MessagePackWriter w) =>
                {
                    w.WriteArrayHeader(m_leap.Count > 0 ? 3 : 2);
                    w.WriteArrayHeader(9);
                    w.Write(1);                                   // num_integration_steps
                    w.Write(0);                                   // integration_status
                    w.Write(0f);                                  // subscribe_time
                    w.Write(0f);                                  // integrate_time (no physics)
                    w.Write(publish);                             // publish_time
                    w.Write(Math.Max(0f, period - publish));      // wait_time
                    w.Write(size);                                // frame_size
                    w.Write(period > 0 ? size * 8f / 1000f / period : 0f); // client_mbps
                    w.Write(operations);                          // num_runtime_operations
                    w.WriteArrayHeader(states.Count);
                    foreach (var (id, state) in states)
                    {
                        w.WriteArrayHeader(2);
                        w.Write(id);
                        w.WriteRaw(state);
                    }
                    if (m_leap.Count > 0)
                        LeapFrames(ref w);
                });
            }
            m_publish(StateTopic, message);
        }

        /// <summary>A parameter stream xsm.&lt;module&gt;.&lt;Type&gt;.&lt;id&gt;.subscribe.&lt;name&gt; sets the component's value name.</summary>
        public void Stream(string topic, byte[] payload)
        {
            int at = topic.IndexOf(".subscribe.", StringComparison.Ordinal);
            if (at < 0 || payload == null)
                return;
            lock (m_lock)
            {
                if (!SetStreamed(topic, payload))
                    return;
                m_operations++;
                foreach (var recording in m_input_recording)
                    m_inputs[recording.Key].Add((m_frame - recording.Value, topic, payload));
            }
        }

        private bool SetStreamed(string topic, byte[] payload)
        {
            int at = topic.IndexOf(".subscribe.", StringComparison.Ordinal);
            if (!m_components.TryGetValue(IdBefore(topic, at), out Component c))
                return false;
            c.values[ValueName(topic.Substring(at + ".subscribe.".Length))] = payload;
            if (topic.EndsWith(".base_frame", StringComparison.Ordinal))
                TakeHold(c);
            if (c.type == "human/SkeletonController" && topic.EndsWith(".targets", StringComparison.Ordinal))
                StreamTargets(c, payload);
            return true;
        }

        /// <summary>
        /// Answers a call: scene operations xsm.scene.&lt;OP&gt;, component operations
        /// xsm.&lt;module&gt;.&lt;Type&gt;.&lt;id&gt;.operation.&lt;name&gt;. resultType is the type the caller reads the result
        /// as; the result is null when there is no value to give. Throws with the reason when the call is refused.
        /// </summary>
        public byte[] Call(string key, byte[] args, string resultType)
        {
            var a = new Args(args);
            if (key.StartsWith("xsm.scene.", StringComparison.Ordinal))
            {
                bool registered = m_registered;
                byte[] result = SceneOperation(key.Substring("xsm.scene.".Length), a, resultType);
                if (m_registered != registered) // registered, or unregistered by UNREGISTER_COMPONENTS, CLEAR_SCENE or SEND_SCENE
                    m_publish(RegisteredTopic, Wire.Item((ref MessagePackWriter w) => { w.WriteArrayHeader(1); w.Write(!registered); }));
                return result;
            }
            int at = key.IndexOf(".operation.", StringComparison.Ordinal);
            if (at < 0)
                throw new InvalidOperationException("no operation " + key);
            long id = IdBefore(key, at);
            Component c = Get(id);
            if (c == null)
                throw new InvalidOperationException("no component " + id + " (" + key + ")");
            return ComponentOperation(c, key.Substring(at + ".operation.".Length), a, resultType);
        }

        /// <summary>
        /// setX stores its argument (all of them as an array when there are several) as the value x, getX / isX give
        /// the value x back (none stored: the result type's zero); the operations of Carry give their result; any other
        /// operation is refused, as the server refuses an operation it can't perform.
        /// </summary>
        private byte[] ComponentOperation(Component c, string operation, Args a, string resultType)
        {
            lock (m_lock)
            {
                m_operations++;
                // a manipulator or tracker attaches what its first argument names (a body, a skeleton) until detached;
                // a grasp keeps where the body was on its main body then
                if (operation.StartsWith("attach", StringComparison.Ordinal) && a.Count > 0)
                {
                    c.values["attached"] = Bool(true);
                    c.values["target"] = a.Raw(0);
                    c.values.Remove("held_offset");
                    Component main = Referenced(c, "main_body"), held = Referenced(c, "target");
                    TakeHold(c);
                    if (c.type == "core/GraspManipulator" && main != null && held != null && main.values.ContainsKey("position") && held.values.ContainsKey("position"))
                        c.values["attach_offset"] = Pose(Relative(Pose(main.values["position"]), Pose(held.values["position"])));
                    return Success(resultType);
                }
                if (operation == "detach")
                {
                    c.values["attached"] = Bool(false);
                    c.values.Remove("target");
                    c.values.Remove("held_offset");
                    return Success(resultType);
                }
                byte[] carried = Carry(c, operation, a, resultType);
                if (carried != null)
                    return carried;
                if (operation.StartsWith("set", StringComparison.Ordinal))
                {
                    // a hinge or prismatic joint turns or slides its child body to the position set
                    if (operation == "setPosition" && JointPosition(c) is double from)
                    {
                        MoveJoint(c, new MessagePackReader(a.Raw(0)).ReadDouble() - from);
                        return Success(resultType);
                    }
                    c.values[ValueName(operation.Substring(3))] = a.Count == 1 ? a.Raw(0) : a.All;
                    // a free or weldable joint puts its child body where it is set (a kinematic set, not physics); a weld holds it there
                    if ((c.type == "core/FreeJoint" || c.type == "core/WeldableJoint") && operation == "setPosition" && Referenced(c, "child_body") is Component body)
                    {
                        body.values["position"] = a.Raw(0);
                        c.values.Remove("weld_offset");
                    }
                    return Success(resultType);
                }
                foreach (string prefix in new[] { "get", "is" })
                    if (operation.StartsWith(prefix, StringComparison.Ordinal) && operation.Length > prefix.Length)
                        return c.values.TryGetValue(ValueName(operation.Substring(prefix.Length)), out byte[] v) ? v : Zero(resultType, false);
                throw new InvalidOperationException("operation " + operation + " of " + c.type + " " + c.id + " can't be performed");
            }
        }

        private byte[] SceneOperation(string op, Args a, string resultType)
        {
            lock (m_lock)
            {
                switch (op)
                {
                    case "INIT":
                        SetPropertyLocked("plugins", string.Join(",", a.Strings(0)));
                        return Int(0);
                    case "SEND_SCENE":
                        return Int(Load(a.Bytes(0)));
                    case "CREATE_COMPONENTS":
                        if (!m_sent)
                            return Fail("CREATE_COMPONENTS: no scene sent");
                        m_created = true;
                        return Int(0);
                    case "CONFIGURE_COMPONENTS":
                        if (!m_created)
                            return Fail("CONFIGURE_COMPONENTS: components not created");
                        m_configured = true;
                        return Int(0);
                    case "REGISTER_COMPONENTS":
                        if (!m_configured)
                            return Fail("REGISTER_COMPONENTS: components not configured");
                        m_registered = true;
                        return Int(0);
                    case "UNREGISTER_COMPONENTS":
                        m_registered = false;
                        return Int(0);
                    case "START_SIMULATION":
                        if (!m_registered)
                            return Fail("START_SIMULATION: components not registered");
                        m_running = true;
                        m_paused = false;
                        m_clock.Start();
                        Console.WriteLine("simulation started (" + m_components.Count + " components)");
                        return Int(0);
                    case "STOP_SIMULATION":
                        StopSimulation();
                        return Int(0);
                    case "PAUSE_SIMULATION":
                    case "RESUME_SIMULATION":
                        // pausing a simulation not started yet starts it paused (the client's start in paused mode)
                        if (!m_registered)
                            return Fail(op + ": components not registered");
                        m_running = true;
                        m_paused = op == "PAUSE_SIMULATION";
                        m_clock.Start();
                        return Int(0);
                    case "STEP":
                        if (!m_registered)
                            return Fail("STEP: components not registered");
                        break; // stepped below, out of the lock
                    case "ENABLE_SCHEDULING":
                        m_scheduling = a.Bool(0);
                        return Int(0);
                    case "LOCK_PHYSIC":
                        m_locked = true;
                        return Int(0);
                    case "UNLOCK_PHYSIC":
                        m_locked = false;
                        return Int(0);
                    case "CLEAR_SCENE":
                        m_components.Clear();
                        m_sent = m_created = m_configured = m_registered = m_running = m_paused = false;
                        m_frame = 0;
                        m_physical_time = 0;
                        m_clock.Reset();
                        return Int(0);
                    case "DUMP":
                        Console.WriteLine(Dump());
                        return Int(0);
                    case "GET_LAST_ERRORS":
                        string[] errors = m_errors.ToArray();
                        if (a.Bool(0))
                            m_errors.Clear();
                        return Wire.Item((ref MessagePackWriter w) =>
                        {
                            w.WriteArrayHeader(1);
                            w.WriteArrayHeader(errors.Length);
                            foreach (string e in errors)
                                w.Write(e);
                        });
                    case "CREATE_TRIMESH":
                        m_trimeshes.Add((a.String(0), a.Int(1), a.Int(2), a.Int(3), new List<byte[]>()));
                        return Int(m_trimeshes.Count - 1);
                    case "UPDATE_TRIMESH":
                        int mesh = a.Int(0);
                        if (mesh < 0 || mesh >= m_trimeshes.Count)
                            return Fail("UPDATE_TRIMESH: no trimesh " + mesh);
                        m_trimeshes[mesh].batches.Add(a.Raw(3));
                        return Int(0);
                    case "CLEAR_TRIMESHES":
                        m_trimeshes.Clear();
                        return Int(0);
                    case "SET_PUBLISH_PERIOD_MS":
                        double period = a.Double(0);
                        if (period <= 0)
                            return Fail("SET_PUBLISH_PERIOD_MS: period must be positive");
                        m_period_ms = period;
                        return Int(0);
                    case "SET_PUBLISH_COMPRESSION_LEVEL":
                        SetPropertyLocked("compression_level", a.Int(0).ToString());
                        return Int(0);
                    case "HAS_PROPERTY":
                        return Bool(m_properties.ContainsKey(a.String(0)));
                    case "GET_PROPERTY":
                        return Text(m_properties.TryGetValue(a.String(0), out string value) ? value : "");
                    case "GET_PERSISTENCE_MODE":
                        return Int(m_persistence_mode);
                    case "SET_PERSISTENCE_MODE":
                        m_persistence_mode = a.Int(0);
                        return Bool(true);
                    case "CLEAR_PERSISTENCES":
                        return Bool(Delete(m_persistence, f => true));
                    case "CLEAR_SCENE_PERSISTENCES":
                        string scene = a.String(0);
                        bool allButThis = a.Bool(1);
                        return Bool(allButThis
                            ? Directory.Exists(m_persistence ?? "") && Directory.GetDirectories(m_persistence).Where(d => Path.GetFileName(d) != scene).All(d => Delete(d, f => true))
                            : Delete(Folder(scene), f => true));
                    case "CLEAR_BODIES_PERSISTENCES":
                        string folder = Folder(a.String(0));
                        string[] bodies = a.Strings(1);
                        return Wire.Item((ref MessagePackWriter w) =>
                        {
                            w.WriteArrayHeader(1);
                            w.WriteArrayHeader(bodies.Length);
                            foreach (string b in bodies)
                                w.Write(Delete(folder, f => Path.GetFileNameWithoutExtension(f) == b || Path.GetFileName(f) == b, true));
                        });
                    case "BROWSE_PERSISTENCES":
                        string[] files = m_persistence != null && Directory.Exists(m_persistence)
                            ? Directory.GetFiles(m_persistence, "*", SearchOption.AllDirectories) : new string[0];
                        return Wire.Item((ref MessagePackWriter w) =>
                        {
                            w.WriteArrayHeader(1);
                            w.WriteArrayHeader(files.Length);
                            foreach (string f in files)
                            {
                                w.WriteArrayHeader(2);
                                w.Write(Path.GetRelativePath(m_persistence, f).Replace('/', '\\')); // the server answers in its own form
                                w.Write((double)new FileInfo(f).Length);
                            }
                        });
                    default:
                        throw new InvalidOperationException("no scene operation " + op);
                }
            }
            Step();
            return Int(0);
        }

        /// <summary>
        /// SEND_SCENE: the scene, an array of {type, id, data}, replaces the components. data is the component's
        /// five-entry map: component_data, parent (the same map for the base type, or empty), references (name → id),
        /// sub_components and parameters (name → value), whose values start the component's values.
        /// </summary>
        private int Load(byte[] scene)
        {
            var loaded = new Dictionary<long, Component>();
            try
            {
                var r = new MessagePackReader(scene);
                int n = r.ReadArrayHeader();
                for (int i = 0; i < n; i++)
                {
                    var c = new Component();
                    int entries = r.ReadMapHeader();
                    for (int e = 0; e < entries; e++)
                    {
                        switch (r.ReadString())
                        {
                            case "type": c.type = r.ReadString(); break;
                            case "id": c.id = r.ReadInt64(); break;
                            case "data": ReadData(ref r, c); break;
                            default: r.Skip(); break;
                        }
                    }
                    if (s_state.TryGetValue(c.type ?? "", out string[] names) && c.type.StartsWith("haptic/", StringComparison.Ordinal))
                        foreach (string name in names)
                            if (!c.values.ContainsKey(name))
                                c.values[name] = s_rest[name];
                    loaded[c.id] = c;
                }
            }
            catch (Exception e)
            {
                m_errors.Add("SEND_SCENE: unreadable scene: " + e.Message);
                return -1;
            }
            m_components.Clear();
            m_nodes.Clear();
            foreach (var c in loaded)
                m_components.Add(c.Key, c.Value);
            // a hinge or prismatic joint starts at its initial position: its child body is where the client put it at
            // the reference position
            foreach (Component j in m_components.Values.Where(j => JointPosition(j) is double).OrderBy(j => j.id).ToList())
            {
                string name = j.type == "core/HingeJoint" ? "angle" : "position";
                double initial = JointPosition(j).Value, reference = Number(j, "reference_" + name);
                j.values["position"] = Wire.Item((ref MessagePackWriter w) => w.Write(reference));
                MoveJoint(j, initial - reference);
            }
            Beams(); // the beams start at their configuration, each attach point's node bound to its body where it is
            m_sent = true;
            m_created = m_configured = m_registered = m_running = m_paused = false;
            m_frame = 0;
            m_physical_time = 0;
            m_clock.Reset();
            Console.WriteLine("scene received: " + string.Join(", ", m_components.Values.Select(c => c.type + " " + c.id)));
            return 0;
        }

        private static void ReadData(ref MessagePackReader r, Component c)
        {
            int entries = r.ReadMapHeader();
            for (int e = 0; e < entries; e++)
            {
                switch (r.ReadString())
                {
                    case "component_data":
                        r.ReadArrayHeader();
                        r.Skip();
                        string fullname = r.ReadString();
                        c.fullname ??= fullname; // the component's own, not its base type's
                        break;
                    case "parent":
                        ReadData(ref r, c);
                        break;
                    case "references":
                        int refs = r.ReadMapHeader();
                        for (int i = 0; i < refs; i++)
                        {
                            string name = r.ReadString();
                            c.references[name] = r.ReadRaw().ToArray();
                        }
                        break;
                    case "parameters":
                        int parameters = r.ReadMapHeader();
                        for (int i = 0; i < parameters; i++)
                        {
                            string name = r.ReadString();
                            c.values[name] = r.ReadRaw().ToArray();
                        }
                        break;
                    default:
                        r.Skip();
                        break;
                }
            }
        }

        private string Dump()
        {
            var s = new StringBuilder("scene: frame " + m_frame + (m_running ? m_paused ? ", paused" : ", running" : ", stopped") + "\n");
            foreach (Component c in m_components.Values.OrderBy(c => c.id))
                s.Append("  ").Append(c.id).Append(' ').Append(c.type).Append(": ")
                 .Append(string.Join(", ", c.values.Select(v => v.Key + "=" + MessagePackSerializer.ConvertToJson(v.Value)))).Append('\n');
            return s.ToString();
        }

        private string Folder(string subfolder)
        {
            return m_persistence == null ? null : Path.Combine(m_persistence, subfolder ?? "");
        }

        /// <summary>Deletes the files of folder (and below) that match; whether any was (or, unless any, none failed).</summary>
        private static bool Delete(string folder, Func<string, bool> match, bool any = false)
        {
            if (folder == null || !Directory.Exists(folder))
                return !any;
            bool deleted = false;
            foreach (string f in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Where(match))
            {
                try { File.Delete(f); deleted = true; }
                catch (IOException) { if (!any) return false; }
            }
            return any ? deleted : true;
        }

        private void SetPropertyLocked(string name, string value)
        {
            m_properties[name] = value;
        }

        private byte[] Fail(string error)
        {
            m_errors.Add(error);
            return Int(-1);
        }

        /// <summary>The component id before position at in a key xsm.&lt;module&gt;.&lt;Type&gt;.&lt;id&gt;.…</summary>
        private static long IdBefore(string key, int at)
        {
            int start = key.LastIndexOf('.', at - 1) + 1;
            return long.TryParse(key.Substring(start, at - start), out long id) ? id : -1;
        }

        /// <summary>The value an operation or stream names, in snake case: Position → position, ChildBodyPosition → child_body_position.</summary>
        private static string ValueName(string name)
        {
            var s = new StringBuilder();
            foreach (char ch in name.TrimStart('_'))
            {
                if (char.IsUpper(ch) && s.Length > 0 && s[s.Length - 1] != '_')
                    s.Append('_');
                s.Append(char.ToLowerInvariant(ch));
            }
            return s.ToString();
        }

        /// <summary>A done operation's answer in the type the caller reads: 0 (an int; -1 is failure), true, else nothing.</summary>
        private static byte[] Success(string type)
        {
            return Zero(type, true);
        }

        private static byte[] Zero(string type, bool success)
        {
            switch (type)
            {
                case "System.Int32": case "System.Int64": case "System.UInt32": return Int(0);
                case "System.Boolean": return Bool(success);
                case "System.Double": return Wire.Item((ref MessagePackWriter w) => w.Write(0.0));
                case "System.Single": return Wire.Item((ref MessagePackWriter w) => w.Write(0f));
                case "System.String": return Text("");
                default: return null;
            }
        }

        /// <summary>A displacement: [[x, y, z], [qx, qy, qz, qw]], in doubles.</summary>
        private static byte[] Pose(double[] position, double[] rotation)
        {
            return Wire.Item((ref MessagePackWriter w) =>
            {
                w.WriteArrayHeader(2);
                w.WriteArrayHeader(3);
                foreach (double v in position) w.Write(v);
                w.WriteArrayHeader(4);
                foreach (double v in rotation) w.Write(v);
            });
        }

        private static byte[] Pose((double[] p, double[] q) pose) { return Pose(pose.p, pose.q); }

        private static (double[] p, double[] q) Pose(byte[] raw)
        {
            var r = new MessagePackReader(raw);
            r.ReadArrayHeader();
            var p = new double[r.ReadArrayHeader()];
            for (int i = 0; i < p.Length; i++) p[i] = r.ReadDouble();
            var q = new double[r.ReadArrayHeader()];
            for (int i = 0; i < q.Length; i++) q[i] = r.ReadDouble();
            return (p, q);
        }

        /// <summary>b given in the frame a, in a's frame: (a.p + a.q b.p, a.q b.q).</summary>
        private static (double[] p, double[] q) Compose((double[] p, double[] q) a, (double[] p, double[] q) b)
        {
            double[] rb = Rotate(a.q, b.p);
            return (new[] { a.p[0] + rb[0], a.p[1] + rb[1], a.p[2] + rb[2] }, Multiply(a.q, b.q));
        }

        /// <summary>b seen from the frame a: (a.q⁻¹ (b.p - a.p), a.q⁻¹ b.q).</summary>
        private static (double[] p, double[] q) Relative((double[] p, double[] q) a, (double[] p, double[] q) b)
        {
            double[] inverse = { -a.q[0], -a.q[1], -a.q[2], a.q[3] };
            return (Rotate(inverse, new[] { b.p[0] - a.p[0], b.p[1] - a.p[1], b.p[2] - a.p[2] }), Multiply(inverse, b.q));
        }

        /// <summary>A pose carried by the frame carrier: where it was on the carrier when first carried (keeper's value offset keeps it).</summary>
        private static (double[] p, double[] q) KeptOn(Component keeper, string offset, (double[] p, double[] q) carrier, (double[] p, double[] q) pose)
        {
            if (!keeper.values.TryGetValue(offset, out byte[] on))
                keeper.values[offset] = on = Pose(Relative(carrier, pose));
            return Compose(carrier, Pose(on));
        }

        private static double[] Multiply(double[] a, double[] b)
        {
            return new[]
            {
                a[3] * b[0] + a[0] * b[3] + a[1] * b[2] - a[2] * b[1],
                a[3] * b[1] - a[0] * b[2] + a[1] * b[3] + a[2] * b[0],
                a[3] * b[2] + a[0] * b[1] - a[1] * b[0] + a[2] * b[3],
                a[3] * b[3] - a[0] * b[0] - a[1] * b[1] - a[2] * b[2],
            };
        }

        private static double[] Rotate(double[] q, double[] v)
        {
            double[] r = Multiply(Multiply(q, new[] { v[0], v[1], v[2], 0 }), new[] { -q[0], -q[1], -q[2], q[3] });
            return new[] { r[0], r[1], r[2] };
        }

        /// <summary>A device's state: its pose and no velocity ([angular, linear], floats).</summary>
        private static byte[] Still(byte[] pose)
        {
            return Wire.Item((ref MessagePackWriter w) =>
            {
                w.WriteArrayHeader(2);
                w.WriteRaw(pose);
                w.WriteArrayHeader(2);
                Floats(ref w, 0, 0, 0);
                Floats(ref w, 0, 0, 0);
            });
        }

        private static void Floats(ref MessagePackWriter w, params float[] values)
        {
            w.WriteArrayHeader(values.Length);
            foreach (float v in values) w.Write(v);
        }

        /// <summary>A vector of ints or doubles: [[values...]].</summary>
        private static byte[] Ints(params int[] values)
        {
            return Wire.Item((ref MessagePackWriter w) =>
            {
                w.WriteArrayHeader(1);
                w.WriteArrayHeader(values.Length);
                foreach (int v in values) w.Write(v);
            });
        }

        private static byte[] Doubles() { return Wire.Item((ref MessagePackWriter w) => { w.WriteArrayHeader(1); w.WriteArrayHeader(0); }); }

        private static byte[] Int(int v) { return Wire.Item((ref MessagePackWriter w) => w.Write(v)); }
        private static byte[] Bool(bool v) { return Wire.Item((ref MessagePackWriter w) => w.Write(v)); }
        private static byte[] Text(string v) { return Wire.Item((ref MessagePackWriter w) => w.Write(v)); }

        /// <summary>The arguments of a call (a msgpack array), item by item.</summary>
        private class Args
        {
            private readonly List<byte[]> m_items = new List<byte[]>();

            public Args(byte[] args)
            {
                All = args;
                if (args == null)
                    return;
                var r = new MessagePackReader(args);
                int n = r.ReadArrayHeader();
                for (int i = 0; i < n; i++)
                    m_items.Add(r.ReadRaw().ToArray());
            }

            public byte[] All { get; private set; }
            public int Count { get { return m_items.Count; } }

            public byte[] Raw(int i)
            {
                if (i >= m_items.Count)
                    throw new InvalidOperationException("argument " + (i + 1) + " missing");
                return m_items[i];
            }

            private MessagePackReader Reader(int i) { return new MessagePackReader(Raw(i)); }
            public int Int(int i) { return Reader(i).ReadInt32(); }
            public bool Bool(int i) { return Reader(i).ReadBoolean(); }
            public double Double(int i) { return Reader(i).ReadDouble(); }
            public string String(int i) { return Reader(i).ReadString() ?? ""; }

            public byte[] Bytes(int i)
            {
                var r = Reader(i);
                var b = r.ReadBytes();
                return b.HasValue ? b.Value.ToArray() : new byte[0];
            }

            /// <summary>A vector_string: [[strings...]].</summary>
            public string[] Strings(int i)
            {
                var r = Reader(i);
                r.ReadArrayHeader();
                int n = r.ReadArrayHeader();
                var strings = new string[n];
                for (int k = 0; k < n; k++)
                    strings[k] = r.ReadString() ?? "";
                return strings;
            }
        }
    }
}
