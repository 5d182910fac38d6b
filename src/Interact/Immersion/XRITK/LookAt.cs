using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Utilities;

namespace Interact.Immersion.XRITK
{
    /// <summary>
    /// This component allows an object to follow another in terms of rotation.
    /// </summary>
    public class LookAt : MonoBehaviour
    {
        enum RotationFollowMode
        {
            /// <summary>Does not follow the rotation.</summary>
            NONE,
            /// <summary>Fully follows the rotation, looking at the target.</summary>
            LOOK_AT,
            /// <summary>
            /// Keeps the object upright by flattening the facing direction onto the horizontal
            /// plane, so the object only turns about world up.
            /// </summary>
            LOOK_AT_WITH_WORLD_UP,
            /// <summary>Fully follows the rotation, copying the target.</summary>
            FOLLOW
        }

        [SerializeField]
        [Tooltip("(Optional) The object being followed. If not set, this will default to the main camera when this component is enabled.")]
        Transform m_target;

        [SerializeField]
        bool m_applyOnUpdate = false;

        /// <summary>
        /// Force an update to rotate the object instantaneously.
        /// </summary>
        public void Apply()
        {
            // Without a target, Apply leaves the rotation unchanged.
            if (m_target == null)
                return;

            if (m_rotationFollowMode != RotationFollowMode.NONE &&
                TryGetThresholdTargetRotation(out var newLocalRotation))
            {
                // Assigned as a world rotation.
                transform.rotation = newLocalRotation;
            }
        }

        /// <summary>
        /// Unity Event method that is automatically called once per frame.
        /// Rotates this object if configured to do so in the <see cref="LateUpdate"/> phase, which is useful to read the most up-to-date camera position.
        /// </summary>
        protected void LateUpdate()
        {
            // When this is off, rotation changes only through explicit Apply calls.
            if (!m_applyOnUpdate)
                return;

            Apply();
        }

        /// <summary>
        /// Conditionally determines a new target rotation for the object.
        /// </summary>
        /// <param name="newTarget">The new rotation of the object; may be the same as the current rotation for convenience.</param>
        /// <returns>Returns <see langword="true"/> if the rotation should be updated.</returns>
        protected virtual bool TryGetThresholdTargetRotation(out Quaternion newTarget)
        {
            switch (m_rotationFollowMode)
            {
                case RotationFollowMode.NONE:
                    newTarget = transform.rotation;
                    return false;
                case RotationFollowMode.LOOK_AT:
                    // This points from the target to this object, so the object's forward axis
                    // faces away from the target. It becomes zero if both positions coincide.
                    var forward = (transform.position - m_target.position).normalized;
                    var up = Vector3.up;
                    // The facing direction stays exact and the up axis is adjusted to it, so the
                    // object may tilt.
                    BurstMathUtility.OrthogonalLookRotation(forward, up, out newTarget);
                    break;
                case RotationFollowMode.LOOK_AT_WITH_WORLD_UP:
                    forward = (transform.position - m_target.position).normalized;
                    BurstMathUtility.LookRotationWithForwardProjectedOnPlane(forward, Vector3.up, out newTarget);
                    break;
                case RotationFollowMode.FOLLOW:
                    // Copies the target's world rotation and ignores both positions.
                    newTarget = m_target.rotation;
                    break;
                // Returning false means identity is never applied.
                default:
                    newTarget = Quaternion.identity;
                    return false;
            }

            return true;
        }

        [SerializeField]
        [Tooltip("Determines the follow mode used to determine a new rotation. Look At is best used with the target being the main camera.")]
        RotationFollowMode m_rotationFollowMode = RotationFollowMode.LOOK_AT;
    }
}
