using UnityEngine;
using UnityEngine.InputSystem;

namespace Interact.Immersion.DesktopNavigation
{
    /// <summary>
    /// Moves the rig to a position over time. It can either keep looking at the target or carry the
    /// target along at a fixed distance ahead.
    /// </summary>
    internal class GotoHandler : ITickableHandler, INavigationHandler
    {
        
        #region Fields

        private System.Action m_onCompleted;
        
        private Transform m_rootCamera;
        
        private Target m_target;

        private Vector3 m_initialPosition;
        private Vector3 m_targetPosition;

        private bool m_keepFocus;

        private float m_duration; //in seconds
        private float m_elapsed;
        
        #endregion
        
        public event System.Action<ITickableHandler> Completed;
        
        /// <summary> Initialisation of the main value for navigate mode </summary>
        public void Initialize(Transform p_rootCamera, Target p_target, Navigation.NavigationSensitivity p_sensitivity)
        {
            m_rootCamera = p_rootCamera;
            
            m_target = p_target;
        }

        /// <summary>/// Move navigation toward the desired position.</summary>
        public void DoGoto(Vector3 p_targetPos, bool p_keepFocus, float p_time, System.Action p_onCompleted)
        {
            // The callback is stored before either branch, so both the immediate and the animated
            // path invoke it.
            m_onCompleted = p_onCompleted;
            
            if (p_time > 0)
            {
                m_initialPosition = m_rootCamera.position;
                
                m_keepFocus = p_keepFocus;
                m_targetPosition = p_targetPos;

                m_elapsed = 0;
                m_duration = p_time;
            }
            else
            {
                m_keepFocus = p_keepFocus;
                ApplyPosition(p_targetPos);
                // The immediate path does not raise Completed; only the animated path does,
                // through EndGoto.
                m_onCompleted?.Invoke();
            }
        }

        /// <summary>Operate on the first frame when a touch occurs.</summary>
        public void Navigate(InputAction.CallbackContext p_context)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>Operate on all frames if a touch is activated.</summary>
        public void UpdateNavigation()
        {
            m_elapsed += Time.deltaTime / m_duration;
            Vector3 position = Vector3.Lerp(m_initialPosition, m_targetPosition, Focus.EaseOutCubic(m_elapsed));
            
            ApplyPosition(position);

            if (m_elapsed >= 1) 
            { 
                EndGoto();
            }
        }

        private void ApplyPosition(Vector3 p_position)
        {
            m_rootCamera.position = p_position;

            // With focus kept, the rig turns towards the fixed target and the distance is updated.
            // Without it, the target is dragged along the unchanged forward direction.
            if (m_keepFocus)
            {
                m_rootCamera.forward = Vector3.Normalize(m_target.Position - p_position);
                m_target.RefreshDistance(m_rootCamera.position);
            }
            else
            {
                m_target.Position = m_rootCamera.position + (m_rootCamera.forward * m_target.Distance);
            }
        }
        
        private void EndGoto()
        {
            // Snaps exactly onto the destination in case the eased position fell short. It does
            // not realign the target or the facing for that last snap.
            m_rootCamera.position = m_targetPosition;

            // Cleared before the events so the callback cannot fire again for a later move.
            System.Action onCompleted = m_onCompleted;
            m_onCompleted = null;
            onCompleted?.Invoke();

            // A callback that started another animated move keeps this handler ticking.
            if (m_elapsed < 1)
            {
                return;
            }
            
            Completed?.Invoke(this);
        }
    }
}
