/*
 * Turns the distance between two transforms into a 0..1 proximity and drives a virtual XR button
 * from it. Each Update runs a small state machine. A press needs proximity at or above the press
 * threshold, a prior reset below the reset threshold, and the bounce time elapsed since the last
 * press and release. A release fires once proximity drops to the release threshold, and then a new
 * reset is required.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Inputs.Readers;

namespace Interact.Immersion.Interaction
{
    public class ProximityButtonReader : MonoBehaviour, IXRInputButtonReader
    {
        [SerializeField]
        [Tooltip("Reference distance used for normalizing proximity")]
        private float m_range = 0.1f;

        [SerializeField]
        [Tooltip("Lower proximity threshold used to perform button press")]
        private float m_pressThreshold = 0.92f; // near 1 -> distance = 0
        
        [SerializeField]
        [Tooltip("Upper proximity threshold used to perform button release")]
        private float m_releaseThreshold = 0.90f; // near 1 -> distance = 0
        
        [SerializeField]
        [Tooltip("Upper proximity threshold used to allow next press")]
        private float m_resetThreshold = 0.70f; // near 1 -> distance = 0

        [SerializeField]
        [Tooltip("Minimum time between release and next press")]
        private float m_bounceTime = 0.5f;

        [SerializeField]
        private Transform m_first;
        
        [SerializeField] 
        private Transform m_second;

        public Transform First => m_first;
        public Transform Second => m_second;
        
        /// <summary>
        /// Starts false, so even the first press needs the points to be seen apart once.
        /// </summary>
        private bool m_hasReset;
        private bool m_isPerformed;
        private bool m_wasPerformedThisFrame;
        private bool m_wasCompletedThisFrame;

        private float m_lastPerformedTime;
        private float m_lastCompletedTime;

        private bool CanPerform()
        {
            if (!m_hasReset)
            {
                return false;
            }
            
            // Both timestamps start at zero, so no press can happen during the first m_bounceTime
            // seconds after startup.
            if (Time.time - m_lastCompletedTime < m_bounceTime)
            {
                return false;
            }
            
            if (Time.time - m_lastPerformedTime < m_bounceTime)
            {
                return false; // still in bounce
            }

            return true;
        }

        private void OnEnable()
        {
            m_isPerformed = false;
            m_wasPerformedThisFrame = false;
            m_wasCompletedThisFrame = false;
        }

        private void Update()
        {
            // The edge flags stay set only until the next Update, so each reports a transition for
            // a single frame.
            m_wasPerformedThisFrame = false;
            m_wasCompletedThisFrame = false;
            
            var value = ReadValue();

            if (!m_hasReset && value <= m_resetThreshold)
            {
                // Cleared on each release, so the points must move apart again before the next press.
                m_hasReset = true;
                // The reset frame returns early, so a press can only start on a later frame.
                return;
            }

            // With the defaults a held press ends at 0.90, below the 0.92 needed to press, so
            // jitter around a single value cannot toggle the button.
            if (m_isPerformed && value <= m_releaseThreshold)
            {
                m_isPerformed = false;
                m_wasCompletedThisFrame = true;
                m_lastCompletedTime = Time.time;
                m_hasReset = false;
            }
            else if (!m_isPerformed && value >= m_pressThreshold && CanPerform())
            {
                m_isPerformed = true;
                m_wasPerformedThisFrame = true;
                m_lastPerformedTime = Time.time;
            }
        }

        public float ReadValue()
        {
            // A missing transform reads as 0, which is also below the reset threshold.
            if (!m_first || !m_second)
            {
                return  0.0f;
            }
            var distance = Vector3.Distance(m_first.position, m_second.position);
            // Example with m_range 0.1: points 0.005 apart give 1 - 0.05 = 0.95 (press), 0.01
            // apart give 0.90 (release), 0.03 apart give 0.70 (reset); 0.1 or more gives 0.
            return 1 - Mathf.Clamp01(distance / m_range);
        }

        public bool TryReadValue(out float p_value)
        {
            // Always succeeds, since ReadValue has no failure case.
            p_value = ReadValue(); 
            return true;
        }

        public bool ReadIsPerformed()
        {
            return m_isPerformed;
        }

        public bool ReadWasPerformedThisFrame()
        {
            return m_wasPerformedThisFrame;
        }

        public bool ReadWasCompletedThisFrame()
        {
            return m_wasCompletedThisFrame;
        }
    }
}
