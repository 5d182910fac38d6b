/*
 * Sphere overlap query around this object's position with a serialized radius, and an optional
 * visual scaled to match.
 */
using UnityEngine;


namespace Interact.Immersion.Overlap
{

    public class SphereOverlap : AOverlap
    {
        /// <summary>
        /// All bits are set, so every layer is tested.
        /// </summary>
        private const int k_LayerMask = ~0;
        [SerializeField] private float m_radius = 0.15f;
        [SerializeField] private Transform m_visual;

        public float Radius => m_radius;

        public override Collider[] Run() {
            return Physics.OverlapSphere(
                transform.position,
                m_radius,
                k_LayerMask
            );
        }
        /// <summary>
        /// Returns how many colliders were written; hits beyond the buffer's length are dropped.
        /// </summary>
        public override int Run(Collider[] p_colliders) {
            return Physics.OverlapSphereNonAlloc(
                transform.position,
                m_radius,
                p_colliders,
                k_LayerMask
            );
        }

        public override float Size => m_radius;

        private void Update()
        {
            if (m_visual)
            {
                // The scale is the diameter, so a radius of 0.15 gives 0.3 on each axis.
                m_visual.localScale = m_radius * 2 * Vector3.one;
            }
        }
    }
}
