/*
 * Shows and hides a world-space VR menu in front of the user's head, driven by a toggle input
 * action, the mode controller's change events and the simulation state. Opening places the holder
 * at the spawn offset, turned to the camera's horizontal facing, then scales it, moves the
 * active-mode highlight onto the current mode's button, activates it and raises OnOpenChanged with
 * true. Closing deactivates the holder and raises the event with false. When the simulation
 * becomes active or inactive, and the permission check passes, the "Menu" and "Calibrate" action
 * maps are enabled or disabled.
 */
using Interact.Immersion.XRITK;
using Interact.Simulation;
using Interact.XdeExtension;
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using RalmeTor.Core;

namespace Interact.Immersion.VRMenu
{
    public class MenuManager : XdePermissionUser
    {
        [Header("Spawn")]
        [SerializeField]
        private Vector3 m_menuSpawnOffset = new Vector3(0, -.7f, .9f);
        [SerializeField]
        private float m_menuSpawnScale = .2f;

        [SerializeField]
        private Transform m_menuHolder;

        [SerializeField]
        private BoxCollider m_canvasCollider;
        public BoxCollider CanvasCollider => m_canvasCollider;

        [SerializeField]
        private ModeController m_modeController;

        [SerializeField]
        private bool m_closeMenuOnModeChange;

        [Header("UI")]
        [SerializeField]
        private ToggleGroup m_headerToggleGroup;

        [SerializeField]
        private Toggle m_startingHeaderToggle;

        [SerializeField]
        private RectTransform m_activeHighlight;

        [SerializeField]
        private Transform m_head;

        [SerializeField]
        private Camera m_camera;

        [SerializeField]
        private LookAt m_lookAt;

        [Header("Input")]
        [SerializeField]
        private InputActionReference m_toggleMenuInput;

        [SerializeField]
        private InputActionAsset m_menuInputs;

        /// <param name="value">The value toggled open.</param>
        public event Action<bool> OnOpenChanged;

        public bool IsOpen
        {
            get
            {
                // Open state is the holder's own active flag, so anything else that deactivates
                // the holder also makes the menu count as closed.
                return m_menuHolder.gameObject.activeSelf;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // This subscription is made once in Awake, unlike the input and mode subscriptions,
            // which follow the component's enable state.
            InteractPhysicsManager.Instance.XdeScene.SimulationStateChangedEvent += this.OnSimulationStateChanged;
            // Closing here makes the holder start inactive, and any OnOpenChanged listeners
            // already attached receive false.
            CloseMenu();
            // The true argument includes inactive objects, so the canvas is still found if it sits
            // under the holder that was just deactivated.
            GetComponentInChildren<Canvas>(true).worldCamera = m_camera;
            m_startingHeaderToggle.isOn = true;
        }

        private void OnEnable()
        {
            // Subscribing to canceled makes the menu toggle when the action is released, not when
            // it is pressed.
            m_toggleMenuInput.action.canceled += ToggleMenu;

            m_modeController.OnModeChanged += OnModeChanged;
        }

        private void OnDisable()
        {
            m_toggleMenuInput.action.canceled -= ToggleMenu;

            m_modeController.OnModeChanged -= OnModeChanged;
        }

        private void ToggleMenu(InputAction.CallbackContext p_callbackContext)
        {
            ToggleMenu();
        }

        public void ToggleMenu()
        {
            if (!IsOpen)
            {
                OpenMenu();
            }
            else
            {
                CloseMenu();
            }
        }

        public void CloseMenu()
        {
            m_menuHolder.gameObject.SetActive(false);
            this.OnOpenChanged?.Invoke(false);
        }

        public void OpenMenu()
        {
            // Projecting onto the horizontal plane drops the head's pitch, so looking up or down
            // does not tilt the menu or change its height.
            Vector3 t_offSetPlaneForward = Vector3.ProjectOnPlane(m_camera.transform.forward, Vector3.up).normalized;

            // The offset is rotated into the facing frame before it is added; for example, facing
            // world +x, (0, -0.7, 0.9) becomes (0.9, -0.7, 0) relative to the head.
            m_menuHolder.position = m_head.position + Quaternion.LookRotation(t_offSetPlaneForward, Vector3.up) * m_menuSpawnOffset;
            m_menuHolder.rotation = Quaternion.LookRotation(t_offSetPlaneForward, Vector3.up);

            // The highlight is placed before activation so the menu never shows it on a stale
            // button.
            SetHighlightPosition(m_modeController.ActiveMode);

            // A uniform 0.2 scale is reapplied on every open, which discards any scale change made
            // while the menu was shown.
            m_menuHolder.transform.localScale = m_menuSpawnScale * Vector3.one;

            if (m_lookAt)
            {
                m_lookAt.Apply();
            }

            // Activation comes last, after position, rotation, scale and look-at are applied.
            m_menuHolder.gameObject.SetActive(true);
            this.OnOpenChanged?.Invoke(true);
        }

        private void OnModeChanged(Modes.Mode p_mode)
        {
            // The highlight follows the new mode even while the menu is closed, so it is already
            // correct on the next open.
            SetHighlightPosition(p_mode);

            if (m_closeMenuOnModeChange)
            {
                CloseMenu();
            }
        }

        private void SetHighlightPosition(Modes.Mode p_mode)
        {
            Transform t_buttonTransform = p_mode.Button.transform;

            // Reparenting with false keeps the highlight's local values, so the next line snaps
            // its world position onto the button's pivot.
            m_activeHighlight.transform.SetParent(t_buttonTransform, false);
            m_activeHighlight.position = t_buttonTransform.position;
        }

        private void OnSimulationStateChanged(SIMULATION_STATE p_state)
        {
            // Without permission, the action maps keep whatever state they already had.
            if (!CheckPermission())
            {
                return;
            }

            // Whenever the XDE scene loads, we reset the input actions so that a user starting
            // late in the loading process will need to start XDE again to have the menu appear.
            if (p_state == SIMULATION_STATE.ACTIVE)
            {
                m_menuInputs.FindActionMap("Menu").Enable();
                m_menuInputs.FindActionMap("Calibrate").Enable();
            }
            else if (p_state == SIMULATION_STATE.INACTIVE)
            {
                m_menuInputs.FindActionMap("Menu").Disable();
                m_menuInputs.FindActionMap("Calibrate").Disable();
            }
        }
    }
}
