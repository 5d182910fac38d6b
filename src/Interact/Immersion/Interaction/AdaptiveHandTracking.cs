/*
 * Each frame, copies the poses of one hand's trackers onto a fixed list of adaptive transforms,
 * taking the controller trackers or the hand trackers according to that hand's current input mode.
 * Objects placed under the adaptive transforms therefore follow whichever device is in use. The
 * mode comes from the assigned probe for the chosen side, or from XRInputModalityManager's global
 * mode when no probe is set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Inputs;

namespace Interact.Immersion.Interaction
{
    public class AdaptiveHandTracking : MonoBehaviour
    {
        public enum HAND {LEFT, RIGHT}
        
        [SerializeField]
        private HAND m_hand = HAND.LEFT;
        
        [SerializeField]
        private ModalityProbe m_probe;

        [SerializeField]
        private List<Transform> m_adaptiveTrackers;
        
        [SerializeField]
        private List<Transform> m_handTrackers;
        
        [SerializeField]
        private List<Transform> m_controllerTrackers;

        protected void Update()
        {
            // Stays null for any mode other than controller or hand, so nothing moves this frame
            // and the adaptive transforms keep their last pose.
            List<Transform> inputs = null;
                
            if (m_probe)
            {
                var modality = m_hand == HAND.LEFT ? m_probe.LeftInputModality : m_probe.RightInputModality;

                switch (modality)
                {
                    case ModalityProbe.InputModality.CONTROLLER:
                        inputs = m_controllerTrackers;
                        break;
                    case ModalityProbe.InputModality.HAND:
                        inputs = m_handTrackers;
                        break;
                }
            }
            else
            {
                var modality = XRInputModalityManager.currentInputMode.Value;
                switch (modality)
                {
                    case XRInputModalityManager.InputMode.MotionController:
                        inputs = m_controllerTrackers;
                        break;
                    case XRInputModalityManager.InputMode.TrackedHand:
                        inputs = m_handTrackers;
                        break;
                }
            }

            if (inputs is null)
            {
                return;
            }
            
            // Trackers are paired by index, so with 3 hand trackers and 5 adaptive transforms only
            // the first 3 adaptive transforms are driven.
            var count = Mathf.Min(inputs.Count, m_adaptiveTrackers.Count);
            for (int i = 0; i < count; ++i)
            {
                var input = inputs[i];
                var adaptive = m_adaptiveTrackers[i];
                // A destroyed or unassigned entry on either side skips only that pair.
                if (!input || !adaptive)
                {
                    continue;
                }
                adaptive.position = input.position;
                adaptive.rotation = input.rotation;
            }
        }
    }
}
