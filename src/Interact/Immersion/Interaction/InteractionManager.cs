/*
 * Decides, for one hand, which of the grab ray, teleport ray and measurement interactors are
 * active, and forwards grasp requests to an overlap grasper. Mode changes, menu open changes and
 * grasper attachment changes all trigger UpdateRayInteractors. Update also reruns it on a
 * throttled period, because the overlap check is expensive. The hand that matches the mode
 * controller's handedness follows the active mode, while the other hand always offers the grab
 * ray. A teleport session started through input freezes these updates until it is cancelled.
 */
using Interact.Immersion.Modes;
using Interact.Immersion.VRMenu;
using UnityEngine;
using UnityEngine.InputSystem;
using XRI = UnityEngine.XR.Interaction.Toolkit.Interactors;

namespace Interact.Immersion.Interaction
{
    // A per-hand interaction manager.
    public class InteractionManager : MonoBehaviour
    {
        /// <summary>
        /// World-space distance from the poke attach point to the menu canvas below which the hand
        /// counts as overlapping, which hides the grab ray.
        /// </summary>
        [SerializeField]
        private float m_pokeRayInhibitionMenuDistance = 0.15f;

        [SerializeField]
        [Tooltip(
            "Ray interactor activation is affected by the proximity of grasp targets. "+
            "This is expensive to compute, this parameter determines how often the check is performed." )]
        private float m_interactorUpdatePeriod = 0.2f;

        [SerializeField]
        private bool m_forceGrabWhenMenuOpen = true;

        [SerializeField]
        private XRI.InteractorHandedness m_handedness;

        public XRI.InteractorHandedness Handedness => m_handedness;

        [Header( "State" )]
        [SerializeField]
        private MenuManager m_menuManager;

        [SerializeField]
        private ModeController m_modeController;

        [SerializeField]
        private OverlapGrasper m_grasper;

        [Header( "Interactors" )]
        [SerializeField]
        private XRI.XRRayInteractor m_grabInteractor;

        [SerializeField]
        private XRI.XRRayInteractor m_teleportInteractor;

        [SerializeField]
        private MeasurementInteractor m_measurementInteractor;

        [SerializeField]
        private XRI.XRPokeInteractor m_pokeInteractor;

        protected XRI.XRRayInteractor GrabInteractor => m_grabInteractor;

        protected bool StartCalled { get; private set; }

        // State flags.
        private float m_latestInteractorUpdateTime;

        /// <summary>
        /// Set by OnCancelTeleport so that the next Update refreshes the interactors at once
        /// instead of waiting for the period to elapse.
        /// </summary>
        private bool m_postponedDeactivateTeleport;
        /// <summary>
        /// While this is true, UpdateRayInteractors returns immediately, so the teleport interactor
        /// stays active whatever mode or menu changes occur.
        /// </summary>
        private bool m_teleportSession;

        /// <summary>
        /// Recomputed only when grabbing is allowed; on the mode hand in measure or teleport mode
        /// it keeps its last value.
        /// </summary>
        private bool m_attachedOrOverlapping;

        public bool AttachedOrOverlapping => m_attachedOrOverlapping;

        private bool m_grasping;

        private void ModeControllerOnModeChanged( Mode p_obj )
        {
            UpdateRayInteractors();
        }

        private void MenuManagerOnOpenChanged( bool p_obj )
        {
            UpdateRayInteractors();
        }

        private void GrasperOnAttachedChanged( bool p_ongoing )
        {
            UpdateRayInteractors();
        }

        private bool ComputeAttachedOrOverlapping()
        {
            if( m_grasper.Attached )
            {
                return true;
            }

            // With the menu open, a poke point closer to the canvas collider than the inhibition
            // distance counts as overlap. For example, 0.1 against the default 0.15 returns true
            // without running the grasper's overlap check.
            if( m_menuManager.IsOpen && m_pokeInteractor && m_menuManager.CanvasCollider )
            {
                var ip = m_pokeInteractor.attachTransform.position;
                var cp = m_menuManager.CanvasCollider.ClosestPoint( ip );
                if( Vector3.Distance( cp, ip ) < m_pokeRayInhibitionMenuDistance )
                {
                    return true;
                }
            }

            // Reached only when the cheaper checks above have failed.
            return m_grasper.CheckOverlap();
        }

        protected virtual void OnEnable()
        {
            m_grasping = false;
            m_attachedOrOverlapping = false;
            m_grabInteractor.gameObject.SetActive( false );
            m_measurementInteractor.gameObject.SetActive( false );
            m_teleportInteractor.gameObject.SetActive( false );
            m_teleportSession = false;

            m_modeController.OnModeChanged += ModeControllerOnModeChanged;
            m_menuManager.OnOpenChanged += MenuManagerOnOpenChanged;
            m_grasper.OnAttachedChanged += GrasperOnAttachedChanged;

            // On the first enable, Start performs the initial update. Later re-enables refresh
            // here, because events raised while the component was disabled were not received.
            if( StartCalled )
            {
                UpdateRayInteractors();
            }
        }

        protected virtual void OnDisable()
        {
            m_modeController.OnModeChanged -= ModeControllerOnModeChanged;
            m_menuManager.OnOpenChanged -= MenuManagerOnOpenChanged;
            m_grasper.OnAttachedChanged -= GrasperOnAttachedChanged;

            // Releases any grasp still held when the component is disabled.
            Ungrasp();
        }

        // Needed for script activation state toggle.
        protected virtual void Start()
        {
            StartCalled = true;

            UpdateRayInteractors();
        }

        protected virtual void Update()
        {
            // The postponed refresh takes priority and does not wait for the period.
            if( m_postponedDeactivateTeleport )
            {
                UpdateRayInteractors();
                m_postponedDeactivateTeleport = false;
            }
            else if( Time.time - m_latestInteractorUpdateTime > m_interactorUpdatePeriod )
            {
                // Periodic refresh: with the default period of 0.2 and a last update at time 1.0,
                // the first frame after time 1.2 reruns it. Event-driven calls also reset this
                // timer.
                UpdateRayInteractors();
            }
        }

        protected virtual void UpdateRayInteractors()
        {
            if( m_teleportSession )
            {
                return;
            }

            // The timestamp is taken only when an update actually runs, so calls skipped during a
            // teleport session do not delay the next periodic check.
            m_latestInteractorUpdateTime = Time.time;

            if( m_modeController.Handedness == m_handedness )
            {
                // Force enable grabbing when menu is open if necessary.
                var forceGrab = m_forceGrabWhenMenuOpen && m_menuManager.IsOpen;
                // forceGrab overrides the mode: with the menu open and forcing enabled, measure
                // and teleport are off and grab is on, whatever the active mode.
                var isMeasureMode = m_modeController.ActiveMode is MeasureMode && !forceGrab;
                var isTeleportMode = m_modeController.ActiveMode is TeleportMode && !forceGrab;
                var isGrabMode = m_modeController.ActiveMode is GrabMode || forceGrab;

                m_measurementInteractor.gameObject.SetActive( isMeasureMode );
                m_teleportInteractor.gameObject.SetActive( isTeleportMode );

                if( isGrabMode )
                {
                    m_attachedOrOverlapping = ComputeAttachedOrOverlapping();
                    m_grabInteractor.gameObject.SetActive( !m_attachedOrOverlapping );
                }
                else
                {
                    m_grabInteractor.gameObject.SetActive( false );
                }
            }
            else
            {
                // The hand that does not drive the mode offers the grab ray unless it is attached
                // or overlapping.
                m_attachedOrOverlapping = ComputeAttachedOrOverlapping();

                m_measurementInteractor.gameObject.SetActive( false );
                m_teleportInteractor.gameObject.SetActive( false );
                m_grabInteractor.gameObject.SetActive( !m_attachedOrOverlapping );
            }
        }

        protected void OnStartTeleport( InputAction.CallbackContext p_context )
        {
            // Activates teleport and hides the other two interactors directly, since
            // UpdateRayInteractors is blocked for the whole session.
            m_teleportSession = true;
            m_postponedDeactivateTeleport = false;
            m_teleportInteractor.gameObject.SetActive( true );
            m_grabInteractor.gameObject.SetActive( false );
            m_measurementInteractor.gameObject.SetActive( false );
        }

        protected void OnCancelTeleport( InputAction.CallbackContext p_context )
        {
            m_teleportSession = false;
            // The teleport interactor is left active here; the refresh in the next Update decides
            // its state.
            m_postponedDeactivateTeleport = true;
        }

        // Convenience method to log off the action bound to input.
        protected string ActionDescription( InputAction.CallbackContext p_context )
        {
            var action = p_context.action;
            // Prefers the action's active control and falls back to the callback's control; an
            // empty string is returned when neither is available.
            var control = action.activeControl ?? p_context.control;

            if( control == null )
            {
                return "";
            }

            var path = control.path;
            var layout = control.device.layout;
            var disp = control.displayName;
            return $"Action: {action.name}, Control: {disp}, Path: {path}, Device Layout: {layout}";
        }

        /// Can this interaction manager perform grasping?
        public virtual bool CanGrasp()
        {
            // The hand that does not drive the mode may always grasp; the mode hand may grasp only
            // in GrabMode.
            return m_handedness != m_modeController.Handedness || m_modeController.ActiveMode is GrabMode;
        }

        // Attempt to grasp what is maintained by this interactor.
        public void Grasp()
        {
            // m_grasping stops a second Grasp from reaching the grasper before Ungrasp has been
            // called.
            if( m_grasping || !CanGrasp() )
            {
                return;
            }

            m_grasping = true;
            m_grasper.Grasp();
        }

        // Attempt to ungrasp what is maintained by this interactor.
        public void Ungrasp()
        {
            if( !m_grasping )
            {
                return;
            }

            m_grasping = false;
            m_grasper.Ungrasp();
        }
    }
}
