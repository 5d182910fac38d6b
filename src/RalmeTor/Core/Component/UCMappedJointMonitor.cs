/*
 * Reads a mapped joint's position from its monitor client component. It stores the position in the
 * behaviour in the same units as that joint's behaviour.
 */
using UnityEngine;
using RalmeTor.Core.Monitoring;
using xde.client.core;

namespace RalmeTor.Core.Component
{
    internal class UCMappedJointMonitor : UnityComponent<MappedJointMonitor, XdeMappedJointMonitor>
    {
        double read_position;
        /// <summary>
        /// Stays 1 when the target is disabled, so readings are then passed through unscaled.
        /// </summary>
        float joint_scale = 1;

        public override void Configure()
        {
            XdeMappedJoint targetJoint = m_behaviour.targetJoint;
            if ( XdeBehaviour.EnabledInHierarchy(targetJoint))
            {
                // Uses the target's own JointScale, so rotational readings come back in degrees.
                joint_scale = targetJoint.Component.JointScale;
                m_icc.target_joint = targetJoint.Joint as MappedJoint;
            }
        }

        public override void Read()
        {
            m_icc.read_position(ref read_position);
            // For example, a rotational reading of 0.5236 rad divided by 0.01745 gives about 30.
            m_behaviour.currentPosition = read_position / joint_scale;
        }
    }
}
