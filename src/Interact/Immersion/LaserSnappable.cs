using UnityEngine;

namespace Interact.Immersion
{
    /// <summary>
    /// Moves the target onto the laser hit point, offset vertically by m_ySnapOffset.
    /// </summary>
    public class LaserSnappable : AGrabbable
    {
        [SerializeField]
        protected float m_translationLerpSpeed = 10;

        [Header("Displacement with snap")]
        [SerializeField]
        protected bool m_smoothenTranslation = false;
        [SerializeField]
        protected float m_ySnapOffset = 0;

        /// <summary>
        /// Attach angle offset + ground offset to the object
        /// </summary>
        /// <param name="p_hitPoint">Position of the snapped juncture</param>
        /// <param name="p_controller">Transform of the controller</param>
        public override void UpdateGrabDatas(Vector3 p_hitPoint, Transform p_controller)
        {
            base.UpdateGrabDatas(p_hitPoint, p_controller);
            // Position follows immediately on each data update. The private overload shadows the
            // base BasicTranslation.
            BasicTranslation(p_hitPoint);
        }

        protected override void OnGrabStateChange(bool p_value)
        {
            // Phantom colliders to allow straight laser attach on objects even if getting snapped to ground
            EnableColliders(!p_value);
        }

        private void BasicTranslation(Vector3 position)
        {
            Vector3 transformOffset = transform.rotation * Vector3.Scale(AttachPoint.localPosition, transform.lossyScale);
            Vector3 realOffset = position - transformOffset;
            // Only y is offset. For example, a hit at y 0 with offset 0.1 places the attach point
            // 0.1 above the hit point.
            Vector3 snapPosition = new Vector3(realOffset.x, realOffset.y + m_ySnapOffset, realOffset.z);
            TargetToMove.position = m_smoothenTranslation ? Vector3.Lerp(TargetToMove.position, snapPosition, Time.deltaTime * m_translationLerpSpeed) : snapPosition;
        }
    }
}
