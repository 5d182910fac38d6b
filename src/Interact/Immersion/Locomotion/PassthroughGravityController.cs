/*
 * Acts as a gravity controller that pauses gravity while passthrough is on, when
 * m_pauseDuringPassthrough is set. It forwards gravity locks to the GravityProvider on the same
 * object, with itself as the lock owner. The paused state follows Passthrough.OnToggle only while
 * enabled.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Locomotion.Gravity;

namespace Interact.Immersion.Locomotion
{
    [RequireComponent(typeof(GravityProvider))]
    public class PassthroughGravityController : MonoBehaviour, IGravityController
    {
        [SerializeField] private bool m_pauseDuringPassthrough = true;
        private GravityProvider m_gravityProvider;

        protected void Awake()
        {
            m_gravityProvider = GetComponent<GravityProvider>();
        }

        protected void OnEnable()
        {
            Passthrough.OnToggle += ApplyPassthrough;
            // Applies the current passthrough state at once instead of waiting for the next
            // toggle.
            ApplyPassthrough(Passthrough.PassthroughEnabled);
        }

        protected void OnDisable()
        {
            Passthrough.OnToggle -= ApplyPassthrough;
        }

        private void ApplyPassthrough(bool p_passthrough)
        {
            gravityPaused = p_passthrough && m_pauseDuringPassthrough;
        }

        /// <summary>
        /// Counts as able to process only while active and enabled.
        /// </summary>
        public bool canProcess => isActiveAndEnabled;

        public bool gravityPaused { get; private set; }

        public bool TryLockGravity(GravityOverride p_gravityOverride)
        {
            return m_gravityProvider != null && m_gravityProvider.TryLockGravity(this, p_gravityOverride);
        }

        public void RemoveGravityLock()
        {
            if (m_gravityProvider != null)
            {
                m_gravityProvider.UnlockGravity(this);
            }
        }

        /// <summary>
        /// Grounding and lock changes need no response here.
        /// </summary>
        void IGravityController.OnGroundedChanged(bool p_isGrounded)
        {
        }

        void IGravityController.OnGravityLockChanged(GravityOverride p_gravityOverride)
        {
        }
    }
}
