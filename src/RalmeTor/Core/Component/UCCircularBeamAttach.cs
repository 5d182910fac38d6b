/*
 * Links a circular-beam attach point to its body's client component, but only when that body is
 * enabled in the hierarchy.
 */
using UnityEngine;
using xde.client.core;
using XdeNetwork;

namespace RalmeTor.Core.Component
{
    internal class UCCircularBeamAttach : UnityComponent<BeamAttach, XdeCircularBeamAttach>
    {
        public override void Configure()
        {
            if (XdeBehaviour.EnabledInHierarchy(m_behaviour.body))
            {
                m_icc.body = m_behaviour.body.Component;
            }
        }
    }
}
