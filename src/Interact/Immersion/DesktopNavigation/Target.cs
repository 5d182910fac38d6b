using UnityEngine;

namespace Interact.Immersion.DesktopNavigation
{
    /// <summary>
    /// The point the desktop camera looks at and orbits around, and its distance from the camera
    /// as last refreshed.
    /// </summary>
    public class Target
    {
        public Vector3 Position { get; set; }

        public float Distance { get; private set; }

        public Target()
        {
        }

        public Target(Vector3 p_position)
        {
            Position = p_position;
        }

        public void RefreshDistance(Vector3 p_cameraPosition)
        {
            Distance = Vector3.Distance(p_cameraPosition, Position);
        }
    }
}
