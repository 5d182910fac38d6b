// Stands in for the physics server's component operations that give a result (state save, URDF export, dynamic parameters, swept volume, a grasp's coupled bodies) and for its contact detection (bounds overlap, no physics).
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using MessagePack;
using xsm2;

namespace PhysicsServer
{
    public partial class Scene
    {
        /// <summary>The poses each swept volume recorded of its target, and the swept volumes recording now.</summary>
        private readonly Dictionary<long, List<(double[] p, double[] q)>> m_recorded = new Dictionary<long, List<(double[] p, double[] q)>>();
        private readonly HashSet<long> m_recording = new HashSet<long>();

        /// <summary>
        /// The operations carried out beyond setX/getX/isX and attach/detach: null when op is none of them. Values
        /// switched by an operation (enableX(b), enable/disable, weld/unweld) are kept as setX keeps them.
        /// </summary>
        private byte[] Carry(Component c, string op, Args a, string resultType)
        {
            if (c.type == "robots/TrajectoryRecorder")
                return Trajectory(c, op, a);
            if (c.type == "human/SkeletonController" && SkeletonControl(c, op, a) is byte[] controlled)
                return controlled;
            switch (op)
            {
                case "save_state":
                    return Wire.Item((ref MessagePackWriter w) => w.Write(SaveState()));
                case "exportUrdf":
                    File.WriteAllText(a.String(0), Urdf(c));
                    Console.WriteLine("URDF of " + c.fullname + " written to " + a.String(0));
                    return Bool(true);
                case "getCenterOfGravity" when c.type == "core/RigidBody" && Dynamics(c) is var d && d.HasValue:
                    return Vector(d.Value.cog);
                case "getInertia" when c.type == "core/RigidBody" && Dynamics(c) is var d && d.HasValue:
                    return Wire.Item((ref MessagePackWriter w) =>
                    {
                        w.WriteArrayHeader(3); w.Write(3); w.Write(3);
                        w.WriteArrayHeader(9);
                        foreach (double v in d.Value.inertia) w.Write(v);
                    });
                case "start_recording":
                    if (!a.Bool(0) || !m_recorded.ContainsKey(c.id))
                        m_recorded[c.id] = new List<(double[] p, double[] q)>();
                    m_recording.Add(c.id);
                    return Bool(Referenced(c, "body") != null);
                case "stop_recording":
                    m_recording.Remove(c.id);
                    return Bool(true);
                case "set_target":
                    c.references["body"] = a.Raw(0);
                    return Bool(true);
                case "computeFromTrajectory":
                    return Bool(m_recorded.TryGetValue(c.id, out var poses) && poses.Count > 0);
                case "getSweptVolumeMesh":
                    return SweptVolume(c);
                case "setPositions" when c.type == "core/Beam":
                case "getCurrentConfiguration" when c.type == "core/Beam":
                    return BeamOperation(c, op, a);
                case "getCoupledGraspBodies" when c.type == "core/GraspManipulator":
                    // the grasp bodies coupled to the body held: the main body, which carries it (Follow)
                    Component coupled = Flag(c, "attached") && c.values.ContainsKey("attach_offset") ? Referenced(c, "main_body") : null;
                    return Wire.Item((ref MessagePackWriter w) => { w.WriteArrayHeader(1); w.WriteArrayHeader(coupled == null ? 0 : 1); if (coupled != null) w.Write(coupled.id); });
                case "setAllMaxTorques" when c.type == "control/RobotMonitor":
                    return AllMaxTorques(c, a, resultType);
                case "echo":
                case "updateCollisions": // the groups' changes are in place at once
                    return Success(resultType);
                case "addBody": case "removeBody":
                    // a collision group gains or loses a body: the body's collision_groups ([[groups...]])
                    if (!m_components.TryGetValue(new MessagePackReader(a.Raw(1)).ReadInt64(), out Component member))
                        return Bool(false);
                    var groups = member.values.TryGetValue("collision_groups", out byte[] g) ? Ints(g) : new List<int>();
                    groups.Remove(a.Int(0));
                    if (op == "addBody")
                        groups.Add(a.Int(0));
                    member.values["collision_groups"] = Ints(groups.ToArray());
                    return Bool(true);
                case "startRecording": case "stopRecording": case "stopReplay": case "replay": case "replayPosition":
                case "saveReplayData": case "loadReplayData": case "pushReplayData": case "getRecordData":
                    return Recorder(c, op, a);
                case "weld": case "unweld": case "reweld": case "setParent" when c.type == "core/WeldableJoint":
                    // a weld holds the body where it is on its parent body (reweld: the body given, setParent: that one, welded or not)
                    if (op != "setParent")
                        c.values["welded"] = Bool(op != "unweld");
                    if (op == "reweld" || op == "setParent")
                        c.values["parent_body"] = a.Raw(0);
                    c.values.Remove("weld_offset");
                    return Success(resultType);
                case "enable": case "disable":
                    c.values["enabled"] = op == "enable" && a.Count == 1 ? a.Raw(0) : Bool(op == "enable"); // enable(b) or enable()
                    return Success(resultType);
            }
            if (op.StartsWith("enable", StringComparison.Ordinal) && a.Count == 1)
            {
                c.values[ValueName(op.Substring(6)) + "_enabled"] = a.Raw(0);
                return Success(resultType);
            }
            return null;
        }

        private static List<int> Ints(byte[] raw)
        {
            var r = new MessagePackReader(raw);
            r.ReadArrayHeader();
            int n = r.ReadArrayHeader();
            var list = new List<int>();
            for (int i = 0; i < n; i++) list.Add(r.ReadInt32());
            return list;
        }

        /// <summary>The parameter streams each input recorder recorded: (step since the start, topic, value).</summary>
        private readonly Dictionary<long, List<(long step, string topic, byte[] payload)>> m_inputs = new Dictionary<long, List<(long, string, byte[])>>();
        /// <summary>The input recorders recording (by the step they started at) and replaying (by the step they replay next).</summary>
        private readonly Dictionary<long, long> m_input_recording = new Dictionary<long, long>(), m_input_replaying = new Dictionary<long, long>();

        /// <summary>
        /// An input recorder records the parameter streams the clients send and the devices' inputs while recording. A
        /// local one's replay sets them again step by step (its state: the replay's completion); saveReplayData /
        /// loadReplayData write and read them (msgpack [[step, topic, value]...]). A remote one's data are its client's:
        /// getRecordData hands over what it recorded since the last call, and pushReplayData sets such data again.
        /// </summary>
        private byte[] Recorder(Component c, string op, Args a)
        {
            bool local = c.type == "core/LocalInputRecorder";
            switch (op)
            {
                case "startRecording":
                    m_input_replaying.Remove(c.id);
                    m_input_recording[c.id] = m_frame;
                    m_inputs[c.id] = new List<(long, string, byte[])>();
                    break;
                case "stopRecording": case "stopReplay":
                    m_input_recording.Remove(c.id);
                    m_input_replaying.Remove(c.id);
                    break;
                case "replay": case "replayPosition":
                    m_input_recording.Remove(c.id);
                    m_input_replaying[c.id] = 0;
                    c.values["replay_completion"] = Wire.Item((ref MessagePackWriter w) => w.Write(0f));
                    break;
                case "getRecordData" when !local: // the inputs recorded since the last call, handed to the client
                    var taken = m_inputs.TryGetValue(c.id, out var t) ? t : new List<(long step, string topic, byte[] payload)>();
                    m_inputs[c.id] = new List<(long, string, byte[])>();
                    return Wire.Item((ref MessagePackWriter w) => w.Write(taken.Count == 0 ? new byte[0] : Log(taken)));
                case "pushReplayData" when !local: // a client's recorded inputs, set again now
                    foreach (var e in Entries(a.Bytes(0)))
                        SetStreamed(e.topic, e.payload);
                    break;
                case "saveReplayData" when local:
                    var log = m_inputs.TryGetValue(c.id, out var l) ? l : new List<(long step, string topic, byte[] payload)>();
                    try { File.WriteAllBytes(a.String(0), Log(log)); }
                    catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { return FileFailed(c, op, e); }
                    Console.WriteLine("replay data of " + c.fullname + " written to " + a.String(0) + ": " + log.Count + " inputs");
                    break;
                case "loadReplayData" when local:
                    try { m_inputs[c.id] = Entries(File.ReadAllBytes(a.String(0))); }
                    catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { return FileFailed(c, op, e); }
                    break;
                default:
                    return null;
            }
            return Bool(true);
        }

        /// <summary>A file the recorder can't write or read: the operation's failure (false, as its client reads it), in the errors and the log.</summary>
        private byte[] FileFailed(Component c, string op, Exception e)
        {
            m_errors.Add(op + " of " + c.fullname + ": " + e.Message);
            Console.WriteLine(op + " of " + c.fullname + " failed: " + e.Message);
            return Bool(false);
        }

        /// <summary>
        /// A device's values its hardware gives (HoldDevice, SetButtons) are inputs: each recording recorder keeps them as
        /// the device's parameter streams, set again on replay.
        /// </summary>
        private void RecordInput(Component device, params string[] names)
        {
            foreach (var recording in m_input_recording)
                foreach (string name in names.Where(device.values.ContainsKey))
                    m_inputs[recording.Key].Add((m_frame - recording.Value, "xsm." + device.type.Replace('/', '.') + "." + device.id + ".subscribe." + name, device.values[name]));
        }

        /// <summary>Recorded inputs as msgpack: [[step, topic, value]...].</summary>
        private static byte[] Log(List<(long step, string topic, byte[] payload)> log)
        {
            return Wire.Item((ref MessagePackWriter w) =>
            {
                w.WriteArrayHeader(log.Count);
                foreach (var e in log) { w.WriteArrayHeader(3); w.Write(e.step); w.Write(e.topic); w.WriteRaw(e.payload); }
            });
        }

        private static List<(long step, string topic, byte[] payload)> Entries(byte[] raw)
        {
            var r = new MessagePackReader(raw);
            var entries = new List<(long, string, byte[])>();
            for (int i = 0, n = raw.Length == 0 ? 0 : r.ReadArrayHeader(); i < n; i++)
            {
                r.ReadArrayHeader();
                entries.Add((r.ReadInt64(), r.ReadString(), r.ReadRaw().ToArray()));
            }
            return entries;
        }

        /// <summary>In a step: each replaying local recorder sets the values recorded at that step and tells its completion.</summary>
        private void Replay()
        {
            foreach (long id in m_input_replaying.Keys.ToList())
            {
                var log = m_inputs.TryGetValue(id, out var l) ? l : new List<(long step, string topic, byte[] payload)>();
                long step = m_input_replaying[id], last = log.Count == 0 ? 0 : log.Max(e => e.step);
                foreach (var e in log.Where(e => e.step == step))
                    SetStreamed(e.topic, e.payload);
                float completion = last == 0 ? 1 : Math.Min(1f, (float)step / last);
                m_components[id].values["replay_completion"] = Wire.Item((ref MessagePackWriter w) => w.Write(completion));
                if (step >= last)
                    m_input_replaying.Remove(id);
                else
                    m_input_replaying[id] = step + 1;
            }
        }

        /// <summary>
        /// save_state: for each body its pose and velocity ([pose, [angular, linear]]; nothing moves by dynamics, so
        /// it is still) and for each unit joint its unit_joint_state [position, velocity, welded], as entries
        /// {Int64 id, Int32 length, state}.
        /// </summary>
        private byte[] SaveState()
        {
            var output = new MemoryStream();
            using (var writer = new BinaryWriter(output))
            {
                foreach (Component c in m_components.Values.OrderBy(c => c.id))
                {
                    byte[] state = null;
                    if (c.type == "core/RigidBody" && c.values.TryGetValue("position", out byte[] pose))
                        state = Still(pose);
                    else if (JointPosition(c) is double q)
                        state = Wire.Item((ref MessagePackWriter w) =>
                        {
                            w.WriteArrayHeader(3);
                            w.Write(q);
                            w.Write(0.0);
                            w.Write(Welded(c));
                        });
                    if (state == null)
                        continue;
                    writer.Write(c.id);
                    writer.Write(state.Length);
                    writer.Write(state);
                    Console.WriteLine("state saved: " + c.type + " " + c.fullname + " " + MessagePackSerializer.ConvertToJson(state));
                }
            }
            return output.ToArray();
        }

        /// <summary>
        /// A position-based manipulator holding a body: its holder is its base frame (with the device offset set); the
        /// body keeps where it was on the holder when the manipulator took it (TakeHold), within the freedom of its
        /// joint (Place).
        /// </summary>
        private void Manipulate(Component c)
        {
            Component body = Referenced(c, "target");
            if (body == null || !c.values.ContainsKey("base_frame") || !body.values.ContainsKey("position"))
                return;
            if (!c.values.TryGetValue("held_offset", out byte[] held))
                return;
            Place(body, Compose(Holder(c), Pose(held)));
        }

        /// <summary>Whether a weldable joint is welded: as weld/unweld left it, else as it starts.</summary>
        private static bool Welded(Component joint)
        {
            return Flag(joint, "welded", "weld_at_start");
        }

        /// <summary>
        /// In a step, after the manipulators: each welded weldable joint carries its body with its parent body, where the
        /// body was on it when welded (its parent's own weld first).
        /// </summary>
        private void Welds()
        {
            var done = new HashSet<Component>();
            void Hold(Component joint)
            {
                if (!done.Add(joint) || !Welded(joint) || !(Referenced(joint, "child_body") is Component body) || !body.values.ContainsKey("position")
                    || !(Referenced(joint, "parent_body") is Component parent) || !parent.values.ContainsKey("position"))
                    return;
                if (JointOf(parent) is Component welded && welded.type == "core/WeldableJoint")
                    Hold(welded);
                body.values["position"] = Pose(KeptOn(joint, "weld_offset", Pose(parent.values["position"]), Pose(body.values["position"])));
            }
            foreach (Component joint in m_components.Values.Where(j => j.type == "core/WeldableJoint").ToList())
                Hold(joint);
        }

        /// <summary>
        /// Puts a body where it is wanted within the freedom of its joint: a free (or unwelded weldable, or no) joint lets it go there, a hinge
        /// turns it about its axis, a prismatic joint slides it along its axis (both within their limits), any other
        /// joint holds it.
        /// </summary>
        private void Place(Component body, (double[] p, double[] q) wanted)
        {
            var pose = Pose(body.values["position"]);
            Component joint = JointOf(body);
            if (joint == null || joint.type == "core/FreeJoint" || joint.type == "core/WeldableJoint" && !Welded(joint))
                body.values["position"] = Pose(wanted);
            else if (JointPosition(joint) is double && Axis(joint) is var (center, axis))
            {
                double step;
                if (joint.type == "core/HingeJoint")
                {
                    // the turn about the axis from where the body is to where it is wanted (the twist of their rotation)
                    double[] turn = Multiply(wanted.q, Inverse(pose.q));
                    step = 2 * Math.Atan2(turn[0] * axis[0] + turn[1] * axis[1] + turn[2] * axis[2], turn[3]);
                    step = Math.IEEERemainder(step, 2 * Math.PI);
                }
                else
                    step = Enumerable.Range(0, 3).Sum(i => (wanted.p[i] - pose.p[i]) * axis[i]);
                MoveJoint(joint, step);
            }
        }

        /// <summary>
        /// A velocity-based manipulator moves the body it holds by its device's velocity [angular, linear] over a step,
        /// the velocity seen from its observation frame when it uses one.
        /// </summary>
        private (double[] p, double[] q) Driven(Component c, (double[] p, double[] q) pose, byte[] twist)
        {
            var r = new MessagePackReader(twist);
            r.ReadArrayHeader();
            var w = new double[r.ReadArrayHeader()];
            for (int i = 0; i < w.Length; i++) w[i] = r.ReadDouble();
            var v = new double[r.ReadArrayHeader()];
            for (int i = 0; i < v.Length; i++) v[i] = r.ReadDouble();
            if (Flag(c, "use_observation_frame") && c.values.TryGetValue("observation_frame", out byte[] frame))
                (w, v) = (Rotate(Pose(frame).q, w), Rotate(Pose(frame).q, v));
            double dt = m_period_ms / 1000, norm = Math.Sqrt(w.Sum(x => x * x)), s = norm < 1e-12 ? 0 : Math.Sin(norm * dt / 2) / norm;
            double[] turn = { w[0] * s, w[1] * s, w[2] * s, Math.Cos(norm * dt / 2) };
            return (Enumerable.Range(0, 3).Select(i => pose.p[i] + v[i] * dt).ToArray(), Multiply(turn, pose.q));
        }

        private (double[] p, double[] q) Holder(Component c)
        {
            var holder = Pose(c.values["base_frame"]);
            return c.values.TryGetValue("device_offset", out byte[] offset) ? Compose(holder, Pose(offset)) : holder;
        }

        /// <summary>
        /// A position-based manipulator takes its hold on the body where its base frame is at the attach (or where the
        /// first one sent puts it).
        /// </summary>
        private void TakeHold(Component c)
        {
            if (c.type == "core/PositionBasedManipulator" && Flag(c, "attached") && !c.values.ContainsKey("held_offset") && c.values.ContainsKey("base_frame")
                && Referenced(c, "target") is Component body && body.values.TryGetValue("position", out byte[] at))
                c.values["held_offset"] = Pose(Relative(Holder(c), Pose(at)));
        }

        /// <summary>A hinge's or prismatic joint's center and unit axis in the world (they are given in its parent body's frame).</summary>
        private (double[] center, double[] axis)? Axis(Component joint)
        {
            double[] center = Vector(joint, "center"), axis = Vector(joint, "axis");
            double norm = Math.Sqrt(axis.Sum(x => x * x));
            if (norm < 1e-12)
                return null;
            axis = axis.Select(x => x / norm).ToArray();
            if (Referenced(joint, "parent_body") is Component parent && parent.values.TryGetValue("position", out byte[] raw))
            {
                var p = Pose(raw);
                return (Compose(p, (center, p.q)).p, Rotate(p.q, axis));
            }
            return (center, axis);
        }

        /// <summary>
        /// Moves a hinge or prismatic joint by step (an angle, a length) within its limits: its child body turns about
        /// the axis through its center, or slides along it; the joint keeps its new position.
        /// </summary>
        private void MoveJoint(Component joint, double step)
        {
            double from = JointPosition(joint) ?? 0, to = from + step;
            var (lower, upper) = Limits(joint, double.NegativeInfinity, double.PositiveInfinity);
            to = Math.Min(upper, Math.Max(lower, to));
            joint.values["position"] = Wire.Item((ref MessagePackWriter w) => w.Write(to));
            Component body = Referenced(joint, "child_body");
            if (body == null || !body.values.TryGetValue("position", out byte[] at) || !(Axis(joint) is var (center, axis)))
                return;
            var pose = Pose(at);
            double move = to - from;
            if (joint.type == "core/HingeJoint")
            {
                double s = Math.Sin(move / 2);
                double[] turn = { axis[0] * s, axis[1] * s, axis[2] * s, Math.Cos(move / 2) };
                double[] arm = Rotate(turn, Enumerable.Range(0, 3).Select(i => pose.p[i] - center[i]).ToArray());
                body.values["position"] = Pose(Enumerable.Range(0, 3).Select(i => center[i] + arm[i]).ToArray(), Multiply(turn, pose.q));
            }
            else
                body.values["position"] = Pose(Enumerable.Range(0, 3).Select(i => pose.p[i] + move * axis[i]).ToArray(), pose.q);
        }

        /// <summary>The position of a hinge (angle) or prismatic joint: as set last, else its initial one; null for other types.</summary>
        private static double? JointPosition(Component c)
        {
            string initial = c.type == "core/HingeJoint" ? "initial_angle" : c.type == "core/PrismaticJoint" ? "initial_position" : null;
            if (initial == null)
                return null;
            byte[] raw = c.values.TryGetValue("position", out byte[] set) ? set : c.values.TryGetValue(initial, out byte[] i) ? i : null;
            return raw == null ? 0 : new MessagePackReader(raw).ReadDouble();
        }

        private static bool Flag(Component c, string name)
        {
            return c.values.TryGetValue(name, out byte[] v) && new MessagePackReader(v).ReadBoolean();
        }

        /// <summary>A switch as set since (name), else as the component started (initial).</summary>
        private static bool Flag(Component c, string name, string initial)
        {
            return Flag(c, c.values.ContainsKey(name) ? name : initial);
        }

        private static double Number(Component c, string name)
        {
            return c.values.TryGetValue(name, out byte[] v) ? new MessagePackReader(v).ReadDouble() : 0;
        }

        private static double[] Vector(Component c, string name)
        {
            if (!c.values.TryGetValue(name, out byte[] v))
                return new double[3];
            var r = new MessagePackReader(v);
            var x = new double[r.ReadArrayHeader()];
            for (int i = 0; i < x.Length; i++) x[i] = r.ReadDouble();
            return x;
        }

        private static byte[] Vector(double[] v)
        {
            return Wire.Item((ref MessagePackWriter w) => { w.WriteArrayHeader(3); foreach (double x in v) w.Write(x); });
        }

        /// <summary>
        /// The URDF of a control model: a link for each of its bodies (its root, the bodies listed and those its joints
        /// hang below them) with its mass and inertia, and a
        /// joint for each joint whose child is one of them. A link's frame is at its joint's center (the body's origin
        /// when it has none), turned as its body; axes are given in it.
        /// </summary>
        private string Urdf(Component model)
        {
            var bodies = ModelBodies(model);
            var joints = bodies.ToDictionary(b => b, b => JointOf(b));
            var links = bodies.ToDictionary(b => b, b => LinkFrame(b, joints[b]));
            string name = model.values.TryGetValue("name", out byte[] n0) ? new MessagePackReader(n0).ReadString() : model.fullname;
            var s = new StringBuilder("<?xml version=\"1.0\"?>\n<robot name=\"" + name + "\">\n");
            foreach (Component b in bodies)
            {
                var inertial = Relative(links[b], Pose(b.values["position"]));
                var (cog, I) = Inertial(b);
                double[] at = Rotate(inertial.q, cog);
                s.Append("  <link name=\"").Append(Link(b)).Append("\">\n    <inertial>\n      <origin xyz=\"")
                 .Append(Xyz(new[] { inertial.p[0] + at[0], inertial.p[1] + at[1], inertial.p[2] + at[2] })).Append("\" rpy=\"").Append(Rpy(inertial.q)).Append("\"/>\n")
                 .Append("      <mass value=\"").Append(F(Number(b, "mass"))).Append("\"/>\n")
                 .Append(string.Format("      <inertia ixx=\"{0}\" ixy=\"{1}\" ixz=\"{2}\" iyy=\"{3}\" iyz=\"{4}\" izz=\"{5}\"/>\n", F(I[0]), F(I[1]), F(I[2]), F(I[4]), F(I[5]), F(I[8])))
                 .Append("    </inertial>\n  </link>\n");
            }
            foreach (Component b in bodies)
            {
                Component j = joints[b], parent = j == null ? null : Referenced(j, "parent_body");
                if (parent == null || !links.ContainsKey(parent))
                    continue;
                string type = j.type == "core/HingeJoint" ? (Limits(j) == null ? "continuous" : "revolute")
                    : j.type == "core/PrismaticJoint" ? "prismatic" : j.type == "core/FixedJoint" ? "fixed" : "floating";
                var origin = Relative(links[parent], links[b]);
                s.Append("  <joint name=\"").Append(j.values.TryGetValue("name", out byte[] jn) ? new MessagePackReader(jn).ReadString() : Link(b) + "_joint")
                 .Append("\" type=\"").Append(type).Append("\">\n    <parent link=\"").Append(Link(parent)).Append("\"/>\n    <child link=\"").Append(Link(b))
                 .Append("\"/>\n    <origin xyz=\"").Append(Xyz(origin.p)).Append("\" rpy=\"").Append(Rpy(origin.q)).Append("\"/>\n");
                if (type == "revolute" || type == "continuous" || type == "prismatic")
                {
                    // the axis is given in the parent body's frame; the joint's frame is the child link's
                    var parentPose = Pose(parent.values["position"]);
                    double[] axis = Rotate(Inverse(links[b].q), Rotate(parentPose.q, Vector(j, "axis")));
                    s.Append("    <axis xyz=\"").Append(Xyz(axis)).Append("\"/>\n");
                    if (Limits(j) is (double lower, double upper))
                        s.Append("    <limit lower=\"").Append(F(lower)).Append("\" upper=\"").Append(F(upper)).Append("\" effort=\"0\" velocity=\"0\"/>\n");
                }
                s.Append("  </joint>\n");
            }
            return s.Append("</robot>\n").ToString();
        }

        /// <summary>A link's name: the last name of its object's path.</summary>
        private static string Link(Component body)
        {
            string name = body.fullname ?? ("body_" + body.id);
            return name.Substring(name.LastIndexOf('.') + 1);
        }

        /// <summary>The frame of body's link: at its joint's center (given in the parent body's frame), turned as the body.</summary>
        private (double[] p, double[] q) LinkFrame(Component body, Component joint)
        {
            var pose = Pose(body.values["position"]);
            Component parent = joint == null ? null : Referenced(joint, "parent_body");
            if (parent == null || !joint.values.ContainsKey("center"))
                return pose;
            return (Compose(Pose(parent.values["position"]), (Vector(joint, "center"), new double[] { 0, 0, 0, 1 })).p, pose.q);
        }

        /// <summary>A joint's limits [lower, upper] when it uses both.</summary>
        private static (double, double)? Limits(Component joint)
        {
            var (lower, upper) = Limits(joint, double.NaN, double.NaN);
            return double.IsNaN(lower) || double.IsNaN(upper) ? null : (lower, upper);
        }

        /// <summary>A joint's lower and upper limits, each the value given when not used: its limits value is [use_max, max, use_min, min].</summary>
        private static (double, double) Limits(Component joint, double none, double noneAbove)
        {
            if (!joint.values.TryGetValue("limits", out byte[] raw))
                return (none, noneAbove);
            var r = new MessagePackReader(raw);
            r.ReadArrayHeader();
            bool useMax = r.ReadBoolean();
            double max = r.ReadDouble();
            bool useMin = r.ReadBoolean();
            double min = r.ReadDouble();
            return (useMin ? min : none, useMax ? max : noneAbove);
        }

        /// <summary>A body's center of gravity and inertia at it (body frame): computed (Dynamics), else those it was given.</summary>
        private (double[] cog, double[] inertia) Inertial(Component body)
        {
            return Dynamics(body) ?? (Vector(body, "center_of_gravity"), StoredInertia(body));
        }

        private static double[] StoredInertia(Component body)
        {
            var I = new double[9];
            if (body.values.TryGetValue("inertia", out byte[] raw))
            {
                var r = new MessagePackReader(raw);
                r.ReadArrayHeader(); r.ReadInt32(); r.ReadInt32();
                int n = r.ReadArrayHeader();
                for (int i = 0; i < n && i < 9; i++) I[i] = r.ReadDouble();
            }
            return I;
        }

        private static double[] Inverse(double[] q) { return new[] { -q[0], -q[1], -q[2], q[3] }; }

        private static string F(double v) { return (Math.Round(v, 6) + 0.0).ToString("0.######", CultureInfo.InvariantCulture); }
        private static string Xyz(double[] v) { return F(v[0]) + " " + F(v[1]) + " " + F(v[2]); }

        /// <summary>Roll, pitch, yaw (fixed axes x, y, z) of a quaternion.</summary>
        private static string Rpy(double[] q)
        {
            double x = q[0], y = q[1], z = q[2], w = q[3];
            double roll = Math.Atan2(2 * (w * x + y * z), 1 - 2 * (x * x + y * y));
            double pitch = Math.Asin(Math.Clamp(2 * (w * y - z * x), -1, 1));
            double yaw = Math.Atan2(2 * (w * z + x * y), 1 - 2 * (y * y + z * z));
            return Xyz(new[] { roll, pitch, yaw });
        }

        /// <summary>
        /// The center of gravity and the inertia at it (row by row, body frame) of a body of uniform density made of
        /// its colliders' closed meshes; null when it has no mesh with a volume.
        /// </summary>
        private (double[] cog, double[] inertia)? Dynamics(Component body)
        {
            var (vertices, triangles) = BodyMesh(body);
            double volume = 0;
            var first = new double[3];
            var second = new double[9];
            foreach (int[] t in triangles)
            {
                double[] a = vertices[t[0]], b = vertices[t[1]], c = vertices[t[2]];
                double det = a[0] * (b[1] * c[2] - b[2] * c[1]) - a[1] * (b[0] * c[2] - b[2] * c[0]) + a[2] * (b[0] * c[1] - b[1] * c[0]);
                volume += det / 6;
                for (int i = 0; i < 3; i++)
                {
                    first[i] += det * (a[i] + b[i] + c[i]) / 24;
                    for (int k = 0; k < 3; k++) // ∫ x_i x_k over the tetrahedron (0, a, b, c)
                        second[3 * i + k] += det / 120 * (a[i] * a[k] + b[i] * b[k] + c[i] * c[k] + (a[i] + b[i] + c[i]) * (a[k] + b[k] + c[k]));
                }
            }
            if (Math.Abs(volume) < 1e-12)
                return null;
            double density = Number(body, "mass") / volume;
            double[] cog = first.Select(f => f / volume).ToArray();
            var covariance = new double[9];
            for (int i = 0; i < 3; i++)
                for (int k = 0; k < 3; k++)
                    covariance[3 * i + k] = density * (second[3 * i + k] - volume * cog[i] * cog[k]);
            double trace = covariance[0] + covariance[4] + covariance[8];
            var inertia = new double[9];
            for (int i = 0; i < 9; i++)
                inertia[i] = (i % 4 == 0 ? trace : 0) - covariance[i];
            return (cog, inertia);
        }

        /// <summary>The mesh of a body's colliders (uploaded trimeshes placed at their pose on it), in the body's frame.</summary>
        private (List<double[]> vertices, List<int[]> triangles) BodyMesh(Component body)
        {
            var vertices = new List<double[]>();
            var triangles = new List<int[]>();
            foreach (Component collider in m_components.Values.Where(c => c.type == "core/Collider" && Referenced(c, "rigid_body") == body))
            {
                int id = collider.values.TryGetValue("trimesh_id", out byte[] t) ? new MessagePackReader(t).ReadInt32() : -1;
                if (id < 0 || id >= m_trimeshes.Count)
                    continue;
                (double[] p, double[] q) place = collider.values.TryGetValue("position_to_parent", out byte[] raw) ? Pose(raw) : (new double[3], new double[] { 0, 0, 0, 1 });
                foreach (byte[] batch in m_trimeshes[id].batches)
                {
                    int first = vertices.Count;
                    var r = new MessagePackReader(batch);
                    r.ReadArrayHeader();
                    int n = r.ReadArrayHeader();
                    for (int i = 0; i < n; i++)
                    {
                        r.ReadArrayHeader();
                        vertices.Add(Compose(place, (new[] { r.ReadDouble(), r.ReadDouble(), r.ReadDouble() }, place.q)).p);
                    }
                    n = r.ReadArrayHeader();
                    for (int i = 0; i < n; i++)
                    {
                        r.ReadArrayHeader();
                        triangles.Add(new[] { first + r.ReadInt32(), first + r.ReadInt32(), first + r.ReadInt32() });
                    }
                }
            }
            return (vertices, triangles);
        }

        /// <summary>getSweptVolumeMesh: the target's mesh (a beam's: a voxel) placed at each recorded pose, merged (a mesh_batch, no edges).</summary>
        private byte[] SweptVolume(Component c)
        {
            Component body = Referenced(c, "body");
            var (vertices, triangles) = body == null ? (new List<double[]>(), new List<int[]>()) : body.type == "core/Beam" ? Voxel(Number(c, "voxel_res")) : BodyMesh(body);
            List<(double[] p, double[] q)> poses = m_recorded.TryGetValue(c.id, out var recorded) ? recorded : new List<(double[] p, double[] q)>();
            Console.WriteLine("swept volume of " + body?.fullname + ": " + poses.Count + " poses, " + vertices.Count * poses.Count + " vertices, " + triangles.Count * poses.Count + " triangles");
            return Wire.Item((ref MessagePackWriter w) =>
            {
                w.WriteArrayHeader(3);
                w.WriteArrayHeader(vertices.Count * poses.Count);
                foreach (var pose in poses)
                    foreach (double[] v in vertices)
                    {
                        double[] x = Compose(pose, (v, pose.q)).p;
                        w.WriteArrayHeader(3); w.Write(x[0]); w.Write(x[1]); w.Write(x[2]);
                    }
                w.WriteArrayHeader(triangles.Count * poses.Count);
                for (int k = 0; k < poses.Count; k++)
                    foreach (int[] t in triangles)
                    {
                        w.WriteArrayHeader(3);
                        foreach (int i in t) w.Write(k * vertices.Count + i);
                    }
                w.WriteArrayHeader(0);
            });
        }

        /// <summary>A cube of that side about a beam's node (a voxel of its swept volume).</summary>
        private static (List<double[]> vertices, List<int[]> triangles) Voxel(double side)
        {
            var vertices = Enumerable.Range(0, 8).Select(i => new[] { (i & 1) - 0.5, (i >> 1 & 1) - 0.5, (i >> 2 & 1) - 0.5 }.Select(x => x * side).ToArray()).ToList();
            var faces = new[] { new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 }, new[] { 0, 1, 5, 4 }, new[] { 2, 6, 7, 3 }, new[] { 0, 4, 6, 2 }, new[] { 1, 3, 7, 5 } };
            return (vertices, faces.SelectMany(f => new[] { new[] { f[0], f[1], f[2] }, new[] { f[0], f[2], f[3] } }).ToList());
        }

        /// <summary>In a step: each recording swept volume keeps its target's pose (a beam's: its nodes').</summary>
        private void Record()
        {
            foreach (long id in m_recording)
                if (m_components.TryGetValue(id, out Component c) && Referenced(c, "body") is Component body)
                {
                    if (body.values.TryGetValue("position", out byte[] pose))
                        m_recorded[id].Add(Pose(pose));
                    else if (m_nodes.TryGetValue(body.id, out var nodes)) // a beam: each of its nodes, each place once
                        m_recorded[id].AddRange(nodes.Where(n => !m_recorded[id].Any(r => r.p.SequenceEqual(n.p))).ToList());
                }
        }

        private HashSet<(long, long)> m_touching = new HashSet<(long, long)>();

        /// <summary>
        /// The contacts of a step: two bodies (not joined by a joint) whose colliders' bounds overlap at their current
        /// poses touch, with one point at the middle of the overlap, the gap the overlap's depth (negative) and the
        /// normal along its thinnest side; the server's log tells when a contact starts and ends. A collision monitor's state is [contacts, interferences]: contacts is
        /// [[body_i, [body_j, [[gap, a_j, n_j]...]]]...] (a contact_bodypair for each pair touching now), interferences
        /// is [[body_i, body_j]...]; both empty while its monitoring is not enabled.
        /// </summary>
        private void Contacts()
        {
            var monitors = m_components.Values.Where(c => c.type == "core/CollisionMonitor").ToList();
            if (monitors.Count == 0)
                return;
            var boxes = new List<(Component body, double[] min, double[] max)>();
            foreach (Component b in m_components.Values.Where(c => c.type == "core/RigidBody" && c.values.ContainsKey("position")).OrderBy(c => c.id))
            {
                var pose = Pose(b.values["position"]);
                var vertices = BodyMesh(b).vertices.Select(v => Compose(pose, (v, pose.q)).p).ToList();
                if (vertices.Count > 0)
                    boxes.Add((b, Enumerable.Range(0, 3).Select(i => vertices.Min(v => v[i])).ToArray(), Enumerable.Range(0, 3).Select(i => vertices.Max(v => v[i])).ToArray()));
            }
            var joined = new HashSet<(long, long)>();
            foreach (Component j in m_components.Values.Where(c => c.type.EndsWith("Joint", StringComparison.Ordinal)))
                if (Referenced(j, "parent_body") is Component p && Referenced(j, "child_body") is Component ch)
                    joined.Add((Math.Min(p.id, ch.id), Math.Max(p.id, ch.id)));
            var touching = new List<(long i, long j, double gap, double[] point, double[] normal)>();
            for (int i = 0; i < boxes.Count; i++)
                for (int k = i + 1; k < boxes.Count; k++)
                {
                    var (a, b) = (boxes[i], boxes[k]);
                    double[] depth = Enumerable.Range(0, 3).Select(x => Math.Min(a.max[x], b.max[x]) - Math.Max(a.min[x], b.min[x])).ToArray();
                    if (depth.Any(d => d < 0) || joined.Contains((a.body.id, b.body.id)))
                        continue;
                    int axis = Array.IndexOf(depth, depth.Min());
                    var normal = new double[3];
                    normal[axis] = a.min[axis] + a.max[axis] < b.min[axis] + b.max[axis] ? -1 : 1; // from j towards i
                    double[] point = Enumerable.Range(0, 3).Select(x => (Math.Min(a.max[x], b.max[x]) + Math.Max(a.min[x], b.min[x])) / 2).ToArray();
                    touching.Add((a.body.id, b.body.id, -depth[axis], point, normal));
                }
            var now = touching.Select(t => (t.i, t.j)).ToHashSet();
            foreach (var pair in now.Except(m_touching).Concat(m_touching.Except(now)))
                Console.WriteLine("contact " + m_components[pair.Item1].fullname + " - " + m_components[pair.Item2].fullname + (now.Contains(pair) ? " started" : " ended"));
            m_touching = now;
            foreach (Component m in monitors)
            {
                bool enabled = Flag(m, "monitoring_enabled");
                var shown = enabled ? touching : new List<(long i, long j, double gap, double[] point, double[] normal)>();
                m.values["contacts"] = Wire.Item((ref MessagePackWriter w) =>
                {
                    w.WriteArrayHeader(shown.Count);
                    foreach (var t in shown)
                    {
                        w.WriteArrayHeader(2); w.Write(t.i);
                        w.WriteArrayHeader(2); w.Write(t.j);
                        w.WriteArrayHeader(1); w.WriteArrayHeader(3); w.Write(t.gap);
                        w.WriteRaw(Vector(t.point)); w.WriteRaw(Vector(t.normal));
                    }
                });
                m.values["interferences"] = Wire.Item((ref MessagePackWriter w) =>
                {
                    w.WriteArrayHeader(shown.Count);
                    foreach (var t in shown) { w.WriteArrayHeader(2); w.Write(t.i); w.Write(t.j); }
                });
            }
        }
    }
}
