/*
 * Adapters that tie the control behaviours to their client components on the simulation server.
 * Each Configure copies the behaviour's settings into the client component, Read copies the values
 * read back into the behaviour, and Write sends the behaviour's current inputs. The async Update
 * methods push a changed setting to an existing component through a server call. Bodies go to the
 * server as component ids, and values that come back keyed by body name are mapped to bodies
 * through the model's bodyNameToRB table. The efforts exporter differs from the others: it only
 * writes the efforts behaviour's bodyEfforts to a local CSV file.
 */
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using xde.client.control;
using xde.unity.math;

namespace RalmeTor.Control.Component
{
    /// <summary>
    /// Control model adapter: the kinematic tree under the root body, with or without gravity;
    /// its body names are the server names of the bodies.
    /// </summary>
    internal class UCControlModel : UnityComponent<Model, XdeControlModel>
    {
        public override void Create()
        {
            // The behaviour's handler is attached before base.Create and detached in Destroy, so
            // it does not stay on the manager after the component is gone.
            if (m_manager != null)
                m_manager.SimulationStarted += m_behaviour.OnSimulationStarted;
            base.Create();
        }

        public override void Destroy()
        {
            if (m_manager != null)
                m_manager.SimulationStarted -= m_behaviour.OnSimulationStarted;
            base.Destroy();
        }

        public override void Configure()
        {
            // Play mode uses the same configuration as the no-play-mode path.
            ConfigureInNoPlayMode();
        }

        public Task CreateInNoPlayModeAsync(xde.client.XdeClient client)
        {
            m_icc = (Model)client.CreateComponent(Model.Type);
            // The component is created synchronously; the task is returned already completed.
            return Task.FromResult(0);
        }

        public void ConfigureInNoPlayMode()
        {
            // The instance id keeps the names apart when several objects share a name.
            m_icc.p_name = m_behaviour.name + "_model_" + m_behaviour.GetInstanceID();
            m_icc.p_use_gravity = m_behaviour.useGravity;
            // Uses the root body's running component, or else its resolve component; a resolve
            // component of another type gives null.
            m_icc.root_body = m_behaviour.rootBody != null ? (m_behaviour.rootBody.Component ?? m_behaviour.rootBody.GetClientComponentForResolve() as xde.client.core.RigidBody) : null;
        }

        /// <summary>
        /// Makes the server model follow the current configuration of the bodies.
        /// </summary>
        public async Task UpdateConfiguration()
        {
            if (m_icc != null)
                await m_icc.call_updateConfigurationAsync(m_behaviour.useGravity);
        }
    }

    /// <summary>
    /// Control efforts adapter: reads the joint efforts of the model, per body name, and sends
    /// the external wrenches applied on it.
    /// </summary>
    internal class UCControlEfforts : UnityComponent<ControlEfforts, XdeControlEfforts>
    {
        public override void Create()
        {
            if (m_manager != null)
                m_manager.SimulationStarted += m_behaviour.OnSimulationStarted;
            base.Create();
        }

        public override void Destroy()
        {
            if (m_manager != null)
                m_manager.SimulationStarted -= m_behaviour.OnSimulationStarted;
            base.Destroy();
        }

        public override void Configure()
        {
            m_icc.model = m_behaviour.model != null ? m_behaviour.model.Component?.ClientComponent : null;
            m_icc.p_ext_wrench_bodies = ExtWrenchBodies();
        }

        private xde_types.vector_ref ExtWrenchBodies()
        {
            // Adds one id per extWrench entry in list order, with -1 for an entry without a
            // resolved body, so positions stay aligned with the indices that Write sends.
            var bodies = new xde_types.vector_ref { data = new XSMList<long>() };
            foreach (var w in m_behaviour.extWrench)
                bodies.data.Add(w.body != null && w.body.Component != null ? w.body.Component.getId() : -1);
            return bodies;
        }

        /// <summary>
        /// The efforts of each body (per joint degree of freedom), by body name and by body.
        /// </summary>
        public override void Read()
        {
            // Efforts come keyed by body name; names missing from the model's table are skipped,
            // and a found body's entry is replaced, not merged.
            m_icc.read_efforts(ref m_behaviour.efforts);
            if (m_behaviour.efforts?.data == null || m_behaviour.model == null)
                return;
            foreach (var pair in m_behaviour.efforts.data)
                if (m_behaviour.model.bodyNameToRB.TryGetValue(pair.first, out XdeRigidBody body))
                    m_behaviour.bodyEfforts[body] = pair.second.data;
        }

        /// <summary>
        /// The external wrenches, each in the world frame at its frame (or at its body).
        /// </summary>
        public override void Write()
        {
            if (m_icc == null)
                return;
            var wrenches = new xde_types.vector_pair_int_Displacementd { data = new XSMList<xde_types.pair_int_Displacementd>() };
            var values = new XSMList<Wrench>();
            for (int i = 0; i < m_behaviour.extWrench.Count; i++)
            {
                var w = m_behaviour.extWrench[i];
                // The frame is used before the body transform. An entry with neither is skipped,
                // but the others still carry their index i in extWrench, and values are added in
                // the same order as their frames.
                Transform at = w.frame != null ? w.frame : w.body != null ? w.body.transform : null;
                if (at == null)
                    continue;
                wrenches.data.Add(new xde_types.pair_int_Displacementd { first = i, second = Displacementd.FromTransformWorld(at) });
                values.Add(w.wrench);
            }
            m_icc.write_ext_wrench_frames(wrenches, false);
            m_icc.write_ext_wrenches(values, false);
        }

        public async Task UpdateExtWrenchBodiesAsync()
        {
            if (m_icc != null)
                await m_icc.call_setExtWrenchBodiesAsync(ExtWrenchBodies());
        }
    }

    /// <summary>
    /// Efforts viewer adapter: a robot monitor on the control model that gives each body's effort
    /// ratio to its maximum torque.
    /// </summary>
    internal class UCControlEffortsViewer : UnityComponent<RobotMonitor, XdeControlEffortsViewer>
    {
        public override void Configure()
        {
            // The viewer monitors the model of its efforts behaviour; if either is missing, no
            // model is set.
            m_icc.model = m_behaviour.efforts != null && m_behaviour.efforts.model != null ? m_behaviour.efforts.model.Component?.ClientComponent : null;
            m_icc.p_default_max_torque = m_behaviour.defaultMaxTorque;
            m_icc.p_max_torques = MaxTorques();
        }

        private xde_types.vector_pair_ref_double MaxTorques()
        {
            var torques = new xde_types.vector_pair_ref_double { data = new XSMList<xde_types.pair_ref_double>() };
            // Custom torques are sent only when predefined ones are not used; otherwise an empty
            // list is sent.
            if (!m_behaviour.usePredefinedMaxTorques)
                foreach (var t in m_behaviour.customMaxTorques)
                    if (t.body != null && t.body.Component != null)
                        torques.data.Add(new xde_types.pair_ref_double { first = t.body.Component.getId(), second = t.torque });
            return torques;
        }

        public override void Read()
        {
            m_icc.read_ratios(ref m_behaviour.ratios);
            if (m_behaviour.ratios?.data == null || m_behaviour.efforts?.model == null)
                return;
            // Only bodies that already have an entry in bodyRatios are updated, and the double
            // ratio is stored as a float.
            foreach (var pair in m_behaviour.ratios.data)
                if (m_behaviour.efforts.model.bodyNameToRB.TryGetValue(pair.first, out XdeRigidBody body)
                    && m_behaviour.bodyRatios.TryGetValue(body, out var ratio))
                    ratio.ratio = (float)pair.second;
        }

        public async Task UpdateMaxTorquesAsync()
        {
            if (m_icc == null)
                return;
            // Every body is reset to the default before the overrides are sent, so a body removed
            // from the custom list falls back to the default.
            await m_icc.call_setAllMaxTorquesAsync(m_behaviour.defaultMaxTorque);
            if (!m_behaviour.usePredefinedMaxTorques)
                await m_icc.call_setMaxTorquesAsync(MaxTorques());
        }
    }

    /// <summary>
    /// Exports the control efforts as CSV on this client: a header of body names and degrees of
    /// freedom, then one row per Write, the first column being the time since the export began.
    /// It has no server part and is not registered with the scene manager.
    /// </summary>
    internal class UCControlEffortsExporter : UnityComponent<ControlEfforts, XdeControlEffortsExporter>
    {
        private string path;
        private StreamWriter writer;
        private float startTime;

        public override void RegisterBehaviour(XdeControlEffortsExporter behaviour)
        {
            // Only keeps the behaviour.
            m_behaviour = behaviour;
        }

        public Task SetExportFileAsync(string file)
        {
            // Only stores the path, which the next BeginExport uses.
            path = file;
            return Task.CompletedTask;
        }

        public Task<bool> BeginExport()
        {
            if (string.IsNullOrEmpty(path) || m_behaviour.efforts == null)
                return Task.FromResult(false);
            // Closes any previous export before opening a new one.
            writer?.Dispose();
            // The file is opened for appending, so each export adds a new header and its rows
            // after any existing content.
            writer = new StreamWriter(path, true, Encoding.UTF8);
            startTime = Time.time;
            var header = new StringBuilder("time");
            foreach (var pair in m_behaviour.efforts.bodyEfforts)
                for (int i = 0; i < System.Math.Max(1, pair.Value.Count); i++)
                    header.Append(';').Append(pair.Key.name).Append('_').Append(i);
            writer.WriteLine(header);
            return Task.FromResult(true);
        }

        public override void Write()
        {
            if (writer == null)
                return;
            // The invariant culture keeps the decimal separator independent of the locale.
            var row = new StringBuilder((Time.time - startTime).ToString(CultureInfo.InvariantCulture));
            foreach (var pair in m_behaviour.efforts.bodyEfforts)
            {
                // An empty body writes one empty cell to match its single header column. Rows line
                // up with the header only while bodyEfforts keeps the bodies, order and counts it
                // had at BeginExport.
                if (pair.Value.Count == 0)
                    row.Append(';');
                foreach (double e in pair.Value)
                    row.Append(';').Append(e.ToString(CultureInfo.InvariantCulture));
            }
            writer.WriteLine(row);
        }

        public Task EndExportAsync()
        {
            writer?.Dispose();
            writer = null;
            return Task.CompletedTask;
        }
    }
}

namespace RalmeTor.Control.Component
{
    /// <summary>
    /// Robot monitor adapter: the frame of the monitored body in the control model, the maximum
    /// torques, and the ellipsoids and polytope read back each step.
    /// </summary>
    internal class UCControlRobotMonitor : UnityComponent<RobotMonitor, XdeControlRobotMonitor>
    {
        /// <summary>
        /// Reused buffers: values and vectors serve both the manipulability reads and the mass
        /// reads, so each result is copied out before the next read overwrites it.
        /// </summary>
        private xde_types.vector_double values = new xde_types.vector_double();
        private xde_types.vector_vector3f vectors = new xde_types.vector_vector3f();
        private xde_types.mesh_batch polytope = new xde_types.mesh_batch();

        public override void Configure()
        {
            m_icc.model = m_behaviour.model != null ? m_behaviour.model.Component?.ClientComponent : null;
            m_icc.body = m_behaviour.body != null ? m_behaviour.body.Component : null;
            m_icc.p_default_max_torque = m_behaviour.defaultMaxTorque;
            m_icc.p_max_torques = MaxTorques();
            m_icc.p_compute_force_polytope = m_behaviour.ComputeForcePolytope;
        }

        private xde_types.vector_pair_ref_double MaxTorques()
        {
            var torques = new xde_types.vector_pair_ref_double { data = new XSMList<xde_types.pair_ref_double>() };
            // Entries without a resolved body are left out.
            foreach (var t in m_behaviour.maxTorques)
                if (t.body != null && t.body.Component != null)
                    torques.data.Add(new xde_types.pair_ref_double { first = t.body.Component.getId(), second = t.torque });
            return torques;
        }

        public override void Read()
        {
            m_icc.read_manipulability_eigenvalues(ref values);
            Copy(values, m_behaviour.manipulatibilityEigenValues);
            m_icc.read_manipulability_eigenvectors(ref vectors);
            Copy(vectors, m_behaviour.manipulatibilityEigenVectors);
            m_icc.read_mass_eigenvalues(ref values);
            Copy(values, m_behaviour.massEigenValues);
            m_icc.read_mass_eigenvectors(ref vectors);
            Copy(vectors, m_behaviour.massEigenVectors);
            // The polytope is read only while its computation is enabled, and the vertex list then
            // starts empty each step; while it is disabled, the last vertices stay in place.
            if (m_behaviour.ComputeForcePolytope)
            {
                m_icc.read_force_polytope(ref polytope);
                m_behaviour.forcePolytopeVertices.Clear();
                if (polytope?.vertices != null)
                    foreach (Vector3d v in polytope.vertices)
                        m_behaviour.forcePolytopeVertices.Add((Vector3)v);
            }
        }

        private static void Copy(xde_types.vector_double from, System.Collections.Generic.List<double> to)
        {
            // The target is cleared first, so a null source leaves it empty.
            to.Clear();
            if (from?.data != null)
                to.AddRange(from.data);
        }

        private static void Copy(xde_types.vector_vector3f from, System.Collections.Generic.List<Vector3> to)
        {
            to.Clear();
            if (from?.positions != null)
                to.AddRange(from.positions);
        }

        /// <summary>
        /// The frame of the body, in the world.
        /// </summary>
        public override void Write()
        {
            if (m_behaviour.body != null)
                m_icc.write_frame(Displacementd.FromTransformWorld(m_behaviour.body.transform));
        }

        public async void EnableForcePolytope(bool value)
        {
            // Does nothing before the client component exists; the flag then reaches the server
            // through Configure.
            if (m_icc != null)
                await m_icc.call_enableForcePolytopeComputationAsync(value);
        }

        public async Task UpdateMaxTorquesAsync()
        {
            if (m_icc == null)
                return;
            // The default is sent first so the listed bodies override it.
            await m_icc.call_setAllMaxTorquesAsync(m_behaviour.defaultMaxTorque);
            await m_icc.call_setMaxTorquesAsync(MaxTorques());
        }
    }
}
