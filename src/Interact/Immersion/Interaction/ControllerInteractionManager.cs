/*
 * Enables and disables controller input actions based on the locomotion controller's mode, ray
 * grabs and hovering over scrollable UI. OnEnable subscribes to mode changes and wires interactor
 * and action callbacks through SetupInteractorEvents, and OnDisable removes the same handlers
 * through TeardownInteractorEvents. Start and cancel callbacks of locomotion actions record which
 * actions are in use in a shared set, and UpdateUIActions reads that set so scrolling is enabled
 * only while none is running. Grab and hover callbacks can switch every locomotion action off, and
 * UpdateLocomotionActions later restores the set that fits the current mode.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.Locomotion;
using UnityEngine.XR.Interaction.Toolkit.UI;
using Interact.Immersion.Locomotion;

namespace Interact.Immersion.Interaction
{
    /// <summary>
    /// Turns locomotion and UI scroll actions on and off for controllers according to locomotion
    /// mode, grabbing and UI hover.
    /// </summary>
    public class ControllerInteractionManager : InteractionManager
    {
        #region Locomotion
        /// <summary>
        /// Source of CurrentMode and OnModeChanged; it is used without a null check in OnEnable,
        /// OnDisable and UpdateLocomotionActions, so it must be assigned.
        /// </summary>
        [Header("Locomotion")]
        [SerializeField]
        private LocomotionController m_locomotionController;
        #endregion
        #region Inputs

        /// <summary>
        /// Each reference below is resolved through InteractionUtils.GetInputAction, and one that
        /// yields no action is skipped when callbacks are wired or removed.
        /// </summary>
        [Header("Inputs")]
        
        /// UI scrolling action, used to interact with scrollable panels.
        [SerializeField]
        private InputActionReference m_scroll = null;
        
        /// Teleportation activation action.
        [SerializeField]
        private InputActionReference m_teleportMode = null;

        /// Teleportation cancel action, used to stop teleportation.
        [SerializeField]
        private InputActionReference m_teleportModeCancel = null;
        
        /// Snap turning activation action.
        [SerializeField]
        private InputActionReference m_snapTurn = null;
        
        /// Free move activation action.
        [SerializeField]
        private InputActionReference m_move = null;

        /// Activate UI scrolling
        [SerializeField]
        private bool m_scrollingEnabled = true;

        /// Check whether the XRRayInteractor is hovering a scrollable UI
        private bool m_hoveringScrollableUI = false;

        /// <summary>
        /// Actions currently driving locomotion; scrolling stays off while any remain.
        /// </summary>
        private readonly HashSet<InputAction> m_locomotionUsers = new();

        #endregion
        
        private void SetupInteractorEvents()
        {
            // Without a grab interactor, grab and hover callbacks are never wired, so the hover
            // flag stays false and scrolling is never enabled.
            if (GrabInteractor != null)
            {
                GrabInteractor.selectEntered.AddListener(OnRaySelectEntered);
                GrabInteractor.selectExited.AddListener(OnRaySelectExited);
                GrabInteractor.uiHoverEntered.AddListener(OnUIHoverEntered);
                GrabInteractor.uiHoverExited.AddListener(OnUIHoverExited);
            }

            var teleportModeAction = InteractionUtils.GetInputAction(m_teleportMode);
            if (teleportModeAction != null)
            {
                // Teleport activation counts as locomotion too, so its press blocks scrolling
                // until it is released.
                teleportModeAction.performed += OnStartTeleport;
                teleportModeAction.performed += OnStartLocomotion;
                teleportModeAction.canceled += OnCancelTeleport;
                teleportModeAction.canceled += OnStopLocomotion;
            }

            var teleportModeCancelAction = InteractionUtils.GetInputAction(m_teleportModeCancel);
            if (teleportModeCancelAction != null)
            {
                // Cancel only ends teleport and does not call OnStopLocomotion, so the teleport
                // action stays in the locomotion set until its own canceled callback fires.
                teleportModeCancelAction.performed += OnCancelTeleport;
            }

            var moveAction = InteractionUtils.GetInputAction(m_move);
            if (moveAction != null)
            {
                // Move and snap turn register on started rather than performed, so they count as
                // locomotion from the first actuation until canceled.
                moveAction.started += OnStartLocomotion;
                moveAction.canceled += OnStopLocomotion;
            }

            var snapTurnAction = InteractionUtils.GetInputAction(m_snapTurn);
            if (snapTurnAction != null)
            {
                snapTurnAction.started += OnStartLocomotion;
                snapTurnAction.canceled += OnStopLocomotion;
            }
        }

        /// <summary>
        /// Mirrors SetupInteractorEvents handler for handler; the actions are looked up again, so
        /// the same references must resolve for the handlers to be removed.
        /// </summary>
        private void TeardownInteractorEvents()
        {
            if (GrabInteractor != null)
            {
                GrabInteractor.selectEntered.RemoveListener(OnRaySelectEntered);
                GrabInteractor.selectExited.RemoveListener(OnRaySelectExited);
                GrabInteractor.uiHoverEntered.RemoveListener(OnUIHoverEntered);
                GrabInteractor.uiHoverExited.RemoveListener(OnUIHoverExited);
            }

            var teleportModeAction = InteractionUtils.GetInputAction(m_teleportMode);
            if (teleportModeAction != null)
            {
                teleportModeAction.performed -= OnStartTeleport;
                teleportModeAction.performed -= OnStartLocomotion;
                teleportModeAction.canceled -= OnCancelTeleport;
                teleportModeAction.canceled -= OnStopLocomotion;
            }

            var teleportModeCancelAction = InteractionUtils.GetInputAction(m_teleportModeCancel);
            if (teleportModeCancelAction != null)
            {
                teleportModeCancelAction.performed -= OnCancelTeleport;
            }

            var moveAction = InteractionUtils.GetInputAction(m_move);
            if (moveAction != null)
            {
                moveAction.started -= OnStartLocomotion;
                moveAction.canceled -= OnStopLocomotion;
            }

            var snapTurnAction = InteractionUtils.GetInputAction(m_snapTurn);
            if (snapTurnAction != null)
            {
                snapTurnAction.started -= OnStartLocomotion;
                snapTurnAction.canceled -= OnStopLocomotion;
            }
        }

        private void OnStartLocomotion(InputAction.CallbackContext p_context)
        {
            // The set is keyed by action, so repeated start callbacks from one action count once
            // and a single cancel clears it.
            m_locomotionUsers.Add(p_context.action);
        }

        private void OnStopLocomotion(InputAction.CallbackContext p_context)
        {
            // Removing an action that is not in the set does nothing, for example a teleport
            // canceled before it was ever performed.
            m_locomotionUsers.Remove(p_context.action);
        }

        private void LocomotionControllerOnModeChanged(LocomotionMode p_obj)
        {
            UpdateLocomotionActions();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // The handler is removed again in OnDisable, so a disabled component ignores mode
            // changes.
            m_locomotionController.OnModeChanged += LocomotionControllerOnModeChanged;
            
            // On the first enable Start does the update; on later enables it is done here.
            if (StartCalled)
            {
                UpdateLocomotionActions();
                UpdateUIActions();
            }
            SetupInteractorEvents();
        }

        protected override void OnDisable()
        {
            m_locomotionController.OnModeChanged -= LocomotionControllerOnModeChanged;
            TeardownInteractorEvents();
            base.OnDisable();
        }

        protected override void Start()
        {
            base.Start();
            UpdateLocomotionActions();
            UpdateUIActions();
        }

        private void UpdateLocomotionActions()
        {
            var locomotionMode = m_locomotionController.CurrentMode;
            // In FLY mode, teleport and its cancel are disabled while move and snap turn are
            // enabled; in TELEPORT mode, move is disabled instead.
            InteractionUtils.SetEnabled(m_teleportMode, locomotionMode == LocomotionMode.TELEPORT);
            InteractionUtils.SetEnabled(m_teleportModeCancel, locomotionMode == LocomotionMode.TELEPORT);
            // Snap turn stays available in every locomotion mode.
            InteractionUtils.SetEnabled(m_snapTurn, true);
            InteractionUtils.SetEnabled(m_move, locomotionMode is LocomotionMode.WALK or LocomotionMode.FLY);
        }

        private void DisableAllLocomotionActions()
        {
            // Unlike UpdateLocomotionActions, this also disables snap turn, so no locomotion
            // action stays live.
            InteractionUtils.SetEnabled(m_teleportMode, false);
            InteractionUtils.SetEnabled(m_teleportModeCancel, false);
            InteractionUtils.SetEnabled(m_snapTurn, false);
            InteractionUtils.SetEnabled(m_move, false);
        }

        private void UpdateUIActions()
        {
            // All three conditions must hold: with scrolling enabled and a scrollable panel
            // hovered, one active move action makes the count 1 and keeps scroll off.
            InteractionUtils.SetEnabled(m_scroll, m_scrollingEnabled && m_hoveringScrollableUI && m_locomotionUsers.Count == 0);
        }

        private void OnRaySelectEntered(SelectEnterEventArgs p_args)
        {
            // While a grab moves its attach transform, all locomotion is off, likely so stick
            // input can drive the held object.
            if (GrabInteractor.manipulateAttachTransform)
            {
                DisableAllLocomotionActions();
            }
        }

        private void OnRaySelectExited(SelectExitEventArgs p_args)
        {
            if (GrabInteractor.manipulateAttachTransform)
            {
                // The per-mode actions come back only when the interactor manipulates its attach
                // transform, the same check that turned them off on select.
                UpdateLocomotionActions();
            }
        }

        private void OnUIHoverEntered(UIHoverEventArgs p_args)
        {
            // The hovered UI counts as scrollable only when scrolling is enabled.
            m_hoveringScrollableUI = m_scrollingEnabled && p_args.deviceModel.isScrollable;
            // Scroll is recomputed first, so it reflects the new hover flag and the current
            // locomotion users before any locomotion is cut.
            UpdateUIActions();
            
            // Disable other locomotion actions if not already engaged
            if (m_hoveringScrollableUI && m_locomotionUsers.Count == 0)
            {
               DisableAllLocomotionActions();
            }
        }

        private void OnUIHoverExited(UIHoverEventArgs p_args)
        {
            // Leaving UI restores the actions for the current locomotion mode.
            m_hoveringScrollableUI = false;
            // Clearing the flag before UpdateUIActions turns scroll off, after which the
            // mode-based locomotion actions are enabled again.
            UpdateUIActions();
            UpdateLocomotionActions();
        }
    }
}
