using UnityEngine;
using UnityEngine.InputSystem;

namespace Interact.Immersion.DesktopNavigation
{
    /// <summary>
    /// Turns the rig around the target from one rotation to another, keeping its distance from the
    /// target.
    /// </summary>
    public class SlerpGotoHandler : ITickableHandler, INavigationHandler
    {
        
        #region Fields

        private System.Action m_onCompleted;
        
        private Transform m_rootCamera;
        
        private Target m_target;

        private float m_elapsed;
        private float m_duration;

        private Quaternion m_from;
        private Quaternion m_to;
        
        #endregion
        
        public event System.Action<ITickableHandler> Completed;

        /// <summary> Initialisation of the main value for navigate mode </summary>
        public void Initialize(Transform p_rootCamera, Target p_target, Navigation.NavigationSensitivity p_sensitivity)
        {
            m_rootCamera = p_rootCamera;

            m_target = p_target;
        }
        
        /// <summary>/// Rotate around the pivot of the camera and focus direction using Spherical Linear Interpolation (Slerp) to transition from the current rotation to the target rotation.</summary>
        public void DoSlerpGoTo(Quaternion p_from, Quaternion p_to, float p_time, System.Action p_onCompleted)
        {
            m_onCompleted = p_onCompleted;
            
            // Zero or negative time applies the final rotation and the callback at once, without
            // raising Completed.
            if (p_time > 0)
            {
                m_duration = p_time;
                m_from = p_from;
                m_to = p_to;
                
                m_elapsed = 0;
            }
            else
            {
                ApplyQuaternion(p_to);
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
            Quaternion rotation = Quaternion.Slerp(m_from, m_to, Focus.EaseOutCubic(m_elapsed));
            
            ApplyQuaternion(rotation);

            if (m_elapsed >= 1) 
            { 
                EndGoto();
            }
        }

        private void ApplyQuaternion(Quaternion p_to)
        {
            // Measures the current distance to the target, then places the rig that far behind the
            // target along the new rotation's back axis.
            Vector3 distance = Vector3.back * (m_rootCamera.position - m_target.Position).magnitude;
            
            m_rootCamera.position = m_target.Position + p_to * distance;
            m_rootCamera.rotation = p_to;
            
            // The target is placed again from the stored distance, so the rig ends up facing it on
            // its new forward axis.
            m_target.Position = m_rootCamera.position + m_rootCamera.forward * m_target.Distance;
        }
        
        private void EndGoto()
        {
            // Applies the exact end rotation, since the eased progress may have stopped short of
            // or gone past 1.
            ApplyQuaternion(m_to);
            
            // Cleared before the events so a callback stored by a move the callback starts is kept.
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
