// Stand-in for the Unity engine: Renderer, MeshRenderer, MeshFilter, SkinnedMeshRenderer, LineRenderer, TrailRenderer as data holders.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    [DisallowMultipleComponent]
    public sealed class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
        /// Like Unity: the first read of mesh gives this filter its own copy of the shared mesh.
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null) { m_Mesh = new Mesh(); return m_Mesh; }
                if (!m_Instanced)
                {
                    m_Mesh = (Mesh)m_Mesh.CloneForInstantiate();
                    m_Mesh.name = m_Mesh.name.EndsWith(" Instance") ? m_Mesh.name : m_Mesh.name + " Instance";
                    m_Instanced = true;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; m_Instanced = true; }
        }
        [NonSerialized] bool m_Instanced;
    }

    public class Renderer : Component
    {
        bool m_Enabled = true;
        Material[] m_Materials = Array.Empty<Material>();
        [NonSerialized] bool[] m_Instanced = Array.Empty<bool>();

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials.Length == 0) m_Materials = new[] { value };
                else m_Materials[0] = value;
                Flags()[0] = false;
            }
        }
        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set { m_Materials = (Material[])(value ?? Array.Empty<Material>()).Clone(); m_Instanced = new bool[m_Materials.Length]; }
        }
        /// Like Unity: reading material gives this renderer its own copy ("name (Instance)") of the shared one.
        public Material material
        {
            get
            {
                if (m_Materials.Length == 0) return null;
                Instance(0);
                return m_Materials[0];
            }
            set => sharedMaterial = value;
        }
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++) Instance(i);
                return (Material[])m_Materials.Clone();
            }
            set { sharedMaterials = value; m_Instanced = Enumerable.Repeat(true, m_Materials.Length).ToArray(); }
        }
        bool[] Flags()
        {
            if (m_Instanced.Length != m_Materials.Length) m_Instanced = new bool[m_Materials.Length];
            return m_Instanced;
        }
        void Instance(int i)
        {
            if (Flags()[i] || m_Materials[i] == null) return;
            var m = new Material(m_Materials[i]);
            m.name = m_Materials[i].name + " (Instance)";
            m_Materials[i] = m;
            m_Instanced[i] = true;
        }

        internal virtual Bounds? LocalBounds() => null;

        public Bounds localBounds
        {
            get => LocalBounds() ?? new Bounds(Vector3.zero, Vector3.zero);
            // Setting does nothing in this stub, so the getter keeps reporting the computed box;
            // in Unity, assigning localBounds overrides the renderer's bounds.
            set { }
        }

        /// World-space axis-aligned box around what this renderer draws.
        public Bounds bounds
        {
            get
            {
                Bounds? lb = LocalBounds();
                if (lb == null) return new Bounds(transform.position, Vector3.zero);
                return TransformBounds(lb.Value, transform.localToWorldMatrix);
            }
            // Setting does nothing in this stub, so the getter keeps computing the box; in Unity,
            // assigning bounds overrides the world-space bounds until they are reset.
            set { }
        }

        internal static Bounds TransformBounds(Bounds b, Matrix4x4 m)
        {
            Vector3 c = m.MultiplyPoint3x4(b.center);
            Vector3 e = b.extents;
            var ext = new Vector3(
                Math.Abs(m.m00) * e.x + Math.Abs(m.m01) * e.y + Math.Abs(m.m02) * e.z,
                Math.Abs(m.m10) * e.x + Math.Abs(m.m11) * e.y + Math.Abs(m.m12) * e.z,
                Math.Abs(m.m20) * e.x + Math.Abs(m.m21) * e.y + Math.Abs(m.m22) * e.z);
            return new Bounds(c, ext * 2f);
        }
    }

    public sealed class MeshRenderer : Renderer
    {
        internal override Bounds? LocalBounds() => GetComponent<MeshFilter>()?.sharedMesh?.bounds;
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = Array.Empty<Transform>();
        readonly Dictionary<int, float> m_Weights = new Dictionary<int, float>();
        internal override Bounds? LocalBounds() => sharedMesh?.bounds;
    }

    public sealed class LineRenderer : Renderer
    {
        static Material s_DefaultLine;
        /// Like Unity: a new line renderer has the points (0,0,0) and (0,0,1) and the built-in "Default-Line" material.
        readonly List<Vector3> m_Positions = new List<Vector3> { Vector3.zero, Vector3.forward };
        public LineRenderer()
        {
            if (s_DefaultLine == null) s_DefaultLine = new Material(Shader.Find("Legacy Shaders/Particles/Alpha Blended Premultiply")) { name = "Default-Line" };
            sharedMaterial = s_DefaultLine;
        }

        public int positionCount
        {
            get => m_Positions.Count;
            set
            {
                if (value < 0) value = 0;
                while (m_Positions.Count > value) m_Positions.RemoveAt(m_Positions.Count - 1);
                while (m_Positions.Count < value) m_Positions.Add(Vector3.zero);
            }
        }
        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Count) { Debug.LogError("LineRenderer.SetPosition index out of bounds!"); return; }
            m_Positions[index] = position;
        }
        public Vector3 GetPosition(int index) => index >= 0 && index < m_Positions.Count ? m_Positions[index] : Vector3.zero;
        public void SetPositions(Vector3[] positions)
        {
            for (int i = 0; i < positions.Length && i < m_Positions.Count; i++) m_Positions[i] = positions[i];
        }
        public void SetPositions(List<Vector3> positions) => SetPositions(positions.ToArray());
        public void Simplify(float tolerance)
        {
            if (m_Positions.Count < 3) return;
            var keep = new bool[m_Positions.Count];
            keep[0] = keep[m_Positions.Count - 1] = true;
            SimplifyRange(0, m_Positions.Count - 1, tolerance, keep);
            var kept = m_Positions.Where((p, i) => keep[i]).ToList();
            m_Positions.Clear();
            m_Positions.AddRange(kept);
        }
        void SimplifyRange(int a, int b, float tol, bool[] keep)
        {
            float maxD = -1f; int idx = -1;
            Vector3 pa = m_Positions[a], pb = m_Positions[b];
            for (int i = a + 1; i < b; i++)
            {
                Vector3 p = m_Positions[i];
                Vector3 ab = pb - pa;
                float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(p - pa, ab) / ab.sqrMagnitude) : 0f;
                float d = Vector3.Distance(p, pa + ab * t);
                if (d > maxD) { maxD = d; idx = i; }
            }
            if (idx >= 0 && maxD > tol)
            {
                keep[idx] = true;
                SimplifyRange(a, idx, tol, keep);
                SimplifyRange(idx, b, tol, keep);
            }
        }

        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;

        internal override Bounds? LocalBounds()
        {
            if (m_Positions.Count == 0) return null;
            var b = new Bounds(m_Positions[0], Vector3.zero);
            foreach (Vector3 p in m_Positions) b.Encapsulate(p);
            return b;
        }
        public new Bounds bounds
        {
            get
            {
                if (m_Positions.Count == 0) return new Bounds(transform.position, Vector3.zero);
                if (useWorldSpace) return LocalBounds().Value;
                return TransformBounds(LocalBounds().Value, transform.localToWorldMatrix);
            }
        }
    }

    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        /// <summary>
        /// Empty in this stub, which keeps no trail points; Unity's Clear removes every point of
        /// the trail.
        /// </summary>
        public void Clear() { }
    }
}
