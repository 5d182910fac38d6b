/*
 * Measures, every frame, the angle between one local axis of this transform and one local axis of
 * refTransform, and stores it in angle for display; other code can call GetAngle directly for a
 * fresh value.
 */
using UnityEngine;

namespace Interact.Immersion
{
    class HandComputeAngle : MonoBehaviour
    {
        [Header("Info related to the current transform")]
        public Vector3 currentAxis = Vector3.forward;
        public Vector3 axisToUse = Vector3.forward;
        public Vector3 rotationAxis = Vector3.right;

        [Header("Info related to the compared transform")]
        public Transform refTransform;

        [Header("Does angle must be signed ?")]
        public bool signedMethod;

        [Header("result (debug)")]
        public float angle;

        void Update()
        {
            angle = GetAngle();
        }

        public float GetAngle()
        {
            return GetAngleBetweenAxis(transform, currentAxis,refTransform, axisToUse, rotationAxis, signedMethod);
        }

        private static float GetAngleBetweenAxis(Transform transform1, Vector3 axisDir1, Transform transform2, Vector3 axisDir2, Vector3 rotationAxis, bool signed)
        {
            // The axis is taken to world space and then into refTransform's local space, so both
            // directions compared below are in the same frame.
            Vector3 dirInWorld = transform1.TransformDirection(axisDir1);
            Vector3 dirInOtherRef = transform2.InverseTransformDirection(dirInWorld);


            // Projects onto the plane normal to the rotation axis by zeroing one component,
            // checked x, then y, then z, by exact ±1 comparison; an axis like (0.7, 0.7, 0) zeroes
            // nothing. Example: with rotationAxis right, direction (0.3, 0.5, 0.5) becomes (0,
            // 0.5, 0.5), which is 45° from forward.
            if (Equals(rotationAxis.x, 1.0f) || Equals(rotationAxis.x, -1.0f))
            {
                dirInOtherRef.x = 0;
            }
            else if (Equals(rotationAxis.y, 1.0f) || Equals(rotationAxis.y, -1.0f))
            {
                dirInOtherRef.y = 0;
            }
            else if (Equals(rotationAxis.z, 1.0f) || Equals(rotationAxis.z, -1.0f))
            {
                dirInOtherRef.z = 0;
            }

            float angle;

            // Signed gives -180..180 around rotationAxis; unsigned gives 0..180.
            if (signed)
            {
                angle = Vector3.SignedAngle(dirInOtherRef, axisDir2, rotationAxis);
            }
            else
            {
                angle = Vector3.Angle(dirInOtherRef, axisDir2);
            }

            return angle;
        }

    }
}
