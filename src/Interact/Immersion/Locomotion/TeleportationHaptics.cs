/*
 * Plays haptics while teleport aiming is enabled: Update sends the validity or invalidity impulse
 * each time target validity changes, and the hover event sends the target impulse when the hovered
 * target is a collider or point cloud.
 */
using Interact.Immersion.Interaction;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Feedback;
using UnityEngine.XR.Interaction.Toolkit.Inputs.Haptics;

namespace Interact.Immersion.Locomotion
{
    public class TeleportationHaptics : MonoBehaviour
    {
        [SerializeField]
        private TeleportationRaycastSource m_raycastSource;
        
        [SerializeField]
        private HapticImpulsePlayer m_player;
        
        [SerializeField]
        private HapticImpulseData m_validityImpulse;
        
        [SerializeField]
        private HapticImpulseData m_invalidityImpulse;

        [SerializeField]
        private HapticImpulseData m_targetImpulse;

        /// <summary>
        /// null means no state is known, so the first frame after enabling, or after teleportation
        /// is turned back on, always sends an impulse, since neither true nor false equals null.
        /// </summary>
        private bool? m_validTarget;

        protected void OnEnable()
        {
            m_validTarget = null;
            m_raycastSource.OnHoveredObject += RaycastSourceOnHoveredObject;
        }

        protected void OnDisable()
        {
            m_raycastSource.OnHoveredObject -= RaycastSourceOnHoveredObject;
        }

        protected void Update()
        {
            if (!m_raycastSource || !m_raycastSource.TeleportationEnabled)
            {
                // Resetting here makes re-enabling teleportation play feedback for the current
                // target at once.
                m_validTarget = null;
                return;
            }

            var l_validTarget = m_raycastSource.targetIsValid;
            if (l_validTarget == m_validTarget)
            {
                return;
            }
            m_validTarget = l_validTarget;

            HapticUtils.SendHapticImpulse(m_player, l_validTarget ? m_validityImpulse : m_invalidityImpulse);
        }

        private void RaycastSourceOnHoveredObject(GameObject p_obj)
        {
            // Reads the target state when the event fires; other states get no impulse.
            var l_targetState = m_raycastSource.targetState;
            if (l_targetState == TeleportationRaycastSource.TargetState.COLLIDER ||
                l_targetState == TeleportationRaycastSource.TargetState.POINT_CLOUD)
            {
                HapticUtils.SendHapticImpulse(m_player, m_targetImpulse);
            }
        }
    }
}
