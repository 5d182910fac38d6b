/*
 * Keeps a prismatic joint behaviour and its client joint component in sync in both directions.
 * ConfigureInternal runs from Configure in play mode and from ConfigureInNoPlayMode in the editor.
 * It applies the shared joint setup, migrates an old friction setting, expresses the axis relative
 * to the parent body, and copies the position, limit, damping, friction, weld and tolerance
 * settings. ConfigureBehaviour goes the other way, filling a behaviour from an existing component.
 * The remaining methods forward welding, position, velocity, limit and child-body commands, doing
 * nothing or returning false when no component exists. The Joint and UnitJoint properties both
 * return the same component.
 */
using System;
using UnityEngine;
using System.Threading.Tasks;
using System.Collections.Generic;
using XDE;
using xde.client.core;
using xde.unity.math;

namespace RalmeTor.Core.Component
{
    internal class UCPrismaticJoint : UnityComponent<xde.client.core.PrismaticJoint, XdePrismaticJoint>, IUnitJointComponent, IJointComponent, IUnityComponent, IUnityEditorComponent
    {
        public xde.client.core.Joint Joint
        {
            get
            {
                return m_icc;
            }
        }
        public xde.client.core.UnitJoint UnitJoint
        {
            get
            {
                return m_icc;
            }
        }
        public override void Configure()
        {
            ConfigureInternal(true);
        }

        private void ConfigureInternal(bool playMode)
        {
            JointComponent.ConfigureJoint(this, playMode);

            // compatibility with old unity versions
            if (m_behaviour.useFriction && !m_behaviour.useDryFriction)
            {
                // The behaviour itself is migrated: dry friction is switched on and given the old
                // friction value. Because useDryFriction is now true, later configurations of the
                // same behaviour skip this branch and its warning.
                m_behaviour.useDryFriction = true;
                m_behaviour.dryFriction = m_behaviour.friction;
                Debug.LogWarning("prismatic joint uses old friction format, use Check Scene to update it", m_behaviour);
            }

            if (m_behaviour.configurationTransform == null)
            {
                // With no configuration transform the axis is passed unchanged, and unlike the
                // point-on-line joint there is no center to convert.
                m_icc.p_axis = m_behaviour.axis;
            }
            else
            {
                var configTransform = m_behaviour.configurationTransform;
                // The axis is given in the configuration transform's local space and is turned
                // into a world direction here.
                var axisWorld = configTransform.TransformDirection(m_behaviour.axis);

                if (m_behaviour.parentBody == null)
                {
                    m_icc.p_axis = axisWorld;
                }
                else
                {
                    // With a parent body, only the parent's rotation is removed, so the axis is
                    // expressed in the parent's orientation.
                    m_icc.p_axis = Quaternion.Inverse(m_behaviour.parentBody.transform.rotation) * axisWorld;
                }
            }

            m_icc.p_reference_position = m_behaviour.referencePosition;
            m_icc.p_initial_position = m_behaviour.initialPosition;
            // Limits and tolerances each have a use flag and a value; the values are copied
            // whether or not their flag is set.
            m_icc.p_limits.use_max_limit = m_behaviour.useMax;
            m_icc.p_limits.max_limit = m_behaviour.maxValue;
            m_icc.p_limits.use_min_limit = m_behaviour.useMin;
            m_icc.p_limits.min_limit = m_behaviour.minValue;
            m_icc.p_use_damping = m_behaviour.useDamping;
            m_icc.p_damping = m_behaviour.damping;
            m_icc.p_use_friction = m_behaviour.useDryFriction;
            m_icc.p_dry_friction_limit = m_behaviour.dryFriction;
            m_icc.p_weld_at_start = m_behaviour.weldedAtStart;
            m_icc.p_initial_velocity = m_behaviour.initialVelocity;
            m_icc.p_tolerance.use_max_tolerance = m_behaviour.useSpecificMaxTolerance;
            m_icc.p_tolerance.use_min_tolerance = m_behaviour.useSpecificMinTolerance;
            m_icc.p_tolerance.use_weld_tolerance = m_behaviour.useSpecificWeldTolerance;
            m_icc.p_tolerance.use_friction_tolerance = m_behaviour.useSpecificFrictionTolerance;
            m_icc.p_tolerance.max_tolerance = m_behaviour.specificMaxTolerance;
            m_icc.p_tolerance.min_tolerance = m_behaviour.specificMinTolerance;
            m_icc.p_tolerance.weld_tolerance = m_behaviour.specificWeldTolerance;
            m_icc.p_tolerance.friction_tolerance = m_behaviour.specificFrictionTolerance;
        }

        /// <summary>
        /// Reverses ConfigureInternal by reading an existing prismatic joint component into a
        /// prismatic joint behaviour.
        /// </summary>
        public override void ConfigureBehaviour(XdeBehaviour behaviour, xde.client.IClientComponent component, Dictionary<xde.client.IClientComponent, XdeSuperBehaviour.SubReference> map)
        {
            var joint = component as xde.client.core.PrismaticJoint;
            // The shared joint fields are filled first, using the map of components to references.
            // The settings below are then copied back as the component stores them: double values
            // are narrowed to float, and the axis stays in the frame the component holds, without
            // undoing any configuration-transform conversion.
            JointComponent.ConfigureBehaviour(behaviour as XdePrismaticJoint, joint, map);

            (behaviour as XdePrismaticJoint).axis = (Vector3)joint.p_axis;
            (behaviour as XdePrismaticJoint).referencePosition = joint.p_reference_position;
            (behaviour as XdePrismaticJoint).initialPosition = joint.p_initial_position;
            (behaviour as XdePrismaticJoint).useMax = joint.p_limits.use_max_limit;
            (behaviour as XdePrismaticJoint).useMin = joint.p_limits.use_min_limit;
            (behaviour as XdePrismaticJoint).maxValue = (float)joint.p_limits.max_limit;
            (behaviour as XdePrismaticJoint).minValue = (float)joint.p_limits.min_limit;
            (behaviour as XdePrismaticJoint).useDamping = joint.p_use_damping;
            (behaviour as XdePrismaticJoint).damping = (float)joint.p_damping;
            (behaviour as XdePrismaticJoint).useDryFriction = joint.p_use_friction;
            (behaviour as XdePrismaticJoint).dryFriction = (float)joint.p_dry_friction_limit;
            (behaviour as XdePrismaticJoint).weldedAtStart = joint.p_weld_at_start;
            (behaviour as XdePrismaticJoint).useSpecificMaxTolerance = joint.p_tolerance.use_max_tolerance;
            (behaviour as XdePrismaticJoint).useSpecificMinTolerance = joint.p_tolerance.use_min_tolerance;
            (behaviour as XdePrismaticJoint).useSpecificWeldTolerance = joint.p_tolerance.use_weld_tolerance;
            (behaviour as XdePrismaticJoint).useSpecificFrictionTolerance = joint.p_tolerance.use_friction_tolerance;
            (behaviour as XdePrismaticJoint).specificMaxTolerance = (float)joint.p_tolerance.max_tolerance;
            (behaviour as XdePrismaticJoint).specificMinTolerance = (float)joint.p_tolerance.min_tolerance;
            (behaviour as XdePrismaticJoint).specificWeldTolerance = (float)joint.p_tolerance.weld_tolerance;
            (behaviour as XdePrismaticJoint).specificFrictionTolerance = (float)joint.p_tolerance.friction_tolerance;
        }

        public async Task Weld()
        {
            if (m_icc != null)
            {
                await m_icc.call_weldAsync();
            }
        }

        public async Task Unweld()
        {
            if (m_icc != null)
            {
                await m_icc.call_unweldAsync();
            }
        }

        /// <summary>
        /// Position and velocity commands are forwarded as given and skipped silently when no
        /// component exists.
        /// </summary>
        public async Task SetPosition(double value)
        {
            if (m_icc != null)
            {
                await m_icc.call_setPositionAsync(value);
            }
        }

        public async Task SetVelocity(double value)
        {
            if (m_icc != null)
            {
                await m_icc.call_setVelocityAsync(value);
            }
        }

        /// <summary>
        /// The limit setters return false without a component and otherwise return whatever the
        /// component reports.
        /// </summary>
        public async Task<bool> SetUseMin(bool value)
        {
            bool success = m_icc != null;
            if (success)
                success = await m_icc.call_setUseMinAsync(value);
            return success;
        }

        public async Task<bool> SetMinValue(float value)
        {
            bool success = m_icc != null;
            if (success)
                success = await m_icc.call_setMinValueAsync(value);
            return success;
        }

        public async Task<bool> SetUseMax(bool value)
        {
            bool success = m_icc != null;
            if (success)
                success = await m_icc.call_setUseMaxAsync(value);
            return success;
        }

        public async Task<bool> SetMaxValue(float value)
        {
            bool success = m_icc != null;
            if (success)
                success = await m_icc.call_setMaxValueAsync(value);
            return success;
        }

        public async Task SetChildBodyPosition(Displacementd childBodyPos)
        {
            if (m_icc == null)
            {
                return;
            }
            Displacementd relativePositionToParent = childBodyPos;
            // When the parent body is enabled in the hierarchy, the world displacement is made
            // relative to it by composing with the inverse of the parent's world pose. For
            // example, a parent translated by (1,0,0) without rotation turns a child at (3,0,0)
            // into (2,0,0). Otherwise the world value is sent unchanged.
            if (XdeBehaviour.EnabledInHierarchy(m_behaviour.parentBody))
            {
                relativePositionToParent = Displacementd.FromTransformWorld(m_behaviour.parentBody.transform).inverse * relativePositionToParent;
            }
            await m_icc.call_setChildBodyPositionAsync(relativePositionToParent);
        }

        public Task CreateInNoPlayModeAsync(xde.client.XdeClient client)
        {
            // This is editor-mode creation; ConfigureInNoPlayMode then configures this component,
            // dereferencing it without a null check.
            m_icc = (PrismaticJoint)client.CreateComponent(PrismaticJoint.Type);
            return Task.FromResult(0);
        }

        public void ConfigureInNoPlayMode()
        {
            ConfigureInternal(false);
        }
    }
}
