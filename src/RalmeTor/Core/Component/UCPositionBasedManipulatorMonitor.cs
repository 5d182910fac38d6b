/*
 * Mirrors a position-based manipulator monitor onto its behaviour. Configure links the monitor to
 * the manipulator's client component, but only when that manipulator is enabled in the hierarchy.
 * Each Read pulls the target, desired and device attach points from the component and copies them
 * to the behaviour as Displacement values.
 */
using xde.client.core;
using xde.unity.math;
using RalmeTor.Core.Monitoring;

namespace RalmeTor.Core.Component
{
    internal class UCPositionBasedManipulatorMonitor : UnityComponent<xde.client.core.PositionBasedManipulatorMonitor, XdePositionBasedManipulatorMonitor>
    {
        /// <summary>
        /// These are reused buffers, filled by reference on each Read, which start at identity.
        /// </summary>
        private Displacementd target_attach_point = Displacementd.identity;
        private Displacementd desired_attach_point = Displacementd.identity;
        private Displacementd device_attach_point = Displacementd.identity;

        public override void Configure()
        {
            if(XdeBehaviour.EnabledInHierarchy(m_behaviour.manipulator))
            {
                m_icc.manipulator = m_behaviour.manipulator.Component.ClientComponent;
            }
        }

        public override void Read()
        {
            m_icc.read_target_attach_point(ref target_attach_point);
            m_behaviour.target_attach_point = (xde.unity.math.Displacement)target_attach_point;
            m_icc.read_desired_attach_point(ref desired_attach_point);
            m_behaviour.desired_attach_point = (xde.unity.math.Displacement)desired_attach_point;
            m_icc.read_device_attach_point(ref device_attach_point);
            m_behaviour.device_attach_point = (xde.unity.math.Displacement)device_attach_point;
        }
    }
}
