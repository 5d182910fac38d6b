/*
 * Grabbable that, while grabbed, rotates its target about world up according to the controller's
 * twist, each time grab data is updated, instead of following its position.
 */
using UnityEngine;

namespace Interact.Immersion
{
    public class LaserRotatable : AGrabbable
    {
        [SerializeField]
        protected float m_rotationSlerpSpeed = 10;
        [SerializeField]
        protected bool m_smoothenRotation = false;
        public GameObject platformWristUI;

        public override void UpdateGrabDatas(Vector3 p_hitPoint, Transform p_controller)
        {
            base.UpdateGrabDatas(p_hitPoint, p_controller);
            // Local rotation is passed so it is in the same space as InitialControllerRotation,
            // which is captured at attach.
            UpdateRotation(p_controller.localRotation);
        }

        protected virtual void UpdateRotation(Quaternion p_quaternion)
        {
            // The difference between the z components of the initial and current local controller
            // rotation, wrapped by DeltaAngle into -180..180 and multiplied by a constant, becomes
            // a yaw applied on top of the target's rotation at grab start.
            Quaternion resRotation = Quaternion.AngleAxis(229.18312f * Mathf.DeltaAngle(InitialControllerRotation.z, p_quaternion.z), Vector3.up) 
                * InitialTargetRotation;

            if (m_smoothenRotation)
            {
                TargetToMove.rotation = Quaternion.Slerp(TargetToMove.rotation, resRotation, Time.deltaTime * m_rotationSlerpSpeed);
            }
            else
            {
                TargetToMove.rotation = resRotation;
            }
        }
    }
}
