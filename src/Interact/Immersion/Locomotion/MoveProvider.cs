/*
 * Update runs each frame, reads the move input and keeps the provider's locomotion state in step
 * with it. It then builds one frame's displacement and queues it as a Move. The body transformer
 * applies that Move later, and Move.Apply writes Blocked back onto the provider. Blocked therefore
 * reflects the last applied step and keeps that value while no input arrives. Timer is reset
 * whenever input stops or a new move starts, and grows only on frames where locomotion was already
 * active.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Inputs.Readers;
using UnityEngine.XR.Interaction.Toolkit.Locomotion;

namespace Interact.Immersion.Locomotion
{
    /// <summary>
    /// Continuous move driven by a 2D input (x strafes, y goes forward) along the forward
    /// source. A move starts at MoveSpeed for SlowPaceDuration seconds, then goes
    /// AccelerationFactor times faster; Timer is the time since the move started. Without
    /// EnableFly the move stays in the origin's horizontal plane. The XR origin is moved through
    /// its CharacterController when it has one, and Blocked tells that the last step hit
    /// something on the sides.
    /// </summary>
    public class MoveProvider : LocomotionProvider
    {
        [SerializeField] private XRInputValueReader<Vector2> m_moveInput = new XRInputValueReader<Vector2>("Move");
        [SerializeField] private Transform m_forwardSource;
        [SerializeField] private float m_moveSpeed = 1.0f;
        [SerializeField] private float m_accelerationFactor = 3.0f;
        [SerializeField, Min(0)] private float m_slowPaceDuration = 0.5f;
        [SerializeField] private bool m_enableFly;

        public XRInputValueReader<Vector2> MoveInput { get => m_moveInput; set => m_moveInput = value; }
        public Transform ForwardSource { get => m_forwardSource; set => m_forwardSource = value; }
        public float MoveSpeed { get => m_moveSpeed; set => m_moveSpeed = value; }
        public float AccelerationFactor { get => m_accelerationFactor; set => m_accelerationFactor = value; }
        public float SlowPaceDuration { get => m_slowPaceDuration; set => m_slowPaceDuration = value; }
        public bool EnableFly { get => m_enableFly; set => m_enableFly = value; }

        public float Timer { get; private set; }
        public bool Blocked { get; private set; }

        protected void Update()
        {
            // A missing reader counts as no input, which ends any running move below.
            Vector2 t_input = m_moveInput != null ? m_moveInput.ReadValue() : Vector2.zero;
            if (t_input == Vector2.zero || !m_forwardSource)
            {
                if (locomotionState.IsActive())
                {
                    TryEndLocomotion();
                }
                Timer = 0;
                return;
            }

            // On the first frame of a move, Timer is set to 0 and not advanced, so the slow pace
            // is timed from the following frame.
            if (!locomotionState.IsActive())
            {
                Timer = 0;
                TryStartLocomotionImmediately();
            }
            else
            {
                Timer += Time.deltaTime;
            }

            // The comparison is strict. With the defaults, Timer 0.3 gives 1 unit per second, and
            // Timer 0.5 already gives 1 × 3 = 3. At 60 frames per second that is about 0.017, then
            // 0.05 units per frame.
            float t_speed = m_moveSpeed * (Timer < m_slowPaceDuration ? 1.0f : m_accelerationFactor);
            Vector3 t_up = mediator && mediator.bodyTransformer && mediator.bodyTransformer.xrOrigin
                ? mediator.bodyTransformer.xrOrigin.Origin.transform.up : Vector3.up;
            Vector3 t_forward = m_forwardSource.forward;
            Vector3 t_right = m_forwardSource.right;
            if (!m_enableFly)
            {
                // If the forward source points straight along up, the projection is near zero and
                // normalized yields the zero vector. Forward input then moves nothing until the
                // view tilts away.
                t_forward = Vector3.ProjectOnPlane(t_forward, t_up).normalized;
                t_right = Vector3.ProjectOnPlane(t_right, t_up).normalized;
            }

            Vector3 t_direction = t_right * t_input.x + t_forward * t_input.y;
            // Clamping only above length 1 keeps partial tilt. With perpendicular unit axes, input
            // (1, 1) is cut from about 1.41 to 1, while (0, 0.5) stays at half speed.
            if (t_direction.sqrMagnitude > 1.0f)
            {
                t_direction.Normalize();
            }
            TryQueueTransformation(new Move(this, t_direction * (t_speed * Time.deltaTime)));
        }

        private class Move : IXRBodyTransformation
        {
            private readonly MoveProvider m_provider;
            private readonly Vector3 m_motion;

            public Move(MoveProvider p_provider, Vector3 p_motion)
            {
                m_provider = p_provider;
                m_motion = p_motion;
            }

            public void Apply(XRMovableBody p_body)
            {
                Transform t_origin = p_body.originTransform;
                // The controller is looked up on every Apply, so adding or disabling it takes
                // effect from the next step.
                CharacterController t_characterController = t_origin.GetComponent<CharacterController>();
                if (t_characterController && t_characterController.enabled)
                {
                    // Only side contacts count; touching the floor or ceiling leaves Blocked
                    // false.
                    m_provider.Blocked = (t_characterController.Move(m_motion) & CollisionFlags.Sides) != 0;
                }
                else
                {
                    // Without an enabled controller the origin moves with no collision at all.
                    t_origin.position += m_motion;
                    m_provider.Blocked = false;
                }
            }
        }
    }
}
