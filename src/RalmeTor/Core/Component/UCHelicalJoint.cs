/*
 * Binds a helical joint client component (m_icc) to its XdeHelicalJoint behaviour in both
 * directions. ConfigureInternal pushes behaviour values into the client, converting degrees to
 * radians, lead to pitch, and axis and center into the parent body's frame. ConfigureBehaviour
 * copies client values back into the behaviour, converting radians back to degrees. The runtime
 * calls forward to remote methods and are guarded only by a null check on m_icc, with no check of
 * the simulation state. In edit mode, CreateInNoPlayModeAsync creates m_icc directly from the
 * client, and ConfigureInNoPlayMode then runs the same configuration with playMode false.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using xde.client;
using xde.client.core;

#pragma warning disable CS4014

namespace RalmeTor.Core.Component
{
    internal class UCHelicalJoint : 
        UnityComponent<xde.client.core.HelicalJoint, XdeHelicalJoint>,
        IUnitJointComponent
    {
        /// <summary>
        /// Joint and UnitJoint both expose the same m_icc through IUnitJointComponent.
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

        private void ConfigureInternal(bool playMode)
        {
            // Shared joint setup runs first, and the play-mode flag is passed through to it.
            JointComponent.ConfigureJoint(this, playMode);

            // Migrates the old friction setting by turning on dry friction with the old friction
            // value. This edits the behaviour itself, so the warning appears only once per
            // behaviour, because the condition is false afterwards.
            if (m_behaviour.useFriction && !m_behaviour.useDryFriction)
            {
                m_behaviour.useDryFriction = true;
                m_behaviour.dryFriction = m_behaviour.friction;
                Debug.LogWarning("Helical joint uses old friction format, use Check Scene to update it", m_behaviour);
            }

            if (m_behaviour.configurationTransform == null)
            {
                // Without a configuration transform, axis and center are taken as given in the
                // parent's local frame. The center is scaled by the parent's lossyScale, so a
                // center of (0.1,0,0) with scale (2,1,1) becomes (0.2,0,0).
                m_icc.p_axis = m_behaviour.axis;

                if (m_behaviour.parentBody != null)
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
                // With a configuration transform, axis and center are first taken from that
                // transform's local space into world space.
                Vector3 conf_axis = m_behaviour.configurationTransform.TransformDirection(m_behaviour.axis);
                Vector3 conf_center = m_behaviour.configurationTransform.TransformPoint(m_behaviour.center);

                if (m_behaviour.parentBody != null)
                {
                    // InverseTransformPoint gives a parent-local point with the scale removed;
                    // multiplying by lossyScale restores the world-size offset along the parent's
                    // local axes.
                    m_icc.p_center = 
                        m_behaviour.parentBody.transform.InverseTransformPoint(
                            conf_center);
                    m_icc.p_center = 
                        Vector3.Scale(
                            m_behaviour.parentBody.transform.lossyScale, 
                            m_icc.p_center);

                    // The axis is only rotated into the parent frame and is not scaled.
                    m_icc.p_axis = 
                        Quaternion.Inverse(m_behaviour.parentBody.transform.rotation) *
                        conf_axis;
                }
                else
                {
                    // With no parent body, the world-space axis and center are used directly.
                    m_icc.p_axis = conf_axis;
                    m_icc.p_center = conf_center;
                }
            }

            // The behaviour stores angles and velocity in degrees, and the client receives
            // radians.
            m_icc.p_reference_angle = Mathf.Deg2Rad * m_behaviour.referenceAngle;
            m_icc.p_initial_angle = Mathf.Deg2Rad * m_behaviour.initialAngle;
            m_icc.p_initial_velocity = Mathf.Deg2Rad * m_behaviour.initialVelocity;
            // Pitch per radian is the lead scaled by 0.001 and divided by one turn (2π). For
            // example, a lead of 2 gives 0.002 / 6.2832 ≈ 0.000318.
            m_icc.p_h = 
                m_behaviour.lead * 0.001 / (2.0 * Math.PI);

            m_icc.p_limits.use_max_limit = m_behaviour.useMax;
            // Limit values are converted to radians, as the angles above are.
            m_icc.p_limits.max_limit = Mathf.Deg2Rad * m_behaviour.maxValue;
            m_icc.p_limits.use_min_limit = m_behaviour.useMin;
            m_icc.p_limits.min_limit = Mathf.Deg2Rad * m_behaviour.minValue;
            m_icc.p_use_damping = m_behaviour.useDamping;
            m_icc.p_damping = m_behaviour.damping;
            m_icc.p_use_friction = m_behaviour.useDryFriction;
            m_icc.p_dry_friction_limit = m_behaviour.dryFriction;

            m_icc.p_weld_at_start = m_behaviour.weldedAtStart;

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

        public override void ConfigureBehaviour(XdeBehaviour behaviour, xde.client.IClientComponent component, Dictionary<xde.client.IClientComponent, XdeSuperBehaviour.SubReference> map)
        {
            // Reverse mapping: axis and center are copied as the client stores them, and radian
            // values are converted back to degrees. Lead and initial velocity are not read back.
            xde.client.core.HelicalJoint clientJoint = 
                component as xde.client.core.HelicalJoint;

            JointComponent.ConfigureBehaviour(
                behaviour as XdeHelicalJoint, clientJoint, map);

            (behaviour as XdeHelicalJoint).axis = clientJoint.p_axis;
            (behaviour as XdeHelicalJoint).center = clientJoint.p_center;
            (behaviour as XdeHelicalJoint).referenceAngle = 
                (float)clientJoint.p_reference_angle * Mathf.Rad2Deg;
            (behaviour as XdeHelicalJoint).initialAngle = 
                (float)clientJoint.p_initial_angle * Mathf.Rad2Deg;
            (behaviour as XdeHelicalJoint).useMax = 
                clientJoint.p_limits.use_max_limit;
            (behaviour as XdeHelicalJoint).useMin = 
                clientJoint.p_limits.use_min_limit;
            (behaviour as XdeHelicalJoint).useDamping = 
                clientJoint.p_use_damping;
            (behaviour as XdeHelicalJoint).useDryFriction = 
                clientJoint.p_use_friction;
            (behaviour as XdeHelicalJoint).maxValue = 
                (float)clientJoint.p_limits.max_limit * Mathf.Rad2Deg;
            (behaviour as XdeHelicalJoint).minValue =
                (float)clientJoint.p_limits.min_limit * Mathf.Rad2Deg;
            (behaviour as XdeHelicalJoint).damping = 
                (float)clientJoint.p_damping;
            (behaviour as XdeHelicalJoint).dryFriction = 
                (float)clientJoint.p_dry_friction_limit;

            (behaviour as XdeHelicalJoint).weldedAtStart = clientJoint.p_weld_at_start;

            (behaviour as XdeHelicalJoint).useSpecificMaxTolerance = 
                clientJoint.p_tolerance.use_max_tolerance;
            (behaviour as XdeHelicalJoint).useSpecificMinTolerance = 
                clientJoint.p_tolerance.use_min_tolerance;
            (behaviour as XdeHelicalJoint).useSpecificWeldTolerance = 
                clientJoint.p_tolerance.use_weld_tolerance;
            (behaviour as XdeHelicalJoint).useSpecificFrictionTolerance = 
                clientJoint.p_tolerance.use_friction_tolerance;
            (behaviour as XdeHelicalJoint).specificMaxTolerance = 
                (float)clientJoint.p_tolerance.max_tolerance;
            (behaviour as XdeHelicalJoint).specificMinTolerance = 
                (float)clientJoint.p_tolerance.min_tolerance;
            (behaviour as XdeHelicalJoint).specificWeldTolerance = 
                (float)clientJoint.p_tolerance.weld_tolerance;
            (behaviour as XdeHelicalJoint).specificFrictionTolerance = 
                (float)clientJoint.p_tolerance.friction_tolerance;
        }

        public async Task Weld()
        {
            // Does nothing when there is no client component.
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
            // b starts true when m_icc is null, so these limit setters report true without making
            // any call; otherwise they return the remote result.
            bool b = m_icc == null;
            if (!b)
            {
                b = await m_icc.call_setUseMinAsync(value);
            }
            return b;
        }

        public async Task<bool> SetMinValue(float value)
        {
            bool b = m_icc == null;
            if (!b)
            {
                // The limit is given in degrees and sent in radians.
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

        public async Task SetPosition(double value)
        {
            // The position is given in degrees; multiplying by the float Deg2Rad constant produces
            // the double that is sent.
            if (m_icc != null)
                await m_icc.call_setPositionAsync(Mathf.Deg2Rad * value);
        }

        public async Task SetVelocity(double value)
        {
            if (m_icc != null)
                await m_icc.call_setVelocityAsync(Mathf.Deg2Rad * value);
        }

        public Task CreateInNoPlayModeAsync(XdeClient client)
        {
            // Creates the client component directly, outside the play-mode path, and returns an
            // already completed task.
            m_icc = (HelicalJoint)client.CreateComponent(HelicalJoint.Type);

            return Task.FromResult(0);
        }

        public void ConfigureInNoPlayMode()
        {
            // Runs the same configuration as play mode, with playMode false passed to the shared
            // joint setup.
            ConfigureInternal(false);
        }
    }
}
