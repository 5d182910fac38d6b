// Stand-in for Unity.Mathematics: float3, float3x3, double3, double3x3 and the math functions the code calls.
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct float3 : IEquatable<float3>
    {
        public float x, y, z;
        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static implicit operator float3(UnityEngine.Vector3 v) => new float3(v.x, v.y, v.z);
        public static implicit operator UnityEngine.Vector3(float3 v) => new UnityEngine.Vector3(v.x, v.y, v.z);
        public bool Equals(float3 o) => x == o.x && y == o.y && z == o.z;
        public override bool Equals(object o) => o is float3 f && Equals(f);
        /// <summary>
        /// HashCode.Combine is seeded per process, so this hash changes between runs, unlike
        /// Unity.Mathematics, which derives a fixed hash from the component values.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"float3({x}f, {y}f, {z}f)";
    }

    /// Column-major 3x3 matrix of floats.
    [Serializable]
    public struct float3x3
    {
        public float3 c0, c1, c2;
        public float3x3(float3 c0, float3 c1, float3 c2) { this.c0 = c0; this.c1 = c1; this.c2 = c2; }
    }

    [Serializable]
    public struct double3 : IEquatable<double3>
    {
        public double x, y, z;
        public double3(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public double3(float3 v) { x = v.x; y = v.y; z = v.z; }
        public static double3 zero => default;
        public double this[int index]
        {
            // Indexes outside 0 to 2 throw IndexOutOfRangeException here, where Unity.Mathematics
            // throws ArgumentException, and only when its safety checks are on.
            get => index == 0 ? x : index == 1 ? y : index == 2 ? z : throw new IndexOutOfRangeException();
            set { if (index == 0) x = value; else if (index == 1) y = value; else if (index == 2) z = value; else throw new IndexOutOfRangeException(); }
        }
        public static double3 operator +(double3 a, double3 b) => new double3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static double3 operator -(double3 a, double3 b) => new double3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static double3 operator *(double3 a, double b) => new double3(a.x * b, a.y * b, a.z * b);
        public static double3 operator *(double b, double3 a) => a * b;
        public static double3 operator /(double3 a, double b) => new double3(a.x / b, a.y / b, a.z / b);
        public bool Equals(double3 o) => x == o.x && y == o.y && z == o.z;
        public override bool Equals(object o) => o is double3 d && Equals(d);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"double3({x}, {y}, {z})";
    }

    /// Column-major 3x3 matrix of doubles: c0, c1, c2 are its columns.
    [Serializable]
    public struct double3x3 : IEquatable<double3x3>
    {
        public double3 c0, c1, c2;
        public double3x3(double3 c0, double3 c1, double3 c2) { this.c0 = c0; this.c1 = c1; this.c2 = c2; }
        public static double3x3 operator +(double3x3 a, double3x3 b) => new double3x3(a.c0 + b.c0, a.c1 + b.c1, a.c2 + b.c2);
        public static double3x3 zero => default;
        public bool Equals(double3x3 o) => c0.Equals(o.c0) && c1.Equals(o.c1) && c2.Equals(o.c2);
        public override bool Equals(object o) => o is double3x3 m && Equals(m);
        public override int GetHashCode() => HashCode.Combine(c0, c1, c2);
    }

    public static class math
    {
        public static double dot(double3 a, double3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static double3 cross(double3 a, double3 b) => new double3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    }
}
