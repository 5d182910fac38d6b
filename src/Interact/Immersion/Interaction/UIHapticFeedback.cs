/*
 * Plays haptic impulses when a ray interactor starts or stops hovering UI elements that carry a
 * UIHapticTrigger component. Listeners are added on enable and removed on disable. Enter and exit
 * each have their own on/off flag and impulse data.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Feedback;
using UnityEngine.XR.Interaction.Toolkit.Inputs.Haptics;
using UnityEngine.XR.Interaction.Toolkit.Interactors;
using UnityEngine.XR.Interaction.Toolkit.UI;

namespace Interact.Immersion.Interaction
{
    public class UIHapticFeedback : MonoBehaviour
    {
        [SerializeField]
        private XRRayInteractor m_interactor;
        
        [SerializeField]
        private HapticImpulsePlayer m_player;

        [SerializeField]
        private bool m_playEnter;
        
        [SerializeField]
        private HapticImpulseData m_enter;

        [SerializeField]
        private bool m_playExit;
        
        [SerializeField]
        private HapticImpulseData m_exit;

        /// <summary>
        /// m_interactor must be assigned before this component is enabled.
        /// </summary>
        private void OnEnable()
        {
            m_interactor.uiHoverEntered.AddListener(OnEnter);
            m_interactor.uiHoverExited.AddListener(OnExit);
        }

        private void OnDisable()
        {
            m_interactor.uiHoverEntered.RemoveListener(OnEnter);
            m_interactor.uiHoverExited.RemoveListener(OnExit);
        }
        
        private void OnEnter(UIHoverEventArgs p_args)
        {
            if (!m_playEnter)
            {
                return;
            }
            // Only the hovered object itself is checked for the marker, not its parents.
            if (p_args.uiObject.GetComponent<UIHapticTrigger>())
            {
                HapticUtils.SendHapticImpulse(m_player, m_enter);
            }
        }
        
        private void OnExit(UIHoverEventArgs p_args)
        {
            if (!m_playExit)
            {
                return;
            }
            
            if (p_args.uiObject.GetComponent<UIHapticTrigger>())
            {
                HapticUtils.SendHapticImpulse(m_player, m_exit);
            }
        }
    }
}
