/*
 * Links a distance monitor to two groups of rigid bodies and copies the measured points and gap
 * into the behaviour on each Read.
 */
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Monitoring;
using xde.client;
using xde.client.core;
using xde_types.core;

namespace RalmeTor.Core.Component
{
    class UCDistanceMonitor : UnityComponent<xde.client.core.DistanceMonitor, XdeDistanceMonitor>
    {
        distance data = new distance();

        public override void Configure()
        {
            m_icc.p_name = m_behaviour.name;
            // The lists are replaced, not appended to, so configuring again does not duplicate
            // bodies. Targets for which EnabledInHierarchy is false are left out, so a group can
            // end up empty.
            m_icc.bodies1 = new List<RigidBody>();
            m_icc.bodies2 = new List<RigidBody>();
            foreach (var item in m_behaviour.targetRigidBody1)
            {
                if (XdeBehaviour.EnabledInHierarchy(item))
                {
                    m_icc.bodies1.Add(item.Component);
                }
            }
            foreach (var item in m_behaviour.targetRigidBody2)
            {
                if (XdeBehaviour.EnabledInHierarchy(item))
                {
                    m_icc.bodies2.Add(item.Component);
                }
            }
        }

        public override void Read()
        {
            // data is a reused buffer that the client refills before its fields are copied.
            m_icc.read_distance(ref data);

            m_behaviour.pos1 = data.point_1;
            m_behaviour.pos2 = data.point_2;
            m_behaviour.gap = data.gap;
        }
    }
}
