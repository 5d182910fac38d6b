/*
 * Drives a fader's strength each frame from an animation curve sampled at the move provider's
 * timer divided by its slow pace duration, clamped to 0..1.
 */
using Interact.Immersion.Visuals;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Locomotion;

namespace Interact.Immersion.Locomotion
{
    public class MoveProviderFadeDriver : MonoBehaviour
    {
        [SerializeField] private MoveProvider m_provider;
        [SerializeField] private Fader m_target;

        [Tooltip("Strength for normalized slow phase timer")] [SerializeField]
        private AnimationCurve m_strength;

        private void Awake()
        {
            if (!m_provider)
            {
                m_provider = GetComponentInParent<MoveProvider>();
            }
        }

        private void Update()
        {
            // E.g. timer 0.25 with duration 0.5 samples the curve at 0.5.
            float strength = m_strength.Evaluate(m_provider.Timer / m_provider.SlowPaceDuration);
            m_target.Strength = Mathf.Clamp01(strength);
        }
    }
}
