namespace Interact.Immersion.DesktopNavigation
{
    using UnityEngine;

    /// <summary>
    /// Result of Focus.CalculateFocus; closeUpPosition equals targetPosition minus distance along
    /// camera forward.
    /// </summary>
    public struct FocusPoint
    {
        /// <summary>
        /// where the camera would be if it was suddenly going in close-up mode.
        /// </summary>
        public Vector3 closeUpPosition;
        /// <summary>
        /// Which point the camera will be looking at.
        /// </summary>
        public Vector3 targetPosition;
        /// <summary>
        /// How far away from the target we will be.
        /// </summary>
        public float distance;
    }
}
