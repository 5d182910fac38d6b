using System.Collections.Generic;
using UnityEngine;

namespace RalmeTor.Core.Collision.Monitoring
{
    /// <summary>
    /// Shows monitored contacts with three materials: active contact, inactive contact, and
    /// violated (interpenetrating) contact. The contacts are those reported by the contacts
    /// monitors of this object (of the scene when it has none): an arrow along the normal at each
    /// contact point, on body j (showJ) and on body i (showI).
    /// </summary>
    [AddComponentMenu("XDE/Collision/Xde Contacts Display")]
    public class XdeContactsDisplay : MonoBehaviour
    {
        /// <summary>How an arrow's length is computed.</summary>
        public enum ArrowSize
        {
            /// <summary>The state's scale.</summary>
            Constant,
            /// <summary>The state's scale times the gap at the point.</summary>
            Gap
        }

        public float scaleActive = 0.05f;
        public float scaleViolated = 0.05f;
        public float scaleInactive = 0.05f;
        public bool showI = true;
        public bool showJ = true;
        public ArrowSize size = ArrowSize.Constant;
        public Shader arrowShader;
        [Tooltip("Contact tolerance distance: an active contact whose gap is below minus this is violated")]
        public float tolerance = 0.001f;

        public Material materialActive;
        public Material materialInactive;
        public Material materialViolated;

        private readonly List<XdeContactsMonitor> m_monitors = new List<XdeContactsMonitor>();
        // the points of each contact reported; an ended contact stays shown as inactive until it starts again
        private readonly Dictionary<(XdeContactsMonitor, XdeRigidBody), xde_types.core.contact_bodypair> m_active = new Dictionary<(XdeContactsMonitor, XdeRigidBody), xde_types.core.contact_bodypair>();
        private readonly Dictionary<(XdeContactsMonitor, XdeRigidBody), xde_types.core.contact_bodypair> m_inactive = new Dictionary<(XdeContactsMonitor, XdeRigidBody), xde_types.core.contact_bodypair>();
        private XdeRigidBody m_started;
        private readonly List<Matrix4x4> m_arrowsActive = new List<Matrix4x4>();
        private readonly List<Matrix4x4> m_arrowsViolated = new List<Matrix4x4>();
        private readonly List<Matrix4x4> m_arrowsInactive = new List<Matrix4x4>();
        private Mesh m_arrowMesh;

        /// <summary>The arrows drawn in the last frame: active, violated and inactive.</summary>
        public int ArrowCount => m_arrowsActive.Count + m_arrowsViolated.Count + m_arrowsInactive.Count;

        /// <summary>
        /// The default materials: green active, grey inactive, red violated, instanced.
        /// </summary>
        public void ResetMaterial()
        {
            materialActive = MakeMaterial(Color.green);
            materialInactive = MakeMaterial(Color.grey);
            materialViolated = MakeMaterial(Color.red);
        }

        private Material MakeMaterial(Color c)
        {
            var m = new Material(arrowShader != null ? arrowShader : xde.unity.utils.XdeShaderCompat.FindLit("Diffuse"));
            m.color = c;
            m.enableInstancing = true;
            return m;
        }

        void Reset()
        {
            arrowShader = Resources.Load("ContactArrowShader") as Shader;
            ResetMaterial();
        }

        void Start()
        {
            m_monitors.AddRange(GetComponents<XdeContactsMonitor>());
            if (m_monitors.Count == 0)
                m_monitors.AddRange(FindObjectsByType<XdeContactsMonitor>(FindObjectsSortMode.None));
            foreach (XdeContactsMonitor monitor in m_monitors)
            {
                // a monitor raises OnBodyCollisionStart(other), then OnBodyCollision(points)
                monitor.OnBodyCollisionStart += other => m_started = other;
                monitor.OnBodyCollision += pair => { m_inactive.Remove((monitor, m_started)); m_active[(monitor, m_started)] = pair; };
                monitor.OnBodyCollisionEnd += other =>
                {
                    if (m_active.Remove((monitor, other), out var ended))
                        m_inactive[(monitor, other)] = ended;
                };
            }
            var arrow = Resources.Load("ContactArrow") as GameObject;
            m_arrowMesh = arrow != null ? arrow.GetComponent<MeshFilter>().sharedMesh : null;
            if (m_arrowMesh == null)
            {
                var prim = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                m_arrowMesh = prim.GetComponent<MeshFilter>().sharedMesh;
                DestroyImmediate(prim);
            }
            if (materialActive == null || materialInactive == null || materialViolated == null)
                ResetMaterial();
        }

        void Update()
        {
            m_arrowsActive.Clear();
            m_arrowsViolated.Clear();
            m_arrowsInactive.Clear();
            foreach (var pair in m_active.Values)
                foreach (var p in pair.points)
                    AddArrows(p, p.gap < -tolerance ? m_arrowsViolated : m_arrowsActive, p.gap < -tolerance ? scaleViolated : scaleActive);
            foreach (var pair in m_inactive.Values)
                foreach (var p in pair.points)
                    AddArrows(p, m_arrowsInactive, scaleInactive);
            Graphics.DrawMeshInstanced(m_arrowMesh, 0, materialActive, m_arrowsActive);
            Graphics.DrawMeshInstanced(m_arrowMesh, 0, materialViolated, m_arrowsViolated);
            Graphics.DrawMeshInstanced(m_arrowMesh, 0, materialInactive, m_arrowsInactive);
        }

        private void AddArrows(xde_types.core.contact_point p, List<Matrix4x4> arrows, float scale)
        {
            Vector3 a = p.a_j, n = p.n_j;
            if (n.sqrMagnitude < 1e-10f)
                return;
            float length = size == ArrowSize.Gap ? scale * Mathf.Abs((float)p.gap) : scale;
            Vector3 scaling = new Vector3(0.2f * scale, 0.2f * scale, length);
            // the arrow of body j points along its normal, the one of body i (at the gap along it) against it
            if (showJ)
                arrows.Add(Matrix4x4.TRS(a, Quaternion.LookRotation(n), scaling));
            if (showI)
                arrows.Add(Matrix4x4.TRS(a + (float)p.gap * n, Quaternion.LookRotation(-n), scaling));
        }
    }
}
