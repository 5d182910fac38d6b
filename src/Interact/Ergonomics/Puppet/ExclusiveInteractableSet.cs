/*
 * Keeps one selection at a time among the listed interactables: it records which one raised
 * selectEntered, and Apply deactivates every other listed object until a selection exits, when all
 * are reactivated.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.Interactables;

namespace Interact.Ergonomics.Puppet
{
    public class ExclusiveInteractableSet : MonoBehaviour
    {
        [Tooltip("When one interactable is selected, all others are deactivated")]
        [SerializeField] List<XRBaseInteractable> m_interactables;

        /// <summary>
        /// Null means nothing is selected, so Apply activates every listed object.
        /// </summary>
        XRBaseInteractable m_currentInteractable = null;

        protected void OnEnable()
        {
            // Cleared so each enable starts with every listed object active, whatever was recorded
            // before the last disable.
            m_currentInteractable = null;
            foreach(var interactable in m_interactables)
            {
                interactable.selectEntered.AddListener(OnSelectEntered);
                interactable.selectExited.AddListener(OnSelectExited);
            }
            Apply();
        }
        
        protected void OnDisable()
        {
            foreach(var interactable in m_interactables)
            {
                interactable.selectEntered.RemoveListener(OnSelectEntered);
                interactable.selectExited.RemoveListener(OnSelectExited);
            }
        }

        void OnSelectExited(SelectExitEventArgs p_args)
        {
            m_currentInteractable = null;
            Apply();
        }
        void OnSelectEntered(SelectEnterEventArgs p_args)
        {
            // If the selected object is not an XRBaseInteractable, the cast gives null and Apply
            // treats it as no selection.
            m_currentInteractable = p_args.interactableObject as XRBaseInteractable;
            Apply();
        }

        void Apply()
        {
            // Unity's bool conversion is false for null and for a destroyed object.
            if(m_currentInteractable)
            {
                foreach(var interactable in m_interactables)
                {
                    interactable.gameObject.SetActive(interactable == m_currentInteractable);
                }
            }
            else
            {
                foreach(var interactable in m_interactables)
                {
                    interactable.gameObject.SetActive(true);
                }
            }
        }
    }
}
