/*
 * A position-plus-rotation frame for Unity transforms. It composes and inverts frames and maps
 * points, applying the rotation first and the translation after.
 */
using System;
using UnityEngine;

namespace xde.unity.math
{
    /// <summary>
    /// A rigid displacement (frame) in Unity's float types: a rotation followed by a translation,
    /// read from and written to transforms (world or local).
    /// </summary>
    [Serializable]
    public struct Displacement
    {
        public Vector3 position;
        public Quaternion rotation;

        public Displacement(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public Displacement(Vector3 position) : this(position, Quaternion.identity) { }

        /// <summary>From the position (px, py, pz) and the rotation quaternion (qx, qy, qz, qw).</summary>
        public Displacement(float px, float py, float pz, float qx, float qy, float qz, float qw)
            : this(new Vector3(px, py, pz), new Quaternion(qx, qy, qz, qw)) { }

        public static Displacement identity { get { return new Displacement(Vector3.zero, Quaternion.identity); } }

        /// <summary>
        /// Inverts rotation, then rotates and negates the position. For position (1,0,0) and 90°
        /// about Z, r maps (1,0,0) to (0,-1,0), giving position (0,1,0).
        /// </summary>
        public Displacement inverse
        {
            get
            {
                var r = Quaternion.Inverse(rotation);
                return new Displacement(-(r * position), r);
            }
        }

        /// <summary>
        /// Applies b first and then a: b's position is rotated into a's frame and offset by a's
        /// position, and the rotations multiply in the order a then b.
        /// </summary>
        public static Displacement operator *(Displacement a, Displacement b)
        {
            return new Displacement(a.position + a.rotation * b.position, a.rotation * b.rotation);
        }

        public static Vector3 operator *(Displacement a, Vector3 v)
        {
            return a.position + a.rotation * v;
        }

        public static Displacement FromTransformWorld(Transform t)
        {
            return new Displacement(t.position, t.rotation);
        }

        public static Displacement FromTransformLocal(Transform t)
        {
            return new Displacement(t.localPosition, t.localRotation);
        }

        public void ToTransformWorld(Transform t)
        {
            // Sets both world values in one call instead of two property writes.
            t.SetPositionAndRotation(position, rotation);
        }

        /// <summary>Same as ToTransformWorld (kept for the callers that name it).</summary>
        public void ToTransformWorldFast(Transform t)
        {
            t.SetPositionAndRotation(position, rotation);
        }

        public void ToTransformLocal(Transform t)
        {
            // Local values are relative to the parent transform, unlike the world setters above.
            t.localPosition = position;
            t.localRotation = rotation;
        }

        /// <summary>
        /// Uses Unity's Vector3 and Quaternion equality, which tolerate small differences, so two
        /// nearly equal frames compare equal.
        /// </summary>
        public static bool operator ==(Displacement a, Displacement b) { return a.position == b.position && a.rotation == b.rotation; }
        public static bool operator !=(Displacement a, Displacement b) { return !(a == b); }
        public override bool Equals(object o) { return o is Displacement && this == (Displacement)o; }
        public override int GetHashCode() { return position.GetHashCode() ^ (rotation.GetHashCode() << 1); }
        public override string ToString() { return "[" + position + " " + rotation + "]"; }
    }
}
