using System;
using UnityEngine;

namespace xde.unity.math
{
    /// <summary>
    /// A rigid displacement (frame) in double precision: a rotation followed by a translation.
    /// a * b composes the frames (b expressed in a), a * v maps a point of the frame into its parent.
    /// </summary>
    [Serializable]
    public struct Displacementd
    {
        public Vector3d position;
        public Quaterniond rotation;

        public Displacementd(Vector3d position, Quaterniond rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public Displacementd(Vector3d position) : this(position, Quaterniond.identity) { }

        public static Displacementd identity { get { return new Displacementd(Vector3d.zero, Quaterniond.identity); } }

        public Displacementd inverse
        {
            get
            {
                var r = rotation.inverse;
                return new Displacementd(-(r * position), r);
            }
        }

        public static Displacementd Inverse(Displacementd d) { return d.inverse; }

        public static Displacementd operator *(Displacementd a, Displacementd b)
        {
            return new Displacementd(a.position + a.rotation * b.position, a.rotation * b.rotation);
        }

        public static Vector3d operator *(Displacementd a, Vector3d v)
        {
            return a.position + a.rotation * v;
        }

        /// <summary>The world frame of a transform.</summary>
        public static Displacementd FromTransformWorld(Transform t)
        {
            return CastAndNormalize(Displacement.FromTransformWorld(t));
        }

        /// <summary>Places a transform at this world frame.</summary>
        public void ToTransformWorld(Transform t)
        {
            ((Displacement)this).ToTransformWorld(t);
        }

        /// <summary>Converts a float displacement, scaling its rotation to unit length.</summary>
        public static Displacementd CastAndNormalize(Displacement d)
        {
            return new Displacementd((Vector3d)d.position, Quaterniond.CastAndNormalize(d.rotation));
        }

        /// <summary>Converts to a float displacement, scaling its rotation to unit length first.</summary>
        public static Displacement CastAndNormalize(Displacementd d)
        {
            return new Displacement((Vector3)d.position, d.rotation.normalized);
        }

        public static explicit operator Displacement(Displacementd d)
        {
            return new Displacement((Vector3)d.position, (Quaternion)d.rotation);
        }

        public static bool operator ==(Displacementd a, Displacementd b) { return a.position == b.position && a.rotation == b.rotation; }
        public static bool operator !=(Displacementd a, Displacementd b) { return !(a == b); }
        public override bool Equals(object o) { return o is Displacementd && this == (Displacementd)o; }
        public override int GetHashCode() { return position.GetHashCode() ^ (rotation.GetHashCode() << 1); }
        public override string ToString() { return "[" + position + " " + rotation + "]"; }
    }
}
