/*
 * Grabs objects that carry a LaserSnappable, holding them by the point the laser touched. Enable
 * creates a child transform at the hit point and passes it to AttachGrabbableGo with the
 * controller transform. UpdateDatas forwards the hit point only while the laser still hits
 * something. Disable detaches the object, destroys that attach point and shows the laser. Unlike
 * RotateMode, this mode does not hide the laser on Enable.
 */
using Interact.Immersion.Tools;
using System.Threading.Tasks;
using UnityEngine;

namespace Interact.Immersion.Modes
{
    public class SnapMode : ILaserGrabMode
    {
        private bool m_isGrabbing;
        private Transform m_attachPoint;

        private LaserSnappable m_grabbedObject;

        public bool IsGrabbing => m_isGrabbing;

        public bool CanGrab(Transform p_transform)
        {
            if (p_transform.GetComponent<LaserSnappable>() != null)
            {
                return true;
            }

            return false;
        }

        public Task<bool> Enable(ActiveControllerTracker p_activeController, LaserPointer p_laserPointer)
        {
            LaserSnappable l_grabbable =
                p_laserPointer.CurrentHit.transform.GetComponent<LaserSnappable>();
            if (l_grabbable != null)
            {
                // Each grab builds a new attach point. It is placed at the hit point before
                // parenting, so it keeps that world position under the grabbed object.
                m_attachPoint = new GameObject("OffsetOnRigidBody").transform;
                m_attachPoint.position = p_laserPointer.CurrentHit.point;
                m_attachPoint.localRotation = Quaternion.identity;
                m_attachPoint.parent = l_grabbable.transform;
                // Set after parenting, so the attach point's local scale is one relative to the
                // grabbed object.
                m_attachPoint.localScale = Vector3.one;
                
                m_grabbedObject = l_grabbable;
                l_grabbable.AttachGrabbableGo(p_laserPointer.CurrentHit.transform.gameObject, m_attachPoint, p_activeController.transform);

                m_isGrabbing = true;
                return Task.FromResult(true);
            }

            return Task.FromResult(false);
        }

        public void Disable(ActiveControllerTracker p_activeController, LaserPointer p_laserPointer)
        {
            if (m_isGrabbing)
            {
                m_isGrabbing = false;
                if (m_grabbedObject != null)
                {
                    m_grabbedObject.DetachGrabbableGo();
                    m_grabbedObject = null;
                }

                // Destroys the attach point that Enable created, so none are left behind between
                // grabs.
                Object.DestroyImmediate(m_attachPoint.gameObject);
                p_laserPointer.Display(true);
            }
        }

        public void UpdateDatas(ActiveControllerTracker p_activeController, LaserPointer p_laserPointer)
        {
            // When the laser has no hit, no update is sent.
            if (p_laserPointer.HasHit && m_grabbedObject != null)
            {
                m_grabbedObject.UpdateGrabDatas(p_laserPointer.CurrentHit.point, p_activeController.transform);
            }
        }
    }
}
