/*
 * Turns thumbstick input into continuous movement of the user rig, and leaves the actual
 * displacement to subclasses through Move. Input callbacks subscribed in OnEnable write the
 * stick's vertical value into m_control and toggle IsMoving. Update reads that shared state each
 * frame and, while moving, passes the active controller's forward vector (or its reverse) and a
 * rate to Move. Movement stops when an action is canceled, and also when the stick drops under the
 * threshold once either WinMR fly action has fired.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.XR;

namespace Interact.Immersion.Navigation
{
    public abstract class MoveController : MonoBehaviour
    {
        /// <summary>
        /// Minimum absolute stick Y needed to start a move; with the default 0.5, a push of 0.3 is
        /// ignored.
        /// </summary>
        [Header("Settings")]
        [SerializeField]
        protected float m_threshold = 0.5f;

        /// <summary>
        /// Multiplies the stick value to get the rate passed to Move; exposed through Velocity.
        /// </summary>
        [SerializeField]
        private float m_velocity = 1.0f;

        [SerializeField]
        internal NormalizedArrow m_arrow;

        [Header("User")]
        [SerializeField]
        protected Transform m_user;
        
        [Header("Head position")]
        [SerializeField]
        protected Transform m_head;
        
        [Header("Inputs")]
        [SerializeField]
        protected Transform m_activeController;

        [SerializeField]
        protected InputActionReference m_moveLeftInput;

        [SerializeField]
        protected InputActionReference m_moveRightInput;

        /// <summary>
        /// Set true the first time either WinMR fly action performs, and never cleared in this
        /// class; once set, a stick value under the threshold stops movement instead of being
        /// ignored.
        /// </summary>
        private bool m_isUsingWinMR = false;

        [SerializeField]
        private InputActionReference m_flyWinMRRightInput;

        [SerializeField]
        private InputActionReference m_flyWinMRLeftInput;

        private float m_control; // value between -1 and 1 to define fwd/backward

        private bool m_isMoving;
        /// <summary>
        /// The setter keeps the optional arrow's visibility in step with the moving state.
        /// </summary>
        public bool IsMoving
        {
            get => m_isMoving;
            private set
            {
                m_isMoving = value;

                if(m_arrow != null)
                {
                    m_arrow.Display = m_isMoving;
                }
            }
        }

        public float Velocity { get => m_velocity; set => m_velocity = value; }

        /// <summary>
        /// Falls back to the nearest PlayerInfo among the parents when no user is assigned; m_user
        /// stays null if there is none.
        /// </summary>
        protected void Awake()
        {
            if (m_user == null)
            {
                m_user = GetComponentInParent<PlayerInfo>()?.transform;
            }
        }

        /// <summary>
        /// Each subscription here is removed in OnDisable; forcing IsMoving false also hides the
        /// arrow until the first real move.
        /// </summary>
        private void OnEnable()
        {
            m_moveLeftInput.action.performed += LeftMoveForward;
            m_moveLeftInput.action.canceled += LeftStopMoving;
            m_moveRightInput.action.performed += RightMoveForward;
            m_moveRightInput.action.canceled += RightStopMoving;
            m_flyWinMRRightInput.action.performed += OnWinMRActionPerformed;
            m_flyWinMRLeftInput.action.performed += OnWinMRActionPerformed;
            IsMoving = false;
        }

        private void OnWinMRActionPerformed(InputAction.CallbackContext p_callbackContext)
        {
            m_isUsingWinMR = true;
        }

        private void OnDisable()
        {
            m_moveLeftInput.action.performed -= LeftMoveForward;
            m_moveLeftInput.action.canceled -= LeftStopMoving;
            m_moveRightInput.action.performed -= RightMoveForward;
            m_moveRightInput.action.canceled -= RightStopMoving;
            m_flyWinMRRightInput.action.performed -= OnWinMRActionPerformed;
            m_flyWinMRLeftInput.action.performed -= OnWinMRActionPerformed;
            IsMoving = false;
        }

        private void Update()
        {
            RefreshPosition();
        }
        
        /// <summary>
        /// Refresh your position if you are flying or if you are moving with the elevator
        /// </summary>
        private void RefreshPosition()
        {
            if (!IsMoving)
            {
                return;
            }

            Vector3 forward = ComputeDirection();

            // The sign of m_control picks the direction: m_control = -0.8 with Velocity 1 moves
            // along -forward at rate 0.8 and points the arrow back. Zero cannot reach here,
            // because IsMoving is only true after StartMoving has accepted a value of at least
            // 0.01.
            if (m_control > 0)
            {
                if (m_arrow != null)
                {
                    m_arrow.Direction = Vector3.forward;
                }
                Move(forward, m_control * Velocity);
            }
            else
            {
                if (m_arrow != null)
                {
                    m_arrow.Direction = Vector3.back;
                }
                Move(-forward, Mathf.Abs(m_control * Velocity));
            }
        }

        /// <summary>
        /// The move follows the active controller's orientation, so pointing the controller steers
        /// the movement.
        /// </summary>
        private Vector3 ComputeDirection()
        {
            return m_activeController.forward;
        }

        private void RightMoveForward(InputAction.CallbackContext p_callbackContext)
        {
            Vector2 inputs = p_callbackContext.ReadValue<Vector2>();

            // check if we need to move
            if (Mathf.Abs(inputs.y) < m_threshold)
            {
                // Without the WinMR flag, a sub-threshold event leaves the previous movement
                // running until the action is canceled; with the flag, the same event stops
                // movement.
                if (m_isUsingWinMR)
                {
                    RightStopMoving(p_callbackContext);
                }
                return;
            }
            
            StartMoving(XRController.rightHand, inputs.y);
        }

        private void LeftMoveForward(InputAction.CallbackContext p_callbackContext)
        {
            Vector2 inputs = p_callbackContext.ReadValue<Vector2>();

            // check if we need to move
            if (Mathf.Abs(inputs.y) < m_threshold)
            {
                if (m_isUsingWinMR)
                {
                    LeftStopMoving(p_callbackContext);
                }
                return;
            }

            StartMoving(XRController.leftHand, inputs.y);
        }

        /// <summary>
        /// Stores the raw stick value for RefreshPosition. Inputs reaching here already meet
        /// m_threshold, so the 0.01 check only matters when the threshold is set below 0.01.
        /// </summary>
        private void StartMoving(XRController p_source, float p_fwd)
        {
            m_control = p_fwd;
            IsMoving = Mathf.Abs(p_fwd) >= 0.01f;
        }

        /// <summary>
        /// Implemented by subclasses to displace the user; p_direction is a world vector and p_rate
        /// is the stick magnitude scaled by Velocity.
        /// </summary>
        protected abstract void Move(Vector3 p_direction, float p_rate);

        /// <summary>
        /// Both stop handlers clear the same shared state, so releasing either stick stops movement
        /// started by the other.
        /// </summary>
        private void LeftStopMoving(InputAction.CallbackContext p_callbackContext)
        {
            m_control = 0;
            IsMoving = false;
        }

        private void RightStopMoving(InputAction.CallbackContext p_callbackContext)
        {
            m_control = 0;
            IsMoving = false;
        }
    }
}
