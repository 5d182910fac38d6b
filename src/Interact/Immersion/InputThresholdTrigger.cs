/*
 * Turns an analog trigger into on/off events with hysteresis: m_triggerOn fires when the value
 * reaches m_onThreshold, and m_triggerOff fires when it falls below m_offThreshold, each once per
 * crossing.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Events;

namespace Interact.Immersion
{
    public class InputThresholdTrigger : MonoBehaviour
    {
        [SerializeField]
        private InputActionReference m_triggerAction;
        [SerializeField]
        [Range(0, 1)]
        private float m_onThreshold = 0.8f;
        [SerializeField]
        [Range(0, 1)]
        private float m_offThreshold = 0.75f;
        [SerializeField]
        private UnityEvent m_triggerOn = null;
        [SerializeField]
        private UnityEvent m_triggerOff = null;

        private bool m_ongoing = false;

        private void Update()
        {
            float triggerInput = m_triggerAction.action.ReadValue<float>();
            // With thresholds of 0.8 and 0.75, a value of 0.77 leaves the state unchanged in
            // either direction.
            if (triggerInput >= m_onThreshold && !m_ongoing)
            {
                m_ongoing = true;
                m_triggerOn?.Invoke();
            }
            else if (triggerInput < m_offThreshold && m_ongoing)
            {
                m_ongoing = false;
                m_triggerOff?.Invoke();
            }
        }

        private void OnDisable()
        {
            // Disabling while on fires the off event so listeners are not left in the on state.
            if (m_ongoing)
            {
                m_ongoing = false;
                m_triggerOff?.Invoke();
            }
        }
    }
}
