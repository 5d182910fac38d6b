using UnityEngine;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// A point of an assembly part that a placing step brings onto a keypoint. It sits on the part
    /// or on one of its children; an <see cref="XdeAsbPart"/> is its own interest point.
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Xde Asb Interest Point")]
    public class XdeAsbInterestPoint : MonoBehaviour
    {
        /// <summary>
        /// The part this point belongs to: the nearest XdeAsbPart on this object or above it.
        /// </summary>
        public XdeAsbPart part;

        protected virtual void Awake()
        {
            if (part == null)
                SetPart(transform);
        }

        /// <summary>
        /// Links the point to the nearest part found on the given transform or its parents; the link
        /// is cleared when there is none.
        /// </summary>
        public void SetPart(Transform t)
        {
            part = t != null ? t.GetComponentInParent<XdeAsbPart>(true) : null;
        }
    }
}
