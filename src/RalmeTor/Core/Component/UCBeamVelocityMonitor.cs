/*
 * Links a velocity monitor to its circular beam. On each Read, it replaces the behaviour's
 * velocities array with a fresh copy of the beam's velocities.
 */
using UnityEngine;
using xde.client.core;
using xde.core;
using xde.unity.math;

using XdeNetwork;
using RalmeTor.Core.Monitoring;

namespace RalmeTor.Core.Component
{
    using bvs = xde_types.core.beam_velocities;
    using bvsc = xde_types.core.xde_beam_velocities;

    internal class UCBeamVelocityMonitor : UnityComponent<BeamVelocityMonitor, XdeBeamVelocityMonitor>
    {
        /// <summary>
        /// Reused buffer, filled by reference on each Read.
        /// </summary>
        bvs beam_velocities = bvsc.default_value();

        public override void Configure()
        {
            // The beam is linked only when it is enabled in the hierarchy.
            if (XdeBehaviour.EnabledInHierarchy(m_behaviour.beam))
            {
                XdeCircularBeam beam = (XdeCircularBeam)m_behaviour.beam;
                m_icc.beam = beam.Component;
            }
        }

        public override void Read()
        {
            m_icc.read_velocities(ref beam_velocities);
            m_behaviour.velocities = beam_velocities.velocities.ToArray();
        }
    }
}
