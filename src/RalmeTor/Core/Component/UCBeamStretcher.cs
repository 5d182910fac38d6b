/*
 * Links a beam stretcher to its circular beam and pushes the behaviour's stretched positions to
 * the client as the reference.
 */
using UnityEngine;
using xde.client.core;
using xde.core;
using xde.unity.math;

using XdeNetwork;
using RalmeTor.Core.Monitoring;

namespace RalmeTor.Core.Component
{
    using xbs = xde_types.core.beam_curvatures;
    using xbsc = xde_types.core.xde_beam_curvatures;

    internal class UCBeamStretcher : UnityComponent<BeamStretcher, XdeBeamStretcher>
    {
        public override void Configure()
        {
            if (XdeBehaviour.EnabledInHierarchy(m_behaviour.beam))
            {
                XdeCircularBeam beam = m_behaviour.beam;
                m_icc.beam = beam.Component;
            }

            // State is initialised after the beam link, even when the beam is disabled and left
            // unlinked.
            m_behaviour.InitState();
        }

        public void UpdatePositions()
        {
            m_icc.write_reference(m_behaviour.StretchedPositions);
        }
    }
}
