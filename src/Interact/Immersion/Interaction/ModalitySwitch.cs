/*
 * Shows either a hand object or a controller object, chosen from the input modalities a
 * ModalityProbe reports for the left and right sides. On enable both objects are set from the
 * current state. After that they are refreshed on every left or right change event, ignoring the
 * event argument and re-reading both sides each time.
 */
using UnityEngine;

namespace Interact.Immersion.Interaction
{
    public class ModalitySwitch : MonoBehaviour
    {
        [SerializeField]
        private ModalityProbe m_probe;

        [SerializeField]
        private GameObject m_hand;

        [SerializeField]
        private GameObject m_controller;
        
        private void Awake()
        {
            // Without an assigned probe, it uses the nearest ModalityProbe on this object or its
            // parents; OnEnable relies on having one.
            if (!m_probe)
            {
                m_probe = GetComponentInParent<ModalityProbe>();
            }
            
        }

        private void OnEnable()
        {
            RefreshModality();
            m_probe.OnLeftModalityChanged += OnLeftModalityChanged;
            m_probe.OnRightModalityChanged += OnRightModalityChanged;
            
        }

        private void OnRightModalityChanged(ModalityProbe.InputModality modality) => RefreshModality();

        private void OnLeftModalityChanged(ModalityProbe.InputModality modality) => RefreshModality();

        /// <summary>
        /// Hand takes precedence: if either side is HAND the hand shows even when the other side
        /// differs. Both are hidden only when both sides are NONE, and any other mix shows the
        /// controller.
        /// </summary>
        private void RefreshModality()
        {
            if (m_probe.RightInputModality == ModalityProbe.InputModality.NONE &&
                m_probe.LeftInputModality == ModalityProbe.InputModality.NONE)
            {
                m_hand.SetActive(false);
                m_controller.SetActive(false);
            }
            else if (m_probe.RightInputModality == ModalityProbe.InputModality.HAND ||
                     m_probe.LeftInputModality == ModalityProbe.InputModality.HAND)
            {
                m_hand.SetActive(true);
                m_controller.SetActive(false);
            }
            else
            {
                m_hand.SetActive(false);
                m_controller.SetActive(true);    
            }
        }
    }
}
