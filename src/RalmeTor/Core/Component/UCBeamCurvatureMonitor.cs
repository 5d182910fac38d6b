/*
 * Links a curvature monitor to its circular beam's client component. On each Read, it copies the
 * beam's per-node curvature vectors into the behaviour's curvatures list.
 */
using UnityEngine;
using xde.client.core;
using xde.core;
using xde.unity.math;

using XdeNetwork;
using RalmeTor.Core.Monitoring;

namespace RalmeTor.Core.Component
{
    using xvs = xde_types.vector_vector3d;
    using xvsc = xde_types.xde_vector_vector3d;

    using xbs = xde_types.core.beam_curvatures;
    using xbsc = xde_types.core.xde_beam_curvatures;

    internal class UCBeamCurvatureMonitor : UnityComponent<BeamCurvatureMonitor, XdeBeamCurvatureMonitor>
    {
        /// <summary>
        /// Reused buffer, filled by reference on every Read.
        /// </summary>
        private xvs curvature = xvsc.default_value();

        public override void Configure()
        {
            // The beam is linked only when it is enabled in the hierarchy; otherwise m_icc.beam
            // stays unset.
            if (XdeBehaviour.EnabledInHierarchy(m_behaviour.beam))
            {
                XdeCircularBeam beam = (XdeCircularBeam)m_behaviour.beam;
                m_icc.beam = beam.Component;
            }
        }

        public override void Read()
        {
            m_icc.read_curvature(ref curvature);

            // The list is emptied and refilled, so it always holds exactly the latest read.
            m_behaviour.curvatures.Clear();
            foreach(xde.unity.math.Vector3d v in curvature.positions)
            {
                m_behaviour.curvatures.Add(v);
            }
        }
    }
}
