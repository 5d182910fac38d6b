/*
 * Stashable mode that asks its ModeController to unstash when the teleport provider finishes a
 * move, if m_unstashOnTeleport is set.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Locomotion;

namespace Interact.Immersion.Modes
{
    
    public class TeleportMode : Mode
    {
        [SerializeField] private LocomotionProvider m_teleportProvider; 
        public override bool StashableMode => true;
        [SerializeField] private bool m_unstashOnTeleport = true;

        private void OnLocomotionEnded(LocomotionProvider p_obj) {
            if (m_unstashOnTeleport) {
                ModeController.Unstash();
            }
        }

        protected override void OnEnableMode() {
            // The handler is attached only between EnableMode and DisableMode, and
            // RegisterController must have run before a teleport ends.
            m_teleportProvider.locomotionEnded += OnLocomotionEnded;
        }

        protected override void OnDisableMode() {
            m_teleportProvider.locomotionEnded -= OnLocomotionEnded;
        }
    }
}
