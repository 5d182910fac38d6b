// Stands in for the point-cloud SDK's native cloud storage: a cloud held as points, read from and written to plain ASCII files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

[assembly: InternalsVisibleTo("octopclenc")]

namespace xde.unity
{
    /// <summary>Points of a cloud (local coordinates of the tree object) with their colours and per-point fields.</summary>
    internal class PointSet
    {
        public readonly List<Vector3> points = new List<Vector3>();
        public readonly List<Color> colors = new List<Color>();
        public float[] distances;
        public float[] scalars;
        public Color[] display;

        public int Count { get { return points.Count; } }

        public void Add(Vector3 p, Color c) { points.Add(p); colors.Add(c); }

        /// <summary>Reads "x y z", "x y z i", "x y z r g b" or "x y z i r g b" lines (a .pts count line and # comments are skipped).</summary>
        public static PointSet Read(string path)
        {
            PointSet set = new PointSet();
            List<float> scalars = new List<float>();
            bool hasScalar = false;
            foreach (string raw in File.ReadLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line[0] == '#')
                    continue;
                string[] t = line.Split(new[] { ' ', '\t', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (t.Length < 3)
                    continue;
                float[] v = new float[t.Length];
                bool ok = true;
                for (int i = 0; i < t.Length && ok; i++)
                    ok = float.TryParse(t[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]);
                if (!ok)
                    continue;
                Color c = Color.white;
                float s = 0;
                if (t.Length == 4 || t.Length >= 7) { s = v[3]; hasScalar = true; }
                if (t.Length >= 6)
                {
                    int o = t.Length >= 7 ? 4 : 3;
                    float k = (v[o] > 1 || v[o + 1] > 1 || v[o + 2] > 1) ? 1f / 255f : 1f;
                    c = new Color(v[o] * k, v[o + 1] * k, v[o + 2] * k);
                }
                set.Add(new Vector3(v[0], v[1], v[2]), c);
                scalars.Add(s);
            }
            if (hasScalar)
                set.scalars = scalars.ToArray();
            return set;
        }

        /// <summary>Writes the database: one "x y z r g b" line (colours 0-255) per point.</summary>
        public void Write(string path, Func<int, bool> keep = null)
        {
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            using (StreamWriter w = new StreamWriter(path))
            {
                w.WriteLine("# octopcl database (ASCII): x y z r g b");
                for (int i = 0; i < points.Count; i++)
                {
                    if (keep != null && !keep(i))
                        continue;
                    Vector3 p = points[i];
                    Color c = colors[i];
                    w.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3} {4} {5}", p.x, p.y, p.z,
                        Mathf.RoundToInt(c.r * 255), Mathf.RoundToInt(c.g * 255), Mathf.RoundToInt(c.b * 255)));
                }
            }
        }

        public PointSet Subset(Func<int, bool> keep)
        {
            PointSet set = new PointSet();
            for (int i = 0; i < points.Count; i++)
                if (keep(i))
                    set.Add(points[i], colors[i]);
            return set;
        }

        public Bounds LocalBounds()
        {
            if (points.Count == 0)
                return new Bounds(Vector3.zero, Vector3.zero);
            Vector3 min = points[0], max = points[0];
            foreach (Vector3 p in points)
            {
                min = Vector3.Min(min, p);
                max = Vector3.Max(max, p);
            }
            Bounds b = new Bounds();
            b.SetMinMax(min, max);
            return b;
        }
    }

    /// <summary>Geometry shared by the processing components.</summary>
    internal static class PclMath
    {
        /// <summary>Distance from p to the nearest point of the set (brute force).</summary>
        public static float NearestDistance(Vector3 p, List<Vector3> set)
        {
            float best = float.MaxValue;
            foreach (Vector3 q in set)
            {
                float d = (p - q).sqrMagnitude;
                if (d < best) best = d;
            }
            return Mathf.Sqrt(best);
        }

        /// <summary>Distance from p to the triangle abc.</summary>
        public static float PointTriangleDistance(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            return Vector3.Distance(p, ClosestPointOnTriangle(p, a, b, c));
        }

        public static Vector3 ClosestPointOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a, ac = c - a, ap = p - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0 && d2 <= 0) return a;
            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0 && d4 <= d3) return b;
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0 && d1 >= 0 && d3 <= 0) return a + ab * (d1 / (d1 - d3));
            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0 && d5 <= d6) return c;
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0 && d2 >= 0 && d6 <= 0) return a + ac * (d2 / (d2 - d6));
            float va = d3 * d6 - d5 * d4;
            if (va <= 0 && (d4 - d3) >= 0 && (d5 - d6) >= 0) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            float denom = 1f / (va + vb + vc);
            return a + ab * (vb * denom) + ac * (vc * denom);
        }

        /// <summary>World triangles of every MeshFilter under the objects.</summary>
        public static List<Vector3> WorldTriangles(IEnumerable<GameObject> objects)
        {
            List<Vector3> tris = new List<Vector3>();
            foreach (GameObject go in objects)
            {
                if (go == null) continue;
                foreach (MeshFilter mf in go.GetComponentsInChildren<MeshFilter>())
                {
                    Mesh m = mf.sharedMesh;
                    if (m == null) continue;
                    Vector3[] v = m.vertices;
                    foreach (int i in m.triangles)
                        tris.Add(mf.transform.TransformPoint(v[i]));
                }
            }
            return tris;
        }

        public static float DistanceToTriangles(Vector3 p, List<Vector3> tris)
        {
            float best = float.MaxValue;
            for (int i = 0; i + 2 < tris.Count; i += 3)
                best = Mathf.Min(best, PointTriangleDistance(p, tris[i], tris[i + 1], tris[i + 2]));
            return best;
        }

        public static Vector3 Centroid(List<Vector3> pts)
        {
            Vector3 c = Vector3.zero;
            foreach (Vector3 p in pts) c += p;
            return pts.Count > 0 ? c / pts.Count : c;
        }

        /// <summary>Eigen decomposition of the covariance of the points (Jacobi); axes sorted by decreasing variance.</summary>
        public static void PrincipalAxes(List<Vector3> pts, Vector3 centroid, out Vector3[] axes, out float[] variances)
        {
            double[,] a = new double[3, 3];
            foreach (Vector3 p in pts)
            {
                Vector3 d = p - centroid;
                double[] v = { d.x, d.y, d.z };
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < 3; j++)
                        a[i, j] += v[i] * v[j];
            }
            double[,] e = { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
            for (int sweep = 0; sweep < 50; sweep++)
            {
                for (int p = 0; p < 2; p++)
                    for (int q = p + 1; q < 3; q++)
                    {
                        if (Math.Abs(a[p, q]) < 1e-12) continue;
                        double theta = (a[q, q] - a[p, p]) / (2 * a[p, q]);
                        double t = Math.Sign(theta) / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1));
                        if (theta == 0) t = 1;
                        double c = 1 / Math.Sqrt(t * t + 1), s = t * c;
                        for (int k = 0; k < 3; k++)
                        {
                            double akp = a[k, p], akq = a[k, q];
                            a[k, p] = c * akp - s * akq; a[k, q] = s * akp + c * akq;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double apk = a[p, k], aqk = a[q, k];
                            a[p, k] = c * apk - s * aqk; a[q, k] = s * apk + c * aqk;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double ekp = e[k, p], ekq = e[k, q];
                            e[k, p] = c * ekp - s * ekq; e[k, q] = s * ekp + c * ekq;
                        }
                    }
            }
            int[] order = { 0, 1, 2 };
            Array.Sort(order, (i, j) => a[j, j].CompareTo(a[i, i]));
            axes = new Vector3[3];
            variances = new float[3];
            for (int n = 0; n < 3; n++)
            {
                int i = order[n];
                axes[n] = new Vector3((float)e[0, i], (float)e[1, i], (float)e[2, i]).normalized;
                variances[n] = (float)(a[i, i] / Math.Max(1, pts.Count));
            }
        }

        /// <summary>Solves the n x n system m x = r by Gaussian elimination with partial pivoting.</summary>
        public static double[] Solve(double[,] m, double[] r)
        {
            int n = r.Length;
            for (int c = 0; c < n; c++)
            {
                int piv = c;
                for (int i = c + 1; i < n; i++) if (Math.Abs(m[i, c]) > Math.Abs(m[piv, c])) piv = i;
                for (int k = 0; k < n; k++) { double t = m[c, k]; m[c, k] = m[piv, k]; m[piv, k] = t; }
                double tr = r[c]; r[c] = r[piv]; r[piv] = tr;
                if (Math.Abs(m[c, c]) < 1e-15) return null;
                for (int i = c + 1; i < n; i++)
                {
                    double f = m[i, c] / m[c, c];
                    for (int k = c; k < n; k++) m[i, k] -= f * m[c, k];
                    r[i] -= f * r[c];
                }
            }
            double[] x = new double[n];
            for (int i = n - 1; i >= 0; i--)
            {
                double s = r[i];
                for (int k = i + 1; k < n; k++) s -= m[i, k] * x[k];
                x[i] = s / m[i, i];
            }
            return x;
        }
    }
}
