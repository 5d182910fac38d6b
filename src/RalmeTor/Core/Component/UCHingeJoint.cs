/*
 * Maps a hinge joint behaviour in the scene onto its simulation client component, and back again.
 * Configure and ConfigureInNoPlayMode both run ConfigureInternal. It first applies the shared
 * joint setup through JointComponent, then works out the axis and center relative to the parent
 * body and converts every angle setting from degrees to radians. ConfigureBehaviour goes the other
 * way: it copies the client values into the behaviour in degrees and clears
 * configurationTransform. The async methods forward welding, limits, position, velocity and child
 * pose to the client component and skip the call when it is null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using xde.client;
using xde.client.core;
using xde.unity.math;

#pragma warning disable CS4014

namespace RalmeTor.Core.Component
{
    /// <summary>
    /// Same mapping as UCHelicalJoint, but with no lead; angles are degrees in the scene and
    /// radians on the server.
    /// </summary>
    internal class UCHingeJoint : 
        UnityComponent<xde.client.core.HingeJoint, XdeHingeJoint>,
        IUnitJointComponent
    {
        /// <summary>
        /// Joint and UnitJoint both hand out the same client component, typed for the
        /// IUnitJointComponent interface.
        /// </summary>
        public xde.client.core.Joint Joint
        {
            get { return m_icc; }
        }

        public xde.client.core.UnitJoint UnitJoint
        {
            get { return m_icc; }
        }

        public override void Configure()
        {
            ConfigureInternal(true);
        }

        /// <summary>
        /// playMode only reaches JointComponent.ConfigureJoint; the axis, center, angle and
        /// tolerance mapping below is the same in play and edit mode.
        /// </summary>
        private void ConfigureInternal(bool playMode)
        {
            JointComponent.ConfigureJoint(this, playMode);

            // Moves legacy friction into dry friction on the behaviour and warns until the scene
            // is updated.
            if (m_behaviour.useFriction && !m_behaviour.useDryFriction)
            {
                m_behaviour.useDryFriction = true;
                m_behaviour.dryFriction = m_behaviour.friction;
                Debug.LogWarning("Hinge joint uses old friction format, use Check Scene to update it", m_behaviour);
            }

            if (m_behaviour.configurationTransform == null)
            {
                // Without a configuration transform, axis and center are taken straight from the
                // behaviour; only the center may be scaled below.
                m_icc.p_axis = m_behaviour.axis;

                if (m_behaviour.parentBody != null)
                {
                    // Parent world scale is applied so the server gets the center in unscaled
                    // parent units; scale 3 with center 1 gives 3.
                    m_icc.p_center = Vector3.Scale(
                        m_behaviour.parentBody.transform.lossyScale, 
                        m_behaviour.center);
                }
                else
                {
                    // Without a parent body the center is sent unscaled.
                    m_icc.p_center = m_behaviour.center;
                }
            }
            else
            {
                // The configuration transform defines axis and center in its own space; they are
                // taken to world space first.
                Vector3 conf_axis = 
                    m_behaviour.configurationTransform.TransformDirection(
                        m_behaviour.axis);
                Vector3 conf_center =
                    m_behaviour.configurationTransform.TransformPoint(
                        m_behaviour.center);

                if (m_behaviour.parentBody != null)
                {
                    // Example: a parent at the world origin with no rotation and uniform scale 2,
                    // and conf_center (4,0,0). InverseTransformPoint gives (2,0,0), and scaling by
                    // 2 on the next line gives back (4,0,0).
                    m_icc.p_center = 
                        m_behaviour.parentBody.transform.InverseTransformPoint(
                            conf_center);
                    // Scaled again after the inverse transform so both branches use the same
                    // center convention.
                    m_icc.p_center = 
                        Vector3.Scale(
                            m_behaviour.parentBody.transform.lossyScale,
                            m_icc.p_center);

                    // Only rotation is removed from the axis because it is a direction.
                    m_icc.p_axis =
                        Quaternion.Inverse(
                            m_behaviour.parentBody.transform.rotation) *
                        conf_axis;
                }
                else
                {
                    // Without a parent body, the world-space axis and center from the
                    // configuration transform are sent unchanged.
                    m_icc.p_axis = conf_axis;
                    m_icc.p_center = conf_center;
                }
            }

            // Example: a referenceAngle of 90 degrees is sent as about 1.5708 radians;
            // initialVelocity is converted the same way, per second.
            m_icc.p_reference_angle = Mathf.Deg2Rad * m_behaviour.referenceAngle;
            m_icc.p_initial_angle = Mathf.Deg2Rad * m_behaviour.initialAngle;
            m_icc.p_initial_velocity = Mathf.Deg2Rad * m_behaviour.initialVelocity;

            // The use flags pass through as they are; only the limit values are converted from
            // degrees to radians.
            m_icc.p_limits.use_max_limit = m_behaviour.useMax;
            m_icc.p_limits.max_limit = Mathf.Deg2Rad * m_behaviour.maxValue;
            m_icc.p_limits.use_min_limit = m_behaviour.useMin;
            m_icc.p_limits.min_limit = Mathf.Deg2Rad * m_behaviour.minValue;
            // Damping and the dry friction limit are sent unconverted. They are read after the
            // friction migration above, so an old-format friction value arrives as the dry
            // friction.
            m_icc.p_use_damping = m_behaviour.useDamping;
            m_icc.p_damping = m_behaviour.damping;
            m_icc.p_use_friction = m_behaviour.useDryFriction;
            m_icc.p_dry_friction_limit = m_behaviour.dryFriction;

            m_icc.p_weld_at_start = m_behaviour.weldedAtStart;

            // Tolerance values are sent as stored, with no degree conversion, unlike the limits.
            m_icc.p_tolerance.use_max_tolerance = m_behaviour.useSpecificMaxTolerance;
            m_icc.p_tolerance.use_min_tolerance = m_behaviour.useSpecificMinTolerance;
            m_icc.p_tolerance.use_weld_tolerance = m_behaviour.useSpecificWeldTolerance;
            m_icc.p_tolerance.use_friction_tolerance = m_behaviour.useSpecificFrictionTolerance;
            m_icc.p_tolerance.max_tolerance = 
                m_behaviour.specificMaxTolerance;
            m_icc.p_tolerance.min_tolerance = 
                m_behaviour.specificMinTolerance;
            m_icc.p_tolerance.weld_tolerance = 
                m_behaviour.specificWeldTolerance;
            m_icc.p_tolerance.friction_tolerance = 
                m_behaviour.specificFrictionTolerance;
        }

        /// <summary>
        /// Both as casts must succeed, or the member accesses below throw. The behaviour's axis and
        /// center become the client's parent-relative values, and nulling configurationTransform
        /// makes the next Configure treat them that way. initialVelocity is not read back.
        /// </summary>
        public override void ConfigureBehaviour(XdeBehaviour behaviour, xde.client.IClientComponent component, Dictionary<xde.client.IClientComponent, XdeSuperBehaviour.SubReference> map)
        {
            xde.client.core.HingeJoint clientJoint = 
                component as xde.client.core.HingeJoint;

            JointComponent.ConfigureBehaviour(
                behaviour as XdeHingeJoint, clientJoint, map);

            (behaviour as XdeHingeJoint).configurationTransform = null;
            (behaviour as XdeHingeJoint).axis = clientJoint.p_axis;
            (behaviour as XdeHingeJoint).center = clientJoint.p_center;
            (behaviour as XdeHingeJoint).referenceAngle = (float)clientJoint.p_reference_angle * Mathf.Rad2Deg;
            (behaviour as XdeHingeJoint).initialAngle = (float)clientJoint.p_initial_angle * Mathf.Rad2Deg;
            (behaviour as XdeHingeJoint).useMax = clientJoint.p_limits.use_max_limit;
            (behaviour as XdeHingeJoint).useMin = clientJoint.p_limits.use_min_limit;
            (behaviour as XdeHingeJoint).useDamping = clientJoint.p_use_damping;
            (behaviour as XdeHingeJoint).useDryFriction = clientJoint.p_use_friction;
            (behaviour as XdeHingeJoint).maxValue = (float)clientJoint.p_limits.max_limit * Mathf.Rad2Deg;
            (behaviour as XdeHingeJoint).minValue = (float)clientJoint.p_limits.min_limit * Mathf.Rad2Deg;
            (behaviour as XdeHingeJoint).damping = (float)clientJoint.p_damping;
            (behaviour as XdeHingeJoint).dryFriction = (float)clientJoint.p_dry_friction_limit;

            (behaviour as XdeHingeJoint).weldedAtStart = clientJoint.p_weld_at_start;

            (behaviour as XdeHingeJoint).useSpecificMaxTolerance = clientJoint.p_tolerance.use_max_tolerance;
            (behaviour as XdeHingeJoint).useSpecificMinTolerance = clientJoint.p_tolerance.use_min_tolerance;
            (behaviour as XdeHingeJoint).useSpecificWeldTolerance = clientJoint.p_tolerance.use_weld_tolerance;
            (behaviour as XdeHingeJoint).useSpecificFrictionTolerance = 
                clientJoint.p_tolerance.use_friction_tolerance;
            (behaviour as XdeHingeJoint).specificMaxTolerance = (float)clientJoint.p_tolerance.max_tolerance;
            (behaviour as XdeHingeJoint).specificMinTolerance = (float)clientJoint.p_tolerance.min_tolerance;
            (behaviour as XdeHingeJoint).specificWeldTolerance = (float)clientJoint.p_tolerance.weld_tolerance;
            (behaviour as XdeHingeJoint).specificFrictionTolerance = 
                (float)clientJoint.p_tolerance.friction_tolerance;
        }

        /// <summary>
        /// Weld and Unweld do nothing when there is no client component. They do not check the
        /// simulation state.
        /// </summary>
        public async Task Weld()
        {
            if (m_icc != null)
                await m_icc.call_weldAsync();
        }

        public async Task Unweld()
        {
            if (m_icc != null)
            {
                await m_icc.call_unweldAsync();
            }
        }

        public async Task<bool> SetUseMin(bool value)
        {
            // A missing client component returns true, not false.
            bool b = m_icc == null;
            if (!b)
            {
                b = await m_icc.call_setUseMinAsync(value);
            }
            return b;
        }

        /// <summary>
        /// Takes degrees and sends radians; a missing client component gives true, as in SetUseMin.
        /// </summary>
        public async Task<bool> SetMinValue(float value)
        {
            bool b = m_icc == null;
            if (!b)
            {
                b = await m_icc.call_setMinValueAsync(
                    Mathf.Deg2Rad * value);
            }
            return b;
        }

        public async Task<bool> SetUseMax(bool value)
        {
            bool b = m_icc == null;
            if (!b)
            {
                b = await m_icc.call_setUseMaxAsync(value);
            }
            return b;
        }

        /// <summary>
        /// Example: 45 degrees is sent as about 0.785 radians.
        /// </summary>
        public async Task<bool> SetMaxValue(float value)
        {
            bool b = m_icc == null;
            if (!b)
            {
                b = await m_icc.call_setMaxValueAsync(
                    Mathf.Deg2Rad * value);
            }
            return b;
        }

        /// <summary>
        /// Degrees in, radians out.
        /// </summary>
        public async Task SetPosition(double value)
        {
            if (m_icc != null)
                await m_icc.call_setPositionAsync(Mathf.Deg2Rad * value);
        }

        /// <summary>
        /// Takes degrees per second and sends radians per second.
        /// </summary>
        public async Task SetVelocity(double value)
        {
            if (m_icc != null)
                await m_icc.call_setVelocityAsync(Mathf.Deg2Rad * value);
        }

        /// <summary>
        /// Expects the child position in world space; when the parent is active it is converted
        /// into the parent's frame before sending.
        /// </summary>
        public async Task SetChildBodyPosition(
            Displacementd childBodyPos)
        {
            if (m_icc == null)
            {
                return;
            }

            Displacementd cjpos = childBodyPos;

            // When the parent is disabled or missing, the world-space value is sent unchanged.
            if (XdeBehaviour.EnabledInHierarchy(m_behaviour.parentBody))
            {
                // The parent frame is built from its world transform, so the parent's current
                // scene pose is used at the time of the call.
                Displacementd pframe =
                    Displacementd.FromTransformWorld(
                        m_behaviour.parentBody.transform);

                // Left-multiplying by the inverse parent frame expresses the world pose relative
                // to the parent.
                cjpos = pframe.inverse * cjpos;
            }

            await m_icc.call_setChildBodyPositionAsync(cjpos);
        }

        /// <summary>
        /// Edit-mode creation finishes synchronously; the result is a completed task.
        /// </summary>
        public Task CreateInNoPlayModeAsync(XdeClient client)
        {
            // The cast throws if CreateComponent returns a component of another type. This
            // assignment is what gives ConfigureInNoPlayMode a component to write into.
            m_icc = (xde.client.core.HingeJoint)client.CreateComponent(xde.client.core.HingeJoint.Type);

            // A completed task, because nothing in the creation is awaited.
            return Task.FromResult(0);
        }

        /// <summary>
        /// Needs m_icc to be set already, for example by CreateInNoPlayModeAsync, because
        /// ConfigureInternal writes straight into its fields.
        /// </summary>
        public void ConfigureInNoPlayMode()
        {
            ConfigureInternal(false);
        }
    }
}
