/*
 * Lets the active VR controller grab what its laser points at by handing the hit to one of several
 * grab modes. While the mode is resumed, pressing and releasing the grab button of the hand
 * tracked as active starts and stops a grab. StartGrab picks the first eligible mode, and Update
 * forwards controller and laser data to it each frame while it grabs. StopGrab disables that mode
 * and releases the menu pointer and the controller lock.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Interact.Immersion.Tools;
using Interact.Immersion.VRMenu;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Interact.Immersion.Modes
{
    public class VRLaserGrabMode : Mode
    {
        //Menu

        [SerializeField] private MenuController m_menuController;

        //LASER

        [Header("Laser")]
        [SerializeField] private LaserPointer m_laserPointer;

        //INPUT

        [Header("Inputs")]
        [SerializeField] private ActiveControllerTracker m_activeController;
        [SerializeField] private InputActionReference m_grabLeftInput;
        [SerializeField] private InputActionReference m_grabRightInput;

        //DATAS

        private ILaserGrabMode m_currentMode;
        /// <summary>
        /// List order sets priority: component modes found on this object are tried first, then
        /// RotateMode, then SnapMode.
        /// </summary>
        private List<ILaserGrabMode> m_laserGrabModes;

        #region Engine Methods

        protected void Awake()
        {
            m_laserGrabModes = new List<ILaserGrabMode>();
            m_laserGrabModes.AddRange(transform.GetComponents<ILaserGrabMode>());
            m_laserGrabModes.Add(new RotateMode());
            m_laserGrabModes.Add(new SnapMode());
        }

        protected override void OnResume()
        {
            m_grabLeftInput.action.started += StartGrabLeft;
            m_grabRightInput.action.started += StartGrabRight;

            m_grabLeftInput.action.canceled += StopGrabLeft;
            m_grabRightInput.action.canceled += StopGrabRight;
            
            m_laserPointer.MaxLength = 10;
            m_laserPointer.SetActive(true);

            m_activeController.ActiveControllerType = m_activeHand;
        }

        protected override void OnPause()
        {
            m_grabLeftInput.action.started -= StartGrabLeft;
            m_grabRightInput.action.started -= StartGrabRight;

            m_grabLeftInput.action.canceled -= StopGrabLeft;
            m_grabRightInput.action.canceled -= StopGrabRight;
            
            // Pausing mid-grab ends the grab here, because the canceled handlers that would
            // normally call StopGrab are no longer subscribed.
            StopGrab();

            m_laserPointer.SetActive(false);
        }

        #endregion

        #region LOGIC

        private async Task StartGrab()
        {
            //GRABBING

            if (!m_laserPointer.HasHit) return;

            // The first mode that is not already grabbing, accepts the hit transform and reports
            // success from its async Enable wins. A mode whose Enable returns false lets the
            // search go on to the next one.
            foreach (var mode in m_laserGrabModes)
            {
                if (!mode.IsGrabbing && mode.CanGrab(m_laserPointer.CurrentHit.transform))
                {
                    if (await mode.Enable(m_activeController, m_laserPointer))
                    {
                        m_currentMode = mode;
                        m_menuController.ForcePointerInactive = true;
                        // Both flags stay set until StopGrab clears them.
                        m_activeController.LockActiveController = true;
                        return;
                    }
                }
            }
        }

        private void StopGrab()
        {
            //STOP GRABBING
            if (m_currentMode != null)
                m_currentMode.Disable(m_activeController, m_laserPointer);

            // The flags are cleared even when no mode was grabbing. m_currentMode keeps its last
            // mode, and Update's IsGrabbing check decides whether that mode is still updated.
            m_menuController.ForcePointerInactive = false;
            m_activeController.LockActiveController = false;
        }

        #endregion

        #region Engine Methods

        private void Update()
        {
            if (m_currentMode != null && m_currentMode.IsGrabbing)
            {
                m_currentMode.UpdateDatas(m_activeController, m_laserPointer);
            }
        }

        #endregion

        #region Events

        private async void StartGrabLeft(InputAction.CallbackContext p_callbackContext)
        {
            // Only the button on the hand tracked as active starts a grab; presses on the other
            // hand are ignored.
            if (m_activeController.ActiveControllerType == ActiveControllerTracker.Controller.LEFT)
            {
                await StartGrab();
            }
        }

        private async void StartGrabRight(InputAction.CallbackContext p_callbackContext)
        {
            if (m_activeController.ActiveControllerType == ActiveControllerTracker.Controller.RIGHT)
            {
                await StartGrab();
            }
        }

        private void StopGrabLeft(InputAction.CallbackContext p_callbackContext)
        {
            if (m_activeController.ActiveControllerType == ActiveControllerTracker.Controller.LEFT)
            {
                StopGrab();
            }
        }

        private void StopGrabRight(InputAction.CallbackContext p_callbackContext)
        {
            if (m_activeController.ActiveControllerType == ActiveControllerTracker.Controller.RIGHT)
            {
                StopGrab();
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Overrides the base input map name with the one this mode uses.
        /// </summary>
        public override string InputMapName { get; protected set; } = "VRLaserManipulator";

        #endregion
    }

}
