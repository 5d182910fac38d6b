/*
 * Declares a laser-driven grab behaviour: it tests whether a transform can be grabbed, enables
 * asynchronously with a success result, refreshes its data from the controller and pointer, and
 * disables.
 */
namespace Interact.Immersion.Modes
{
    using Interact.Immersion.Tools;
    using System.Threading.Tasks;
    using UnityEngine;

    public interface ILaserGrabMode
    {
        bool IsGrabbing { get; }

        bool CanGrab(Transform p_transform);
        Task<bool> Enable(ActiveControllerTracker p_activeController, LaserPointer p_laserPointer);
        void Disable(ActiveControllerTracker p_activeController, LaserPointer p_laserPointer);
        void UpdateDatas(ActiveControllerTracker p_activeController, LaserPointer p_laserPointer);
    }
}
