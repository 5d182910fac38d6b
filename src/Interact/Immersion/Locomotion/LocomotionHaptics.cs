/*
 * Plays haptic pulses on both hands that reflect the character's locomotion: one pulse on landing,
 * a rhythm of pulses whose rate rises with horizontal speed, and pulses while the character
 * touches something at its sides. Update polls the locomotion controller's character controller
 * each frame and rate-limits movement and collision pulses through m_lastImpulseTime.
 * SendHapticImpulse fires the chosen ImpulseData on the right and left players. OnEnable turns the
 * component off when no controller or character controller is found.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Inputs.Haptics;
using UnityEngine.XR.Interaction.Toolkit.Locomotion;

namespace Interact.Immersion.Locomotion
{
    public class LocomotionHaptics : MonoBehaviour
    {
        [SerializeField] private LocomotionController m_locomotionController;
        [SerializeField] private HapticImpulsePlayer m_leftHapticImpulse;
        [SerializeField] private HapticImpulsePlayer m_rightHapticImpulse;
        [SerializeField] private bool m_requireMovingProvider = true;

        [Header("Movement")] 
        [SerializeField] private float m_impulsesPerMeter = 1.0f;
        [SerializeField] private ImpulseData m_moveImpulse;
        [Header("Collision")] 
        [SerializeField] private float m_sideCollisionImpulsePeriod = 0.2f;
        [SerializeField] private ImpulseData m_collisionImpulse;
        [Header("Grounding")]
        [SerializeField] private bool m_enableGroundingHaptics = true;
        [SerializeField] private ImpulseData m_groundingImpulse;

        /// <summary>
        /// Time of the last movement or collision pulse; grounding pulses do not update it.
        /// </summary>
        private float m_lastImpulseTime;
        /// <summary>
        /// Grounded state from the previous frame, used to catch the single frame of landing.
        /// </summary>
        private bool m_isGrounded;
        
        private void Awake()
        {
            if (!m_locomotionController)
            {
                m_locomotionController = GetComponent<LocomotionController>();
            }
        }

        private void OnEnable()
        {
            if (!m_locomotionController || !m_locomotionController.CharacterController)
            {
                Debug.LogError("LocomotionHaptics disabling due to unexpected setup");
                enabled = false;
                return;
            }

            m_isGrounded = m_locomotionController.CharacterController.isGrounded;
            m_lastImpulseTime = Time.time;
        }

        private void Update()
        {
            //grounding
            bool becameGrounded = !m_isGrounded && m_locomotionController.CharacterController.isGrounded;
            m_isGrounded = m_locomotionController.CharacterController.isGrounded;
            if (becameGrounded && m_enableGroundingHaptics)
            {
                SendHapticImpulse(m_groundingImpulse);
            }


            //movement
            if (m_requireMovingProvider && 
                !m_locomotionController.GravityProvider.locomotionState.IsActive() && 
                !m_locomotionController.MoveProvider.locomotionState.IsActive())
            {
                // Movement and collision pulses are skipped while neither provider is active; the
                // grounding check above has already run.
                return;
            }

            // If period stays infinite, minLastTime is infinite and no pulse fires this frame.
            float period = float.PositiveInfinity;
            ImpulseData impulse = null;
            {
                Vector3 lateralVelocity = m_locomotionController.CharacterController.velocity;
                lateralVelocity.y = 0.0f;
                float speed = lateralVelocity.magnitude;
                if (speed > 0.001f)
                {
                    // Pulses per second are pulses per meter times speed; e.g. 1 per meter at 2
                    // m/s gives a 0.5 s period. Vertical velocity is zeroed, so falling alone
                    // gives none.
                    float frequency = m_impulsesPerMeter * speed;
                    period = 1.0f / frequency;
                    impulse = m_moveImpulse;
                }
                
            }

            //side collisions
            if (((int)m_locomotionController.CharacterController.collisionFlags & (int)CollisionFlags.Sides) != 0)
            {
                // A side collision swaps in the collision pulse and caps the period; e.g. a 0.5 s
                // movement period becomes 0.2 s.
                period = Mathf.Min(period, m_sideCollisionImpulsePeriod);
                impulse = m_collisionImpulse;
            }
            
            float minLastTime = m_lastImpulseTime + period;
            if (Time.time >= minLastTime)
            {
                m_lastImpulseTime = Time.time;
                SendHapticImpulse(impulse);
            }
        }

        private void SendHapticImpulse(ImpulseData p_data)
        {
            // Skips an unset ImpulseData.
            if (p_data == null)
            {
                return;
            }

            m_rightHapticImpulse.SendHapticImpulse(p_data.Amplitude, p_data.Duration);
            m_leftHapticImpulse.SendHapticImpulse(p_data.Amplitude, p_data.Duration);
        }

        /// <summary>
        /// Amplitude and duration passed to each HapticImpulsePlayer for one pulse.
        /// </summary>
        [System.Serializable]
        private class ImpulseData
        {
            [SerializeField] private float m_amplitude = 0.1f;
            [SerializeField] private float m_duration = 0.08f;

            public float Amplitude => m_amplitude;
            public float Duration => m_duration;
        }
    }
}
