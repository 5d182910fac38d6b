/*
 * Copies a wire behaviour's settings into its client component and mirrors its wire points as two
 * parallel lists, one of bodies and one of point indices. Read fetches the wire state and passes
 * it to the behaviour's UpdateNodes.
 */
using UnityEngine;
using xde.unity.math;
using xde.client;
using xde.client.core;
using xde.client.eflexible;
using RalmeTor.Core;
using RalmeTor.Core.Component;

namespace RalmeTor.EFlexible.Component
{
    class UCWireInteraction : UnityComponent<WireInteraction,XdeWireInteraction>
    {
        public override void Configure()
        {
            
            // The instance ID keeps names distinct when several objects share a name.
            m_icc.p_name                    = m_behaviour.name + "_wire_" + m_behaviour.GetInstanceID();
            m_icc.p_enabled_at_start        = m_behaviour.enabledAtStart;
            m_icc.p_axialStiffness          = m_behaviour.axialStiffness;
            m_icc.p_rest_length             = m_behaviour.restLength;
            m_icc.p_resolution              = m_behaviour.graphicalResolution;
            m_icc.p_safeWorkingLoad         = m_behaviour.safeWorkingLoad;
            m_icc.p_wireRadius              = m_behaviour.wireRadius;
            m_icc.p_MinimumBreakingForce    = m_behaviour.minimumBreakingForce;
            m_icc.p_dampingFactor           = m_behaviour.dampingFactor;
            // Both lists are cleared so that a repeated Configure does not append duplicates;
            // entry k of each list describes the same wire point.
            m_icc.attach_points.Clear();
            m_icc.p_attach_points_index.data.Clear();
            // A null or empty points array leaves both lists empty.
            if (m_behaviour.points != null && m_behaviour.points.Length > 0)
            {
                for (int i = 0; i < m_behaviour.points.Length; ++i )
                {
                    m_icc.attach_points.Add(m_behaviour.points[i].attach.Component);
                    m_icc.p_attach_points_index.data.Add(m_behaviour.points[i].pointIdx);
                }
            }
        }

        public override void Read()
        {
            xde_types.eflexible.wire_state stretcher_state = new xde_types.eflexible.wire_state();
            m_icc.read_state(ref stretcher_state);
            m_behaviour.UpdateNodes(ref stretcher_state);
        }
    }
}
