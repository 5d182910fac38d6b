/*
 * Fills a tabulated tether's client component from its behaviour: name, start state, up to two
 * bodies, application points converted into each body's frame, and the force table converted into
 * the client field type. Read copies the current forces on both sides back to the behaviour, and
 * CallSetEnabled forwards an enable change to the client.
 */
using System.Threading.Tasks;
using UnityEngine;
using xde.unity.math;
using xde.client;
using xde.client.core;
using xde.client.eflexible;
using RalmeTor.Core;
using RalmeTor.Core.Component;

namespace RalmeTor.EFlexible.Component
{
    class UCTabulatedTether : UnityComponent<TabulatedTether, XdeTabulatedTether>
    {
        public override void Configure()
        {
            m_icc.p_name = m_behaviour.name + "_ttether";
            m_icc.p_enabledAtStart = m_behaviour.startEnabled;

            // A body that is missing or disabled in the hierarchy is skipped, leaving that side
            // unlinked; without an application point, that side's offset is not written.
            if (XdeBehaviour.EnabledInHierarchy(m_behaviour.bodyA))
            {
                m_icc.bodyA = m_behaviour.bodyA.Component;
                if (m_behaviour.applicationPointA != null)
                {
                    /* Locate point relatively to body frame */
                    var to_body_frame = Quaternion.Inverse(m_behaviour.bodyA.transform.rotation);
                    // The world offset from the body origin is rotated into body axes, with scale
                    // ignored: a body at the origin turned 90° about Y, with the point at (1,0,0),
                    // gives (0,0,1).
                    m_icc.p_offsetA = to_body_frame * (m_behaviour.applicationPointA.position - m_behaviour.bodyA.transform.position);
                }
            }

            if (XdeBehaviour.EnabledInHierarchy(m_behaviour.bodyB))
            {
                m_icc.bodyB = m_behaviour.bodyB.Component;
                if (m_behaviour.applicationPointB != null)
                {
                    /* Locate point relatively to body frame */
                    var to_body_frame = Quaternion.Inverse(m_behaviour.bodyB.transform.rotation);
                    m_icc.p_offsetB = to_body_frame * (m_behaviour.applicationPointB.position - m_behaviour.bodyB.transform.position);
                }
            }

            if(m_behaviour.field != null)
            {
                // Starts from the client default, then overwrites the bounds and grid resolution;
                // dual_force is set because every entry below fills both force_A and force_B.
                var xde_field = xde_types.eflexible.xde_tabulated_field.default_value();
                var field = m_behaviour.field.parameters;
                xde_field.far_bound = field.far_bound;
                xde_field.near_bound = field.near_bound;
                xde_field.lower_bound = field.lower_bound;
                xde_field.upper_bound = field.upper_bound;
                Debug.Log("resolution " + field.horizontalResolution + " " + field.verticalResolution);
                xde_field.horizontal_resolution = field.horizontalResolution;
                xde_field.vertical_resolution = field.verticalResolution;
                xde_field.dual_force = true;

                var values = m_behaviour.field.values;
                // Each table entry becomes one client value keyed by horizontal index i and
                // vertical index j, appended in table order.
                foreach (var v in values)
                {
                    var xde_v = xde_types.eflexible.xde_tabulated_value.default_value();
                    xde_v.force_A = v.forceA;
                    xde_v.force_B = v.forceB;
                    xde_v.i = v.hIndex;
                    xde_v.j = v.vIndex;
                    xde_field.values.Add(xde_v);
                }
                m_icc.p_field = xde_field;
            }
        }

        public override void Read()
        {
            Vector3d tmp =  new Vector3d();
            m_icc.read_force_A(ref tmp);
            m_behaviour.forceA = tmp;
            m_icc.read_force_B(ref tmp);
            m_behaviour.forceB = tmp;
        }

        /// <summary>
        /// Returns the server's result, or 1 when no client component exists to call.
        /// </summary>
        public async Task<int> CallSetEnabled(bool value)
        {
            if(m_icc!=null)
            {
                return await m_icc.call_set_enabledAsync(value);
            }
            return 1;
        }
    }
}
