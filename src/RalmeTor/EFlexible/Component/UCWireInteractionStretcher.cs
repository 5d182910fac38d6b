/*
 * Links a stretcher client component to its wire, when one is set, and copies the rest length, the
 * linear and quadratic force-law parameters, and the break and rest radii. Read fetches the
 * stretcher state and hands it to the behaviour's UpdateNodes to redraw it.
 */
using UnityEngine;
using xde.unity.math;
using xde.client;
using xde.client.core;
using xde.client.eflexible;
using RalmeTor.Core.Component;
using RalmeTor.Core;

namespace RalmeTor.EFlexible.Component
{
    class UCWireInteractionStretcher : UnityComponent<WireInteractionStretcher,XdeWireInteractionStretcher>
    {
        public override void Configure()
        {
            // Without a wire, the client's wire link is left as it was.
            if (m_behaviour.wire != null)
                m_icc.wire = m_behaviour.wire.Component;
            m_icc.p_stretcher_rest_length          = m_behaviour.restLength;
            m_icc.p_stretcher_force_law_linear_param    = m_behaviour.axialForceLawLinearParam;
            m_icc.p_stretcher_force_law_quadratic_param = m_behaviour.axialForceLawQuadraticParam;
            m_icc.p_stretcher_elongation_at_break  = m_behaviour.elongationAtBreak;
            m_icc.p_stretcher_radius_at_break      = m_behaviour.radiusAtBreak;
            m_icc.p_stretcher_radius_at_rest       = m_behaviour.radiusAtRest;
        }

        public override void Read()
        {
            xde_types.eflexible.stretcher_state stretcher_state = new xde_types.eflexible.stretcher_state();
            m_icc.read_state(ref stretcher_state);
            m_behaviour.UpdateNodes(ref stretcher_state);
        }
    }
}
