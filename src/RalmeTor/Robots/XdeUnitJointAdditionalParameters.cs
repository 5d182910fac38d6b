/*
 * Unity component, at most one per GameObject, storing two doubles beside a required XdeUnitJoint.
 */
using UnityEngine;

namespace RalmeTor.Robots
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RalmeTor.Core.XdeUnitJoint))]
    public class XdeUnitJointAdditionalParameters : MonoBehaviour
    {
        /// <summary>
        /// Public, so Unity serializes it; it stays zero unless set in the Inspector or by code.
        /// </summary>
        public double maxVelocity;

        public double maxTorque;
    }
}
