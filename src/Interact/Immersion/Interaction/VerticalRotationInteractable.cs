/*
 * Rotates a target about its parent's vertical axis as a grabbing interactor twists. On select it
 * records the interactor attach rotation and the target's local rotation, hides the interactor's
 * line and attaches an indicator if the interactor offers a spot for one. Each Update while held,
 * it reads how far the attach transform has rolled since the grab and applies that as yaw on top
 * of the recorded rotation. Release restores the line and removes the indicator.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using UnityEngine.XR.Interaction.Toolkit.Interactors;
using UnityEngine.XR.Interaction.Toolkit.Interactors.Visuals;

namespace Interact.Immersion.Interaction
{
    public class VerticalRotationInteractable : XRBaseInteractable
    {
        [SerializeField] 
        private float m_rotationFactor = 1.0f;
        
        [SerializeField]
        private Transform m_target;

        [SerializeField]
        private GameObject m_indicatorPrefab;
        
        private Transform m_interactorAttachTransform;
        private Quaternion m_initialInteractorRotation;
        private Quaternion m_initialInteractableRotation;

        private GameObject m_indicator;
        private XRInteractorLineVisual m_interactorLineVisual;
        private float m_interactorLineWidth;
        
        protected override void Awake()
        {
            base.Awake();

            if (!m_target)
            {
                m_target = transform;
            }
        }

        protected void Update()
        {
            // Null except between select enter and select exit.
            if (!m_interactorAttachTransform)
            {
                return;
            }
            
            // Expressing the current rotation relative to the grab rotation makes z the roll about
            // the interactor's forward axis as it was at grab time.
            var relativeInteractorRotation = Quaternion.Inverse(m_initialInteractorRotation) * m_interactorAttachTransform.rotation;
            // eulerAngles.z falls in 0..360, so it is mapped to -180..180 before the factor is
            // applied; the result is an absolute yaw measured from the grab pose.
            var relativeYangle = Mathf.DeltaAngle(0f, relativeInteractorRotation.eulerAngles.z) * m_rotationFactor;    
            // Example with factor 2: a roll reading of 350 gives DeltaAngle -10 and yaw -20.
            // Multiplying on the left applies the yaw in the parent's space, so the target turns
            // about the parent's up axis whatever its own tilt.
            m_target.localRotation = Quaternion.Euler(0, relativeYangle, 0) * m_initialInteractableRotation;
        }

        protected override void OnSelectEntered(SelectEnterEventArgs p_args)
        {
            base.OnSelectEntered(p_args);

            m_interactorAttachTransform = p_args.interactorObject.GetAttachTransform(this);
            m_initialInteractorRotation = m_interactorAttachTransform.rotation;
            // Stored as a local rotation, so moving the parent during the grab does not change the
            // result.
            m_initialInteractableRotation = m_target.localRotation;

            UpdateVisualsOnEnter(p_args);
        }

        protected override void OnSelectExited(SelectExitEventArgs p_args)
        {
            base.OnSelectExited(p_args);
            
            UpdateVisualsOnExit(p_args);
            m_interactorAttachTransform = null;
            m_initialInteractorRotation = Quaternion.identity;
        }

        private void UpdateVisualsOnEnter(SelectEnterEventArgs p_args)
        {
            void UpdateIndicator(IXRInteractor p_interactor)
            {
                var host = p_interactor.transform.GetComponent<IndicatorHost>();
                // Without a host attach point, any indicator left from earlier is destroyed rather
                // than shown.
                if (!host || !host.IndicatorAttach)
                {
                    if (m_indicator)
                    {
                        Destroy(m_indicator);
                        m_indicator = null;
                    }
                }
                else if(m_indicatorPrefab)
                {
                    if (!m_indicator)
                    {
                        m_indicator = Instantiate(m_indicatorPrefab);    
                    }
                    // Reparented and zeroed so the indicator sits exactly on the host's attach
                    // point; an existing instance is reused rather than recreated.
                    m_indicator.transform.parent = host.IndicatorAttach;
                    m_indicator.transform.localPosition = Vector3.zero;
                    m_indicator.transform.localRotation = Quaternion.identity;
                }    
            };

            void UpdateLineVisual(IXRInteractor p_interactor)
            {
                m_interactorLineVisual = p_interactor.transform.GetComponent<XRInteractorLineVisual>();
                if (!m_interactorLineVisual)
                {
                    return;
                }
                // The width is saved so exit can restore it; the line is also disabled while
                // rotating.
                m_interactorLineWidth = m_interactorLineVisual.lineWidth;
                m_interactorLineVisual.lineWidth = 0.0f;
                m_interactorLineVisual.enabled = false;
            }
            
            UpdateIndicator(p_args.interactorObject);
            UpdateLineVisual(p_args.interactorObject);
        }

        private void UpdateVisualsOnExit(SelectExitEventArgs p_args)
        {
            if (m_indicator)
            {
                Destroy(m_indicator);
                m_indicator = null;
            }
            
            // Restores only a line that select enter found and hid.
            if (m_interactorLineVisual)
            {
                m_interactorLineVisual.lineWidth = m_interactorLineWidth;
                m_interactorLineVisual.enabled = true;
                m_interactorLineVisual = null;
            }
        }
    }
}
