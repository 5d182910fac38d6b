/*
 * Configures a joint whose motion is mapped from a controlling unit joint through an offset and a
 * scale. The behaviour stores offsets and positions in degrees for rotational joints, and
 * JointScale converts them to and from the client's radians. ConfigureInternal pushes the geometry
 * and mapping in both play and edit mode. ConfigureBehaviour copies a client joint back into a
 * behaviour. The async methods query the position or change the controlling joint, scale, offset
 * or child body position.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Threading.Tasks;
using xde.client;
using xde.client.core;
using xde.unity.math;
using xde_types;
using xde_types.core;

namespace RalmeTor.Core.Component
{
    internal class UCMappedJoint : UnityComponent<MappedJoint, XdeMappedJoint>, IJointComponent
    {
        #region properties
        public xde.client.core.Joint Joint => m_icc;

        /// <summary>
        /// Equals 1 for translational joints and Deg2Rad otherwise, so multiplying turns behaviour
        /// units into client units.
        /// </summary>
        public float JointScale => m_behaviour.mappedType == mapped_joint_type.mj_translational ? 1 : Mathf.Deg2Rad;

        #endregion

        private void ConfigureInternal(UnitJoint controlling_joint, bool playMode)
        {
            JointComponent.ConfigureJoint(this, playMode);
            // A controlling joint that is not reduced throws, which stops configuration. A null
            // controlling joint fails at this same check.
            if (!(controlling_joint).p_reduced)
            {
                throw new System.Exception("Mapped Joint : controlling joint <" + (controlling_joint).p_name + "> is not reduced");
            }
            m_icc.controlling_joint = controlling_joint;
            if (m_behaviour.configurationTransform == null)
            {
                // With no configuration transform, the center and axis are taken as already
                // expressed in the parent frame. Only the center is scaled by the parent's
                // lossyScale.
                if (m_behaviour.parentBody != null)
                {
                    m_icc.p_center = Vector3.Scale(m_behaviour.parentBody.transform.lossyScale, m_behaviour.center);
                }
                else
                {
                    m_icc.p_center = m_behaviour.center;
                }
                m_icc.p_axis = m_behaviour.axis;
            }
            else
            {
                // With a configuration transform, the center and axis are first taken to world
                // space and then brought into the parent body's frame, as in the branch above.
                Vector3 axisW = m_behaviour.configurationTransform.TransformDirection(m_behaviour.axis);
                Vector3 centerW = m_behaviour.configurationTransform.TransformPoint(m_behaviour.center);
                if (m_behaviour.parentBody != null)
                {
                    m_icc.p_center = m_behaviour.parentBody.transform.InverseTransformPoint(centerW);
                    m_icc.p_center = Vector3.Scale(m_behaviour.parentBody.transform.lossyScale, m_icc.p_center);
                    m_icc.p_axis = Quaternion.Inverse(m_behaviour.parentBody.transform.rotation) * axisW;
                }
                else
                {
                    m_icc.p_axis = axisW;
                    m_icc.p_center = centerW;
                }
            }
            m_icc.p_mapped_type = m_behaviour.mappedType;
            // For a rotational joint, an offset of 90 is sent as about 1.571.
            m_icc.p_offset = JointScale * m_behaviour.offset;
            m_icc.p_reference_position = JointScale * m_behaviour.referencePosition;
            m_icc.p_scale = m_behaviour.scale;
        }

        public override void Configure()
        {
            XdeUnitJoint controling = m_behaviour.controllingJoint;
            // Becomes null when the controlling joint's component is not a unit-joint component.
            // ConfigureInternal then fails on it.
            IUnitJointComponent juCmp = controling.JointComponent as IUnitJointComponent;
            ConfigureInternal(juCmp.UnitJoint, true);
        }

        public override void ConfigureBehaviour(XdeBehaviour behaviour, IClientComponent component, Dictionary<IClientComponent, XdeSuperBehaviour.SubReference> map)
        {
            var icc = component as MappedJoint;
            JointComponent.ConfigureBehaviour(behaviour as XdeMappedJoint, icc, map);
            (behaviour as XdeMappedJoint).axis = icc.p_axis;
            (behaviour as XdeMappedJoint).center = icc.p_center;
            // No behaviour is bound to this adapter here: the scale follows the client joint's type.
            (behaviour as XdeMappedJoint).mappedType = icc.p_mapped_type;
            // Divides by the same factor that was applied when configuring. For example, a
            // rotational offset of 0.5 rad is restored as about 28.65.
            float jointScale = icc.p_mapped_type == mapped_joint_type.mj_translational ? 1 : Mathf.Deg2Rad;
            (behaviour as XdeMappedJoint).offset = (float)icc.p_offset / jointScale;
            (behaviour as XdeMappedJoint).referencePosition = (float)icc.p_reference_position / jointScale;
            (behaviour as XdeMappedJoint).scale = (float)icc.p_scale;
        }

        public async Task<double> GetPosition()
        {
            if (m_icc == null)
            {
                return 0;
            }
            var ret = await m_icc.call_get_positionAsync();
            // Adds the scaled offset and converts back to behaviour units. For example, on a
            // rotational joint a reading of 0.1 rad with an offset of 10 gives (0.1 + 0.1745) /
            // 0.01745, which is about 15.73.
            return (ret + JointScale * m_behaviour.offset) / JointScale;
        }

        public async Task SetChildBodyPosition(Displacementd childBodyPos)
        {
            if (m_icc == null)
            {
                return;
            }
            // The world displacement is made relative to the parent body when one is enabled in
            // the hierarchy. Otherwise it is sent as given.
            Displacementd parent_body_world = childBodyPos;
            if (XdeBehaviour.EnabledInHierarchy(m_behaviour.parentBody))
            {
                parent_body_world = Displacementd.FromTransformWorld(m_behaviour.parentBody.transform).inverse * parent_body_world;
            }
            await m_icc.call_setChildBodyPositionAsync(parent_body_world);
        }

        public virtual Task CreateInNoPlayModeAsync(XdeClient client)
        {
            m_icc = (MappedJoint)client.CreateComponent(MappedJoint.Type);
            return Task.FromResult(0);
        }

        public virtual void ConfigureInNoPlayMode()
        {
            IClientComponent juCmp = m_behaviour.controllingJoint.GetClientComponentForResolve();
            ConfigureInternal(juCmp as UnitJoint, false);
        }

        public async Task<pair_int_double> SetControllingJointAsync(XdeUnitJoint controllingUnitJoint)
        {
            if (m_icc != null)
            {
                pair_int_double ret = await m_icc.call_setControllingJointAsync(controllingUnitJoint.Joint.getId());
                // The returned second value is converted back to behaviour units, in the same way
                // as offsets.
                ret.second = ret.second / JointScale;
                return ret;
            }
            // With no client component, the result has first set to 1 and the behaviour's current
            // offset as its second value.
            return new pair_int_double() { first = 1, second = m_behaviour.offset };
        }

        public async Task<double> SetScaleAsync(double scale)
        {
            if (m_icc != null)
            {
                // The client's result is divided by JointScale. Without a client component, the
                // behaviour's offset is returned unchanged.
                return (await m_icc.call_setScaleAsync(scale)) / JointScale;
            }
            return m_behaviour.offset;
        }

        public async Task SetOffsetAsync(double offset)
        {
            if (m_icc != null)
            {
                // The offset is converted to client units before it is sent.
                await m_icc.call_setOffsetAsync(JointScale * offset);
            }
        }
    }
}
