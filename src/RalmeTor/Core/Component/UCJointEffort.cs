/*
 * Applies a user-set effort to a unit joint. Configure binds the joint and Write sends the
 * behaviour's effort unscaled every frame.
 */
using xde.client.core;
using UnityEngine;
using RalmeTor.Core.Monitoring;

namespace RalmeTor.Core.Component
{
    internal class UCJointEffort : UnityComponent<UnitJointEffort, XdeJointEffort>
    {
        public override void Configure()
        {
            // Only a warning is logged. The joint is still bound.
            if (!m_behaviour.targetJoint.IsReduced)
            {
                Debug.LogWarning(string.Format("[{0}] Joint Effort : target joint is not reduced, functionality disabled", m_behaviour.name), m_behaviour);
            }
            // Any joint that is not a UnitJoint yields null here.
            m_icc.target_joint = m_behaviour.targetJoint.Joint as UnitJoint;
        }

        public override void Write()
        {
            if (m_icc != null)
            {
                m_icc.write_effort(m_behaviour.effort, false);
            }
        }
    }
}
