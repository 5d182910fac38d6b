/*
 * Two six-component screw values, each stored as a pair of Unity Vector3s: a twist holds angular
 * before linear velocity, and a wrench holds torque before force. Each is a plain struct with
 * public fields, marked serializable so Unity's serializer can persist them, and is copied by
 * value like any struct.
 */
using System;
using UnityEngine;

namespace xde.unity.math
{
    /// <summary>
    /// A velocity screw: angular then linear velocity (the order of the six-number constructor).
    /// </summary>
    [Serializable]
    public struct Twist
    {
        public Vector3 angularVelocity;
        public Vector3 linearVelocity;

        public Twist(Vector3 angularVelocity, Vector3 linearVelocity)
        {
            this.angularVelocity = angularVelocity;
            this.linearVelocity = linearVelocity;
        }

        /// <summary>
        /// The floats are taken three by three. The first three become angularVelocity and the last
        /// three linearVelocity, so Twist(0,0,1, 2,0,0) spins about z while moving along x.
        /// </summary>
        public Twist(float wx, float wy, float wz, float vx, float vy, float vz)
            : this(new Vector3(wx, wy, wz), new Vector3(vx, vy, vz)) { }

        /// <summary>
        /// Unity's Vector3 equality is approximate, so two twists that differ only by tiny rounding
        /// compare equal.
        /// </summary>
        public static bool operator ==(Twist a, Twist b) { return a.angularVelocity == b.angularVelocity && a.linearVelocity == b.linearVelocity; }
        public static bool operator !=(Twist a, Twist b) { return !(a == b); }
        public override bool Equals(object o) { return o is Twist && this == (Twist)o; }
        public override int GetHashCode() { return angularVelocity.GetHashCode() ^ (linearVelocity.GetHashCode() << 1); }
    }

    /// <summary>
    /// A force screw: torque then force (the order of the six-number constructor).
    /// </summary>
    [Serializable]
    public struct Wrench
    {
        public Vector3 torque;
        public Vector3 force;

        public Wrench(Vector3 torque, Vector3 force)
        {
            this.torque = torque;
            this.force = force;
        }

        /// <summary>
        /// Same three-by-three split: the first three floats fill torque and the last three fill
        /// force.
        /// </summary>
        public Wrench(float tx, float ty, float tz, float fx, float fy, float fz)
            : this(new Vector3(tx, ty, tz), new Vector3(fx, fy, fz)) { }

        public static bool operator ==(Wrench a, Wrench b) { return a.torque == b.torque && a.force == b.force; }
        public static bool operator !=(Wrench a, Wrench b) { return !(a == b); }
        public override bool Equals(object o) { return o is Wrench && this == (Wrench)o; }
        public override int GetHashCode() { return torque.GetHashCode() ^ (force.GetHashCode() << 1); }
    }
}
