/*
 * Converts a Cardan joint behaviour into client CardanJoint parameters and wraps the remote
 * position, velocity, damping and friction calls. ConfigureInternal builds the axes U and V from
 * the behaviour's axis, places them and the center in the parent body's frame, and converts every
 * angle from degrees to radians. The position and velocity wrappers take and return degrees and
 * convert at the boundary. All wrappers do nothing or return a default when m_icc is missing.
 */
using System.Threading.Tasks;
using UnityEngine;
using xde.client;
using xde.client.core;
using xde.unity.math;
using XdeNetwork;

namespace RalmeTor.Core.Component
{
    internal class UCCardanJoint : UnityComponent<CardanJoint, XdeCardanJoint>, IJointComponent
    {
        public xde.client.core.Joint Joint { get { return m_icc; } }

        public override void Configure()
        {
            ConfigureInternal(true);
        }

        private void ConfigureInternal(bool playMode)
        {
            JointComponent.ConfigureJoint(this, playMode);

            // The joint frame is the configuration transform when one is set, otherwise the
            // behaviour's own transform.
            Transform center = m_behaviour.configurationTransform == null ?
                m_behaviour.transform : m_behaviour.configurationTransform;

            ref Vector3 ax = ref m_behaviour.axis;
            Vector3 up = Vector3.up;
            Vector3 forward = Vector3.forward;
            Vector3 localU, localV;
            // Derives local U and V axes from the behaviour's axis and fixed forward and up
            // vectors; the first output is discarded.
            JointComponent.ComputeLocalAxes(in ax, forward, in up, out _, out localU, out localV);

            Vector3 U = center.TransformDirection(localU);
            Vector3 V = center.TransformDirection(localV);
            Vector3 X = center.position;
            if (m_behaviour.parentBody != null)
            {
                // The center is moved into the parent's local frame and rescaled by the parent's
                // world scale, which keeps world-unit distances.
                m_icc.p_center = m_behaviour.parentBody.transform.InverseTransformPoint(X);
                m_icc.p_center = Vector3.Scale(m_behaviour.parentBody.transform.lossyScale, m_icc.p_center);

                // Axes are directions, so only the parent's rotation is undone; scale does not
                // apply.
                m_icc.p_axisU = Quaternion.Inverse(m_behaviour.parentBody.transform.rotation) * U;
                m_icc.p_axisV = Quaternion.Inverse(m_behaviour.parentBody.transform.rotation) * V;
            }
            else
            {
                m_icc.p_axisU = U;
                m_icc.p_axisV = V;
                m_icc.p_center = X;
            }

            m_icc.p_use_damping = m_behaviour.useDamping;
            m_icc.p_damping = m_behaviour.damping;

            m_icc.p_use_friction = m_behaviour.useDryFriction;
            m_icc.p_dry_friction_limit = m_behaviour.dryFriction;

            m_icc.p_reference_angles = Mathf.Deg2Rad * m_behaviour.referenceAngles;
            m_icc.p_initial_angles = Mathf.Deg2Rad * m_behaviour.initialAngles;
            m_icc.p_initial_velocity = Mathf.Deg2Rad * m_behaviour.initialVelocity;

            // Each limit has its own enable flag, and limit values are sent in radians whether or
            // not they are used.
            m_icc.p_limitsU.use_min_limit = m_behaviour.useMinU;
            m_icc.p_limitsU.min_limit = Mathf.Deg2Rad * m_behaviour.minValueU;
            m_icc.p_limitsU.use_max_limit = m_behaviour.useMaxU;
            m_icc.p_limitsU.max_limit = Mathf.Deg2Rad * m_behaviour.maxValueU;
            m_icc.p_limitsV.use_min_limit = m_behaviour.useMinV;
            m_icc.p_limitsV.min_limit = Mathf.Deg2Rad * m_behaviour.minValueV;
            m_icc.p_limitsV.use_max_limit = m_behaviour.useMaxV;
            m_icc.p_limitsV.max_limit = Mathf.Deg2Rad * m_behaviour.maxValueV;
        }

        public async Task<Vector2> GetPosition()
        {
            if (m_icc == null) return Vector2.zero;
            Vector2 pos = await m_icc.call_getPositionsAsync();
            // Radians are returned as degrees; for example, (π/2, 0) becomes (90, 0).
            return Mathf.Rad2Deg * pos;
        }

        public async Task SetPosition(Vector2 value)
        {
            if (m_icc == null) return;
            await m_icc.call_setPositionsAsync(Mathf.Deg2Rad * value);
        }

        public async Task SetVelocity(Vector2 value)
        {
            if (m_icc == null) return;
            await m_icc.call_setVelocityAsync(Mathf.Deg2Rad * value);
        }
        public async Task<int> SetDampingAsync(Vector2 damping)
        {
            if (m_icc == null) return 0;
            // Damping and friction are sent unconverted. The returned int comes from the client,
            // or is 0 when m_icc is missing.
            return await m_icc.call_setDampingAsync(damping);
        }

        public async Task<int> SetDryFrictionAsync(Vector2 friction)
        {
            if (m_icc == null) return 0;
            return await m_icc.call_setDryFrictionLimitAsync(friction);
        }
        
        public Task CreateInNoPlayModeAsync(XdeClient client)
        {
            m_icc = (CardanJoint)client.CreateComponent(CardanJoint.Type);
            return Task.FromResult(0);
        }

        public void ConfigureInNoPlayMode()
        {
            ConfigureInternal(false);
        }
    }
}
