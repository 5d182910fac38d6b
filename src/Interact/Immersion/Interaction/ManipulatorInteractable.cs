using System.Collections.Generic;
using Unity.XR.CoreUtils;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using UnityEngine.XR.Interaction.Toolkit.Interactors;
using RalmeTor.Assembly;
using RalmeTor.Core;
using XRI_UnityEngine = UnityEngine.XR.Interaction.Toolkit;

namespace Interact.Immersion.Interaction
{
    /// Interactable capable of baring a manipulator.
    [RequireComponent( typeof( XdeRigidBody ) )]
    public class ManipulatorInteractable : XRBaseInteractable
    {
        [SerializeField]
        private bool m_allowRayInteraction = true;

        private XdeRigidBody m_body;

        private XdeAsbPart m_part;

        private AttachManipulator m_manipulator;

        private Transform m_attachTransform;

        /// Does this manipulator allow ray interaction?
        public bool AllowRayInteraction
        {
            get { return m_allowRayInteraction; }
            set { m_allowRayInteraction = value; }
        }

        private bool IsGrabbable
        {
            get
            {
                if( !m_allowRayInteraction )
                {
                    return false;
                }

                if( !m_body )
                {
                    return false;
                }

                if( m_part && !m_part.Grabbable )
                {
                    return false;
                }

                return true;
            }
        }

        /// <inheritdoc />
        protected override void Awake()
        {
            // Must be read before base.Awake, which may fill colliders itself; only an initially
            // empty list is collected here.
            var collidersWereEmpty = colliders.Count == 0;

            base.Awake();

            if( collidersWereEmpty )
            {
                CollectCollidersPruningNestedInteractables( transform, colliders );
            }

            m_body = GetComponent<XdeRigidBody>();
            m_part = GetComponent<XdeAsbPart>();

            // Hover and select filters share the same predicate, so a non-grabbable part can
            // neither highlight nor be picked.
            hoverFilters.Add(
                new XRI_UnityEngine.Filtering.XRHoverFilterDelegate(
                    ( IXRHoverInteractor _, IXRHoverInteractable _ ) => { return IsGrabbable; } ) );

            selectFilters.Add(
                new XRI_UnityEngine.Filtering.XRSelectFilterDelegate(
                    ( IXRSelectInteractor _, IXRSelectInteractable _ ) => { return IsGrabbable; } ) );

            // This will be the anchor for an attach object.
            var go = new GameObject( "Attach" );
            // Parented without keeping world pose, so the anchor starts at this object's origin
            // and is repositioned on select.
            go.transform.SetParent( transform, false );
            m_attachTransform = go.transform;
        }

        // Break out colliders that are instances of `XRBaseInteractable`.
        //
        // We handle this so that interactables which are nested within this one are handled by Unity as
        // if they were not part of this interactable at all.
        // This ensures that gestures and prioritization (e.g. a button inside a group interactable) is preserved.
        // To avoid the collider of the nested interactables, we break out the collider components from any
        // interactables in the hierarchy and store them temporarily, then prune and restore the colliders after
        // parsing the whole hierarchy.
        private static List<Collider> s_colliders = new List<Collider>();

        private void CollectCollidersPruningNestedInteractables( Transform p_root, List<Collider> p_results )
        {
            p_results.Clear();
            var stack = new Stack<Transform>();
            stack.Push( p_root );

            while( stack.Count > 0 )
            {
                var child = stack.Pop();

                // Descent stops at nested ManipulatorInteractable objects, so their colliders and
                // whole subtrees stay with that interactable.
                if( child == p_root || !child.TryGetComponent<ManipulatorInteractable>( out var _ ) )
                {
                    child.GetComponents( s_colliders );
                    p_results.AddRange( s_colliders );

                    for( int i = 0; i < child.childCount; ++i )
                    {
                        stack.Push( child.GetChild( i ) );
                    }
                }
            }

            // We do not care about triggers.
            p_results.RemoveAll( ( p_c ) => { return p_c.isTrigger; } );
        }

        /// <inheritdoc />
        public override Transform GetAttachTransform( IXRInteractor p_interactor )
        {
            // Every interactor gets the same anchor, which is realigned on each selection.
            return m_attachTransform;
        }

        /// <inheritdoc />
        protected override void OnSelectEntering( XRI_UnityEngine.SelectEnterEventArgs p_args )
        {
            base.OnSelectEntering( p_args );

            // Adjust virtual attach on selection to reduce perturbation caused by it.
            var pose = p_args.interactorObject.GetAttachTransform( this ).GetWorldPose();
            // Snapping the anchor to the interactor's pose means the part does not jump toward the
            // hand when grabbed.
            m_attachTransform.SetWorldPose( pose );
        }

        /// <inheritdoc />
        protected override void OnSelectEntered( XRI_UnityEngine.SelectEnterEventArgs p_args )
        {
            base.OnSelectEntered( p_args );

            // For now, we have chosen to ignore the grip as there is no physical device to back this.
            // Allow attaching the part to a specific anchor to further control interactions, i.e.
            // pinch on devices like nails, or grip devices with arbitrary grips.
            m_manipulator = p_args.interactorObject.transform.GetComponent<AttachManipulator>();
            var attach = p_args.interactorObject.GetAttachTransform( this );
            // Interactors without an AttachManipulator select normally but do not drive the body.
            m_manipulator?.Attach( m_body, attach );
        }

        /// <inheritdoc />
        protected override void OnSelectExited( XRI_UnityEngine.SelectExitEventArgs p_args )
        {
            base.OnSelectExited( p_args );
            m_manipulator?.Detach();
        }
    }
}
