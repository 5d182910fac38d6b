using UnityEngine;

namespace Interact.Immersion
{
    /// <summary>
    /// A grabbable item is a world object grabbed by lasers or raycasts that follow them
    /// </summary>
    public class LaserManipulable : AGrabbable
    {
        [SerializeField]
        protected float m_translationLerpSpeed = 10;
        [SerializeField]
        protected float m_rotationSlerpSpeed = 10;

        [SerializeField]
        protected bool m_smoothenTranslation = false;
        [SerializeField]
        protected bool m_smoothenRotation = false;

        // Controller rotation captured on the first rotated frame of the current grab.
        private Quaternion m_grabControllerRotation;
        private bool m_hasGrabControllerRotation = false;

        // Late update to control its priority after the laser pointer script
        void LateUpdate()
        {
            // Runs every frame while grabbed and relies on UpdateGrabDatas having set
            // ControllerTrs and the hit point.
            if (IsGrabbed) MoveTarget();
            else m_hasGrabControllerRotation = false;
        }

        /// <summary>
        /// Basic override to move the target, can be inherited to create new grab logic for object
        /// </summary>
        protected virtual void MoveTarget()
        {
            // Zero tells BasicTranslation to snap instead of lerp.
            float translationSpeed = m_smoothenTranslation ? m_translationLerpSpeed : 0;

            BasicTranslation(translationSpeed);
            BasicRotation();
        }

        /// <summary>
        /// Override to handle basic rotation
        /// </summary>
        protected virtual void BasicRotation()
        {
            if (!m_hasGrabControllerRotation)
            {
                m_grabControllerRotation = ControllerTrs.rotation;
                m_hasGrabControllerRotation = true;
            }
            Quaternion resRotation = ControllerTrs.rotation * Quaternion.Inverse(m_grabControllerRotation) * InitialTargetRotation;
            TargetToMove.rotation = m_smoothenRotation ? Quaternion.Slerp(TargetToMove.rotation, resRotation, Time.deltaTime * m_rotationSlerpSpeed) : resRotation;
        }
    }
}
