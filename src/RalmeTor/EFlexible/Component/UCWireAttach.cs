/*
 * Sends a wire attach component its body and its attach points. Each point is converted from this
 * object's local space to world space, then into the body's frame through the inverse of the
 * body's world displacement.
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
    class UCWireAttach : UnityComponent<WireAttach,XdeWireAttach>
    {
        public override void Configure()
        {
            m_icc.body = m_behaviour.body.Component;
            var bodyT = m_behaviour.body.transform;
            var myT = m_behaviour.transform;

            m_icc.p_position.positions.Capacity = m_behaviour.attachPoints.Length;
            for (int i = 0; i < m_behaviour.attachPoints.Length; ++i)
            {
                var d = Displacement.FromTransformWorld(bodyT);
                Vector3 v = d.inverse * myT.TransformPoint(m_behaviour.attachPoints[i]);
                m_icc.p_position.positions.Add(v);
            }
        }
    }
}
