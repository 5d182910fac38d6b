/*
 * Swaps a renderer's material to show whether the sibling XR interactable is selected, hovered or
 * neither. Listeners for the interactable's four hover and select events are added on enable and
 * removed on disable. Each listener runs the same recomputation, which reads the interactable's
 * current state rather than the kind of event. Disabling restores the default material.
 */
using UnityEngine;
using XRI = UnityEngine.XR.Interaction.Toolkit;

namespace Interact.Immersion.Interaction
{
    // Switch the interactable renderer material according to hover and select.
    [RequireComponent( typeof( XRI.Interactables.XRBaseInteractable ) )]
    public class InteractableMaterialSwitcher : MonoBehaviour
    {
        /// <summary>
        /// Renderer whose material is replaced on every hover or select change and on disable.
        /// </summary>
        [SerializeField]
        private Renderer m_targetRenderer;

        [SerializeField]
        private Material m_defaultMaterial;

        [SerializeField]
        private Material m_hoveredMaterial;

        [SerializeField]
        private Material m_selectedMaterial;

        /// <summary>
        /// Cached in Awake; RequireComponent guarantees that this object has the component.
        /// </summary>
        private XRI.Interactables.XRBaseInteractable m_interactable;

        // Needed for script activation state toggle.
        protected void Awake()
        {
            m_interactable = GetComponent<XRI.Interactables.XRBaseInteractable>();
        }

        // Needed for script activation state toggle.
        protected void OnEnable()
        {
            // Subscribing here and unsubscribing in OnDisable keeps the listener pairs balanced
            // across repeated enable and disable toggles.
            m_interactable.hoverEntered.AddListener( OnHoverEntered );
            m_interactable.hoverExited.AddListener( OnHoverExited );

            m_interactable.selectEntered.AddListener( OnSelectEntered );
            m_interactable.selectExited.AddListener( OnSelectExited );
        }

        // Needed for script activation state toggle.
        protected void OnDisable()
        {
            m_interactable.hoverEntered.RemoveListener( OnHoverEntered );
            m_interactable.hoverExited.RemoveListener( OnHoverExited );

            m_interactable.selectEntered.RemoveListener( OnSelectEntered );
            m_interactable.selectExited.RemoveListener( OnSelectExited );
            // Resets the appearance so a disabled switcher does not keep a hovered or selected
            // look.
            m_targetRenderer.material = m_defaultMaterial;
        }

        /// <summary>
        /// All four handlers ignore which event fired and re-derive the material from the
        /// interactable's state, so an exit event keeps the hovered or selected material while
        /// another interactor still hovers or selects.
        /// </summary>
        private void OnSelectExited( XRI.SelectExitEventArgs p_args )
        {
            UpdateMaterial( p_args.interactableObject );
        }

        private void OnSelectEntered( XRI.SelectEnterEventArgs p_args )
        {
            UpdateMaterial( p_args.interactableObject );
        }

        private void OnHoverExited( XRI.HoverExitEventArgs p_args )
        {
            UpdateMaterial( p_args.interactableObject );
        }

        private void OnHoverEntered( XRI.HoverEnterEventArgs p_args )
        {
            UpdateMaterial( p_args.interactableObject );
        }

        private void UpdateMaterial( XRI.Interactables.IXRInteractable p_interactable )
        {
            m_targetRenderer.material = AssignMaterial( p_interactable );
        }

        /// <summary>
        /// Selection takes precedence over hover: an object that is both selected and hovered gets
        /// the selected material. An interactable that implements neither the select nor the hover
        /// interface falls through to the default material.
        /// </summary>
        private Material AssignMaterial( XRI.Interactables.IXRInteractable p_interactable )
        {
            var isSelected = false;
            if( p_interactable is XRI.Interactables.IXRSelectInteractable selectable )
            {
                isSelected = selectable.isSelected;
            }

            if( isSelected )
            {
                return m_selectedMaterial;
            }

            var isHovered = false;
            if( p_interactable is XRI.Interactables.IXRHoverInteractable hoverable )
            {
                isHovered = hoverable.isHovered;
            }

            if( isHovered )
            {
                return m_hoveredMaterial;
            }

            return m_defaultMaterial;
        }
    }
}
