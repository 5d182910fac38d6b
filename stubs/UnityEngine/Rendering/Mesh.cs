// Stand-in for the Unity engine: UnityEngine.Mesh as data (vertices, index buffers per sub-mesh, normals, uv, colors, bounds).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public sealed partial class Mesh : Object
    {
        [Serializable] internal sealed class SubMesh // its index buffer kept in a mesh asset's text form
        {
            public int[] indices = Array.Empty<int>();
            public MeshTopology topology = MeshTopology.Triangles;
            public int baseVertex;
            public SubMesh Clone() => new SubMesh { indices = (int[])indices.Clone(), topology = topology, baseVertex = baseVertex };
        }

        Vector3[] m_Vertices = Array.Empty<Vector3>();
        Vector3[] m_Normals = Array.Empty<Vector3>();
        Vector4[] m_Tangents = Array.Empty<Vector4>();
        Color[] m_Colors = Array.Empty<Color>();
        Vector4[][] m_UVs = new Vector4[8][];
        int[] m_UVDims = new int[8];
        List<SubMesh> m_SubMeshes = new List<SubMesh> { new SubMesh() };
        Bounds m_Bounds;
        IndexFormat m_IndexFormat = IndexFormat.UInt16;

        public Mesh() { name = string.Empty; }

        internal override Object CloneForInstantiate()
        {
            var m = new Mesh { name = name };
            m.m_Vertices = (Vector3[])m_Vertices.Clone();
            m.m_Normals = (Vector3[])m_Normals.Clone();
            m.m_Tangents = (Vector4[])m_Tangents.Clone();
            m.m_Colors = (Color[])m_Colors.Clone();
            for (int i = 0; i < 8; i++) m.m_UVs[i] = (Vector4[])m_UVs[i]?.Clone();
            m.m_UVDims = (int[])m_UVDims.Clone();
            m.m_SubMeshes = m_SubMeshes.Select(s => s.Clone()).ToList();
            m.m_Bounds = m_Bounds;
            m.m_IndexFormat = m_IndexFormat;
            return m;
        }

        /// <summary>
        /// This is always true in this stub, even after UploadMeshData(true). In Unity, a mesh
        /// imported without Read/Write enabled, or uploaded with markNoLongerReadable set, reports
        /// false.
        /// </summary>
        public bool isReadable => true;
        public int vertexCount => m_Vertices.Length;
        public IndexFormat indexFormat { get => m_IndexFormat; set => m_IndexFormat = value; }
        public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }

        public int subMeshCount
        {
            get => m_SubMeshes.Count;
            set
            {
                if (value < 0) throw new ArgumentOutOfRangeException(nameof(value));
                while (m_SubMeshes.Count > value) m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1);
                while (m_SubMeshes.Count < value) m_SubMeshes.Add(new SubMesh());
            }
        }

        void CheckLength<T>(T[] arr, string what)
        {
            if (arr.Length != 0 && arr.Length != m_Vertices.Length)
                Debug.LogError("Mesh." + what + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
        }

        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set => SetVertices(value);
        }
        public Vector3[] normals
        {
            get => (Vector3[])m_Normals.Clone();
            set { value ??= Array.Empty<Vector3>(); CheckLength(value, "normals"); m_Normals = (Vector3[])value.Clone(); }
        }
        public Vector4[] tangents
        {
            get => (Vector4[])m_Tangents.Clone();
            set { value ??= Array.Empty<Vector4>(); CheckLength(value, "tangents"); m_Tangents = (Vector4[])value.Clone(); }
        }
        public Color[] colors
        {
            get => (Color[])m_Colors.Clone();
            set { value ??= Array.Empty<Color>(); CheckLength(value, "colors"); m_Colors = (Color[])value.Clone(); }
        }
        public Color32[] colors32
        {
            get => m_Colors.Select(c => (Color32)c).ToArray();
            set { value ??= Array.Empty<Color32>(); CheckLength(value, "colors32"); m_Colors = value.Select(c => (Color)c).ToArray(); }
        }
        Vector2[] GetUV2(int ch) => m_UVs[ch]?.Select(v => new Vector2(v.x, v.y)).ToArray() ?? Array.Empty<Vector2>();
        void SetUV2(int ch, Vector2[] value)
        {
            value ??= Array.Empty<Vector2>();
            CheckLength(value, "uv");
            m_UVs[ch] = value.Select(v => new Vector4(v.x, v.y, 0f, 0f)).ToArray();
            m_UVDims[ch] = 2;
        }
        public Vector2[] uv { get => GetUV2(0); set => SetUV2(0, value); }

        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (SubMesh s in m_SubMeshes)
                    if (s.topology == MeshTopology.Triangles) all.AddRange(s.indices.Select(i => i + s.baseVertex));
                return all.ToArray();
            }
            set
            {
                value ??= Array.Empty<int>();
                CheckIndices(value);
                m_SubMeshes = new List<SubMesh> { new SubMesh { indices = (int[])value.Clone() } };
                RecalculateBounds();
            }
        }

        /// <summary>
        /// Out-of-range indices throw ArgumentException here before anything is stored, so the mesh
        /// is left unchanged. Unity instead logs an error about indices referencing out-of-bounds
        /// vertices and does not throw.
        /// </summary>
        void CheckIndices(IEnumerable<int> indices)
        {
            foreach (int i in indices)
                if (i < 0 || i >= m_Vertices.Length)
                    throw new ArgumentException("Mesh '" + name + "': index " + i + " is out of bounds (vertex count " + m_Vertices.Length + ").");
        }

        // ---- setters/getters by list ----
        public void SetVertices(Vector3[] inVertices) => SetVertices((IEnumerable<Vector3>)inVertices ?? Array.Empty<Vector3>());
        public void SetVertices(List<Vector3> inVertices) => SetVertices((IEnumerable<Vector3>)inVertices);
        public void SetVertices(Vector3[] inVertices, int start, int length) => SetVertices(inVertices.Skip(start).Take(length));
        public void SetVertices(List<Vector3> inVertices, int start, int length) => SetVertices(inVertices.Skip(start).Take(length));
        public void SetVertices<T>(Unity.Collections.NativeArray<T> inVertices) where T : struct => SetVertices(inVertices.Reinterpret<Vector3>().ToArray());
        void SetVertices(IEnumerable<Vector3> v)
        {
            Vector3[] nv = v.ToArray();
            if (nv.Length != m_Vertices.Length)
            {
                if (m_Normals.Length != 0) m_Normals = Resize(m_Normals, nv.Length);
                if (m_Tangents.Length != 0) m_Tangents = Resize(m_Tangents, nv.Length);
                if (m_Colors.Length != 0) m_Colors = Resize(m_Colors, nv.Length);
                for (int i = 0; i < 8; i++) if (m_UVs[i] != null && m_UVs[i].Length != 0) m_UVs[i] = Resize(m_UVs[i], nv.Length);
            }
            m_Vertices = nv;
        }
        static T[] Resize<T>(T[] a, int n) { var r = new T[n]; Array.Copy(a, r, Math.Min(a.Length, n)); return r; }

        public void GetVertices(List<Vector3> vertices) { vertices.Clear(); vertices.AddRange(m_Vertices); }
        public void SetNormals(Vector3[] inNormals) => normals = inNormals;
        public void SetNormals(List<Vector3> inNormals) => normals = inNormals.ToArray();
        public void SetUVs(int channel, Vector2[] uvs) => SetUV2(channel, uvs);
        public void SetUVs(int channel, List<Vector2> uvs) => SetUV2(channel, uvs.ToArray());
        public void SetUVs(int channel, List<Vector3> uvs) { m_UVs[channel] = uvs.Select(v => new Vector4(v.x, v.y, v.z, 0f)).ToArray(); m_UVDims[channel] = 3; }
        public void SetUVs(int channel, Vector3[] uvs) => SetUVs(channel, uvs.ToList());
        public void SetUVs(int channel, List<Vector4> uvs) { m_UVs[channel] = uvs.ToArray(); m_UVDims[channel] = 4; }
        public void SetUVs(int channel, Vector4[] uvs) => SetUVs(channel, uvs.ToList());

        // ---- sub-meshes ----
        SubMesh Sub(int submesh)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Count)
                throw new IndexOutOfRangeException("Mesh '" + name + "': submesh index " + submesh + " is out of bounds (" + m_SubMeshes.Count + ").");
            return m_SubMeshes[submesh];
        }
        public MeshTopology GetTopology(int submesh) => Sub(submesh).topology;
        public int[] GetTriangles(int submesh) => GetTriangles(submesh, true);
        public int[] GetTriangles(int submesh, bool applyBaseVertex)
        {
            SubMesh s = Sub(submesh);
            if (s.topology != MeshTopology.Triangles) return Array.Empty<int>();
            return s.indices.Select(i => applyBaseVertex ? i + s.baseVertex : i).ToArray();
        }
        public void GetTriangles(List<int> triangles, int submesh) { triangles.Clear(); triangles.AddRange(GetTriangles(submesh)); }
        public int[] GetIndices(int submesh) => GetIndices(submesh, true);
        public int[] GetIndices(int submesh, bool applyBaseVertex)
        {
            SubMesh s = Sub(submesh);
            return s.indices.Select(i => applyBaseVertex ? i + s.baseVertex : i).ToArray();
        }
        public void GetIndices(List<int> indices, int submesh) { indices.Clear(); indices.AddRange(GetIndices(submesh)); }
        public void GetIndices(List<int> indices, int submesh, bool applyBaseVertex) { indices.Clear(); indices.AddRange(GetIndices(submesh, applyBaseVertex)); }
        public uint GetIndexCount(int submesh) => (uint)Sub(submesh).indices.Length;
        public uint GetIndexStart(int submesh)
        {
            uint start = 0;
            for (int i = 0; i < submesh; i++) start += (uint)m_SubMeshes[i].indices.Length;
            return start;
        }

        public void SetTriangles(int[] triangles, int submesh) => SetIndices(triangles, MeshTopology.Triangles, submesh, true, 0);
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds) => SetIndices(triangles, MeshTopology.Triangles, submesh, calculateBounds, 0);
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds, int baseVertex) => SetIndices(triangles, MeshTopology.Triangles, submesh, calculateBounds, baseVertex);
        public void SetTriangles(List<int> triangles, int submesh) => SetIndices(triangles.ToArray(), MeshTopology.Triangles, submesh, true, 0);
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds) => SetIndices(triangles.ToArray(), MeshTopology.Triangles, submesh, calculateBounds, 0);
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) => SetIndices(indices, topology, submesh, true, 0);
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds) => SetIndices(indices, topology, submesh, calculateBounds, 0);
        public void SetIndices(List<int> indices, MeshTopology topology, int submesh) => SetIndices(indices.ToArray(), topology, submesh, true, 0);
        public void SetIndices(List<int> indices, MeshTopology topology, int submesh, bool calculateBounds) => SetIndices(indices.ToArray(), topology, submesh, calculateBounds, 0);
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds, int baseVertex)
        {
            indices ??= Array.Empty<int>();
            if (submesh < 0) throw new IndexOutOfRangeException("submesh");
            if (submesh >= m_SubMeshes.Count)
            {
                Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
                return;
            }
            CheckIndices(indices.Select(i => i + baseVertex));
            m_SubMeshes[submesh] = new SubMesh { indices = (int[])indices.Clone(), topology = topology, baseVertex = baseVertex };
            if (calculateBounds) RecalculateBounds();
        }

        public SubMeshDescriptor GetSubMesh(int index)
        {
            SubMesh s = Sub(index);
            // The descriptor here carries the whole mesh's bounds and vertex count. In Unity these
            // describe only the vertex range and extent that this sub-mesh uses.
            return new SubMeshDescriptor((int)GetIndexStart(index), s.indices.Length, s.topology) { baseVertex = s.baseVertex, bounds = m_Bounds, vertexCount = m_Vertices.Length };
        }

        /// Sets sub-mesh index as the range [indexStart, indexStart + indexCount) of the mesh's whole index buffer.
        public void SetSubMesh(int index, SubMeshDescriptor desc, MeshUpdateFlags flags = MeshUpdateFlags.Default)
        {
            int[] flat = m_SubMeshes.SelectMany(s => s.indices).ToArray();
            if (desc.indexStart < 0 || desc.indexStart + desc.indexCount > flat.Length)
                throw new ArgumentException("SubMesh indices are out of bounds of the index buffer.");
            Sub(index);
            m_SubMeshes[index] = new SubMesh { indices = flat.Skip(desc.indexStart).Take(desc.indexCount).ToArray(), topology = desc.topology, baseVertex = desc.baseVertex };
            if ((flags & MeshUpdateFlags.DontRecalculateBounds) == 0) RecalculateBounds();
        }

        // ---- computations ----
        public void RecalculateBounds() => RecalculateBounds(MeshUpdateFlags.Default);
        public void RecalculateBounds(MeshUpdateFlags flags)
        {
            if (m_Vertices.Length == 0) { m_Bounds = default; return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public void RecalculateNormals() => RecalculateNormals(MeshUpdateFlags.Default);
        public void RecalculateNormals(MeshUpdateFlags flags)
        {
            var n = new Vector3[m_Vertices.Length];
            foreach (SubMesh s in m_SubMeshes)
            {
                if (s.topology != MeshTopology.Triangles && s.topology != MeshTopology.Quads) continue;
                int step = s.topology == MeshTopology.Triangles ? 3 : 4;
                for (int i = 0; i + step - 1 < s.indices.Length; i += step)
                {
                    int a = s.indices[i] + s.baseVertex, b = s.indices[i + 1] + s.baseVertex, c = s.indices[i + 2] + s.baseVertex;
                    Vector3 fn = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                    for (int k = 0; k < step; k++) n[s.indices[i + k] + s.baseVertex] += fn;
                }
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        public void RecalculateTangents() => RecalculateTangents(MeshUpdateFlags.Default);
        public void RecalculateTangents(MeshUpdateFlags flags)
        {
            if (m_Normals.Length != m_Vertices.Length) RecalculateNormals();
            // Tangents here ignore the UVs. Each one is the normal crossed with up (or with right
            // when the normal is nearly vertical), normalized, with w = -1, so a normal of (0,0,1)
            // gives (-1,0,0,-1). Unity derives tangents from UV channel 0 and the triangles.
            m_Tangents = m_Normals.Select(nv =>
            {
                Vector3 t = Vector3.Cross(nv, Math.Abs(nv.y) < 0.99f ? Vector3.up : Vector3.right).normalized;
                return new Vector4(t.x, t.y, t.z, -1f);
            }).ToArray();
        }

        public void Clear() => Clear(true);
        /// <summary>
        /// keepVertexLayout is ignored in this stub, and every attribute and the sub-mesh list are
        /// reset either way. Unity keeps the vertex attribute layout only when the flag is true.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = Array.Empty<Vector3>();
            m_Normals = Array.Empty<Vector3>();
            m_Tangents = Array.Empty<Vector4>();
            m_Colors = Array.Empty<Color>();
            m_UVs = new Vector4[8][];
            m_SubMeshes = new List<SubMesh> { new SubMesh() };
            m_Bounds = default;
        }

        public void MarkDynamic() { }
        /// <summary>
        /// This does nothing in this stub, and the data stays readable even with
        /// markNoLongerReadable true. Unity then frees the CPU copy, so later reads of vertices or
        /// indices fail.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) { }

        public void CombineMeshes(CombineInstance[] combine) => CombineMeshes(combine, true, true, false);
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes) => CombineMeshes(combine, mergeSubMeshes, true, false);
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices) => CombineMeshes(combine, mergeSubMeshes, useMatrices, false);
        /// <summary>
        /// hasLightmapData is ignored here, and only UV channel 0 is combined, because Clear drops
        /// the other channels. Unity merges all UV channels, and when hasLightmapData is true it
        /// applies each instance's lightmap scale and offset to the lightmap UVs.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices, bool hasLightmapData)
        {
            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var tans = new List<Vector4>();
            var cols = new List<Color>();
            var uv0 = new List<Vector2>();
            bool allNormals = true, allTangents = true, anyColors = false, allUV = true;
            foreach (CombineInstance ci in combine)
            {
                if (ci.mesh == null) continue;
                allNormals &= ci.mesh.m_Normals.Length == ci.mesh.vertexCount;
                allTangents &= ci.mesh.m_Tangents.Length == ci.mesh.vertexCount;
                allUV &= ci.mesh.m_UVs[0]?.Length == ci.mesh.vertexCount;
                anyColors |= ci.mesh.m_Colors.Length == ci.mesh.vertexCount;
            }
            var merged = new List<int>();
            var subs = new List<SubMesh>();
            MeshTopology mergedTopology = MeshTopology.Triangles;
            foreach (CombineInstance ci in combine)
            {
                Mesh m = ci.mesh;
                if (m == null) continue;
                int offset = verts.Count;
                Matrix4x4 mat = useMatrices ? ci.transform : Matrix4x4.identity;
                Matrix4x4 nmat = Matrix4x4.Transpose(Matrix4x4.Inverse(mat));
                verts.AddRange(m.m_Vertices.Select(v => mat.MultiplyPoint3x4(v)));
                if (allNormals) norms.AddRange(m.m_Normals.Select(v => nmat.MultiplyVector(v).normalized));
                if (allTangents) tans.AddRange(m.m_Tangents.Select(t => { Vector3 d = mat.MultiplyVector(new Vector3(t.x, t.y, t.z)).normalized; return new Vector4(d.x, d.y, d.z, t.w); }));
                if (anyColors) cols.AddRange(m.m_Colors.Length == m.vertexCount ? m.m_Colors : Enumerable.Repeat(Color.white, m.vertexCount));
                if (allUV) uv0.AddRange(m.uv);
                SubMesh s = m.Sub(Math.Min(ci.subMeshIndex, m.subMeshCount - 1));
                int[] idx = s.indices.Select(i => i + s.baseVertex + offset).ToArray();
                if (mergeSubMeshes) { merged.AddRange(idx); mergedTopology = s.topology; }
                else subs.Add(new SubMesh { indices = idx, topology = s.topology });
            }
            Clear();
            m_Vertices = verts.ToArray();
            if (allNormals) m_Normals = norms.ToArray();
            if (allTangents) m_Tangents = tans.ToArray();
            if (anyColors) m_Colors = cols.ToArray();
            if (allUV) uv = uv0.ToArray();
            if (m_Vertices.Length > 65535) m_IndexFormat = IndexFormat.UInt32;
            m_SubMeshes = mergeSubMeshes ? new List<SubMesh> { new SubMesh { indices = merged.ToArray(), topology = mergedTopology } } : (subs.Count > 0 ? subs : new List<SubMesh> { new SubMesh() });
            RecalculateBounds();
        }

        internal void SetSubMeshRaw(int index, int[] indices, MeshTopology topology, int baseVertex)
        {
            subMeshCount = Math.Max(subMeshCount, index + 1);
            m_SubMeshes[index] = new SubMesh { indices = indices, topology = topology, baseVertex = baseVertex };
        }
        internal Vector3[] RawVertices => m_Vertices;
        internal Vector3[] RawNormals => m_Normals;
        internal int[] RawIndices(int submesh) => m_SubMeshes[submesh].indices;
        internal int RawBaseVertex(int submesh) => m_SubMeshes[submesh].baseVertex;
    }
}
