using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using UnityEngine;

namespace RalmeTor.Core.Utils
{
    /// <summary>
    /// Calibrates a tracking frame (deviceRef, the parent space of a tracked deviceNode) against
    /// the world (worldRef): in Frame mode the tracked node is made to coincide with worldNode
    /// (once, or continuously every calibTimestep); in Points mode the tracked node is brought to
    /// each of worldNodes in turn and the frame is the best rigid fit of the point pairs. The
    /// result (deviceRef in worldRef) moves deviceRef when moveDeviceRef, and is saved to and read
    /// from calibFile.
    /// </summary>
    [AddComponentMenu("XDE/Utils/Xde Calibration Tool")]
    public class XdeCalibrationTool : MonoBehaviour
    {
        public enum CalibrationMode { Frame, Points }

        [Tooltip("The tool runs from the start; otherwise enable it when needed")]
        public bool enableAtStart = true;
        public CalibrationMode mode;
        public Transform worldNode;
        public Transform[] worldNodes = new Transform[0];
        public Transform worldRef;
        public Transform deviceNode;
        public Transform deviceRef;
        public bool moveDeviceRef = true;
        [Tooltip("Placed at the tracked node's calibrated pose")]
        public Transform model;
        public bool continuousCalib;
        [Tooltip("Period of the continuous calibration (s)")]
        public float calibTimestep = 0.1f;
        public string calibFile = "";

        [SerializeField, HideInInspector] private Vector3 calibPosition;
        [SerializeField, HideInInspector] private Quaternion calibRotation = Quaternion.identity;

        private readonly List<Vector3> m_devicePoints = new List<Vector3>();
        private float m_lastCalib;

        /// <summary>
        /// The index in worldNodes of the next point to take.
        /// </summary>
        public int CalibrationPointId => m_devicePoints.Count;

        private void Awake()
        {
            if (!enableAtStart)
                enabled = false;
        }

        private void Update()
        {
            if (mode == CalibrationMode.Frame && continuousCalib && Time.time - m_lastCalib >= calibTimestep)
                Calibrate();
        }

        /// <summary>
        /// The tracked node's position in the tracking frame, scaled as the frame is.
        /// </summary>
        private Vector3 NodeInDevice() => Vector3.Scale(deviceRef.lossyScale, deviceRef.InverseTransformPoint(deviceNode.position));

        private Vector3 ToWorldRef(Vector3 p) => worldRef != null ? worldRef.InverseTransformPoint(p) : p;

        /// <summary>
        /// Frame mode: the tracking frame for which the tracked node is at worldNode.
        /// </summary>
        public void Calibrate()
        {
            m_lastCalib = Time.time;
            if (deviceRef == null || deviceNode == null || worldNode == null)
                return;
            Quaternion nodeRotation = Quaternion.Inverse(deviceRef.rotation) * deviceNode.rotation;
            Quaternion rotation = worldNode.rotation * Quaternion.Inverse(nodeRotation);
            Vector3 position = worldNode.position - rotation * NodeInDevice();
            calibRotation = worldRef != null ? Quaternion.Inverse(worldRef.rotation) * rotation : rotation;
            calibPosition = ToWorldRef(position);
            Apply();
        }

        /// <summary>
        /// Points mode: takes the tracked node's position for the current world node; after the
        /// last one, fits the tracking frame and starts again.
        /// </summary>
        public void NewCalibrationPoint()
        {
            if (deviceRef == null || deviceNode == null || worldNodes.Length == 0)
                return;
            m_devicePoints.Add(NodeInDevice());
            if (m_devicePoints.Count < worldNodes.Length)
                return;
            var world = new List<Vector3>();
            foreach (Transform t in worldNodes)
                world.Add(t != null ? ToWorldRef(t.position) : Vector3.zero);
            FitRigid(m_devicePoints, world, out calibRotation, out calibPosition);
            m_devicePoints.Clear();
            Apply();
        }

        /// <summary>
        /// Best rotation and translation taking the points d onto the points w (least squares, by
        /// Horn's quaternion method: the quaternion is the main eigenvector of N).
        /// </summary>
        private static void FitRigid(List<Vector3> d, List<Vector3> w, out Quaternion rotation, out Vector3 translation)
        {
            Vector3 cd = Vector3.zero, cw = Vector3.zero;
            for (int i = 0; i < d.Count; i++) { cd += d[i]; cw += w[i]; }
            cd /= d.Count; cw /= d.Count;
            var s = new double[3, 3];
            for (int i = 0; i < d.Count; i++)
            {
                Vector3 a = d[i] - cd, b = w[i] - cw;
                for (int r = 0; r < 3; r++)
                    for (int c = 0; c < 3; c++)
                        s[r, c] += a[r] * b[c];
            }
            double[,] n =
            {
                { s[0,0] + s[1,1] + s[2,2], s[1,2] - s[2,1], s[2,0] - s[0,2], s[0,1] - s[1,0] },
                { s[1,2] - s[2,1], s[0,0] - s[1,1] - s[2,2], s[0,1] + s[1,0], s[2,0] + s[0,2] },
                { s[2,0] - s[0,2], s[0,1] + s[1,0], -s[0,0] + s[1,1] - s[2,2], s[1,2] + s[2,1] },
                { s[0,1] - s[1,0], s[2,0] + s[0,2], s[1,2] + s[2,1], -s[0,0] - s[1,1] + s[2,2] },
            };
            // power iteration on N + shift I (shift > |eigenvalues|) gives the largest eigenvalue's vector
            double shift = 0;
            foreach (double x in n) shift += System.Math.Abs(x);
            double[] q = { 1, 0, 0, 0 };
            for (int it = 0; it < 200; it++)
            {
                var next = new double[4];
                for (int r = 0; r < 4; r++)
                {
                    next[r] = shift * q[r];
                    for (int c = 0; c < 4; c++)
                        next[r] += n[r, c] * q[c];
                }
                double norm = System.Math.Sqrt(next[0] * next[0] + next[1] * next[1] + next[2] * next[2] + next[3] * next[3]);
                if (norm == 0)
                    break;
                for (int r = 0; r < 4; r++)
                    q[r] = next[r] / norm;
            }
            rotation = new Quaternion((float)q[1], (float)q[2], (float)q[3], (float)q[0]);
            translation = cw - rotation * cd;
        }

        private void Apply()
        {
            Vector3 position = worldRef != null ? worldRef.TransformPoint(calibPosition) : calibPosition;
            Quaternion rotation = worldRef != null ? worldRef.rotation * calibRotation : calibRotation;
            if (moveDeviceRef && deviceRef != null)
                deviceRef.SetPositionAndRotation(position, rotation);
            if (model != null && deviceNode != null && deviceRef != null)
            {
                Quaternion nodeRotation = Quaternion.Inverse(deviceRef.rotation) * deviceNode.rotation;
                model.SetPositionAndRotation(position + rotation * NodeInDevice(), rotation * nodeRotation);
            }
        }

        /// <summary>
        /// Writes the calibration (the tracking frame in the world reference) to calibFile.
        /// </summary>
        public void ExportCalibration()
        {
            var doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Calibration");
            doc.AppendChild(root);
            XmlElement p = doc.CreateElement("Position");
            p.SetAttribute("x", F(calibPosition.x)); p.SetAttribute("y", F(calibPosition.y)); p.SetAttribute("z", F(calibPosition.z));
            root.AppendChild(p);
            XmlElement r = doc.CreateElement("Rotation");
            r.SetAttribute("x", F(calibRotation.x)); r.SetAttribute("y", F(calibRotation.y)); r.SetAttribute("z", F(calibRotation.z)); r.SetAttribute("w", F(calibRotation.w));
            root.AppendChild(r);
            doc.Save(calibFile);
        }

        /// <summary>
        /// Reads the calibration from calibFile and applies it.
        /// </summary>
        public void ImportCalibration()
        {
            if (!File.Exists(calibFile))
            {
                Debug.LogWarning("Calibration file not found: " + calibFile, this);
                return;
            }
            var doc = new XmlDocument();
            doc.Load(calibFile);
            XmlElement p = doc.DocumentElement["Position"], r = doc.DocumentElement["Rotation"];
            calibPosition = new Vector3(G(p, "x"), G(p, "y"), G(p, "z"));
            calibRotation = new Quaternion(G(r, "x"), G(r, "y"), G(r, "z"), G(r, "w"));
            Apply();
        }

        private static string F(float v) => v.ToString("R", CultureInfo.InvariantCulture);

        private static float G(XmlElement e, string name) => float.Parse(e.GetAttribute(name), CultureInfo.InvariantCulture);
    }
}
