/*
 * Links a wire winch client component to its wire and hinge joint, each only when assigned, and
 * copies the drum radius and the reference out length captured by the behaviour's Awake.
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
    class UCWireInteractionWinch : UnityComponent<WireInteractionWinch,XdeWireInteractionWinch>
    {
        public override void Configure()
        {
            if (m_behaviour.wire != null)
                m_icc.wire = m_behaviour.wire.Component;
            if (m_behaviour.joint != null)
                m_icc.joint = m_behaviour.joint.Component.ClientComponent;
            m_icc.p_drum_radius      = m_behaviour.drumRadius;
            m_icc.p_reference_out_length = m_behaviour.referenceOutLength;
        }
    }
}
