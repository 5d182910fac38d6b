/*
 * Pointer contract: whether it is active, its owning object, origin and direction.
 */
using UnityEngine;



namespace Interact.Immersion.VRMenu
{
    public interface IPointer
    {
        bool IsActive { get; }
        GameObject Creator { get; set; }
        Vector3 Position { get; set; }
        Vector3 Direction { get; set; }
    }
}
