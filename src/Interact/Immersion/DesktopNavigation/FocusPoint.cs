/*
 * Plain value holding a close-up position, a target position and a distance.
 */
using UnityEngine;

namespace Interact.Immersion.DesktopNavigation
{
    public struct FocusPoint
    {
        public Vector3 closeUpPosition;
        public Vector3 targetPosition;
        public float distance;
    }
}
