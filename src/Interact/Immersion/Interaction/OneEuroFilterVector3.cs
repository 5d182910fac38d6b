using UnityEngine;

namespace Interact.Immersion.Interaction
{
    /// <summary>
    /// One Euro filter on a Vector3: a low-pass filter whose cutoff frequency rises with the
    /// speed of the signal, so slow changes are smoothed strongly and fast ones follow with
    /// little lag. The cutoff is p_minCutoff + p_beta * speed (Hz); the speed itself is smoothed
    /// at p_derivateCutoff.
    /// </summary>
    public class OneEuroFilterVector3
    {
        private readonly float m_minCutoff;
        private readonly float m_beta;
        private readonly float m_derivateCutoff;

        private Vector3 m_lastDerivate;

        public Vector3 lastFilteredValue { get; private set; }

        public OneEuroFilterVector3(Vector3 p_initialValue, float p_minCutoff = 1.0f, float p_beta = 0.0f, float p_derivateCutoff = 1.0f)
        {
            m_minCutoff = p_minCutoff;
            m_beta = p_beta;
            m_derivateCutoff = p_derivateCutoff;
            Initialize(p_initialValue);
        }

        /// <summary>
        /// Restarts the filter at p_value, at rest.
        /// </summary>
        public void Initialize(Vector3 p_value)
        {
            lastFilteredValue = p_value;
            m_lastDerivate = Vector3.zero;
        }

        public Vector3 Filter(Vector3 p_value, float p_deltaTime)
        {
            // No time elapsed: nothing to filter over.
            if (p_deltaTime <= 0)
            {
                return lastFilteredValue;
            }

            Vector3 t_derivate = (p_value - lastFilteredValue) / p_deltaTime;
            m_lastDerivate = Vector3.Lerp(m_lastDerivate, t_derivate, Alpha(m_derivateCutoff, p_deltaTime));

            float t_cutoff = m_minCutoff + m_beta * m_lastDerivate.magnitude;
            lastFilteredValue = Vector3.Lerp(lastFilteredValue, p_value, Alpha(t_cutoff, p_deltaTime));
            return lastFilteredValue;
        }

        private static float Alpha(float p_cutoff, float p_deltaTime)
        {
            float t_tau = 1.0f / (2.0f * Mathf.PI * p_cutoff);
            return 1.0f / (1.0f + t_tau / p_deltaTime);
        }
    }
}
