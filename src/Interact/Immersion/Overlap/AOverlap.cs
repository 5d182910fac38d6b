/*
 * Shape overlap query: one Run returns a new array, and the other fills a buffer and returns a
 * count.
 */
using UnityEngine;


namespace Interact.Immersion.Overlap
{
    public abstract class AOverlap : MonoBehaviour
    {
        public abstract Collider[] Run();
        public abstract int Run(Collider[] p_colliders);
        public abstract float Size { get; }
    }
}
