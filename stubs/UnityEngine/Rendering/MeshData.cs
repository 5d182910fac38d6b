// Stand-in for the Unity engine: the Mesh.MeshData API (vertex streams and index buffer as raw bytes, applied to a Mesh).
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed partial class Mesh
    {
        internal sealed class MeshDataStore
        {
            public int vertexCount;
            public VertexAttributeDescriptor[] attributes = Array.Empty<VertexAttributeDescriptor>();
            public byte[][] streams = new byte[4][];
            public byte[] indices = Array.Empty<byte>();
            public IndexFormat indexFormat = IndexFormat.UInt16;
            public List<SubMeshDescriptor> subMeshes = new List<SubMeshDescriptor>();

            public int Stride(int stream) => attributes.Where(a => a.stream == stream).Sum(a => a.Size);
            public int Offset(VertexAttributeDescriptor attr) => attributes.TakeWhile(a => a.attribute != attr.attribute).Where(a => a.stream == attr.stream).Sum(a => a.Size);
            public int IndexSize => indexFormat == IndexFormat.UInt32 ? 4 : 2;
        }

        public struct MeshData
        {
            internal MeshDataStore m_Store;

            public int vertexCount => m_Store.vertexCount;
            public IndexFormat indexFormat => m_Store.indexFormat;
            public int subMeshCount
            {
                get => m_Store.subMeshes.Count;
                set
                {
                    while (m_Store.subMeshes.Count > value) m_Store.subMeshes.RemoveAt(m_Store.subMeshes.Count - 1);
                    while (m_Store.subMeshes.Count < value) m_Store.subMeshes.Add(new SubMeshDescriptor(0, 0));
                }
            }

            public void SetVertexBufferParams(int vertexCount, params VertexAttributeDescriptor[] attributes)
            {
                m_Store.vertexCount = vertexCount;
                m_Store.attributes = (VertexAttributeDescriptor[])attributes.Clone();
                for (int s = 0; s < m_Store.streams.Length; s++) m_Store.streams[s] = new byte[vertexCount * m_Store.Stride(s)];
            }
            public void SetIndexBufferParams(int indexCount, IndexFormat format)
            {
                m_Store.indexFormat = format;
                m_Store.indices = new byte[indexCount * m_Store.IndexSize];
            }
            public NativeArray<T> GetVertexData<T>(int stream = 0) where T : struct
                => new NativeArray<byte>(m_Store.streams[stream], 0, m_Store.streams[stream].Length).Reinterpret<T>();
            public NativeArray<T> GetIndexData<T>() where T : struct
                => new NativeArray<byte>(m_Store.indices, 0, m_Store.indices.Length).Reinterpret<T>();
            /// <summary>
            /// The flags argument is ignored and the descriptor is stored exactly as given; Unity
            /// by default checks the indices and recomputes the submesh bounds, firstVertex and
            /// vertexCount unless the flags turn that off.
            /// </summary>
            public void SetSubMesh(int index, SubMeshDescriptor desc, MeshUpdateFlags flags = MeshUpdateFlags.Default) => m_Store.subMeshes[index] = desc;
            public SubMeshDescriptor GetSubMesh(int index) => m_Store.subMeshes[index];
            public bool HasVertexAttribute(VertexAttribute attr) => m_Store.attributes.Any(a => a.attribute == attr);
            public int GetVertexAttributeDimension(VertexAttribute attr) => m_Store.attributes.FirstOrDefault(a => a.attribute == attr).dimension;

            internal Vector4[] ReadAttribute(VertexAttribute attr)
            {
                var r = new Vector4[vertexCount];
                Read(attr, vertexCount, (i, v) => r[i] = v);
                return r;
            }

            void Read(VertexAttribute attr, int max, Action<int, Vector4> set)
            {
                if (!HasVertexAttribute(attr)) return;
                VertexAttributeDescriptor d = m_Store.attributes.First(a => a.attribute == attr);
                byte[] buf = m_Store.streams[d.stream];
                int stride = m_Store.Stride(d.stream), off = m_Store.Offset(d), comp = d.Size / d.dimension;
                for (int v = 0; v < vertexCount && v < max; v++)
                {
                    var val = new Vector4();
                    for (int c = 0; c < d.dimension && c < 4; c++) val[c] = Component(buf, v * stride + off + c * comp, d.format);
                    set(v, val);
                }
            }

            static float Component(byte[] b, int o, VertexAttributeFormat f) => f switch
            {
                VertexAttributeFormat.Float32 => BitConverter.ToSingle(b, o),
                VertexAttributeFormat.Float16 => (float)BitConverter.ToHalf(b, o),
                VertexAttributeFormat.UNorm8 => b[o] / 255f,
                VertexAttributeFormat.SNorm8 => Math.Max((sbyte)b[o] / 127f, -1f),
                VertexAttributeFormat.UNorm16 => BitConverter.ToUInt16(b, o) / 65535f,
                VertexAttributeFormat.SNorm16 => Math.Max(BitConverter.ToInt16(b, o) / 32767f, -1f),
                VertexAttributeFormat.UInt8 => b[o],
                VertexAttributeFormat.SInt8 => (sbyte)b[o],
                VertexAttributeFormat.UInt16 => BitConverter.ToUInt16(b, o),
                VertexAttributeFormat.SInt16 => BitConverter.ToInt16(b, o),
                VertexAttributeFormat.UInt32 => BitConverter.ToUInt32(b, o),
                _ => BitConverter.ToInt32(b, o)
            };

            internal int[] Indices(int submesh, bool applyBaseVertex)
            {
                SubMeshDescriptor d = m_Store.subMeshes[submesh];
                var r = new int[d.indexCount];
                int size = m_Store.IndexSize;
                for (int i = 0; i < d.indexCount; i++)
                {
                    int o = (d.indexStart + i) * size;
                    r[i] = (size == 4 ? (int)BitConverter.ToUInt32(m_Store.indices, o) : BitConverter.ToUInt16(m_Store.indices, o)) + (applyBaseVertex ? d.baseVertex : 0);
                }
                return r;
            }
        }

        public struct MeshDataArray : IDisposable
        {
            internal MeshData[] m_Data;
            public int Length => m_Data?.Length ?? 0;
            public MeshData this[int index] => m_Data[index];
            public void Dispose() { m_Data = null; }
        }

        public static MeshDataArray AllocateWritableMeshData(int meshCount)
            => new MeshDataArray { m_Data = Enumerable.Range(0, meshCount).Select(_ => new MeshData { m_Store = new MeshDataStore() }).ToArray() };
        public static MeshDataArray AcquireReadOnlyMeshData(Mesh mesh) => new MeshDataArray { m_Data = new[] { mesh.ToMeshData() } };
        public static MeshDataArray AcquireReadOnlyMeshData(Mesh[] meshes) => new MeshDataArray { m_Data = meshes.Select(m => m.ToMeshData()).ToArray() };
        public static MeshDataArray AcquireReadOnlyMeshData(List<Mesh> meshes) => AcquireReadOnlyMeshData(meshes.ToArray());
        /// <summary>
        /// Only data[0] is applied and any further entries are dropped by Dispose; Unity instead
        /// rejects a MeshDataArray whose length is not one for this overload.
        /// </summary>
        public static void ApplyAndDisposeWritableMeshData(MeshDataArray data, Mesh mesh, MeshUpdateFlags flags = MeshUpdateFlags.Default)
        {
            mesh.FromMeshData(data[0], flags);
            data.Dispose();
        }
        /// <summary>
        /// No length check here: each mesh takes the entry at its own index, extra entries are
        /// discarded, and a data array shorter than meshes fails with an index error, whereas Unity
        /// rejects any count mismatch up front.
        /// </summary>
        public static void ApplyAndDisposeWritableMeshData(MeshDataArray data, Mesh[] meshes, MeshUpdateFlags flags = MeshUpdateFlags.Default)
        {
            for (int i = 0; i < meshes.Length; i++) meshes[i].FromMeshData(data[i], flags);
            data.Dispose();
        }
        public static void ApplyAndDisposeWritableMeshData(MeshDataArray data, List<Mesh> meshes, MeshUpdateFlags flags = MeshUpdateFlags.Default)
            => ApplyAndDisposeWritableMeshData(data, meshes.ToArray(), flags);

        MeshData ToMeshData()
        {
            var md = new MeshData { m_Store = new MeshDataStore() };
            var attrs = new List<VertexAttributeDescriptor> { new VertexAttributeDescriptor(VertexAttribute.Position, VertexAttributeFormat.Float32, 3) };
            var values = new List<Vector4[]> { m_Vertices.Select(v => (Vector4)v).ToArray() };
            if (m_Normals.Length == vertexCount && vertexCount > 0) { attrs.Add(new VertexAttributeDescriptor(VertexAttribute.Normal, VertexAttributeFormat.Float32, 3)); values.Add(m_Normals.Select(v => (Vector4)v).ToArray()); }
            if (m_Tangents.Length == vertexCount && vertexCount > 0) { attrs.Add(new VertexAttributeDescriptor(VertexAttribute.Tangent, VertexAttributeFormat.Float32, 4)); values.Add(m_Tangents); }
            if (m_Colors.Length == vertexCount && vertexCount > 0) { attrs.Add(new VertexAttributeDescriptor(VertexAttribute.Color, VertexAttributeFormat.Float32, 4)); values.Add(m_Colors.Select(c => (Vector4)c).ToArray()); }
            for (int ch = 0; ch < 8; ch++)
                if (m_UVs[ch] != null && m_UVs[ch].Length == vertexCount && vertexCount > 0)
                {
                    attrs.Add(new VertexAttributeDescriptor(VertexAttribute.TexCoord0 + ch, VertexAttributeFormat.Float32, Math.Max(2, m_UVDims[ch])));
                    values.Add(m_UVs[ch]);
                }
            md.SetVertexBufferParams(vertexCount, attrs.ToArray());
            byte[] buf = md.m_Store.streams[0];
            int stride = md.m_Store.Stride(0);
            for (int a = 0; a < attrs.Count; a++)
            {
                int off = md.m_Store.Offset(attrs[a]);
                for (int v = 0; v < vertexCount; v++)
                    for (int c = 0; c < attrs[a].dimension; c++)
                        BitConverter.TryWriteBytes(buf.AsSpan(v * stride + off + c * 4, 4), values[a][v][c]);
            }
            int total = m_SubMeshes.Sum(s => s.indices.Length);
            md.SetIndexBufferParams(total, m_IndexFormat);
            md.subMeshCount = m_SubMeshes.Count;
            int start = 0, size = md.m_Store.IndexSize;
            for (int s = 0; s < m_SubMeshes.Count; s++)
            {
                SubMesh sm = m_SubMeshes[s];
                for (int i = 0; i < sm.indices.Length; i++)
                {
                    Span<byte> dst = md.m_Store.indices.AsSpan((start + i) * size, size);
                    if (size == 4) BitConverter.TryWriteBytes(dst, (uint)sm.indices[i]);
                    else BitConverter.TryWriteBytes(dst, (ushort)sm.indices[i]);
                }
                md.SetSubMesh(s, new SubMeshDescriptor(start, sm.indices.Length, sm.topology) { baseVertex = sm.baseVertex, vertexCount = vertexCount, bounds = m_Bounds });
                start += sm.indices.Length;
            }
            return md;
        }

        void FromMeshData(MeshData md, MeshUpdateFlags flags)
        {
            Clear();
            int n = md.vertexCount;
            m_Vertices = md.ReadAttribute(VertexAttribute.Position).Select(v => (Vector3)v).ToArray();
            if (md.HasVertexAttribute(VertexAttribute.Normal)) m_Normals = md.ReadAttribute(VertexAttribute.Normal).Select(v => (Vector3)v).ToArray();
            if (md.HasVertexAttribute(VertexAttribute.Tangent)) m_Tangents = md.ReadAttribute(VertexAttribute.Tangent);
            if (md.HasVertexAttribute(VertexAttribute.Color)) m_Colors = md.ReadAttribute(VertexAttribute.Color).Select(v => (Color)v).ToArray();
            for (int ch = 0; ch < 8; ch++)
                if (md.HasVertexAttribute(VertexAttribute.TexCoord0 + ch))
                {
                    m_UVs[ch] = md.ReadAttribute(VertexAttribute.TexCoord0 + ch);
                    m_UVDims[ch] = md.GetVertexAttributeDimension(VertexAttribute.TexCoord0 + ch);
                }
            m_IndexFormat = md.indexFormat;
            m_SubMeshes = new List<SubMesh>();
            for (int s = 0; s < md.subMeshCount; s++)
            {
                SubMeshDescriptor d = md.GetSubMesh(s);
                m_SubMeshes.Add(new SubMesh { indices = md.Indices(s, false), topology = d.topology, baseVertex = d.baseVertex });
            }
            if (m_SubMeshes.Count == 0) m_SubMeshes.Add(new SubMesh());
            if ((flags & MeshUpdateFlags.DontRecalculateBounds) == 0) RecalculateBounds();
        }
    }
}
