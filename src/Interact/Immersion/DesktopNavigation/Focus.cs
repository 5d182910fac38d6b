/*
 * Computes how a camera should frame a set of objects, plus helpers for panning and easing.
 * CalculateBounds walks each target and all its descendants, merging renderer boxes and a special
 * box for OctopclAbstractTree components into one Bounds. CalculateFocus turns such a Bounds into
 * a pivot, a distance and a close-up position along the camera's current forward direction.
 * EaseOutCubic maps a 0 to 1 progress to an eased value.
 */
using System.Linq;
using UnityEngine;

namespace Interact.Immersion.DesktopNavigation
{
    public static class Focus
    {
        /// <summary>
        /// A reference type, so the recursive ProcessBounds calls all write into one shared
        /// accumulator; initialized records whether bounds holds real data yet.
        /// </summary>
        private class CalculateBoundsResult
        {
            public Bounds bounds;
            public bool initialized;
        }

        public static FocusPoint CalculateFocus(Camera p_camera, Bounds p_bounds)
        {
            // A zero-size box, such as the fallback from CalculateBounds, would give a zero
            // distance, so it is widened to a unit cube.
            if (p_bounds.extents == Vector3.zero)
            {
                p_bounds.extents = Vector3.one * 0.5f; // to allow zoom
            }

            // The half-diagonal of the box is the radius of a sphere that encloses it.
            float _radius = p_bounds.extents.magnitude;
            Vector3 _center = p_bounds.center;

            // Dividing by sin(fov/2) gives the distance at which that sphere fits the vertical
            // field of view. Example: extents (1,1,1) give a radius of about 1.732, and with a 60
            // degree field of view sin 30° = 0.5, so the distance is about 3.464.
            float _distance = Mathf.Abs(_radius / Mathf.Sin(p_camera.fieldOfView * Mathf.Deg2Rad / 2));
            // Keeps the whole sphere beyond the near clip plane; there is no upper bound.
            _distance = Mathf.Clamp(_distance, p_camera.nearClipPlane + _radius, float.PositiveInfinity);

            // The close-up position backs off along the camera's current forward vector, keeping
            // its viewing direction.
            Vector3 _closeUpPosition = _center - _distance * p_camera.transform.forward;

            return new FocusPoint
            {
                closeUpPosition = _closeUpPosition,
                targetPosition = _center,
                distance = _distance,
            };
        }

        public static Vector3 CalculatePanFocus(Vector3 p_position, Vector3 p_right, Vector3 p_up, Vector3 p_targetPosition)
        {
            // Keeps only the parts of the offset along p_right and p_up and drops the part along
            // the view axis. Example: from the origin with right = x and up = y, a target at
            // (2,3,5) gives (2,3,0).
            Vector3 _direction = p_targetPosition - p_position;
            Vector3 _horizontal = Vector3.Project(_direction, p_right);
            Vector3 _vertical = Vector3.Project(_direction, p_up);

            return p_position + _horizontal + _vertical;
        }

        public static Bounds CalculateBounds(Transform[] p_targets)
        {
            CalculateBoundsResult _result = new CalculateBoundsResult();

            foreach (Transform _target in p_targets)
            {
                ProcessBounds(_target, _result);
            }

            if (_result.initialized)
            {
                return _result.bounds;
            }

            // No renderer was found anywhere, so fall back to a zero-size box at the average of
            // the targets' own positions.
            return new Bounds(CenterPoint(p_targets.Select(p_transform => p_transform.position).ToArray()), Vector3.zero);
        }

        private static Vector3 CenterPoint(Vector3[] p_points)
        {
            Vector3 _result = Vector3.zero;

            if (p_points == null || p_points.Length == 0)
            {
                return _result;
            }

            foreach (Vector3 _point in p_points)
            {
                _result += _point;
            }

            return _result / p_points.Length;
        }

        private static void ProcessBounds(Transform p_transform, CalculateBoundsResult p_result)
        {
            Renderer _renderer = p_transform.GetComponent<Renderer>();
            xde.unity.OctopclAbstractTree _tree = p_transform.GetComponent<xde.unity.OctopclAbstractTree>();
            // An active OctopclAbstractTree adds one box centred halfway between pc_top and
            // pc_origin, offset by its position, with size pc_extend, and its children are not
            // visited; an inactive one falls through to the renderer check.
            if (_tree != null && _tree.gameObject.activeInHierarchy)
            {  // small hack
                AddBounds(new Bounds(Vector3.zero, Vector3.zero) { center = _tree.transform.position + (_tree.pc_top + _tree.pc_origin) / 2f, size = _tree.pc_extend, }, p_result);
                return;
            }
            else if (_renderer != null && _renderer is not LineRenderer)
            {
                // LineRenderers are skipped so lines do not enlarge the box; Renderer.bounds is
                // already in world space.
                AddBounds(_renderer.bounds, p_result);
            }

            foreach (Transform _children in p_transform)
            {
                ProcessBounds(_children, p_result);
            }
        }

        private static void AddBounds(Bounds p_bounds, CalculateBoundsResult p_result)
        {
            // The first box replaces the default instead of being encapsulated, because a default
            // Bounds sits at the origin and would pull the union toward it.
            if (!p_result.initialized)
            {
                p_result.bounds = p_bounds;
                p_result.initialized = true;
                return;
            }

            p_result.bounds.Encapsulate(p_bounds);
        }

        internal static float EaseOutCubic(float p_progress)
        {
            // Computes (p - 1)^3 + 1: 0 maps to 0, 1 to 1 and 0.5 to 0.875, so the change is fast
            // at first and slows toward the end.
            p_progress--;

            return p_progress * p_progress * p_progress + 1;
        }

    }
}
