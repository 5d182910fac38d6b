/*
 * Grabs objects that carry a LaserRotatable. Enable takes the object under the laser, attaches it
 * to the active controller and hides the laser. UpdateDatas then passes it the hit point and
 * controller transform on each call, and Disable detaches it and shows the laser again. The
 * grabbed object and the grabbing flag are the state shared between these calls, so Disable only
 * acts after an Enable that found a LaserRotatable.
 */
using Interact.Immersion.Tools;
using System.Threading.Tasks;
using UnityEngine;

namespace Interact.Immersion.Modes
{
    public class RotateMode : ILaserGrabMode
    {
        private bool m_isGrabbing;

        private LaserRotatable m_grabbedObject;

        public bool IsGrabbing => m_isGrabbing;

        /// <summary>
        /// Only reports whether the transform carries a LaserRotatable; it does not change any
        /// state.
        /// </summary>
        public bool CanGrab(Transform p_transform)
        {
            if (p_transform.GetComponent<LaserRotatable>() != null)
            {
                return true;
            }

            return false;
        }

        public Task<bool> Enable(ActiveControllerTracker p_activeController, LaserPointer p_laserPointer)
        {
            LaserRotatable l_rotatable =
                p_laserPointer.CurrentHit.transform.GetComponent<LaserRotatable>();
            if (l_rotatable != null)
            {
                m_grabbedObject = l_rotatable;
                if (m_grabbedObject.platformWristUI)
                {
                    Vector3 currentPos = m_grabbedObject.platformWristUI.transform.localPosition;
                    // Forces the wrist UI's local x to be negative for the left controller and
                    // positive otherwise, so the panel sits on the matching side. For example, x =
                    // 0.1 becomes -0.1 on the left hand and stays 0.1 on the right.
                    float x = p_activeController.ActiveControllerType == ActiveControllerTracker.Controller.LEFT ? Mathf.Abs(currentPos.x) * (-1) : System.Math.Abs(currentPos.x);
                    m_grabbedObject.platformWristUI.transform.localPosition = new Vector3(x, currentPos.y, currentPos.z);
                    m_grabbedObject.platformWristUI.SetActive(true);
                    // Reparenting with worldPositionStays false keeps the local position set above
                    // as the offset from the controller.
                    m_grabbedObject.platformWristUI.transform.SetParent(p_activeController.transform, false);
                }

                l_rotatable.AttachGrabbableGo(p_laserPointer.CurrentHit.transform.gameObject, null, p_activeController.transform);

                m_isGrabbing = true;

                // The laser stays hidden while the object is held; Disable shows it again.
                p_laserPointer.Display(false);

                return Task.FromResult(true);
            }

            return Task.FromResult(false);
        }

        public void Disable(ActiveControllerTracker p_activeController, LaserPointer p_laserPointer)
        {
            // Without a successful Enable this does nothing, so repeated calls are harmless.
            if (m_isGrabbing)
            {
                m_isGrabbing = false;
                
                if (m_grabbedObject.platformWristUI)
                {
                    m_grabbedObject.platformWristUI.SetActive(false);
                }
                
                if (m_grabbedObject != null)
                {
                    m_grabbedObject.DetachGrabbableGo();
                    m_grabbedObject = null;
                }
                
                p_laserPointer.Display(true);
            }
        }

        /// <summary>
        /// Called repeatedly during a grab; it does nothing once Disable has cleared the grabbed
        /// object.
        /// </summary>
        public void UpdateDatas(ActiveControllerTracker p_activeController, LaserPointer p_laserPointer)
        {
            if (m_grabbedObject != null)
            {
                m_grabbedObject.UpdateGrabDatas(p_laserPointer.CurrentHit.point, p_activeController.transform);
            }
        }
    }
}
