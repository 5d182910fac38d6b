// Stand-in for the Unity engine: the built-in primitive meshes (cube, sphere, capsule, cylinder, plane, quad) built as vertex/index data.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class PrimitiveMeshes
    {
        static readonly Dictionary<PrimitiveType, Mesh> s_Cache = new Dictionary<PrimitiveType, Mesh>();

        internal static Mesh Get(PrimitiveType type)
        {
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue(type, out Mesh m) && m != null) return m;
                m = type switch
                {
                    PrimitiveType.Cube => Cube(),
                    PrimitiveType.Sphere => Sphere(),
                    PrimitiveType.Capsule => Capsule(),
                    PrimitiveType.Cylinder => Cylinder(),
                    PrimitiveType.Plane => Plane(),
                    _ => Quad()
                };
                m.name = type.ToString();
                s_Cache[type] = m;
                return m;
            }
        }

        sealed class Builder
        {
            public readonly List<Vector3> v = new List<Vector3>();
            public readonly List<Vector3> n = new List<Vector3>();
            public readonly List<Vector2> uv = new List<Vector2>();
            public readonly List<int> t = new List<int>();
            public int Add(Vector3 p, Vector3 normal, Vector2 u) { v.Add(p); n.Add(normal); uv.Add(u); return v.Count - 1; }
            // Adds a triangle wound so that cross(b-a, c-a) points along outward.
            public void Tri(int a, int b, int c, Vector3 outward)
            {
                if (Vector3.Dot(Vector3.Cross(v[b] - v[a], v[c] - v[a]), outward) < 0f) (b, c) = (c, b);
                t.Add(a); t.Add(b); t.Add(c);
            }
            public Mesh Build()
            {
                var m = new Mesh();
                m.SetVertices(v);
                m.SetNormals(n);
                m.SetUVs(0, uv);
                m.SetTriangles(t, 0);
                m.RecalculateBounds();
                m.RecalculateTangents();
                m.SetNormals(n);
                return m;
            }
        }

        static Mesh Cube()
        {
            var b = new Builder();
            Vector3[] normals = { Vector3.forward, Vector3.back, Vector3.up, Vector3.down, Vector3.right, Vector3.left };
            foreach (Vector3 nrm in normals)
            {
                Vector3 u = Math.Abs(nrm.y) > 0.5f ? Vector3.right : Vector3.up;
                Vector3 r = Vector3.Cross(u, nrm);
                Vector3 c = nrm * 0.5f;
                int i0 = b.Add(c - r * 0.5f - u * 0.5f, nrm, new Vector2(0, 0));
                int i1 = b.Add(c + r * 0.5f - u * 0.5f, nrm, new Vector2(1, 0));
                int i2 = b.Add(c - r * 0.5f + u * 0.5f, nrm, new Vector2(0, 1));
                int i3 = b.Add(c + r * 0.5f + u * 0.5f, nrm, new Vector2(1, 1));
                b.Tri(i0, i2, i3, nrm);
                b.Tri(i0, i3, i1, nrm);
            }
            return b.Build();
        }

        static Mesh Sphere() => LatLong(0.5f, 0f, 24, 16);
        static Mesh Capsule() => LatLong(0.5f, 0.5f, 24, 16);

        // A UV sphere of the given radius, its two halves pulled apart by +-halfGap along Y (a capsule when halfGap > 0).
        static Mesh LatLong(float radius, float halfGap, int segments, int rings)
        {
            var b = new Builder();
            int half = rings / 2;
            var rowSpecs = new List<(int ring, float yOff)>();
            if (halfGap > 0f)
            {
                for (int ring = 0; ring <= half; ring++) rowSpecs.Add((ring, halfGap));
                for (int ring = half; ring <= rings; ring++) rowSpecs.Add((ring, -halfGap));
            }
            else
                for (int ring = 0; ring <= rings; ring++) rowSpecs.Add((ring, 0f));
            var rows = new List<int[]>();
            foreach ((int ring, float yOff) in rowSpecs)
            {
                float phi = Mathf.PI * ring / rings;
                var row = new int[segments + 1];
                for (int s = 0; s <= segments; s++)
                {
                    float theta = 2f * Mathf.PI * s / segments;
                    var dir = new Vector3(MathF.Sin(phi) * MathF.Cos(theta), MathF.Cos(phi), MathF.Sin(phi) * MathF.Sin(theta));
                    row[s] = b.Add(dir * radius + new Vector3(0f, yOff, 0f), dir, new Vector2((float)s / segments, 1f - (float)rows.Count / (rowSpecs.Count - 1)));
                }
                rows.Add(row);
            }
            for (int r = 0; r + 1 < rows.Count; r++)
                for (int s = 0; s < segments; s++)
                {
                    int a = rows[r][s], c = rows[r][s + 1], d = rows[r + 1][s], e = rows[r + 1][s + 1];
                    Vector3 mid = (b.v[a] + b.v[c] + b.v[d] + b.v[e]) * 0.25f;
                    Vector3 outward = mid - new Vector3(0f, Mathf.Clamp(mid.y, -halfGap, halfGap), 0f);
                    if (Vector3.Distance(b.v[a], b.v[c]) > 1E-6f) b.Tri(a, c, e, outward);
                    if (Vector3.Distance(b.v[d], b.v[e]) > 1E-6f) b.Tri(a, e, d, outward);
                }
            return b.Build();
        }

        static Mesh Cylinder()
        {
            var b = new Builder();
            const int seg = 24;
            const float r = 0.5f, h = 1f;
            for (int s = 0; s < seg; s++)
            {
                float t0 = 2f * Mathf.PI * s / seg, t1 = 2f * Mathf.PI * (s + 1) / seg;
                var n0 = new Vector3(MathF.Cos(t0), 0f, MathF.Sin(t0));
                var n1 = new Vector3(MathF.Cos(t1), 0f, MathF.Sin(t1));
                int a = b.Add(n0 * r + Vector3.down * h, n0, new Vector2((float)s / seg, 0f));
                int c = b.Add(n1 * r + Vector3.down * h, n1, new Vector2((float)(s + 1) / seg, 0f));
                int d = b.Add(n0 * r + Vector3.up * h, n0, new Vector2((float)s / seg, 1f));
                int e = b.Add(n1 * r + Vector3.up * h, n1, new Vector2((float)(s + 1) / seg, 1f));
                Vector3 outward = (n0 + n1) * 0.5f;
                b.Tri(a, c, e, outward);
                b.Tri(a, e, d, outward);
            }
            foreach (float sign in new[] { 1f, -1f })
            {
                Vector3 nrm = Vector3.up * sign;
                int center = b.Add(nrm * h, nrm, new Vector2(0.5f, 0.5f));
                var ring = new int[seg + 1];
                for (int s = 0; s <= seg; s++)
                {
                    float th = 2f * Mathf.PI * s / seg;
                    ring[s] = b.Add(new Vector3(MathF.Cos(th) * r, sign * h, MathF.Sin(th) * r), nrm, new Vector2(0.5f + MathF.Cos(th) * 0.5f, 0.5f + MathF.Sin(th) * 0.5f));
                }
                for (int s = 0; s < seg; s++) b.Tri(center, ring[s], ring[s + 1], nrm);
            }
            return b.Build();
        }

        static Mesh Plane()
        {
            var b = new Builder();
            const int n = 10;
            for (int z = 0; z <= n; z++)
                for (int x = 0; x <= n; x++)
                    b.Add(new Vector3(5f - x, 0f, 5f - z), Vector3.up, new Vector2((float)x / n, (float)z / n));
            for (int z = 0; z < n; z++)
                for (int x = 0; x < n; x++)
                {
                    int a = z * (n + 1) + x, c = a + 1, d = a + n + 1, e = d + 1;
                    b.Tri(a, c, e, Vector3.up);
                    b.Tri(a, e, d, Vector3.up);
                }
            return b.Build();
        }

        static Mesh Quad()
        {
            var b = new Builder();
            int a = b.Add(new Vector3(-0.5f, -0.5f, 0f), Vector3.back, new Vector2(0, 0));
            int c = b.Add(new Vector3(0.5f, -0.5f, 0f), Vector3.back, new Vector2(1, 0));
            int d = b.Add(new Vector3(-0.5f, 0.5f, 0f), Vector3.back, new Vector2(0, 1));
            int e = b.Add(new Vector3(0.5f, 0.5f, 0f), Vector3.back, new Vector2(1, 1));
            b.Tri(a, e, c, Vector3.back);
            b.Tri(e, a, d, Vector3.back);
            return b.Build();
        }
    }
}
