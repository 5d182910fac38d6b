/*
 * Configures a line-on-plane joint. Its plane is spanned by two axes, and its line lies at an
 * angle inside that plane. Play mode goes through Configure, and edit mode goes through
 * CreateInNoPlayModeAsync and then ConfigureInNoPlayMode. Both run the same ConfigureInternal,
 * which turns the configuration transform into axes and a center in the parent body's frame and
 * converts every angle from degrees to radians. At run time, positions and velocities travel as
 * four values: two translations followed by two angles.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core.Monitoring;
using xde.client;
using xde.client.core;
using xde.unity.math;
using xde_types;

namespace RalmeTor.Core.Component
{
    internal class UCLineOnPlaneJoint : UnityComponent<LineOnPlaneJoint, XdeLineOnPlaneJoint>, IJointComponent
    {
        #region properties
        public xde.client.core.Joint Joint => m_icc;

        #endregion
        public override void Configure()
        {
            ConfigureInternal(true);
        }

        private void ConfigureInternal(bool playMode)
        {
            // The shared joint setup runs before the geometry is set.
            JointComponent.ConfigureJoint(this, playMode);
            // Falls back to the behaviour's own transform when no configuration transform is
            // given.
            Transform configTransform = (m_behaviour.configurationTransform == null) ? m_behaviour.transform : m_behaviour.configurationTransform;
            // The transform's local right and forward directions become the plane's U and V axes.
            Vector3 axis_u_w = configTransform.TransformDirection(Vector3.right);
            Vector3 axis_v_w = configTransform.TransformDirection(Vector3.forward);
            Vector3 center_w = configTransform.position;
            if (m_behaviour.parentBody != null)
            {
                m_icc.p_center = m_behaviour.parentBody.transform.InverseTransformPoint(center_w);
                // InverseTransformPoint removes the parent's scale, so multiplying by lossyScale
                // brings the offset back to world size along the parent's axes. For example, a
                // world offset of 4 along x with a parent scale of 2 becomes a local 2 and is then
                // sent as 4.
                m_icc.p_center = Vector3.Scale(m_behaviour.parentBody.transform.lossyScale, m_icc.p_center);
                // Only the parent's rotation is undone for the axes, so they stay direction
                // vectors.
                m_icc.p_axisU = Quaternion.Inverse(m_behaviour.parentBody.transform.rotation) * axis_u_w;
                m_icc.p_axisV = Quaternion.Inverse(m_behaviour.parentBody.transform.rotation) * axis_v_w;
            }
            else
            {
                m_icc.p_axisU = axis_u_w;
                m_icc.p_axisV = axis_v_w;
                m_icc.p_center = center_w;
            }

            double cos_theta = Mathf.Cos(Mathf.Deg2Rad * m_behaviour.lineAngleOnPlane);
            double sin_theta = Mathf.Sin(Mathf.Deg2Rad * m_behaviour.lineAngleOnPlane);
            // The line axis is cos θ·U + sin θ·V. An angle of 0 gives U and an angle of 90 gives
            // V.
            m_icc.p_axisK = new Vector3d(
                        cos_theta * m_icc.p_axisU.x + sin_theta * m_icc.p_axisV.x,
                        cos_theta * m_icc.p_axisU.y + sin_theta * m_icc.p_axisV.y,
                        cos_theta * m_icc.p_axisU.z + sin_theta * m_icc.p_axisV.z);

            // Only the x and y components of each position or velocity vector are sent.
            var referencePositionsXY = new Vector2(m_behaviour.referencePositions.x, m_behaviour.referencePositions.y);
            m_icc.p_reference_positions = referencePositionsXY;

            var initialPositionsXY = new Vector2(m_behaviour.initialPositions.x, m_behaviour.initialPositions.y);
            m_icc.p_initial_positions = initialPositionsXY;

            var initialTransVelocityXY = new Vector2(m_behaviour.initialTransVelocity.x, m_behaviour.initialTransVelocity.y);
            m_icc.p_initial_transVelocity = initialTransVelocityXY;

            // Angles and angular velocity are converted from degrees to radians.
            m_icc.p_reference_angles = Mathf.Deg2Rad * m_behaviour.referenceAngles;
            m_icc.p_initial_angles = Mathf.Deg2Rad * m_behaviour.initialAngles;
            m_icc.p_initial_rotVelocity = Mathf.Deg2Rad * m_behaviour.initialRotVelocity;
            m_icc.p_use_damping = m_behaviour.useDamping;
            // The x and y entries carry the linear damping and z carries the angular damping.
            m_icc.p_damping = new Vector3(
                m_behaviour.linearDamping,
                m_behaviour.linearDamping,
                m_behaviour.angularDamping);
        }

        public async Task<Vector4> GetPosition()
        {
            if (m_icc == null)
            {
                return Vector4.zero;
            }

            // Any reply that does not have exactly four values yields zero, as does a missing
            // client component.
            vector_double endPos = await m_icc.call_getPositionsAsync();
            if( endPos.data.Count!=4)
            {
                return Vector4.zero;
            }

            // The angles are received in radians and converted back to degrees.
            return new Vector4((float)endPos.data[0],(float)endPos.data[1], Mathf.Rad2Deg * (float)endPos.data[2], Mathf.Rad2Deg * (float)endPos.data[3]);
        }

        public async Task SetPosition(Vector2 tpos, Vector2 rpos)
        {
            if (m_icc == null)
            {
                return;
            }
            // Packs values in the same order that GetPosition reads them: x and y translation,
            // then the two angles in radians.
            vector_double pos = xde_vector_double.default_value();
            pos.data.Add(tpos.x);
            pos.data.Add(tpos.y);
            pos.data.Add(Mathf.Deg2Rad * rpos.x);
            pos.data.Add(Mathf.Deg2Rad * rpos.y);
            await m_icc.call_setPositionsAsync(pos);
        }

        public async Task SetVelocity(Vector2 tvel, Vector2 rotvel)
        {
            if (m_icc == null)
            {
                return;
            }
            vector_double velocity = xde_vector_double.default_value();
            velocity.data.Add(tvel.x);
            velocity.data.Add(tvel.y);
            velocity.data.Add(Mathf.Deg2Rad * rotvel.x);
            velocity.data.Add(Mathf.Deg2Rad * rotvel.y);
            await m_icc.call_setVelocityAsync(velocity);
        }

        public Task CreateInNoPlayModeAsync(xde.client.XdeClient client)
        {
            m_icc = (LineOnPlaneJoint)client.CreateComponent(LineOnPlaneJoint.Type);
            // Creation is synchronous, so a completed task is returned.
            return Task.FromResult(0);
        }

        public void ConfigureInNoPlayMode()
        {
            ConfigureInternal(false);
        }
    }
}
