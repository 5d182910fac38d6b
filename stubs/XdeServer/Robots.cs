// Stands in for the physics server's robot parts: the cartesian PD coupling (its body placed at its reference, no dynamics) and the control plugin's efforts and robot monitor (the static gravity efforts and the Jacobian of a model's joints in the pose the stand-in keeps).
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Factorization;
using MessagePack;
using xsm2;

namespace PhysicsServer
{
    public partial class Scene
    {
        /// <summary>
        /// In a step: each enabled cartesian PD coupling puts its target body where it pulls it, the body's frame H_ic on
        /// the reference's frame H_jc (the body at H_ref H_jc H_ic⁻¹), within the freedom of the body's joint (Place).
        /// H_ref is streamed or set; set_H_ic_i and set_H_jc_j replace the frames it started with.
        /// </summary>
        private void Couple()
        {
            foreach (Component c in m_components.Values.Where(c => c.type == "core/CartesianPDCoupling"))
            {
                Component body = Referenced(c, "target") ?? Referenced(c, "target_body");
                if (body == null || !body.values.ContainsKey("position") || !c.values.TryGetValue("h_ref", out byte[] reference)
                    || !Flag(c, "enabled", "enabled_at_startup"))
                    continue;
                var onBody = Relative(CouplingFrame(c, "h_ic_i", "h_ic_0_t0"), (new double[3], new double[] { 0, 0, 0, 1 }));
                Place(body, Compose(Compose(Pose(reference), CouplingFrame(c, "h_jc_j", "h_jc_0_t0")), onBody));
            }
        }

        /// <summary>A coupling's frame as set last, else as it started (identity when neither).</summary>
        private static (double[] p, double[] q) CouplingFrame(Component c, string set, string start)
        {
            return c.values.TryGetValue(set, out byte[] raw) || c.values.TryGetValue(start, out raw) ? Pose(raw) : (new double[3], new double[] { 0, 0, 0, 1 });
        }

        /// <summary>The joint whose child body is body (null when none).</summary>
        private Component JointOf(Component body)
        {
            return m_components.Values.FirstOrDefault(j => j.type.EndsWith("Joint", StringComparison.Ordinal) && Referenced(j, "child_body") == body);
        }

        /// <summary>A control model's bodies: its root, the bodies it lists, and those the joints hang below them.</summary>
        private List<Component> ModelBodies(Component model)
        {
            var bodies = new List<Component>();
            if (Referenced(model, "root_body") is Component root)
                bodies.Add(root);
            foreach (Component b in ReferencedList(model, "rigid_bodies"))
                if (!bodies.Contains(b))
                    bodies.Add(b);
            return Hanging(bodies);
        }

        /// <summary>The bodies given, then those the joints hang below them (each once): the bodies they carry.</summary>
        private List<Component> Hanging(List<Component> bodies)
        {
            for (int i = 0; i < bodies.Count; i++)
                foreach (Component j in m_components.Values.Where(j => j.type.EndsWith("Joint", StringComparison.Ordinal) && Referenced(j, "parent_body") == bodies[i]).OrderBy(j => j.id))
                    if (Referenced(j, "child_body") is Component child && !bodies.Contains(child))
                        bodies.Add(child);
            return bodies;
        }

        /// <summary>A hinge or prismatic joint of a model: its child body, its center and axis in the world, and the bodies it carries.</summary>
        private class Actuated
        {
            public Component body, joint;
            public double[] center, axis;
            public List<Component> below;

            /// <summary>The joint's column of the Jacobian at point x (of a body it carries): linear and angular velocity for a unit speed.</summary>
            public (double[] v, double[] w) Column(double[] x)
            {
                if (joint.type == "core/PrismaticJoint")
                    return (axis, new double[3]);
                return (Cross(axis, new[] { x[0] - center[0], x[1] - center[1], x[2] - center[2] }), axis);
            }
        }

        private static double[] Cross(double[] a, double[] b) { return new[] { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] }; }
        private static double Dot(double[] a, double[] b) { return a[0] * b[0] + a[1] * b[1] + a[2] * b[2]; }

        /// <summary>
        /// In a step: a control efforts gives for each body of its model (by the body's name) the effort of its joint
        /// (a hinge's torque, a prismatic joint's force) that holds the bodies it carries against the scene's gravity
        /// (none when the model uses none), in the pose the stand-in keeps, from the bodies' masses and centers of gravity
        /// (getCenterOfGravity). A robot monitor gives those efforts' ratios to its maximum torques and, for its body (its
        /// frame), the manipulability and mass ellipsoids and the force polytope of the Jacobian of the joints that carry it.
        /// </summary>
        private void Control()
        {
            foreach (Component c in m_components.Values.Where(c => c.type == "control/ControlEfforts" || c.type == "control/RobotMonitor").ToList())
            {
                Component model = Referenced(c, "model");
                var bodies = model == null ? new List<Component>() : ModelBodies(model);
                var mass = bodies.Where(b => b.values.ContainsKey("position")).ToDictionary(b => b, b => MassOf(b));
                var joints = new List<Actuated>();
                foreach (Component b in bodies)
                    if (JointOf(b) is Component j && (j.type == "core/HingeJoint" || j.type == "core/PrismaticJoint") && bodies.Contains(Referenced(j, "parent_body")) && Axis(j) is var (center, axis))
                        joints.Add(new Actuated { body = b, joint = j, center = center, axis = axis, below = Hanging(new List<Component> { b }) });
                Component scene = m_components.Values.FirstOrDefault(s => s.type == "core/Scene");
                double[] up = scene != null && Vector(scene, "vertical_direction_up") is var u && Dot(u, u) > 0 ? u : new double[] { 0, 1, 0 };
                double g = model == null || !Flag(model, "use_gravity") ? 0 : scene != null && scene.values.ContainsKey("gravity") ? Number(scene, "gravity") : 9.80665;
                // the body's efforts: its joint's (none for a body of no hinge or prismatic joint), the model's root aside
                var efforts = bodies.Where(b => JointOf(b) is Component j && bodies.Contains(Referenced(j, "parent_body"))).Select(b => (body: b,
                    values: joints.Where(a => a.body == b).Select(a => a.below.Where(mass.ContainsKey).Sum(d => mass[d].m * g * Dot(up, a.Column(mass[d].cog).v))).ToArray())).ToList();
                if (c.type == "control/ControlEfforts")
                    c.values["efforts"] = Wire.Item((ref MessagePackWriter w) =>
                    {
                        w.WriteArrayHeader(1);
                        w.WriteArrayHeader(efforts.Count);
                        foreach (var e in efforts)
                        {
                            w.WriteArrayHeader(2);
                            w.Write(Name(e.body));
                            w.WriteArrayHeader(1);
                            w.WriteArrayHeader(e.values.Length);
                            foreach (double v in e.values) w.Write(v);
                        }
                    });
                else
                    Monitor(c, joints.Where(a => a.below.Contains(Referenced(c, "body"))).ToList(), mass, efforts);
            }
        }

        /// <summary>A body's mass, center of gravity (world) and inertia at it (world axes): its computed ones (getCenterOfGravity, getInertia), else those it was given.</summary>
        private (double m, double[] cog, Matrix<double> inertia) MassOf(Component body)
        {
            var pose = Pose(body.values["position"]);
            var (cog, inertia) = Inertial(body);
            var R = Matrix<double>.Build.DenseOfColumnArrays(Rotate(pose.q, new double[] { 1, 0, 0 }), Rotate(pose.q, new double[] { 0, 1, 0 }), Rotate(pose.q, new double[] { 0, 0, 1 }));
            var I = Matrix<double>.Build.DenseOfRowMajor(3, 3, inertia);
            return (Number(body, "mass"), Compose(pose, (cog, pose.q)).p, R * I * R.Transpose());
        }

        private static string Name(Component body)
        {
            return body.values.TryGetValue("name", out byte[] raw) ? new MessagePackReader(raw).ReadString() : Link(body);
        }

        /// <summary>
        /// A robot monitor's state: its model's efforts over their maximum torques (ratios, by body name), and at its
        /// frame (its body's) the Jacobian J of the joints that carry it: the manipulability ellipsoid (the singular values
        /// of J and their directions), the mass ellipsoid (the eigenvalues of (J M⁻¹ Jᵀ)⁻¹, M the joints' inertia from the
        /// bodies' masses and inertias) and, when computed, the force polytope (the forces (Jᵀ)⁺ τ at the corners of the
        /// maximum torques). Nothing moves by dynamics: no velocity, no kinetic energy.
        /// </summary>
        private void Monitor(Component c, List<Actuated> chain, Dictionary<Component, (double m, double[] cog, Matrix<double> inertia)> mass, List<(Component body, double[] values)> efforts)
        {
            var manipulability = new List<(double, double[])>();
            var masses = new List<(double, double[])>();
            var polytope = new List<double[]>();
            if (chain.Count > 0 && Referenced(c, "body") is Component body && body.values.TryGetValue("position", out byte[] at))
            {
                double[] x = c.values.TryGetValue("frame", out byte[] frame) ? Pose(frame).p : Pose(at).p;
                var J = Matrix<double>.Build.DenseOfColumnArrays(chain.Select(a => a.Column(x).v));
                var M = Matrix<double>.Build.Dense(chain.Count, chain.Count);
                foreach (var d in mass)
                {
                    var Jv = Matrix<double>.Build.DenseOfColumnArrays(chain.Select(a => a.below.Contains(d.Key) ? a.Column(d.Value.cog).v : new double[3]));
                    var Jw = Matrix<double>.Build.DenseOfColumnArrays(chain.Select(a => a.below.Contains(d.Key) ? a.Column(d.Value.cog).w : new double[3]));
                    M += d.Value.m * Jv.TransposeThisAndMultiply(Jv) + Jw.TransposeThisAndMultiply(d.Value.inertia * Jw);
                }
                var JJt = J * J.Transpose();
                manipulability = Eigen(JJt).Where(e => e.value > 1e-12).Select(e => (Math.Sqrt(e.value), e.vector)).ToList();
                if (M.Determinant() > 1e-12)
                    masses = Eigen(J * M.Inverse() * J.Transpose()).Where(e => e.value > 1e-12).Select(e => (1 / e.value, e.vector)).OrderBy(e => e.Item1).ToList();
                if (Flag(c, "force_polytope_computation_enabled", "compute_force_polytope"))
                {
                    var forces = J.Transpose().PseudoInverse();
                    for (int corner = 0; corner < 1 << chain.Count; corner++)
                        polytope.Add((forces * Vector<double>.Build.DenseOfEnumerable(chain.Select((a, i) => ((corner >> i & 1) == 1 ? 1 : -1) * MaxTorque(c, a.body)))).ToArray());
                }
            }
            c.values["effective_mass"] = Wire.Item((ref MessagePackWriter w) => w.Write(0.0));
            c.values["force_polytope"] = Wire.Item((ref MessagePackWriter w) =>
            {
                w.WriteArrayHeader(3);
                w.WriteArrayHeader(polytope.Count);
                foreach (double[] v in polytope) w.WriteRaw(Vector(v));
                w.WriteArrayHeader(0);
                w.WriteArrayHeader(0);
            });
            c.values["frame_velocity"] = Wire.Item((ref MessagePackWriter w) => { w.WriteArrayHeader(2); Floats(ref w, 0, 0, 0); Floats(ref w, 0, 0, 0); });
            c.values["kinetic_energy"] = Wire.Item((ref MessagePackWriter w) => w.Write(0.0));
            foreach (var (name, ellipsoid) in new[] { ("manipulability", manipulability), ("mass", masses) })
            {
                c.values[name + "_eigenvalues"] = Wire.Item((ref MessagePackWriter w) => { w.WriteArrayHeader(1); w.WriteArrayHeader(ellipsoid.Count); foreach (var e in ellipsoid) w.Write(e.Item1); });
                c.values[name + "_eigenvectors"] = Wire.Item((ref MessagePackWriter w) =>
                {
                    w.WriteArrayHeader(1);
                    w.WriteArrayHeader(ellipsoid.Count);
                    foreach (var e in ellipsoid) Floats(ref w, (float)e.Item2[0], (float)e.Item2[1], (float)e.Item2[2]);
                });
            }
            c.values["max_force"] = Wire.Item((ref MessagePackWriter w) => Floats(ref w, 0, 0, 0));
            c.values["max_force_in_motion_direction"] = Wire.Item((ref MessagePackWriter w) => Floats(ref w, 0, 0, 0));
            c.values["ratios"] = Wire.Item((ref MessagePackWriter w) =>
            {
                var ratios = efforts.Where(e => e.values.Length > 0).ToList();
                w.WriteArrayHeader(1);
                w.WriteArrayHeader(ratios.Count);
                foreach (var e in ratios)
                {
                    w.WriteArrayHeader(2);
                    w.Write(Name(e.body));
                    w.Write(e.values.Max(Math.Abs) / MaxTorque(c, e.body));
                }
            });
        }

        /// <summary>The eigenvalues of a symmetric matrix, increasing, each with its unit eigenvector.</summary>
        private static List<(double value, double[] vector)> Eigen(Matrix<double> symmetric)
        {
            var evd = symmetric.Evd(Symmetricity.Symmetric);
            return Enumerable.Range(0, symmetric.RowCount).Select(i => (value: evd.EigenValues[i].Real, vector: evd.EigenVectors.Column(i).ToArray())).OrderBy(e => e.value).ToList();
        }

        /// <summary>A robot monitor's maximum torque of a body's joint: the one set for the body, else the one set for all.</summary>
        private double MaxTorque(Component monitor, Component body)
        {
            if (monitor.values.TryGetValue("max_torques", out byte[] raw))
            {
                var r = new MessagePackReader(raw);
                r.ReadArrayHeader();
                for (int i = 0, n = r.ReadArrayHeader(); i < n; i++)
                {
                    r.ReadArrayHeader();
                    long id = r.ReadInt64();
                    double torque = r.ReadDouble();
                    if (id == body.id)
                        return torque;
                }
            }
            return Number(monitor, "default_max_torque");
        }

        /// <summary>setAllMaxTorques: every joint of the robot monitor's model has that maximum torque (setMaxTorques sets some again).</summary>
        private static byte[] AllMaxTorques(Component monitor, Args a, string resultType)
        {
            monitor.values["default_max_torque"] = a.Raw(0);
            monitor.values.Remove("max_torques");
            return Success(resultType);
        }
    }
}
