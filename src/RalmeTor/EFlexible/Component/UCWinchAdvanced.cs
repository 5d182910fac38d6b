/*
 * Configures an advanced winch the same way as the plain winch, then adds the beam direction and
 * the ordered list of beam node bodies. Read stores the weld index as the behaviour's
 * DisabledNodes count.
 */
using System.Collections.Generic;
using UnityEngine;
using xde.unity.math;
using xde.client;
using xde.client.core;
using xde.client.eflexible;
using RalmeTor.Core;
using RalmeTor.Core.Component;

namespace RalmeTor.EFlexible.Component
{
    class UCWinchAdvanced : UnityComponent<WinchAdvanced,XdeWinchAdvanced>
    {
        public override void Configure()
        {
            m_icc.drum = m_behaviour.drum.Component;
            m_icc.beam = m_behaviour.beam.Component;
            m_icc.hinge = m_behaviour.hinge.Component.ClientComponent;
            m_icc.p_welding_angle = Mathf.PI / 180f * m_behaviour.weldAngle;
            m_icc.p_unwelding_angle = Mathf.PI / 180f * m_behaviour.unweldAngle;
            m_icc.p_start_weld_node = m_behaviour.firstWeldedNode;
            m_icc.p_custom_zero_dir = m_behaviour.customZeroDirection;

            m_icc.p_reverse_beam = m_behaviour.direction == XdeWinchAdvanced.BeamDirection.Reverse;

            // Child bodies come in hierarchy order and include the root itself if it has one; this
            // overload leaves out inactive objects.
            XdeRigidBody[] bodies = m_behaviour.beamPearlRoot.GetComponentsInChildren<XdeRigidBody>();

            m_icc.beam_points = new List<xde.client.core.RigidBody>();

            // beamStart is always first, followed by the pearl bodies.
            m_icc.beam_points.Add(m_behaviour.beamStart.Component);
            foreach (var b in bodies)
            {
                m_icc.beam_points.Add(b.Component);
            }
        }

        public override void Read()
        {
            int i = 0;
            m_icc.read_weld_index(ref i);
            m_behaviour.DisabledNodes = i;
        }
    }
}
