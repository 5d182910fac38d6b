/*
 * Plays a one-shot audio clip when any listed button mode performs, cancels or switches hands, by
 * adding its handlers to each mode's UnityEvents when this component is enabled.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Interact.Immersion.Modes
{
    public class ButtonModeSound : MonoBehaviour
    {

        [SerializeField] private AudioSource m_audioSource;
        [SerializeField] private List<ButtonMode> m_modes;
        [SerializeField] private AudioClip m_performedClip;
        [SerializeField] private AudioClip m_cancelledClip;
        [SerializeField] private AudioClip m_switchedClip;

        private void OnEnable()
        {
            foreach (var mode in m_modes) {
                mode.OnPerformedEvent.AddListener(OnPerformed);
                mode.OnCancelledEvent.AddListener(OnCancelled);
                mode.OnSwitchedEvent.AddListener(OnSwitched);
            }
        }

        private void OnSwitched()
        {
            // A missing audio source or clip leaves that event silent; the same check guards the
            // other two handlers.
            if (m_audioSource && m_switchedClip) {
                m_audioSource.PlayOneShot(m_switchedClip);
            }
        }

        private void OnCancelled()
        {
            if (m_audioSource && m_cancelledClip) {
                m_audioSource.PlayOneShot(m_cancelledClip);
            }
        }

        private void OnPerformed()
        {
            if (m_audioSource && m_performedClip) {
                m_audioSource.PlayOneShot(m_performedClip);
            }
        }
    }
}
