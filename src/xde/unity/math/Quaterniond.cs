using System;
using UnityEngine;

namespace xde.unity.math
{
    /// <summary>
    /// A rotation quaternion in double precision, with Unity's component order (x, y, z, w).
    /// </summary>
    [Serializable]
    public struct Quaterniond
    {
        public double x;
        public double y;
        public double z;
        public double w;

        public Quaterniond(double x, double y, double z, double w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaterniond identity { get { return new Quaterniond(0, 0, 0, 1); } }

        /// <summary>Converts a Unity quaternion and scales it to unit length (float rounding leaves it slightly off).</summary>
        public static Quaterniond CastAndNormalize(Quaternion q)
        {
            return new Quaterniond(q.x, q.y, q.z, q.w).normalized;
        }

        public Quaterniond normalized
        {
            get
            {
                double n = Math.Sqrt(x * x + y * y + z * z + w * w);
                if (n == 0) return identity;
                return new Quaterniond(x / n, y / n, z / n, w / n);
            }
        }

        /// <summary>The inverse rotation (the conjugate of a unit quaternion).</summary>
        public Quaterniond inverse { get { return new Quaterniond(-x, -y, -z, w); } }

        public static Quaterniond Inverse(Quaterniond q) { return q.inverse; }

        /// <summary>Rotation a after rotation b.</summary>
        public static Quaterniond operator *(Quaterniond a, Quaterniond b)
        {
            return new Quaterniond(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
                a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        /// <summary>Rotates v.</summary>
        public static Vector3d operator *(Quaterniond q, Vector3d v)
        {
            // v + 2 w (u x v) + 2 u x (u x v), with u the vector part
            var u = new Vector3d(q.x, q.y, q.z);
            var t = Vector3d.Cross(u, v) * 2.0;
            return v + t * q.w + Vector3d.Cross(u, t);
        }

        public static implicit operator Quaternion(Quaterniond q) { return new Quaternion((float)q.x, (float)q.y, (float)q.z, (float)q.w); }
        public static explicit operator Quaterniond(Quaternion q) { return new Quaterniond(q.x, q.y, q.z, q.w); }

        public static bool operator ==(Quaterniond a, Quaterniond b) { return a.x == b.x && a.y == b.y && a.z == b.z && a.w == b.w; }
        public static bool operator !=(Quaterniond a, Quaterniond b) { return !(a == b); }
        public override bool Equals(object o) { return o is Quaterniond && this == (Quaterniond)o; }
        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1); }
        public override string ToString() { return "(" + x + ", " + y + ", " + z + ", " + w + ")"; }
    }
}
