/*
 * Turns an analog trigger action into one-shot Grasp and Ungrasp calls on the sibling
 * OverlapGrasper, using a threshold plus an ongoing flag so each crossing fires exactly once.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Interact.Immersion
{
    [RequireComponent(typeof(OverlapGrasper))] 
    public class GrasperInput: MonoBehaviour
    {
        [SerializeField]
        private InputActionReference m_triggerAction;
        [SerializeField, Range(0, 1)]
        private float m_triggerThreshold = 0.8f;

        /// <summary>
        /// Holds between Grasp and Ungrasp; with a threshold of 0.8, a value of 0.9 grasps once,
        /// staying at 0.9 does nothing, and dropping to 0.5 ungrasps.
        /// </summary>
        private bool m_ongoing = false;
        private OverlapGrasper m_grasper;

        void Awake()
        {
            m_grasper = GetComponent<OverlapGrasper>();
        }

        void Update()
        {
            float value = m_triggerAction.action.ReadValue<float>();

            // Trigger enters
            if (value >= m_triggerThreshold && !m_ongoing)
            {
                m_ongoing = true;
                m_grasper.Grasp();
            }
            // Trigger exits
            else if (value < m_triggerThreshold && m_ongoing)
            {
                m_ongoing = false;
                m_grasper.Ungrasp();
            }
        }
    }
}
