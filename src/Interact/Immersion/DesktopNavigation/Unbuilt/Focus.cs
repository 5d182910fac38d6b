namespace Interact.Immersion.DesktopNavigation
{
    using System.Linq;
    using UnityEngine;

    /// <summary>
    /// Provides utility methods for calculating and managing focus-related operations in 3D scenes.
    /// </summary>
    public static class Focus
    {
        /// <summary>
        /// Fits a sphere of radius equal to the bounds half-diagonal inside the vertical field of
        /// view, backing the camera off along its current forward. Example: extents (1,1,1) give
        /// radius about 1.73; at 60 degrees FOV distance is 1.73 / sin(30) = 3.46.
        /// </summary>
        public static FocusPoint CalculateFocus(Camera p_camera, Bounds p_bounds)
        {
            // If there are no bounds, set default extents
            if (p_bounds.extents == Vector3.zero)
            {
                // Zero extents (a single point) would give zero radius and put the camera on the
                // target, so a unit box is assumed.
                p_bounds.extents = Vector3.one * 0.5f; // default size if there's no object
            }

            // Get the size of the largest dimension of the target
            float radius = p_bounds.extents.magnitude;

            // Center position of the item
            Vector3 center = p_bounds.center;

            // Calculate distance from the camera
            float distance = Mathf.Abs(radius / Mathf.Sin(p_camera.fieldOfView * Mathf.Deg2Rad / 2));
            // Keeps the whole sphere beyond the near clip plane so no part of the target is
            // clipped.
            distance = Mathf.Clamp(distance, p_camera.nearClipPlane + radius, Mathf.Infinity);

            // Calculate the zoom position vector
            Vector3 zoomPosition = center - distance * p_camera.transform.forward;

            // Return
            return new FocusPoint
            {
                closeUpPosition = zoomPosition,
                targetPosition = center,
                distance = distance,
            };
        }

        /// <summary>
        /// Moves the camera only within the plane spanned by right and up, so depth along view
        /// direction is kept. Assumes right and up are perpendicular; otherwise the projections
        /// overlap.
        /// </summary>
        public static Vector3 CalculatePanFocus(Vector3 p_position, Vector3 p_right, Vector3 p_up, Vector3 p_targetPosition)
        {
            // Calculate the displacement vector
            Vector3 displacement = p_targetPosition - p_position;

            // Cancel the displacement on the right and up axis
            Vector3 alignmentRight = Vector3.Project(displacement, p_right);
            Vector3 alignmentUp = Vector3.Project(displacement, p_up);

            // Calculate the new camera position
            return p_position + alignmentRight + alignmentUp;
        }

        /// <summary>
        /// Merges renderer and point cloud bounds of all targets; with none found, returns a
        /// zero-size box at the average position, which CalculateFocus then widens.
        /// </summary>
        public static Bounds CalculateBounds(Transform[] p_targets)
        {
            CalculateBoundsResult result = new();
            foreach (Transform child in p_targets)
            {
                // Process the bounds of the child transform
                ProcessBounds(child, result);
            }

            // If no bounds are found, return the center point
            if (!result.initialized)
            {
                // An empty target array yields the origin through CenterPoint.
                return new Bounds(CenterPoint(p_targets.Select(p_transform => p_transform.position).ToArray()), Vector3.zero);
            }

            return result.bounds;
        }

        private static Vector3 CenterPoint(Vector3[] p_points)
        {
            Vector3 center = Vector3.zero;

            // Check if the array is empty
            if (p_points == null || p_points.Length == 0)
            {
                return center;
            }

            // Average on all the points
            foreach (Vector3 point in p_points)
            {
                center += point;
            }

            center /= p_points.Length;
            return center;
        }

        private class CalculateBoundsResult
        {
            public Bounds bounds;
            public bool initialized;
        }

        /// <summary>
        /// Descends into children below a renderer, or below a transform carrying neither a
        /// renderer nor a point cloud.
        /// </summary>
        private static void ProcessBounds(Transform p_transform, CalculateBoundsResult p_result)
        {
            Renderer renderer = p_transform.GetComponent<Renderer>();
            xde.unity.OctopclAbstractTree octoPc = p_transform.GetComponent<xde.unity.OctopclAbstractTree>();
            if (renderer != null)
            {
                AddBounds(renderer.bounds, p_result);
                foreach (Transform childTransform in p_transform)
                {
                    ProcessBounds(childTransform, p_result);
                }
            }
            else if (octoPc != null && octoPc.gameObject.activeInHierarchy)
            {
                // Center is the midpoint of pc_top and pc_origin offset by the object position;
                // rotation and scale are not applied.
                AddBounds(new Bounds
                {
                    center = octoPc.transform.position + (octoPc.pc_top + octoPc.pc_origin) / 2,
                    size = octoPc.pc_extend,
                }, p_result);
            }
            else if (octoPc == null)
            {
                foreach (Transform childTransform in p_transform)
                {
                    ProcessBounds(childTransform, p_result);
                }
            }
        }

        /// <summary>
        /// The first bounds replace the default instead of being encapsulated, otherwise the origin
        /// would always be included.
        /// </summary>
        private static void AddBounds(Bounds p_bounds, CalculateBoundsResult p_result)
        {
            if (!p_result.initialized)
            {
                p_result.bounds = p_bounds;
                p_result.initialized = true;
                return;
            }

            p_result.bounds.Encapsulate(p_bounds);
        }

        /// <summary>
        /// Maps progress 0..1 to 0..1 with a fast start and slow finish, e.g. 0.5 gives 0.875.
        /// </summary>
        internal static float EaseOutCubic(float p_progress)
        {
            p_progress -= 1;
            float cubic = p_progress;
            cubic *= p_progress;
            cubic *= p_progress;
            cubic += 1;
            return cubic;
        }
    }
}
