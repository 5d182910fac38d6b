/*
 * Drives a serial hinge PD controller. Configure binds the target joint and appends gains, mode,
 * initial desired positions and per-hinge enable flags to m_icc. Each Write sends the behaviour's
 * desired positions and velocities, multiplied by the joint's scale. EnableControl and
 * DisableControl toggle one hinge at runtime.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace RalmeTor.Core.Component
{
    internal class UCSerialHingePDController : UnityComponent<xde.client.core.SerialHingeController, XdeSerialHingePDController>
    {
        private float joint_scale = 1; //per default <=> 1
        /// <summary>
        /// Reused on every Write and resized only when the target's hinge count changes.
        /// </summary>
        private xde_types.vector_pair_double_double desired_states = new xde_types.vector_pair_double_double();
        public override void Configure()
        { 
            ISerialHingeComponent comp = m_behaviour.targetJoint.JointComponent as ISerialHingeComponent;
            m_icc.target_joint = comp.Joint as xde.client.core.SerialHinge;
            // Entries are appended without clearing, so whatever m_icc's lists already hold is
            // kept ahead of them.
            for(int i=0;i<m_behaviour.derivedGain.Count;i++)
                m_icc.p_derived_gain.data.Add(m_behaviour.derivedGain[i]);
            for (int i = 0; i < m_behaviour.proportionalGain.Count; i++)
                m_icc.p_proportional_gain.data.Add(m_behaviour.proportionalGain[i]);
            m_icc.p_mode = m_behaviour.mode;
            for (int i = 0; i < m_behaviour.initialDesiredPosition.Count; i++)
                m_icc.p_initial_desired_position.data.Add(m_behaviour.initialDesiredPosition[i]);

            // Hinge i starts enabled only if whole-joint control and its own flag are both on. If
            // whole control is off, every flag is false.
            for (int i = 0; i < m_behaviour.ControlEnabled.Count; i++)
                m_icc.p_enable_at_start.data.Add(m_behaviour.IsWholeControlEnabled() && m_behaviour.IsControlEnabled(i));

            joint_scale = comp.JointScale;
        }

        public override void Write()
        {
            if (desired_states.data == null)
            {
                // The buffer's list is created on the first Write if it does not exist yet.
                desired_states.data = new XSMList<xde_types.pair_double_double>();
            }
            // When the hinge count changes, the list is rebuilt with default pairs so each index
            // below the count exists.
            if (desired_states.data.Count != m_behaviour.targetJoint.GetNumHinge())
            {
                desired_states.data.Clear();
                for (int i = 0; i < m_behaviour.targetJoint.GetNumHinge();i++)
                {
                    desired_states.data.Add(new xde_types.pair_double_double());
                }
            }
            // Iterates over desiredPosition.Count. desiredVelocity must have at least that many
            // entries, and the count must not exceed the hinge count, or indexing throws. Hinges
            // past desiredPosition.Count keep their previous values. Example: scale 2 and desired
            // position 0.5 give 1.0.
            for (int i = 0; i < m_behaviour.desiredPosition.Count; i++)
            {
                desired_states.data[i].first = joint_scale*m_behaviour.desiredPosition[i];
                desired_states.data[i].second = joint_scale * m_behaviour.desiredVelocity[i];
            }
            m_icc.write_desired_state(desired_states);
        }

        /// <summary>
        /// Does nothing when no client component exists, and the returned task then completes at
        /// once.
        /// </summary>
        public async Task EnableControl(int jointId)
        {
            if (m_icc != null)
            {
                await m_icc.call_enableAsync(jointId);
            }
        }

        public async Task DisableControl(int jointId)
        {
            if (m_icc != null)
            {
                await m_icc.call_disableAsync(jointId);
            }
        }
    }

}
