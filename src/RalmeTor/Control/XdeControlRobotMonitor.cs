/*
 * Inspector-facing behaviours for robot monitoring and model export. XdeControlRobotMonitor holds
 * the monitor's settings and the values its component reads back each step, and forwards setting
 * changes to the server while a client component exists. XdeControlRobotMonitorExporter writes
 * those values to a CSV file. XdeControlUrdfExporter asks the server to write the control model as
 * URDF, and outside play mode it runs the export on a local server with the model's dependencies.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using RalmeTor.Control.Component;

namespace RalmeTor.Control
{
    /// <summary>
    /// Monitors a frame of a control model (the body): manipulability and mass ellipsoids, and the
    /// force polytope the joint torques allow, bounded by the maximum torques.
    /// </summary>
    [AddComponentMenu("XDE/Control/Control Robot Monitor")]
    public class XdeControlRobotMonitor : XdeBehaviour
    {
        [Serializable]
        public class MaxTorque
        {
            public XdeRigidBody body;
            public double torque;
        }

        [Inject]
        UCControlRobotMonitor m_component;

        public XdeControlModel model;
        [Tooltip("Body whose frame is monitored")]
        public XdeRigidBody body;
        public double defaultMaxTorque = 50;
        public List<MaxTorque> maxTorques = new List<MaxTorque>();
        [SerializeField] bool computeForcePolytope = false;

        [ReadOnly] public List<double> manipulatibilityEigenValues = new List<double>();
        [ReadOnly] public List<Vector3> manipulatibilityEigenVectors = new List<Vector3>();
        [ReadOnly] public List<double> massEigenValues = new List<double>();
        [ReadOnly] public List<Vector3> massEigenVectors = new List<Vector3>();
        [ReadOnly] public List<Vector3> forcePolytopeVertices = new List<Vector3>();

        public override IUnityComponent UnityComponent => m_component;

        [Inject]
        void Register()
        {
            // A behaviour that is disabled when injection runs is not registered with its
            // component.
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        void Reset()
        {
            // Defaults to the model of a parent and to the body on this GameObject.
            model = GetComponentInParent<XdeControlModel>();
            body = GetComponent<XdeRigidBody>();
        }

        /// <summary>
        /// True only while a client component exists; before that, changes are only stored and
        /// reach the server through the component's Configure.
        /// </summary>
        private bool HasComponent => m_component != null && m_component.ClientComponent != null;

        public bool ComputeForcePolytope
        {
            get => computeForcePolytope;
            set
            {
                // The field is set first so that a Configure run later sees the new value.
                computeForcePolytope = value;
                if (HasComponent)
                    m_component.EnableForcePolytope(value);
            }
        }

        public async void UpdateMaxTorques()
        {
            if (HasComponent)
                await m_component.UpdateMaxTorquesAsync();
        }
    }

    /// <summary>
    /// Writes the values of a robot monitor as CSV lines: a header, then one line per WriteLine.
    /// </summary>
    [AddComponentMenu("XDE/Control/Control Robot Monitor Exporter")]
    public class XdeControlRobotMonitorExporter : MonoBehaviour
    {
        public XdeControlRobotMonitor monitor;
        public string exportFile = "";

        private StreamWriter writer;

        public bool IsExporting => writer != null;

        void Reset()
        {
            monitor = GetComponent<XdeControlRobotMonitor>();
        }

        public void BeginExport()
        {
            if (monitor == null || string.IsNullOrEmpty(exportFile))
            {
                Debug.LogError("Robot monitor export needs a monitor and a file", this);
                return;
            }
            // Opens with truncation, so each BeginExport starts a new file that holds only the
            // header.
            writer = new StreamWriter(exportFile, false, Encoding.UTF8);
            writer.WriteLine("time;manipulability eigenvalues;mass eigenvalues;force polytope vertices");
        }

        public void WriteLine()
        {
            // Without an open export, the line goes to a file opened just for it and then closed;
            // because BeginExport truncates, that file then holds only the header and this line.
            bool once = writer == null;
            if (once)
                BeginExport();
            if (writer == null)
                return;
            // The last column holds the number of polytope vertices, not their positions.
            writer.WriteLine(string.Join(";", Time.time.ToString(CultureInfo.InvariantCulture),
                Join(monitor.manipulatibilityEigenValues), Join(monitor.massEigenValues), monitor.forcePolytopeVertices.Count.ToString()));
            if (once)
                EndExport();
        }

        public void EndExport()
        {
            writer?.Dispose();
            writer = null;
        }

        void OnDestroy()
        {
            EndExport();
        }

        private static string Join(List<double> values)
        {
            var parts = new List<string>();
            foreach (double v in values)
                parts.Add(v.ToString(CultureInfo.InvariantCulture));
            // The values of one cell are separated by spaces and written in the invariant culture.
            return string.Join(" ", parts);
        }
    }

    /// <summary>
    /// Exports the server's control model as a URDF file: on the running simulation, or on a
    /// local server outside play mode.
    /// </summary>
    [AddComponentMenu("XDE/Control/Control Urdf Exporter")]
    public class XdeControlUrdfExporter : XdeSuperBehaviour
    {
        public XdeControlModel model;
        public string fileName = "";

        public override IUnityComponent UnityComponent => null;

        void Reset()
        {
            model = GetComponent<XdeControlModel>();
        }

        public async void ExportModel()
        {
            await ExportModelAsync();
        }

        public async Task<bool> ExportModelAsync()
        {
            if (model == null || string.IsNullOrEmpty(fileName))
            {
                Debug.LogError("URDF export needs a control model and a file", this);
                return false;
            }
            // During a simulation the running component exports directly.
            if (model.Component?.ClientComponent != null)
                return await model.Component.ClientComponent.call_exportUrdfAsync(fileName);
            bool exported = false;
            // Otherwise the export runs on the resolve component in a local server; the result is
            // true only if that run succeeded and the export reported success.
            bool ran = await RunInLocalServerAsync(async () => exported = await model.ComponentForResolve.ClientComponent.call_exportUrdfAsync(fileName), null);
            return ran && exported;
        }

        /// <summary>
        /// The model, its bodies with their colliders, and their joints.
        /// </summary>
        public override IXdeEditorBehaviour[] GetDependenciesForResolve()
        {
            var result = new List<IXdeEditorBehaviour>();
            if (model == null)
                return result.ToArray();
            // Bodies is refreshed first so the list matches the current model.
            model.UpdateBodies();
            var bodies = new List<XdeRigidBody>(model.Bodies);
            // The root body goes first, each body is followed by its own dependencies and its
            // joint, and the model is added after all its bodies.
            if (model.rootBody != null)
                bodies.Insert(0, model.rootBody);
            foreach (XdeRigidBody b in bodies)
            {
                result.Add(b);
                result.AddRange(b.GetDependenciesForResolve());
                if (b.GetComponent<XdeJoint>() is IXdeEditorBehaviour joint)
                    result.Add(joint);
            }
            result.Add(model);
            return result.ToArray();
        }

        public override IUnitySuperComponent GetSuperComponentForResolve() => null;
    }
}
