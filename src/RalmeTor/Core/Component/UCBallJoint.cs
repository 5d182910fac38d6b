/*
 * Translates a ball-joint behaviour into client BallJoint parameters and wraps its remote position
 * and velocity calls. Configure and ConfigureInNoPlayMode both run ConfigureInternal and differ
 * only in the play-mode flag passed to the shared joint setup. In no-play mode, m_icc must first
 * be created by CreateInNoPlayModeAsync.
 */
using System.Threading.Tasks;
using UnityEngine;
using xde.client;
using xde.client.core;
using xde.unity.math;
using XdeNetwork;

namespace RalmeTor.Core.Component
{
    internal class UCBallJoint : UnityComponent<BallJoint, XdeBallJoint>, IJointComponent
    {
        public xde.client.core.Joint Joint { get { return m_icc; } }

        private void ConfigureInternal(bool playMode)
        {
            JointComponent.ConfigureJoint(this, playMode);

            // Without a configuration transform, center is taken as already local to the parent
            // body and is only scaled by the parent's world scale.
            if(m_behaviour.configurationTransform == null)
            {
                if(m_behaviour.parentBody != null)
                {
                    m_icc.p_center = Vector3.Scale(m_behaviour.parentBody.transform.lossyScale, m_behaviour.center);
                }
                else
                {
                    m_icc.p_center = m_behaviour.center;
                }
            }
            else
            {
                // With a configuration transform, center is local to that transform, so it is
                // moved to world space and then into the parent body's frame. For a parent scaled
                // by 2, a point 1 unit away in world gives 0.5 locally and 1 again after scaling.
                Vector3 center = m_behaviour.configurationTransform.TransformPoint(m_behaviour.center);
                if(m_behaviour.parentBody != null)
                {
                    m_icc.p_center = m_behaviour.parentBody.transform.InverseTransformPoint(center);
                    m_icc.p_center = Vector3.Scale(m_behaviour.parentBody.transform.lossyScale, m_icc.p_center);
                }
                else
                {
                    m_icc.p_center = center;
                }
            }

            m_icc.p_use_damping = m_behaviour.useDamping;
            m_icc.p_rotation_damping = m_behaviour.rotationDamping;

            // Initial velocity is entered in degrees and sent in radians.
            m_icc.p_initial_velocity = Mathf.Deg2Rad * m_behaviour.initialVelocity;
        }

        public override void Configure()
        {
            ConfigureInternal(true);
        }
        
        public async Task<Quaternion> GetPosition()
        {
            // The remote result is cast to a Unity Quaternion and normalized.
            return Quaterniond.CastAndNormalize(await m_icc.call_getPositionAsync());
        }

        public async Task SetPosition(Quaterniond value)
        {
            await m_icc.call_setPositionAsync(value);
        }

        public async Task SetVelocities(Vector3 value)
        {
            await m_icc.call_setVelocitiesAsync(value);
        }

        public Task CreateInNoPlayModeAsync(XdeClient client)
        {
            m_icc = (BallJoint)client.CreateComponent(BallJoint.Type);
            return Task.FromResult(0);
        }

        public void ConfigureInNoPlayMode()
        {
            ConfigureInternal(false);
        }
    }
}
