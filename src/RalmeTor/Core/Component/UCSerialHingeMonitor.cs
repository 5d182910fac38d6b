/*
 * Reads per-hinge position and velocity from a serial hinge monitor and writes them into the
 * behaviour in behaviour units. Configure must run first, to bind the target joint and take its
 * JointScale. Each Read then divides every value by that scale.
 */
using UnityEngine;

namespace RalmeTor.Core.Component
{
    internal class UCSerialHingeMonitor : UnityComponent<xde.client.core.SerialHingeMonitor, RalmeTor.Core.Monitoring.XdeSerialHingeMonitor>
    {
        /// <summary>
        /// Until Configure runs, Read divides by 1.
        /// </summary>
        private float joint_scale = 1; //per default <=> 1
        /// <summary>
        /// Reused on every Read and filled in place by read_state.
        /// </summary>
        private xde_types.vector_pair_double_double state = new xde_types.vector_pair_double_double();
        public override void Configure()
        {
            // If the target's component does not implement ISerialHingeComponent, the cast gives
            // null and the next line throws NullReferenceException.
            ISerialHingeComponent comp = m_behaviour.targetJoint.JointComponent as ISerialHingeComponent;
            joint_scale = comp.JointScale;
            m_icc.target_joint = comp.Joint as xde.client.core.SerialHinge;
        }

        public override void Read()
        {
            m_icc.read_state(ref state);
            // Both lists are rebuilt on each Read, so their length always equals the number of
            // pairs returned. Example: 3 pairs, scale 2 and a raw first value of 1.0 give 3
            // entries, with position 0.5.
            m_behaviour.currentPosition.Clear();
            m_behaviour.currentVelocity.Clear();
            for (int i = 0; i < state.data.Count;i++)
            {
                m_behaviour.currentPosition.Add(state.data[i].first / joint_scale);
                m_behaviour.currentVelocity.Add(state.data[i].second / joint_scale);
            }
        }

    }

}
