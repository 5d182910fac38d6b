/*
 * Configures a serial force sensor client component from its behaviour. It copies force and torque
 * limits, a unique name, and up to six referenced joint client components into m_icc.
 */
using UnityEngine;

namespace RalmeTor.Core.Component
{
    internal class UCSerialForceSensor : UnityComponent<xde.client.core.SerialForceSensor, XdeSerialForceSensor>
    {
        public override void Configure()
        {
            // Each of the six references is optional. A null reference leaves the matching Hx…Pz
            // slot of m_icc unchanged, and a set one passes on the referenced behaviour's client
            // component.
            if (m_behaviour.hx != null)
                m_icc.Hx = m_behaviour.hx.Component.ClientComponent;
            if (m_behaviour.hy != null)
                m_icc.Hy = m_behaviour.hy.Component.ClientComponent;
            if (m_behaviour.hz != null)
                m_icc.Hz = m_behaviour.hz.Component.ClientComponent;
            if (m_behaviour.px != null)
                m_icc.Px = m_behaviour.px.Component.ClientComponent;
            if (m_behaviour.py != null)
                m_icc.Py = m_behaviour.py.Component.ClientComponent;
            if (m_behaviour.pz != null)
                m_icc.Pz = m_behaviour.pz.Component.ClientComponent;

            m_icc.p_maxF = m_behaviour.maxForce;
            m_icc.p_maxT = m_behaviour.maxTorque;

            // Example: a GameObject named "Wrist" with instance id 7 gives "Wrist_sfs_7".
            m_icc.p_name = m_behaviour.name + "_sfs_" + m_behaviour.GetInstanceID().ToString();
        }
    }
}
