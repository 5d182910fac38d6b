using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Interact.Immersion.DesktopNavigation
{
    /// <summary>
    /// A tickable handler that moves the camera toward a close-up of given bounds, either
    /// immediately or eased over time.
    /// </summary>
    internal class FocusHandler : ITickableHandler, INavigationHandler
    {
        private Transform m_rootCamera = null;
        private Camera m_camera = null;
        private Target m_target;
        private Vector3 m_initialPosition;
        private FocusPoint m_targetPoint;
        private float m_duration;
        private float m_elapsed;

        public event Action<ITickableHandler> Completed;

        /// <summary>
        /// Constructor.
        /// </summary>
        public FocusHandler()
        {
        }

        public void Initialize(Transform p_rootCamera, Target p_target, Navigation.NavigationSensitivity p_sensitivity)
        {
            m_rootCamera = p_rootCamera;
            if(m_rootCamera != null)
            {
                m_camera = m_rootCamera.GetComponentInChildren<Camera>();
            }
            m_target = p_target;
        }

        /// <summary>
        /// Does the focus.
        /// </summary>
        /// <param name="p_bounds">The bounds we want to focus on.</param>
        /// <param name="p_time">
        /// The time it should take.
        /// Should be a a positive number, but if set to zero or negative, the focus is immediate.
        /// </param>
        public void DoFocus(Bounds p_bounds, float p_time)
        {
            m_targetPoint = Focus.CalculateFocus(m_camera, p_bounds);
            if(p_time > 0.0f)
            {
                // The animated path leaves the target unchanged until EndFocus runs.
                m_initialPosition = m_rootCamera.position;
                m_elapsed = 0.0f;
                m_duration = p_time;
            }
            else
            {
                m_rootCamera.position = m_targetPoint.closeUpPosition;
                m_target.Position = m_targetPoint.targetPosition;
                m_target.RefreshDistance(m_rootCamera.position);
            }
        }

        /// <summary>
        /// Desktop's Navigate can't be called (all is done in UpdateNavigation()).
        /// </summary>
        /// <param name="p_context">The input action context.</param>
        /// <exception cref="NotSupportedException">Always</exception>
        public void Navigate(InputAction.CallbackContext p_context)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Interpolates from <see cref="m_rootCamera"/> initial position to the calculated position with easing after an interval.
        /// </summary>
        public void UpdateNavigation()
        {
            // m_elapsed is normalized progress, so a 0.5 s duration at 0.1 s per frame advances it
            // by 0.2 each frame. It can go past 1, and the easing function receives that value as
            // is.
            m_elapsed += Time.deltaTime / m_duration;
            m_rootCamera.position = Vector3.Lerp(m_initialPosition, m_targetPoint.closeUpPosition, Focus.EaseOutCubic(m_elapsed));

            if(m_elapsed >= 1.0f)
            {
                EndFocus();
            }
        }

        /// <summary>
        /// Called at the end of the focus process.
        /// <see cref="m_rootCamera"/> position is set to the calculated value.
        /// Invokes the completed event to notify ITickbleHandler has finished.
        /// </summary>
        private void EndFocus()
        {
            // The camera keeps the last interpolated position; only the target snaps to its final
            // position here.
            m_target.Position = m_targetPoint.targetPosition;
            m_target.RefreshDistance(m_rootCamera.position);
            Completed?.Invoke(this);
        }
    }
}
