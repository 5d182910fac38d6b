/*
 * Links a winch client component to its drum, beam and hinge and copies the weld settings; Read
 * copies the current weld index back to the behaviour.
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
    class UCWinch : UnityComponent<Winch,XdeWinch>
    {
        public override void Configure()
        {
            m_icc.drum = m_behaviour.drum.Component;
            m_icc.beam = m_behaviour.beam.Component;
            m_icc.hinge = m_behaviour.hinge.Component.ClientComponent;
            // Converts degrees to radians: a weldAngle of 90 becomes π/2 ≈ 1.571.
            m_icc.p_welding_angle = Mathf.PI / 180f * m_behaviour.weldAngle;
            m_icc.p_unwelding_angle = Mathf.PI / 180f * m_behaviour.unweldAngle;
            m_icc.p_start_weld_node = m_behaviour.firstWeldedNode;
            m_icc.p_custom_zero_dir = m_behaviour.customZeroDirection;
        }

        public override void Read()
        {
            int i = 0;
            m_icc.read_weld_index(ref i);
            m_behaviour.weldIndex = i;
        }
    }
}
