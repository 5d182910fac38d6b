/*
 * Links a grasp-manipulator monitor to its client component: Configure assigns the watched
 * manipulator, and Read pulls the monitored attach points into the behaviour's fields.
 */
using UnityEngine;

#pragma warning disable CS4014

namespace RalmeTor.Core.Component
{
    internal class UCGraspManipulatorMonitor :
        UnityComponent<xde.client.core.GraspManipulatorMonitor, RalmeTor.Core.Monitoring.XdeGraspManipulatorMonitor>
    {
        public override void Configure()
        {
            // Assigns all references in engine
            if (XdeBehaviour.EnabledInHierarchy(m_behaviour.manipulator))
            {
                m_icc.manipulator = m_behaviour.manipulator.Component.ClientComponent;
            }
        }

        public override void Read()
        {
            // Read internal monitors
            m_icc.read_coupled_body_attach_points(ref m_behaviour.coupled_body_attach_points);
            m_icc.read_grasp_body_attach_points(ref m_behaviour.grasp_body_attach_points);
        }
    }
}
