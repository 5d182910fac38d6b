/*
 * Read one-axis joint and rigid body state back from the server into their monitor behaviours each
 * Read. Configure links each monitor to its target joint or body and stores the joint's scale.
 * Read then divides server values by that scale, so the behaviour shows them in the joint's own
 * units.
 */
using System.Collections.Generic;
using RalmeTor.Core.Monitoring;
using xde.client;
using xde.client.core;
using xde.unity.math;

namespace RalmeTor.Core.Component
{
    /// <summary>
    /// Reads a one-axis joint's position and velocity, turned into the joint's units.
    /// </summary>
    internal class UCUnitJointMonitor : UnityComponent<UnitJointMonitor, XdeUnitJointMonitor>
    {
        private xde_types.pair_double_double state = new xde_types.pair_double_double();
        private float scale = 1;

        public override void Configure()
        {
            // The target is only linked when the joint is enabled and is a one-axis joint;
            // otherwise scale stays 1 and no target is set.
            if (XdeBehaviour.EnabledInHierarchy(m_behaviour.targetJoint) && m_behaviour.targetJoint.JointComponent is IUnitJointComponent joint)
            {
                scale = m_behaviour.targetJoint.Scale;
                m_icc.target_joint = joint.UnitJoint;
            }
        }

        public override void Read()
        {
            m_icc.read_state(ref state);
            // Server values are divided by the joint's scale. For example, a server position of
            // 1.0 with a scale of 2 shows as 0.5.
            m_behaviour.currentPosition = state.first / scale;
            m_behaviour.currentVelocity = state.second / scale;
        }
    }

    internal class UCUnitJointPositionMonitor : UnityComponent<UnitJointPositionMonitor, XdeUnitJointPositionMonitor>
    {
        private double position;
        private float scale = 1;

        public override void Configure()
        {
            if (XdeBehaviour.EnabledInHierarchy(m_behaviour.targetJoint) && m_behaviour.targetJoint.JointComponent is IUnitJointComponent joint)
            {
                scale = m_behaviour.targetJoint.Scale;
                m_icc.target_joint = joint.UnitJoint;
            }
        }

        public override void Read()
        {
            m_icc.read_position(ref position);
            m_behaviour.currentPosition = position / scale;
        }
    }

    /// <summary>
    /// Reads a rigid body's velocity.
    /// </summary>
    internal class UCRigidBodyVelocityMonitor : UnityComponent<RigidBodyVelocityMonitor, XdeRigidBodyVelocityMonitor>
    {
        public override void Configure()
        {
            if (XdeBehaviour.EnabledInHierarchy(m_behaviour.targetRigidBody))
                m_icc.target_body = m_behaviour.targetRigidBody.Component;
        }

        public override void Read()
        {
            // The velocity is written straight into the behaviour's field by reference, with no
            // unit scaling.
            m_icc.read_velocity(ref m_behaviour.velocity);
        }

        public override void ConfigureBehaviour(XdeBehaviour behaviour, IClientComponent component, Dictionary<IClientComponent, XdeSuperBehaviour.SubReference> map)
        {
            var icc = component as RigidBodyVelocityMonitor;
            // The server-side target body is mapped back to its behaviour; when it has no entry in
            // the map, the target is left unchanged.
            if (icc?.target_body != null && map != null && map.TryGetValue(icc.target_body, out var reference))
                (behaviour as XdeRigidBodyVelocityMonitor).targetRigidBody = reference.behaviour as XdeRigidBody;
        }
    }
}
