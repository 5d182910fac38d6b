// Stand-in for Unity.Mathematics: float2/3/4, double3, double3x3, quaternion and the math functions the code calls.
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct float2 : IEquatable<float2>
    {
        public float x, y;
        public float2(float x, float y) { this.x = x; this.y = y; }
        public static float2 zero => default;
        public static float2 operator +(float2 a, float2 b) => new float2(a.x + b.x, a.y + b.y);
        public static float2 operator -(float2 a, float2 b) => new float2(a.x - b.x, a.y - b.y);
        public static float2 operator *(float2 a, float b) => new float2(a.x * b, a.y * b);
        public static float2 operator *(float b, float2 a) => a * b;
        public static implicit operator float2(UnityEngine.Vector2 v) => new float2(v.x, v.y);
        public static implicit operator UnityEngine.Vector2(float2 v) => new UnityEngine.Vector2(v.x, v.y);
        public bool Equals(float2 o) => x == o.x && y == o.y;
        public override bool Equals(object o) => o is float2 f && Equals(f);
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => $"float2({x}f, {y}f)";
    }

    [Serializable]
    public struct float3 : IEquatable<float3>
    {
        public float x, y, z;
        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public float3(float v) { x = y = z = v; }
        public static float3 zero => default;
        public float2 xy => new float2(x, y);
        public float2 xz => new float2(x, z);
        public float this[int i]
        {
            get => i switch { 0 => x, 1 => y, 2 => z, _ => throw new IndexOutOfRangeException() };
            set { if (i == 0) x = value; else if (i == 1) y = value; else if (i == 2) z = value; else throw new IndexOutOfRangeException(); }
        }
        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator -(float3 a) => new float3(-a.x, -a.y, -a.z);
        public static float3 operator *(float3 a, float3 b) => new float3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static float3 operator *(float3 a, float b) => new float3(a.x * b, a.y * b, a.z * b);
        public static float3 operator *(float b, float3 a) => a * b;
        public static float3 operator /(float3 a, float b) => new float3(a.x / b, a.y / b, a.z / b);
        public static float3 operator /(float3 a, float3 b) => new float3(a.x / b.x, a.y / b.y, a.z / b.z);
        public static bool3 operator ==(float3 a, float3 b) => new bool3(a.x == b.x, a.y == b.y, a.z == b.z);
        public static bool3 operator !=(float3 a, float3 b) => new bool3(a.x != b.x, a.y != b.y, a.z != b.z);
        public static implicit operator float3(UnityEngine.Vector3 v) => new float3(v.x, v.y, v.z);
        public static implicit operator UnityEngine.Vector3(float3 v) => new UnityEngine.Vector3(v.x, v.y, v.z);
        public static implicit operator float3(float v) => new float3(v);
        public bool Equals(float3 o) => x == o.x && y == o.y && z == o.z;
        public override bool Equals(object o) => o is float3 f && Equals(f);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"float3({x}f, {y}f, {z}f)";
    }

    public struct bool3
    {
        public bool x, y, z;
        public bool3(bool x, bool y, bool z) { this.x = x; this.y = y; this.z = z; }
    }

    [Serializable]
    public struct float4 : IEquatable<float4>
    {
        public float x, y, z, w;
        public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public float4(float3 xyz, float w) : this(xyz.x, xyz.y, xyz.z, w) { }
        public float3 xyz => new float3(x, y, z);
        public static implicit operator float4(UnityEngine.Vector4 v) => new float4(v.x, v.y, v.z, v.w);
        public static implicit operator UnityEngine.Vector4(float4 v) => new UnityEngine.Vector4(v.x, v.y, v.z, v.w);
        public bool Equals(float4 o) => x == o.x && y == o.y && z == o.z && w == o.w;
        public override bool Equals(object o) => o is float4 f && Equals(f);
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
    }

    [Serializable]
    public struct double3 : IEquatable<double3>
    {
        public double x, y, z;
        public double3(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public double3(double v) { x = y = z = v; }
        public double3(float3 v) { x = v.x; y = v.y; z = v.z; }
        public static double3 zero => default;
        public double this[int i]
        {
            get => i switch { 0 => x, 1 => y, 2 => z, _ => throw new IndexOutOfRangeException() };
            set { if (i == 0) x = value; else if (i == 1) y = value; else if (i == 2) z = value; else throw new IndexOutOfRangeException(); }
        }
        public static double3 operator +(double3 a, double3 b) => new double3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static double3 operator -(double3 a, double3 b) => new double3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static double3 operator -(double3 a) => new double3(-a.x, -a.y, -a.z);
        public static double3 operator *(double3 a, double3 b) => new double3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static double3 operator *(double3 a, double b) => new double3(a.x * b, a.y * b, a.z * b);
        public static double3 operator *(double b, double3 a) => a * b;
        public static double3 operator /(double3 a, double b) => new double3(a.x / b, a.y / b, a.z / b);
        public static double3 operator /(double3 a, double3 b) => new double3(a.x / b.x, a.y / b.y, a.z / b.z);
        public static explicit operator float3(double3 v) => new float3((float)v.x, (float)v.y, (float)v.z);
        public static implicit operator double3(float3 v) => new double3(v.x, v.y, v.z);
        public static implicit operator double3(double v) => new double3(v);
        public bool Equals(double3 o) => x == o.x && y == o.y && z == o.z;
        public override bool Equals(object o) => o is double3 d && Equals(d);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"double3({x}, {y}, {z})";
    }

    /// Column-major 3x3 matrix: c0, c1, c2 are its columns.
    [Serializable]
    public struct double3x3 : IEquatable<double3x3>
    {
        public double3 c0, c1, c2;
        public double3x3(double3 c0, double3 c1, double3 c2) { this.c0 = c0; this.c1 = c1; this.c2 = c2; }
        public double3x3(double m00, double m01, double m02, double m10, double m11, double m12, double m20, double m21, double m22)
        {
            c0 = new double3(m00, m10, m20); c1 = new double3(m01, m11, m21); c2 = new double3(m02, m12, m22);
        }
        public double3x3(double v) { c0 = c1 = c2 = new double3(v); }
        public static double3x3 zero => default;
        public static double3x3 identity => new double3x3(new double3(1, 0, 0), new double3(0, 1, 0), new double3(0, 0, 1));
        public double3 this[int i]
        {
            get => i switch { 0 => c0, 1 => c1, 2 => c2, _ => throw new IndexOutOfRangeException() };
            set { if (i == 0) c0 = value; else if (i == 1) c1 = value; else if (i == 2) c2 = value; else throw new IndexOutOfRangeException(); }
        }
        public static double3x3 operator +(double3x3 a, double3x3 b) => new double3x3(a.c0 + b.c0, a.c1 + b.c1, a.c2 + b.c2);
        public static double3x3 operator -(double3x3 a, double3x3 b) => new double3x3(a.c0 - b.c0, a.c1 - b.c1, a.c2 - b.c2);
        public static double3x3 operator *(double3x3 a, double b) => new double3x3(a.c0 * b, a.c1 * b, a.c2 * b);
        public bool Equals(double3x3 o) => c0.Equals(o.c0) && c1.Equals(o.c1) && c2.Equals(o.c2);
        public override bool Equals(object o) => o is double3x3 m && Equals(m);
        public override int GetHashCode() => HashCode.Combine(c0, c1, c2);
    }

    [Serializable]
    public struct quaternion : IEquatable<quaternion>
    {
        public float4 value;
        public quaternion(float x, float y, float z, float w) { value = new float4(x, y, z, w); }
        public quaternion(float4 value) { this.value = value; }
        public static readonly quaternion identity = new quaternion(0f, 0f, 0f, 1f);
        public static implicit operator quaternion(UnityEngine.Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);
        public static implicit operator UnityEngine.Quaternion(quaternion q) => new UnityEngine.Quaternion(q.value.x, q.value.y, q.value.z, q.value.w);
        public static quaternion AxisAngle(float3 axis, float angle) => UnityEngine.Quaternion.AngleAxis(angle * UnityEngine.Mathf.Rad2Deg, axis);
        public static quaternion LookRotation(float3 forward, float3 up) => UnityEngine.Quaternion.LookRotation(forward, up);
        public static quaternion EulerZXY(float3 xyz) => UnityEngine.Quaternion.Euler((UnityEngine.Vector3)xyz * UnityEngine.Mathf.Rad2Deg);
        public bool Equals(quaternion o) => value.Equals(o.value);
        public override bool Equals(object o) => o is quaternion q && Equals(q);
        public override int GetHashCode() => value.GetHashCode();
    }

    public static class math
    {
        public const double PI_DBL = Math.PI;
        public const float PI = (float)Math.PI;
        public const float EPSILON = 1.1920929E-07f;
        public static float3 float3(float x, float y, float z) => new float3(x, y, z);
        public static double3 double3(double x, double y, double z) => new double3(x, y, z);
        public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static double dot(double3 a, double3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float3 cross(float3 a, float3 b) => new float3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static double3 cross(double3 a, double3 b) => new double3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static float length(float3 v) => MathF.Sqrt(dot(v, v));
        public static double length(double3 v) => Math.Sqrt(dot(v, v));
        public static float lengthsq(float3 v) => dot(v, v);
        public static float distance(float3 a, float3 b) => length(a - b);
        public static float3 normalize(float3 v) => v / length(v);
        public static double3 normalize(double3 v) => v / length(v);
        public static float3 normalizesafe(float3 v) { float l = length(v); return l > 1E-20f ? v / l : default; }
        public static float3 lerp(float3 a, float3 b, float t) => a + (b - a) * t;
        public static float lerp(float a, float b, float t) => a + (b - a) * t;
        public static float clamp(float x, float a, float b) => Math.Max(a, Math.Min(b, x));
        public static float min(float a, float b) => Math.Min(a, b);
        public static float max(float a, float b) => Math.Max(a, b);
        public static float abs(float a) => Math.Abs(a);
        public static float sqrt(float a) => MathF.Sqrt(a);
        public static double sqrt(double a) => Math.Sqrt(a);
        public static float radians(float deg) => deg * PI / 180f;
        public static float degrees(float rad) => rad * 180f / PI;
        public static float3 mul(quaternion q, float3 v) => (UnityEngine.Quaternion)q * (UnityEngine.Vector3)v;
        public static quaternion mul(quaternion a, quaternion b) => (UnityEngine.Quaternion)a * (UnityEngine.Quaternion)b;
        public static double3 mul(double3x3 m, double3 v) => m.c0 * v.x + m.c1 * v.y + m.c2 * v.z;
        public static double3x3 mul(double3x3 a, double3x3 b) => new double3x3(mul(a, b.c0), mul(a, b.c1), mul(a, b.c2));
        public static double3x3 transpose(double3x3 m) => new double3x3(m.c0.x, m.c0.y, m.c0.z, m.c1.x, m.c1.y, m.c1.z, m.c2.x, m.c2.y, m.c2.z);
        public static float3 rotate(quaternion q, float3 v) => mul(q, v);
        public static quaternion inverse(quaternion q) => UnityEngine.Quaternion.Inverse(q);
    }
}
