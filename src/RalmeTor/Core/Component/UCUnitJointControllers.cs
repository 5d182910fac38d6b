/*
 * Adapts PD and PID controllers of one-axis joints. Configure checks the target joint, stores its
 * scale and sends the gains and initial settings. Write then sends the desired position and
 * velocity every frame, multiplied by that scale. The remaining methods are remote calls that do
 * nothing while the server component is absent. ConfigureBehaviour does the reverse mapping,
 * copying server settings back into the behaviour and dividing by the scale.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using xde.client;
using xde.client.core;

namespace RalmeTor.Core.Component
{
    /// <summary>
    /// PD controller of a one-axis joint: gains, desired position and velocity, in the joint's
    /// units on the behaviour side (degrees for a hinge) and in the server's (radians).
    /// </summary>
    internal class UCUnitJointPDController : UnityComponent<UnitJointController, XdeUnitJointPDController>
    {
        private float scale = 1;
        private xde_types.pair_double_double desired = new xde_types.pair_double_double();

        public override void Configure()
        {
            // A missing, disabled or multi-axis target joint stops configuration with an exception
            // rather than running uncontrolled.
            if (!XdeBehaviour.EnabledInHierarchy(m_behaviour.targetJoint) || !(m_behaviour.targetJoint.JointComponent is IUnitJointComponent joint))
                throw new System.Exception("PD controller <" + m_behaviour.name + "> has no active target joint");
            scale = m_behaviour.targetJoint.Scale;
            m_icc.target_joint = joint.UnitJoint;
            m_icc.p_enabled = m_behaviour.enableOnStart;
            m_icc.p_kp = m_behaviour.proportionalGain;
            m_icc.p_kd = m_behaviour.derivedGain;
            // Only positions and velocities are scaled; the gains are sent as they are.
            m_icc.p_initial_desired_position = scale * m_behaviour.initialDesiredPosition;
        }

        public override void Write()
        {
            // Example: a scale of 2 and a desired position of 0.5 send 1.0 to the server.
            desired.first = scale * m_behaviour.desiredPosition;
            desired.second = scale * m_behaviour.desiredVelocity;
            m_icc.write_desired_state(desired);
        }

        public async Task EnableControl()
        {
            if (m_icc != null)
                await m_icc.call_enableAsync();
        }

        public async Task DisableControl()
        {
            if (m_icc != null)
                await m_icc.call_disableAsync();
        }

        public async Task SetGains(double kp, double kd)
        {
            if (m_icc != null)
                await m_icc.call_setGainsAsync(kp, kd);
        }

        public override void ConfigureBehaviour(XdeBehaviour behaviour, IClientComponent component, Dictionary<IClientComponent, XdeSuperBehaviour.SubReference> map)
        {
            var controller = behaviour as XdeUnitJointPDController;
            var icc = component as UnitJointController;
            if (icc.target_joint != null && map != null && map.TryGetValue(icc.target_joint, out var reference))
                controller.targetJoint = reference.behaviour as XdeUnitJoint;
            // With no mapped target joint the scale is 1, so positions are copied unchanged.
            float s = controller.targetJoint != null ? controller.targetJoint.Scale : 1;
            controller.enableOnStart = icc.p_enabled;
            controller.proportionalGain = icc.p_kp;
            controller.derivedGain = icc.p_kd;
            controller.initialDesiredPosition = icc.p_initial_desired_position / s;
        }
    }

    /// <summary>
    /// PID controller of a one-axis joint: the PD controller with an integral term, bounded or not.
    /// </summary>
    internal class UCUnitJointPIDController : UnityComponent<UnitJointPIDController, XdeUnitJointPIDController>
    {
        private float scale = 1;
        private xde_types.pair_double_double desired = new xde_types.pair_double_double();

        public override void Configure()
        {
            if (!XdeBehaviour.EnabledInHierarchy(m_behaviour.targetJoint) || !(m_behaviour.targetJoint.JointComponent is IUnitJointComponent joint))
                throw new System.Exception("PID controller <" + m_behaviour.name + "> has no active target joint");
            scale = m_behaviour.targetJoint.Scale;
            m_icc.target_joint = joint.UnitJoint;
            m_icc.p_enabled = m_behaviour.enableOnStart;
            m_icc.p_kp = m_behaviour.proportionalGain;
            m_icc.p_kd = m_behaviour.derivedGain;
            m_icc.p_ki = m_behaviour.integralGain;
            // The integral settings and bounds are sent without scaling, unlike the desired
            // position.
            m_icc.p_enable_integral = m_behaviour.enableIntegralControl;
            m_icc.p_initial_integral_term = m_behaviour.initialIntegralTerm;
            m_icc.p_use_integral_lower_bound = m_behaviour.enableIntegralTermLowerBound;
            m_icc.p_integral_lower_bound = m_behaviour.integralTermLowerBound;
            m_icc.p_use_integral_upper_bound = m_behaviour.enableIntegralTermUpperBound;
            m_icc.p_integral_upper_bound = m_behaviour.integralTermUpperBound;
            m_icc.p_initial_desired_position = scale * m_behaviour.initialDesiredPosition;
        }

        public override void Write()
        {
            desired.first = scale * m_behaviour.desiredPosition;
            desired.second = scale * m_behaviour.desiredVelocity;
            m_icc.write_desired_state(desired);
        }

        public async Task EnableControlAsync()
        {
            if (m_icc != null)
                await m_icc.call_enableAsync();
        }

        public async Task DisableControlAsync()
        {
            if (m_icc != null)
                await m_icc.call_disableAsync();
        }

        public async Task SetGainsAsync(double kp, double kd, double ki)
        {
            if (m_icc != null)
                await m_icc.call_setGainsAsync(kp, kd, ki);
        }

        public async Task PauseIntegralControlAsync()
        {
            if (m_icc != null)
                await m_icc.call_pauseIntegralAsync();
        }

        public async Task ResumeIntegralControlAsync()
        {
            if (m_icc != null)
                await m_icc.call_resumeIntegralAsync();
        }

        public async Task<double> GetIntegralTermAsync()
        {
            // Without a server component this returns the configured initial term, not a live
            // value.
            return m_icc != null ? await m_icc.call_getIntegralTermAsync() : m_behaviour.initialIntegralTerm;
        }

        public async Task ResetIntegralTermAsync(double value)
        {
            if (m_icc != null)
                await m_icc.call_resetIntegralTermAsync(value);
        }
    }
}
