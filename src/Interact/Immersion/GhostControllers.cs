/*
 * Each frame copies the world position and rotation of each active controller onto its ghost,
 * handled separately for each side.
 */
using Unity.XR.CoreUtils;
using UnityEngine;

namespace Interact.Immersion
{
    public class GhostControllers : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_leftGhostController;
        [SerializeField]
        private GameObject m_rightGhostController;
        [SerializeField]
        private GameObject m_leftActiveController;
        [SerializeField]
        private GameObject m_rightActiveController;

        void Update()
        {
            // A controller whose position is exactly the world origin is skipped, so its ghost
            // keeps the last pose copied.
            if (m_leftActiveController.transform.position != Vector3.zero)
            {
                m_leftGhostController.transform.SetWorldPose(m_leftActiveController.transform.GetWorldPose());
            }

            if (m_rightActiveController.transform.position != Vector3.zero)
            {
                m_rightGhostController.transform.SetWorldPose(m_rightActiveController.transform.GetWorldPose());
            }
        }
    }
}
