// Stand-in for the Unity Splines package (UnityEngine.Splines): cubic Bezier splines with arc-length evaluation, curve fitting to points, and the container component.
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Mathematics;

namespace UnityEngine.Splines
{
    // A knot; its tangents are offsets from its position, in the spline's space.
    [Serializable]
    public struct BezierKnot : IEquatable<BezierKnot>
    {
        /// <summary>
        /// This stub's knot has no Rotation field, so tangents are never rotated. The Splines
        /// package's knot carries a rotation in whose frame its tangents are given.
        /// </summary>
        public float3 Position;
        public float3 TangentIn;
        public float3 TangentOut;

        public BezierKnot(float3 position) : this(position, default, default) { }

        public BezierKnot(float3 position, float3 tangentIn, float3 tangentOut)
        {
            Position = position;
            TangentIn = tangentIn;
            TangentOut = tangentOut;
        }

        public bool Equals(BezierKnot other) =>
            (Vector3)Position == (Vector3)other.Position && (Vector3)TangentIn == (Vector3)other.TangentIn && (Vector3)TangentOut == (Vector3)other.TangentOut;

        public override bool Equals(object obj) => obj is BezierKnot k && Equals(k);
        public override int GetHashCode() => ((Vector3)Position).GetHashCode();
    }

    [Serializable]
    public class Spline : IList<BezierKnot>
    {
        const int k_SamplesPerCurve = 64;

        [SerializeField] List<BezierKnot> m_Knots = new List<BezierKnot>();
        [SerializeField] bool m_Closed;

        public bool Closed { get => m_Closed; set => m_Closed = value; }
        public int Count => m_Knots.Count;
        public bool IsReadOnly => false;

        public BezierKnot this[int index]
        {
            get => m_Knots[index];
            set => m_Knots[index] = value;
        }

        public void Add(BezierKnot item) => m_Knots.Add(item);
        public void Insert(int index, BezierKnot knot) => m_Knots.Insert(index, knot);
        public bool Remove(BezierKnot item) => m_Knots.Remove(item);
        public void RemoveAt(int index) => m_Knots.RemoveAt(index);
        public void Clear() => m_Knots.Clear();
        public bool Contains(BezierKnot item) => m_Knots.Contains(item);
        public int IndexOf(BezierKnot item) => m_Knots.IndexOf(item);
        public void CopyTo(BezierKnot[] array, int arrayIndex) => m_Knots.CopyTo(array, arrayIndex);
        public IEnumerator<BezierKnot> GetEnumerator() => m_Knots.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal int CurveCount => m_Knots.Count < 2 ? 0 : (m_Closed ? m_Knots.Count : m_Knots.Count - 1);

        // The control points of the curve from knot i to the next one.
        internal void GetCurve(int index, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3)
        {
            BezierKnot a = m_Knots[index];
            BezierKnot b = m_Knots[(index + 1) % m_Knots.Count];
            p0 = (Vector3)a.Position;
            p1 = p0 + (Vector3)a.TangentOut;
            p3 = (Vector3)b.Position;
            p2 = p3 + (Vector3)b.TangentIn;
        }

        internal static Vector3 EvaluateCurve(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float u = 1f - t;
            return u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
        }

        // Cumulative chord lengths of the sampled curve, from 0 to its length.
        internal float[] CurveLengthTable(int index)
        {
            GetCurve(index, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3);
            var table = new float[k_SamplesPerCurve + 1];
            Vector3 previous = p0;
            for (int i = 1; i <= k_SamplesPerCurve; i++)
            {
                Vector3 point = EvaluateCurve(p0, p1, p2, p3, i / (float)k_SamplesPerCurve);
                table[i] = table[i - 1] + Vector3.Distance(previous, point);
                previous = point;
            }
            return table;
        }

        public float GetLength()
        {
            float length = 0f;
            for (int i = 0; i < CurveCount; i++) length += CurveLengthTable(i)[k_SamplesPerCurve];
            return length;
        }

        // The point at the fraction t of the spline's length.
        public float3 EvaluatePosition(float t)
        {
            if (m_Knots.Count == 0) return default;
            if (CurveCount == 0) return m_Knots[0].Position;
            var tables = new float[CurveCount][];
            float total = 0f;
            for (int i = 0; i < tables.Length; i++)
            {
                tables[i] = CurveLengthTable(i);
                total += tables[i][k_SamplesPerCurve];
            }
            float distance = Mathf.Clamp01(t) * total;
            for (int i = 0; i < tables.Length; i++)
            {
                float curveLength = tables[i][k_SamplesPerCurve];
                if (distance > curveLength && i < tables.Length - 1)
                {
                    distance -= curveLength;
                    continue;
                }
                GetCurve(i, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3);
                return EvaluateCurve(p0, p1, p2, p3, DistanceToCurveT(tables[i], distance));
            }
            return m_Knots[m_Knots.Count - 1].Position;
        }

        static float DistanceToCurveT(float[] table, float distance)
        {
            float length = table[table.Length - 1];
            if (length <= 0f || distance <= 0f) return 0f;
            if (distance >= length) return 1f;
            for (int i = 1; i < table.Length; i++)
            {
                if (table[i] < distance) continue;
                float span = table[i] - table[i - 1];
                float f = span > 0f ? (distance - table[i - 1]) / span : 0f;
                return (i - 1 + f) / (table.Length - 1);
            }
            return 1f;
        }
    }

    public class SplineContainer : MonoBehaviour
    {
        [SerializeField] List<Spline> m_Splines = new List<Spline> { new Spline() };

        public IReadOnlyList<Spline> Splines => m_Splines;

        public Spline Spline
        {
            get => m_Splines.Count > 0 ? m_Splines[0] : null;
            set
            {
                if (m_Splines.Count > 0) m_Splines[0] = value;
                else m_Splines.Add(value);
            }
        }

        internal void AddSpline(Spline spline) => m_Splines.Add(spline);
        internal void RemoveSplineAt(int index) => m_Splines.RemoveAt(index);

        // In world space, at the fraction t of the first spline's length.
        public float3 EvaluatePosition(float t)
        {
            Spline spline = Spline;
            if (spline == null) return default;
            return transform.TransformPoint((Vector3)spline.EvaluatePosition(t));
        }
    }

    public static class SplineUtility
    {
        public static void AddSpline(SplineContainer container, Spline spline) => container.AddSpline(spline);
        public static void RemoveSplineAt(SplineContainer container, int splineIndex) => container.RemoveSplineAt(splineIndex);

        /// <summary>
        /// Fits a spline of cubic Bezier curves through the points, no point farther than errorThreshold from it
        /// (least-squares curves split at the worst point, after Schneider, "An Algorithm for Automatically Fitting Digitized Curves").
        /// </summary>
        public static bool FitSplineToPoints(List<float3> points, float errorThreshold, bool closed, out Spline spline)
        {
            spline = new Spline();
            if (points == null) return false;
            var pts = new List<Vector3>();
            foreach (float3 p in points)
            {
                var v = (Vector3)p;
                if (pts.Count == 0 || pts[pts.Count - 1] != v) pts.Add(v);
            }
            if (closed && pts.Count > 2 && pts[0] != pts[pts.Count - 1]) pts.Add(pts[0]);
            if (pts.Count < 2) return false;

            var curves = new List<Vector3[]>();
            Vector3 tangentStart = (pts[1] - pts[0]).normalized;
            Vector3 tangentEnd = (pts[pts.Count - 2] - pts[pts.Count - 1]).normalized;
            FitCubic(pts, 0, pts.Count - 1, tangentStart, tangentEnd, errorThreshold * errorThreshold, curves);

            for (int i = 0; i <= curves.Count; i++)
            {
                Vector3 position = i < curves.Count ? curves[i][0] : curves[i - 1][3];
                Vector3 tangentIn = i > 0 ? curves[i - 1][2] - curves[i - 1][3] : Vector3.zero;
                Vector3 tangentOut = i < curves.Count ? curves[i][1] - curves[i][0] : Vector3.zero;
                spline.Add(new BezierKnot(position, tangentIn, tangentOut));
            }
            if (closed && spline.Count > 2)
            {
                BezierKnot last = spline[spline.Count - 1];
                spline.RemoveAt(spline.Count - 1);
                BezierKnot first = spline[0];
                first.TangentIn = last.TangentIn;
                spline[0] = first;
                spline.Closed = true;
            }
            return true;
        }

        const int k_MaxIterations = 4;

        static void FitCubic(List<Vector3> d, int first, int last, Vector3 tHat1, Vector3 tHat2, float errorSq, List<Vector3[]> curves)
        {
            int nPts = last - first + 1;
            if (nPts == 2)
            {
                float dist = Vector3.Distance(d[last], d[first]) / 3f;
                curves.Add(new[] { d[first], d[first] + tHat1 * dist, d[last] + tHat2 * dist, d[last] });
                return;
            }

            float[] u = ChordLengthParameterize(d, first, last);
            Vector3[] bez = GenerateBezier(d, first, last, u, tHat1, tHat2);
            float maxError = ComputeMaxError(d, first, last, bez, u, out int splitPoint);
            if (maxError < errorSq)
            {
                curves.Add(bez);
                return;
            }

            if (maxError < errorSq * 4f)
            {
                for (int i = 0; i < k_MaxIterations; i++)
                {
                    float[] uPrime = Reparameterize(d, first, last, u, bez);
                    bez = GenerateBezier(d, first, last, uPrime, tHat1, tHat2);
                    maxError = ComputeMaxError(d, first, last, bez, uPrime, out splitPoint);
                    if (maxError < errorSq)
                    {
                        curves.Add(bez);
                        return;
                    }
                    u = uPrime;
                }
            }

            Vector3 tHatCenter = ComputeCenterTangent(d, splitPoint);
            FitCubic(d, first, splitPoint, tHat1, tHatCenter, errorSq, curves);
            FitCubic(d, splitPoint, last, -tHatCenter, tHat2, errorSq, curves);
        }

        static float[] ChordLengthParameterize(List<Vector3> d, int first, int last)
        {
            var u = new float[last - first + 1];
            for (int i = first + 1; i <= last; i++) u[i - first] = u[i - first - 1] + Vector3.Distance(d[i], d[i - 1]);
            float total = u[last - first];
            for (int i = 1; i < u.Length; i++) u[i] = total > 0f ? u[i] / total : i / (float)(u.Length - 1);
            return u;
        }

        static float B0(float u) { float t = 1f - u; return t * t * t; }
        static float B1(float u) { float t = 1f - u; return 3f * u * t * t; }
        static float B2(float u) { float t = 1f - u; return 3f * u * u * t; }
        static float B3(float u) => u * u * u;

        // Least-squares lengths of the end tangents.
        static Vector3[] GenerateBezier(List<Vector3> d, int first, int last, float[] u, Vector3 tHat1, Vector3 tHat2)
        {
            Vector3 p0 = d[first], p3 = d[last];
            double c00 = 0, c01 = 0, c11 = 0, x0 = 0, x1 = 0;
            for (int i = 0; i < u.Length; i++)
            {
                Vector3 a0 = tHat1 * B1(u[i]);
                Vector3 a1 = tHat2 * B2(u[i]);
                c00 += Vector3.Dot(a0, a0);
                c01 += Vector3.Dot(a0, a1);
                c11 += Vector3.Dot(a1, a1);
                Vector3 tmp = d[first + i] - (p0 * (B0(u[i]) + B1(u[i])) + p3 * (B2(u[i]) + B3(u[i])));
                x0 += Vector3.Dot(a0, tmp);
                x1 += Vector3.Dot(a1, tmp);
            }
            double detC0C1 = c00 * c11 - c01 * c01;
            double detC0X = c00 * x1 - c01 * x0;
            double detXC1 = x0 * c11 - x1 * c01;
            float alphaL = detC0C1 == 0 ? 0f : (float)(detXC1 / detC0C1);
            float alphaR = detC0C1 == 0 ? 0f : (float)(detC0X / detC0C1);

            float segLength = Vector3.Distance(p3, p0);
            float epsilon = 1e-6f * segLength;
            if (alphaL < epsilon || alphaR < epsilon)
            {
                float dist = segLength / 3f;
                return new[] { p0, p0 + tHat1 * dist, p3 + tHat2 * dist, p3 };
            }
            return new[] { p0, p0 + tHat1 * alphaL, p3 + tHat2 * alphaR, p3 };
        }

        // The largest squared distance from a point to the curve, and where it is.
        static float ComputeMaxError(List<Vector3> d, int first, int last, Vector3[] bez, float[] u, out int splitPoint)
        {
            splitPoint = (last - first + 1) / 2 + first;
            float maxDist = 0f;
            for (int i = first + 1; i < last; i++)
            {
                Vector3 p = Spline.EvaluateCurve(bez[0], bez[1], bez[2], bez[3], u[i - first]);
                float dist = (p - d[i]).sqrMagnitude;
                if (dist >= maxDist)
                {
                    maxDist = dist;
                    splitPoint = i;
                }
            }
            return maxDist;
        }

        // One Newton-Raphson step per point toward its nearest parameter on the curve.
        static float[] Reparameterize(List<Vector3> d, int first, int last, float[] u, Vector3[] bez)
        {
            var uPrime = new float[u.Length];
            Vector3[] q1 = { 3f * (bez[1] - bez[0]), 3f * (bez[2] - bez[1]), 3f * (bez[3] - bez[2]) };
            Vector3[] q2 = { 2f * (q1[1] - q1[0]), 2f * (q1[2] - q1[1]) };
            for (int i = 0; i < u.Length; i++)
            {
                float t = u[i];
                float s = 1f - t;
                Vector3 q = Spline.EvaluateCurve(bez[0], bez[1], bez[2], bez[3], t);
                Vector3 dq = s * s * q1[0] + 2f * s * t * q1[1] + t * t * q1[2];
                Vector3 ddq = s * q2[0] + t * q2[1];
                Vector3 diff = q - d[first + i];
                float numerator = Vector3.Dot(diff, dq);
                float denominator = Vector3.Dot(dq, dq) + Vector3.Dot(diff, ddq);
                uPrime[i] = denominator == 0f ? t : t - numerator / denominator;
            }
            return uPrime;
        }

        static Vector3 ComputeCenterTangent(List<Vector3> d, int center)
        {
            Vector3 v1 = d[center - 1] - d[center];
            Vector3 v2 = d[center] - d[center + 1];
            Vector3 tHat = ((v1 + v2) * 0.5f).normalized;
            return tHat == Vector3.zero ? v1.normalized : tHat;
        }
    }
}
