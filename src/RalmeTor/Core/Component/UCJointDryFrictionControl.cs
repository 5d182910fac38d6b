/*
 * Drives a dry-friction controller on a unit joint. Create moves an older per-joint friction
 * setting onto the controller. Configure binds the joint and copies the controller parameters.
 * Write sends the desired velocity, scaled by the joint's Scale, every frame. The async methods
 * enable or disable control, change the friction limit or switch auto-brake.
 */
using System.Threading.Tasks;
using xde.client.core;
using UnityEngine;
using RalmeTor.Core.Monitoring;

namespace RalmeTor.Core.Component
{
    internal class UCJointDryFrictionControl : UnityComponent<DryFrictionController, XdeJointDryFrictionControl>
    {
        /// <summary>
        /// See <see cref="UnityComponent.Component"/>
        /// </summary>
        public DryFrictionController Component => this.m_icc;


        /// <summary>
        /// Set from the joint's Scale in Configure. Until then it is 1, so a Write before Configure
        /// sends the velocity unscaled.
        /// </summary>
        private float jointScale=1;
        public override void Create()
        {
            // The base creation runs first, before any friction migration.
            base.Create();
            var joint = m_behaviour.targetJoint;
            // Migration only applies to joints whose component is a unit-joint component. Other
            // joints are left untouched.
            if (m_behaviour.targetJoint.JointComponent is IUnitJointComponent)
            {
                // Old architecture : the joint component was using the
                // friction model
                if (joint is XdePrismaticJoint prismaticJoint)
                {
                    // Copies the joint's friction only when the joint uses friction, the value is
                    // positive and the controller limit is still 0. It then turns the joint's own
                    // friction off, so the value is held in one place. A controller limit that was
                    // already set is never overwritten.
                    if (prismaticJoint.useFriction && prismaticJoint.friction > 0 && m_behaviour.controlFrictionLimit == 0)
                    {
                        m_behaviour.controlFrictionLimit = prismaticJoint.friction;
                        prismaticJoint.useFriction = false;
                        Debug.LogWarning("prismatic joint referenced by this controller uses old friction format, disabling self dry friction on it", m_behaviour);
                    }
                }
                else if (joint is XdeHingeJoint hingeJoint)
                {
                    if (hingeJoint.useFriction && hingeJoint.friction > 0 && m_behaviour.controlFrictionLimit == 0)
                    {
                        m_behaviour.controlFrictionLimit = hingeJoint.friction;
                        hingeJoint.useFriction = false;
                        Debug.LogWarning("hinge joint referenced by this controller uses old friction format, disabling self dry friction on it", m_behaviour);
                    }
                }
                else if (joint is XdeHelicalJoint helicalJoint)
                {
                    if (helicalJoint.useFriction && helicalJoint.friction > 0 && m_behaviour.controlFrictionLimit == 0)
                    {
                        m_behaviour.controlFrictionLimit = helicalJoint.friction;
                        helicalJoint.useFriction = false;
                        Debug.LogWarning("helical joint referenced by this controller uses old friction format, disabling self dry friction on it", m_behaviour);

                    }
                }
            }
        }
        public override void Configure()
        {
            var joint = m_behaviour.targetJoint;
            // A joint that is not reduced only triggers a warning. Configuration still goes on.
            if (!joint.IsReduced)
            {
                Debug.LogWarning(string.Format("[{0}] Joint Dry Friction Controller : target joint is not reduced, functionality disabled", m_behaviour.name), m_behaviour);
            }
            var unitJointComponent = joint.JointComponent as IUnitJointComponent;
            if (unitJointComponent == null)
            {
                Debug.LogWarning(string.Format("[{0}] Joint Dry Friction Controller : target joint is not a unit joint, functionality disabled", m_behaviour.name), m_behaviour);
            }
            // The target is null when the joint component is not a unit joint, matching the
            // warning above.
            m_icc.target_joint = unitJointComponent?.UnitJoint;
            jointScale = joint.Scale;
            m_icc.p_control_friction_limit = m_behaviour.controlFrictionLimit;
            m_icc.p_enable_on_start = m_behaviour.enableOnStart;
            m_icc.p_initial_desired_velocity = m_behaviour.desiredVelocity;
            m_icc.p_auto_brake_mode = m_behaviour.autoBrakeMode;
            m_icc.p_auto_brake_friction_limit = m_behaviour.autoBrakeFrictionLimit;
        }

        public override void Write()
        {
            if (m_icc != null)
            {
                // The velocity is multiplied by the stored scale. For example, a desired velocity
                // of 2 with a Scale of 0.5 is written as 1.
                m_icc.write_desired_velocity(m_behaviour.desiredVelocity * jointScale, false);
            }
        }

        public async Task EnableControl()
        {
            if (m_icc != null)
            {
                await m_icc.call_enableAsync();
            }
        }

        public async Task DisableControl()
        {
            if (m_icc != null)
            {
                await m_icc.call_disableAsync();
            }
        }

        public async Task<bool> SetFrictionLimit(double l)
        {
            // Short-circuits to true when there is no client component, so the caller sees success
            // without any call being made.
            return m_icc == null || await m_icc.call_setFrictionLimitAsync(l);
        }

        public async Task<bool> EnableAutoBrake(bool enableBrake, double brakeLimit)
        {
            // Same rule as SetFrictionLimit: true without a client component, otherwise the
            // client's result.
            return m_icc == null || await m_icc.call_enableAutoBrakeAsync(enableBrake, brakeLimit);
        }
    }
}
