/*
 * Maps the inherited Strength onto the tunneling vignette's feathering each frame.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Locomotion.Comfort;

namespace Interact.Immersion.XRITK.Visuals
{
    public class VignetteFeatheringFader : Immersion.Visuals.Fader
    {
        [SerializeField] private float m_narrow = 0.2f;
        [SerializeField] private float m_wide = 0.12f;
        [SerializeField] private TunnelingVignetteController m_vignette = null;

        void Update()
        {
            // Linear from m_narrow at 0 to m_wide at 1; at 0.5 the defaults give 0.2 + (0.12 -
            // 0.2) × 0.5 = 0.16.
            m_vignette.defaultParameters.featheringEffect = m_narrow + (m_wide - m_narrow) * Strength;
        }
    }
}
