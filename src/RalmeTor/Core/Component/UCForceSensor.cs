/*
 * Holds two components. One sets up a force sensor coupling two rigid bodies; the other monitors
 * such a sensor and copies its wrench into the behaviour on each Read.
 */
using UnityEngine;
using RalmeTor.Core.Monitoring;
using RalmeTor.Core.Monitoring.View;
using xde.client.core;
using xde.unity.math;

namespace RalmeTor.Core.Component
{
    class UCForceSensor : UnityComponent<xde.client.core.ForceSensor, XdeForceSensor>
    {
        public override void Configure()
        {
            // A body for which EnabledInHierarchy is false is passed as null.
            m_icc.target_body1 = XdeBehaviour.EnabledInHierarchy(m_behaviour.targetRigidBody1)
                ? m_behaviour.targetRigidBody1.Component
                : null;
            m_icc.target_body2 = XdeBehaviour.EnabledInHierarchy(m_behaviour.targetRigidBody2)
                ? m_behaviour.targetRigidBody2.Component
                : null;
            m_icc.p_stiffnessMatrix = m_behaviour.stiffnessMatrix.getAsXsmMatrix();

            // Each coupling frame is the center of coupling expressed in that body's frame,
            // inverse(body world) × center world. When any of the three references is unset, the
            // frames are not written.
            if (m_behaviour.targetRigidBody1 != null
                && m_behaviour.targetRigidBody2 != null
                && m_behaviour.centerOfCoupling != null)
            {
                var transform1 = Displacementd.FromTransformWorld(m_behaviour.targetRigidBody1.transform);
                var transform2 = Displacementd.FromTransformWorld(m_behaviour.targetRigidBody2.transform);
                var coordinate = Displacementd.FromTransformWorld(m_behaviour.centerOfCoupling);
                m_icc.p_H_ic_i = transform1.inverse * coordinate;
                m_icc.p_H_jc_j = transform2.inverse * coordinate;

            }
            m_icc.p_maxF = m_behaviour.maxForce;
            m_icc.p_maxT = m_behaviour.maxTorque;
            m_icc.p_name = m_behaviour.name + "_fs_" + m_behaviour.GetInstanceID();
        }
    }
    class UCForceSensorMonitor : UnityComponent<xde.client.core.ForceSensorMonitor, XdeForceSensorMonitor>
    {
        public override void Configure()
        {
            // The monitor stays unlinked when no force sensor is assigned. Read writes the wrench
            // directly into the behaviour's field.
            if(m_behaviour.forceSensor != null)
            {
                m_icc.force_sensor = m_behaviour.forceSensor.Component.ClientComponent;
            }
        }
        
        public override void Read()
        {
            m_icc.read_wrench(ref m_behaviour.wrench);
        }
    }
}
