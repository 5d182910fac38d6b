/*
 * Double-precision 3D and 2D vectors with the arithmetic the code needs: sum, difference,
 * negation, scaling, and dot and cross products. They also convert implicitly to and from Unity's
 * float vectors. Every operator builds a new value and leaves its operands unchanged, even though
 * the fields are public. Converting to Unity narrows each component to float and can lose
 * precision, while converting from Unity widens each float exactly.
 */
using System;
using UnityEngine;

namespace xde.unity.math
{
    /// <summary>
    /// A 3D vector in double precision, as the physics server computes. It converts to and from
    /// Unity's float Vector3 by an explicit cast.
    /// </summary>
    [Serializable]
    public struct Vector3d
    {
        public double x;
        public double y;
        public double z;

        public Vector3d(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>
        /// Each property builds a new vector on every read, so the result can be modified without
        /// affecting later reads.
        /// </summary>
        public static Vector3d zero { get { return new Vector3d(0, 0, 0); } }
        public static Vector3d up { get { return new Vector3d(0, 1, 0); } }
        public static Vector3d right { get { return new Vector3d(1, 0, 0); } }
        public static Vector3d forward { get { return new Vector3d(0, 0, 1); } }

        public static Vector3d operator +(Vector3d a, Vector3d b) { return new Vector3d(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3d operator -(Vector3d a, Vector3d b) { return new Vector3d(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3d operator -(Vector3d a) { return new Vector3d(-a.x, -a.y, -a.z); }
        public static Vector3d operator *(Vector3d a, double s) { return new Vector3d(a.x * s, a.y * s, a.z * s); }
        public static Vector3d operator *(double s, Vector3d a) { return a * s; }

        public static double Dot(Vector3d a, Vector3d b) { return a.x * b.x + a.y * b.y + a.z * b.z; }

        /// <summary>
        /// Uses the right-handed component formula. Cross(right, up) gives (0*0-0*1, 0*0-1*0,
        /// 1*1-0*0) = (0, 0, 1), which is forward.
        /// </summary>
        public static Vector3d Cross(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }

        /// <summary>
        /// Because this is implicit, a Vector3d can be passed wherever a Vector3 is expected. Each
        /// double is cast to float, so 1000 plus 1e-9 comes back as exactly 1000 after the round
        /// trip.
        /// </summary>
        public static implicit operator Vector3(Vector3d v) { return new Vector3((float)v.x, (float)v.y, (float)v.z); }
        public static implicit operator Vector3d(Vector3 v) { return new Vector3d(v.x, v.y, v.z); }

        /// <summary>
        /// Compares components exactly, with no tolerance, unlike Unity's Vector3. Equals relies on
        /// this operator.
        /// </summary>
        public static bool operator ==(Vector3d a, Vector3d b) { return a.x == b.x && a.y == b.y && a.z == b.z; }
        public static bool operator !=(Vector3d a, Vector3d b) { return !(a == b); }
        public override bool Equals(object o) { return o is Vector3d && this == (Vector3d)o; }
        /// <summary>
        /// The y and z hashes are shifted in opposite directions, so permuted vectors such as
        /// (1,2,0) and (2,1,0) do not hash alike merely because they share the same components.
        /// </summary>
        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2); }
        public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
    }

    /// <summary>
    /// A 2D vector in double precision (two joint coordinates, for example).
    /// </summary>
    [Serializable]
    public struct Vector2d
    {
        public double x;
        public double y;

        public Vector2d(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Each double component is narrowed to float, just as in the 3D conversion.
        /// </summary>
        public static implicit operator Vector2(Vector2d v) { return new Vector2((float)v.x, (float)v.y); }
        public static implicit operator Vector2d(Vector2 v) { return new Vector2d(v.x, v.y); }

        public static bool operator ==(Vector2d a, Vector2d b) { return a.x == b.x && a.y == b.y; }
        public static bool operator !=(Vector2d a, Vector2d b) { return !(a == b); }
        public override bool Equals(object o) { return o is Vector2d && this == (Vector2d)o; }
        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2); }
        public override string ToString() { return "(" + x + ", " + y + ")"; }
    }
}
