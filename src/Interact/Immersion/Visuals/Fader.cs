/*
 * Holds the normalized strength value that subclasses read to drive their visuals.
 */
using UnityEngine;

namespace Interact.Immersion.Visuals
{
    public class Fader : MonoBehaviour
    {
        /// <summary>
        /// The 0 to 1 range is enforced only in the inspector; the setter does not clamp.
        /// </summary>
        [SerializeField, Range(0.0f, 1.0f), Tooltip("Normalized strength")] float m_strength;

        public float Strength
        {
            get => m_strength;
            set => m_strength = value;
        }
    }
}
