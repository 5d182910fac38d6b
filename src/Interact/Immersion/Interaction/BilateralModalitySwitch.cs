/*
 * For each hand separately, shows either the controller object or the hand object according to the
 * probe's input mode for that side, and updates when the probe reports a change. The first Update
 * applies the current modes once, so the objects match even before any change is reported.
 */
using UnityEngine;

namespace Interact.Immersion.Interaction
{
    public class BilateralModalitySwitch : MonoBehaviour
    {
        [SerializeField]
        private ModalityProbe m_probe;
        
        [SerializeField]
        private GameObject m_leftHand;

        [SerializeField]
        private GameObject m_rightHand;

        [SerializeField]
        private GameObject m_leftController;
        
        [SerializeField]
        private GameObject m_rightController;

        private bool m_isInitialized;

        private void Awake()
        {
            // Falls back to a ModalityProbe on this object or a parent; OnEnable and OnDisable
            // subscribe to it without checking for null.
            if (!m_probe)
            {
                m_probe = GetComponentInParent<ModalityProbe>();
            }
        }

        private void OnEnable()
        {
            m_probe.OnLeftModalityChanged += OnLeftModalityChanged;
            m_probe.OnRightModalityChanged += OnRightModalityChanged;
        }
        
        private void OnDisable()
        {
            m_probe.OnLeftModalityChanged -= OnLeftModalityChanged;
            m_probe.OnRightModalityChanged -= OnRightModalityChanged;
        }

        private void Update()
        {
            // Runs once, on the first frame this component updates.
            if (!m_isInitialized)
            {
                m_isInitialized = true;
                OnLeftModalityChanged(m_probe.LeftInputModality);
                OnRightModalityChanged(m_probe.RightInputModality);
            }
        }

        private void OnRightModalityChanged(ModalityProbe.InputModality modality)
        {
            // Any mode other than controller or hand hides both objects for that side.
            m_rightController.SetActive(modality == ModalityProbe.InputModality.CONTROLLER);
            m_rightHand.SetActive(modality == ModalityProbe.InputModality.HAND);
        }

        private void OnLeftModalityChanged(ModalityProbe.InputModality modality)
        {
            m_leftController.SetActive(modality == ModalityProbe.InputModality.CONTROLLER);
            m_leftHand.SetActive(modality == ModalityProbe.InputModality.HAND);
        }
    }
}
