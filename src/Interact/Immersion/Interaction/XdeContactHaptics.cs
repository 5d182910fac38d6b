/*
 * Sends a fixed haptic impulse through one player whenever any of the listed contact monitors
 * reports the start of a collision. Handlers are attached to each non-null monitor on enable and
 * detached on disable. Monitors added to the list while this component is enabled take effect only
 * at the next enable.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Inputs.Haptics;
using RalmeTor.Core.Collision.Monitoring;

namespace Interact.Immersion.Interaction
{
    public class XdeContactHaptics : MonoBehaviour
    {
        [SerializeField] 
        [Tooltip("The list of contact monitors this haptic feedback is associated with")]
        private List<XdeContactsMonitor> m_contactMonitors = new(5);
        
        [SerializeField]
        [Tooltip("The haptic player that create the haptic impulse for an XR controller")]
        private HapticImpulsePlayer m_hapticImpulsePlayer;
        
        [SerializeField] 
        [Tooltip("The amplitude of the haptic impulse when a contact occurs")]
        private float m_impulseAmplitude = 0.1f;
        
        [SerializeField] 
        [Tooltip("The duration of the haptic impulse when a contact occurs")]
        private float m_impulseDuration = 0.1f;

        protected void OnEnable()
        {
            foreach (var monitor in m_contactMonitors)
            {
                if (monitor)
                {
                    monitor.OnCollisionStart += TriggerHaptic;   
                }
            }
        }
        
        protected void OnDisable()
        {
            foreach (var monitor in m_contactMonitors)
            {
                if (monitor)
                {
                    monitor.OnCollisionStart -= TriggerHaptic;   
                }
            }
        }

        private void TriggerHaptic()
        {
            // Amplitude and duration are the same for every contact, whatever the collision.
            m_hapticImpulsePlayer.SendHapticImpulse(m_impulseAmplitude, m_impulseDuration);
        }
    }
}
