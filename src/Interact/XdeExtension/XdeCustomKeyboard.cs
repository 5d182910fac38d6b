using UnityEngine;
using RalmeTor.Core;
using xde.unity.math;
using Zenject;
using XdeNetwork;

namespace Interact.XdeExtension
{
    /// <summary> The script allows the object to move in the scene with the keyboard arrows.
    /// In order to use it, the object has to contain the script XdeVelocityProvider. </summary>
    [RequireComponent(typeof(XdeVelocityProvider))]
    public class XdeCustomKeyboard : MonoBehaviour
    {
        [Inject]
        private readonly ClientConfig m_config;

        public KeyCode m_upKey = KeyCode.UpArrow;
        public KeyCode m_downKey = KeyCode.DownArrow;
        public KeyCode m_rightKey = KeyCode.RightArrow;
        public KeyCode m_leftKey = KeyCode.LeftArrow;
        public KeyCode m_backKey = KeyCode.PageDown;
        public KeyCode m_frontKey = KeyCode.PageUp;
        public KeyCode m_switchRotationTranslation = KeyCode.Delete;

        /// <summary> The following parameter precises the translation/rotation speed
        /// for each direction.</summary>
        public float m_linearSpeed = 1.0f;
        public float m_angularSpeed = Mathf.PI;

        /// <summary> Unique identifier of the  XDE client (remote user) allowed to move the object. </summary>
        public string m_clientId = "";

        /// <summary> The XdeVelocityProvider sets the velocity of the object.</summary>
        public XdeVelocityProvider m_velocityProvider;

        /// <summary> Initializes the velocity to zero, in order to make sure the object is still.</summary>
        private Twist m_velocity = new Twist(0, 0, 0, 0, 0, 0);
        
        private bool m_isTranslation = true;

        private void Reset()
        {
            m_velocityProvider = GetComponent<XdeVelocityProvider>();
        }

        /// <summary> Update the velocity based on the pressed keys at
        /// each frame (only by the owner, i.e. the user whose XDE client ID is given/empty). </summary>
        private void Update()
        {
            // An empty client id lets every client steer; otherwise only the client whose
            // configured id matches may steer.
            if (!string.IsNullOrEmpty(m_clientId))
            {
                // With no injected config the comparison fails, so a restricted object stays
                // still.
                if (m_config?.desc.id != m_clientId)
                {
                    return;
                }
            }

            if (m_isTranslation)
            {
                // Linear speed - apply a desired velocity
                float newVelocityX = m_linearSpeed * ((Input.GetKey(m_rightKey) ? 1.0f : 0.0f) - (Input.GetKey(m_leftKey) ? 1.0f : 0.0f));
                // Opposite keys cancel out. Example: holding Up and Down at the same time gives
                // zero velocity on that axis.
                float newVelocityY = m_linearSpeed * ((Input.GetKey(m_upKey) ? 1.0f : 0.0f) - (Input.GetKey(m_downKey) ? 1.0f : 0.0f));
                float newVelocityZ = m_linearSpeed * ((Input.GetKey(m_frontKey) ? 1.0f : 0.0f) - (Input.GetKey(m_backKey) ? 1.0f : 0.0f));
                // Only one mode is driven at a time, so switching mode also zeroes the other kind
                // of velocity.
                m_velocity = new Twist(Vector3.zero, new Vector3(newVelocityX, newVelocityY, newVelocityZ));
            }
            else
            {
                // Angular speed - apply a desired velocity
                float newVelocityX = m_angularSpeed * ((Input.GetKey(m_rightKey) ? 1.0f : 0.0f) - (Input.GetKey(m_leftKey) ? 1.0f : 0.0f));
                float newVelocityY = m_angularSpeed * ((Input.GetKey(m_upKey) ? 1.0f : 0.0f) - (Input.GetKey(m_downKey) ? 1.0f : 0.0f));
                float newVelocityZ = m_angularSpeed * ((Input.GetKey(m_frontKey) ? 1.0f : 0.0f) - (Input.GetKey(m_backKey) ? 1.0f : 0.0f));
                m_velocity = new Twist(new Vector3(newVelocityX, newVelocityY, newVelocityZ), Vector3.zero);
            }

            // The switch takes effect on the next frame, after this frame's velocity has been
            // computed in the old mode.
            if (Input.GetKeyDown(m_switchRotationTranslation))
            {
                m_isTranslation = !m_isTranslation;
            }

            // Assign the velocity to the object
            if (m_velocityProvider != null)
            {
                // The velocity is written every frame, so releasing all keys actively writes zero
                // velocity rather than leaving the last value.
                m_velocityProvider.WriteVelocity(m_velocity);
            }
        }
    }
}
