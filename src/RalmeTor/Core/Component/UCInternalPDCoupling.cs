/*
 * Binds an internal PD coupling between two rigid bodies to its Unity behaviour. Configure and
 * ConfigureBehaviour copy the target bodies, both attachment displacements and the four gains into
 * the client component. The async methods enable or disable the coupling, move either offset and
 * change the gains at run time. Each of those returns quietly when no client component exists.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using xde.client;
using xde.client.core;
using xde.unity.math;

namespace RalmeTor.Core.Component
{
    internal class UCInternalPDCoupling : UnityComponent<xde.client.core.InternalPDCoupling, XdeInternalPDcoupling>
    {
        public override void Configure()
        {
            // A target body that is missing or disabled in the hierarchy is sent as null rather
            // than as its component.
            m_icc.target_body1 = XdeBehaviour.EnabledInHierarchy(m_behaviour.targetRigidBody1) ? m_behaviour.targetRigidBody1.Component : null;
            m_icc.target_body2 = XdeBehaviour.EnabledInHierarchy(m_behaviour.targetRigidBody2) ? m_behaviour.targetRigidBody2.Component : null;
            // Both attachment displacements are cast and normalized before they are sent.
            m_icc.p_H_ic_i = Displacementd.CastAndNormalize(m_behaviour.H_1c_1);
            m_icc.p_H_jc_j = Displacementd.CastAndNormalize(m_behaviour.H_2c_2);
            m_icc.p_kr = m_behaviour.kr;
            m_icc.p_kt = m_behaviour.kt;
            m_icc.p_br = m_behaviour.br;
            m_icc.p_bt = m_behaviour.bt;
            m_icc.p_enabled_at_startup = m_behaviour.enableOnStart;
            // Adds the instance ID to the GameObject name, so behaviours with the same name still
            // give the client distinct names.
            m_icc.p_name = m_behaviour.name + "_ipdc_" + m_behaviour.GetInstanceID();
        }

        /// <summary>
        /// Unlike Configure, this reads the target bodies' components without the
        /// enabled-in-hierarchy check and does not set p_name.
        /// </summary>
        public override void ConfigureBehaviour(XdeBehaviour behaviour, IClientComponent component, Dictionary<IClientComponent, XdeSuperBehaviour.SubReference> map)
        {
            m_icc.target_body1 = m_behaviour.targetRigidBody1.Component;
            m_icc.target_body2 = m_behaviour.targetRigidBody2.Component;
            m_icc.p_H_ic_i = Displacementd.CastAndNormalize(m_behaviour.H_1c_1);
            m_icc.p_H_jc_j = Displacementd.CastAndNormalize(m_behaviour.H_2c_2);
            m_icc.p_kr = m_behaviour.kr;
            m_icc.p_kt = m_behaviour.kt;
            m_icc.p_br = m_behaviour.br;
            m_icc.p_bt = m_behaviour.bt;
            m_icc.p_enabled_at_startup = m_behaviour.enableOnStart;
        }

        public async Task EnableCoupling()
        {
            if (m_icc != null)
            {
                await m_icc.call_enableAsync();
            }
        }

        public async Task DisableCoupling()
        {
            if (m_icc != null)
            {
                await m_icc.call_disableAsync();
            }
        }

        public async Task SetOffset1(Displacementd d)
        {
            if (m_icc != null)
            {
                await m_icc.call_set_offset_body1Async(d);
            }
        }

        public async Task SetOffset2(Displacementd d)
        {
            if (m_icc != null)
            {
                await m_icc.call_set_offset_body2Async(d);
            }
        }

        public async Task<bool> SetGains(double kt, double kr, double bt, double br)
        {
            // Returns false when there is no client component. Otherwise it returns the client's
            // own result. Note that the argument order is kt, kr, bt, br.
            bool ret = m_icc != null;
            if (ret)
            {
                ret = await m_icc.call_set_gainsAsync(kt, kr, bt, br);
            }
            return ret;
        }
    }
}
