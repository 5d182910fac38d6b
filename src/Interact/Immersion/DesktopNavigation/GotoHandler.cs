using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Interact.Immersion.DesktopNavigation
{
    /// <summary>
    /// A tickable handler that moves the camera to a position. It either keeps looking at the
    /// target or carries the target along with it.
    /// </summary>
    internal class GotoHandler : ITickableHandler, INavigationHandler
    {
        private Action m_onCompleted;
        private Transform m_rootCamera;
        private Target m_target;
        private Vector3 m_initialPosition;
        private Vector3 m_targetPosition;
        private bool m_keepFocus;
        private float m_duration;
        private float m_elapsed;

        public event Action<ITickableHandler> Completed;

        /// <summary>
        /// Initializes the goto handler.
        /// </summary>
        /// <param name="p_rootCamera">The root camera.</param>
        /// <param name="p_target">The target.</param>
        /// <param name="p_sensitivity">The navigation sensitivity</param>
        public void Initialize(Transform p_rootCamera, Target p_target, Navigation.NavigationSensitivity p_sensitivity)
        {
            m_rootCamera = p_rootCamera;
            m_target = p_target;
        }

        /// <summary>
        /// Does the goto.
        /// </summary>
        /// <param name="p_targetPos">The target position.</param>
        /// <param name="p_keepFocus">If set to true, it keeps the same target and will orient the camera towards it.</param>
        /// <param name="p_time">
        /// The time it should take.
        /// Should be a a positive number, but if set to zero or negative, the goto is immediate.
        /// </param>
        /// <param name="p_onCompleted">The on completed callback.</param>
        public void DoGoto(Vector3 p_targetPos, bool p_keepFocus, float p_time, Action p_onCompleted)
        {
            // Stored before branching, so both the immediate path and the animated path invoke the
            // same callback.
            m_onCompleted = p_onCompleted;
            if (p_time > 0.0f)
            {
                m_initialPosition = m_rootCamera.position;
                m_keepFocus = p_keepFocus;
                m_targetPosition = p_targetPos;
                m_elapsed = 0.0f;
                m_duration = p_time;
            }
            else
            {
                m_keepFocus = p_keepFocus;
                ApplyPosition(p_targetPos);
                m_onCompleted?.Invoke();
            }
        }

        /// <summary>
        /// Desktop's Navigate can't be called (all is done in UpdateNavigation()).
        /// </summary>
        /// <param name="p_context">The input action context.</param>
        /// <exception cref="NotSupportedException">Always thrown</exception>
        public void Navigate(InputAction.CallbackContext p_context)
        {
            throw new NotSupportedException();
        }
        
        /// <summary>
        /// Interpolates from <see cref="m_rootCamera"/> initial position to the target position with easing after an interval.
        /// </summary>
        public void UpdateNavigation()
        {
            m_elapsed += Time.deltaTime / m_duration;
            ApplyPosition(Vector3.Lerp(m_initialPosition, m_targetPosition, Focus.EaseOutCubic(m_elapsed)));

            if (m_elapsed >= 1.0f)
            {
                EndGoto();
            }
        }

        /// <summary>
        /// Applies the given position to the <see cref="m_rootCamera"/>.
        /// </summary>
        /// <param name="p_position">The position.</param>
        private void ApplyPosition(Vector3 p_position)
        {
            m_rootCamera.position = p_position;
            if (m_keepFocus)
            {
                // Looks toward the fixed target. If the position equals the target, Normalize
                // returns a zero vector.
                m_rootCamera.forward = Vector3.Normalize((m_target.Position - p_position));
                m_target.RefreshDistance(m_rootCamera.position);
            }
            else
            {
                // Keeps the current distance by carrying the target along with the camera.
                m_target.Position = m_rootCamera.position + m_rootCamera.forward * m_target.Distance;
            }
        }

        /// <summary>
        /// Called at the end of the goto process.
        /// <see cref="m_rootCamera"/> position is set to the given target value.
        /// Invokes the completed event to notify ITickbleHandler has finished.
        /// </summary>
        private void EndGoto()
        {
            // The final position is set directly without ApplyPosition, so the orientation and
            // target from the last frame are kept.
            m_rootCamera.position = m_targetPosition;
            // Cleared before invoking, so a callback can never fire twice and one stored by a goto
            // the callback starts is kept.
            Action l_onCompleted = m_onCompleted;
            m_onCompleted = null;
            l_onCompleted?.Invoke();
            // A callback that started another animated goto keeps this handler ticking.
            if (m_elapsed < 1.0f)
                return;
            Completed?.Invoke(this);
        }
    }
}
