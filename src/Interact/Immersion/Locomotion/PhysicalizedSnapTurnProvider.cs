/*
 * Snap-turns the XR rig inside a PhysicalizedLocomotion session, so simulated bodies follow the
 * turn. Update adds the two thumbstick vectors, maps the nearest cardinal direction to a yaw angle
 * and starts an async turn. m_turning blocks input until that turn ends, and m_consumed requires
 * the stick to return to the dead zone between turns unless m_repeat is set. A turn prepares
 * locomotion, waits m_delayTime, starts the physical session, queues the yaw, ends locomotion and
 * then stops the session.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Inputs;
using UnityEngine.XR.Interaction.Toolkit.Inputs.Readers;
using UnityEngine.XR.Interaction.Toolkit.Locomotion;

namespace Interact.Immersion.Locomotion
{
    public class PhysicalizedSnapTurnProvider : LocomotionProvider
    {
        [SerializeField]
        private PhysicalizedLocomotion m_physicalizedLocomotion;
        
        [SerializeField]
        [Tooltip("The number of degrees clockwise to rotate when snap turning clockwise.")]
        private float m_turnAmount = 45f;

        public float TurnAmount
        {
            get => m_turnAmount;
            set => m_turnAmount = value;
        }

        [SerializeField]
        [Tooltip("Reads input data from the left hand controller. Input Action must be a Value action type (Vector 2).")]
        private XRInputValueReader<Vector2> m_leftHandTurnInput = new XRInputValueReader<Vector2>(
            "Left Hand Snap Turn", XRInputValueReader.InputSourceMode.InputActionReference);
        
        [SerializeField]
        [Tooltip("Reads input data from the right hand controller. Input Action must be a Value action type (Vector 2).")]
        private XRInputValueReader<Vector2> m_rightHandTurnInput = new XRInputValueReader<Vector2>(
            "Right Hand Snap Turn", XRInputValueReader.InputSourceMode.InputActionReference);
        
        [SerializeField]
        [Tooltip("Controls whether to enable left & right snap turns.")]
        private bool m_enableTurnLeftRight = true;

        [SerializeField]
        [Tooltip("Controls whether to enable 180° snap turns.")]
        private bool m_enableTurnAround = true;

        [SerializeField]
        [Tooltip("The time (in seconds) to delay the first turn after receiving initial input for the turn.")]
        private float m_delayTime;

        [SerializeField]
        [Tooltip("If false will require return do dead zone between each snap turn.")]
        private bool m_repeat;

        /// <summary>
        /// The rotation transformation to be used when this provider yaws the <see cref="XRBody"/>.
        /// </summary>
        public XRBodyYawRotation Transformation { get; set; } = new XRBodyYawRotation();

        #region Unity Event Functions
        protected void OnEnable()
        {
            m_leftHandTurnInput.EnableDirectActionIfModeUsed();
            m_rightHandTurnInput.EnableDirectActionIfModeUsed();
        }

        protected void OnDisable()
        {
            m_leftHandTurnInput.DisableDirectActionIfModeUsed();
            m_rightHandTurnInput.DisableDirectActionIfModeUsed();
        }

        /// <summary>
        /// Set when a turn fires and cleared only when the input drops into the dead zone; with
        /// m_repeat false this gives one turn per stick push.
        /// </summary>
        private bool m_consumed;

        /// <summary>
        /// True while PerformTurnAsync runs. Update returns at once, so input is not read then and
        /// m_consumed is not updated.
        /// </summary>
        private bool m_turning;
        protected void Update()
        {
            if (m_turning)
            {
                return;
            }
            
            var inputValue = ReadInput();

            // Dead zone on squared magnitude: 0.001 is about 0.032 in length, so (0.02, 0.02) with
            // a square of 0.0008 counts as released.
            if (inputValue.sqrMagnitude < 0.001f)
            {
                m_consumed = false;
                return;
            }

            // With m_repeat true, a held stick fires another turn as soon as the previous one
            // finishes.
            if (m_consumed && !m_repeat)
            {
                return;
            }

            float turnAmount = GetTurnAmount(inputValue);
            
            // Up, or a direction that is disabled, gives 0 and leaves m_consumed as it was.
            if (Mathf.Abs(turnAmount) > 0f)
            {
                m_consumed = true;

                PerformTurnAsync(turnAmount);
            }
        }
        #endregion Unity Event Functions

        #region Internal Methods
        private Vector2 ReadInput()
        {
            var leftHandValue = m_leftHandTurnInput.ReadValue();
            var rightHandValue = m_rightHandTurnInput.ReadValue();

            // The two hands are summed, so opposite pushes cancel: left (-1, 0) plus right (1, 0)
            // is zero and counts as the dead zone.
            return leftHandValue + rightHandValue;
        }

        private float GetTurnAmount(Vector2 p_input)
        {
            // Update already filters near-zero input; this covers a direct call with exact zero.
            if (p_input == Vector2.zero)
            {
                return 0f;
            }

            // For example (0.3, -0.9) is nearest to Down and gives 180 if turn-around is enabled.
            var nearestCardinal = CardinalUtility.GetNearestCardinal(p_input);

            switch (nearestCardinal)
            {
                case Cardinal.Down:
                    if (m_enableTurnAround)
                    {
                        return 180f;
                    }

                    break;
                case Cardinal.Left:
                    if (m_enableTurnLeftRight)
                    {
                        // Left turns anticlockwise (a negative yaw) and Right clockwise, as the turn amount's
                        // tooltip says; the sign of the configured amount sets the direction.
                        return -m_turnAmount;
                    }

                    break;
                case Cardinal.Right:
                    if (m_enableTurnLeftRight)
                    {
                        return m_turnAmount;
                    }

                    break;
                case Cardinal.Up:
                    break;
                default:
                    Debug.LogError($"Unhandled {nameof(Cardinal)}={nearestCardinal}");
                    break;
            }

            return 0f;
        }

        /// <summary>
        /// async void fire-and-forget; the finally clears m_turning even if PerformTurn throws, so
        /// input is not blocked for good.
        /// </summary>
        private async void PerformTurnAsync(float p_amount)
        {
            try
            {
                m_turning = true;

                await PerformTurn(p_amount);
            }
            finally
            {
                m_turning = false;
            }
        }

        private async Task<bool> PerformTurn(float p_amount)
        {
            // Preparation is only attempted from Idle; in any other state the turn goes on without
            // it.
            if (locomotionState == LocomotionState.Idle && !TryPrepareLocomotion())
            {
                Debug.LogError("Failed TryPrepareLocomotion");
                return false;
            }

            if (m_delayTime > 0f)
            {
                await Task.Delay(TimeSpan.FromSeconds(m_delayTime));
            }

            if (!await m_physicalizedLocomotion.StartSession())
            {
                return false;
            }

            // On failure the session is stopped, which releases the scene lock and shows the
            // avatar again.
            if (locomotionState == LocomotionState.Preparing && !TryStartLocomotionImmediately())
            {
                Debug.LogError("Failed TryStartLocomotionImmediately");
                await m_physicalizedLocomotion.StopSession();
                return false;
            }

            // The locomotion system has been prepared so queue the transformation to the locomotion origin (the XR rig)
            if (locomotionState == LocomotionState.Moving)
            {
                // The shared Transformation instance gets the new angle just before it is queued.
                Transformation.angleDelta = p_amount;
                TryQueueTransformation(Transformation);
            }

            // Locomotion is ended before StopSession, so bodies are restored against the user's
            // pose at that point.
            TryEndLocomotion();

            return await m_physicalizedLocomotion.StopSession();
        }
        #endregion Internal Methods
    }
}
