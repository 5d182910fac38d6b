/*
 * Sets up a Cartesian PD coupling between a target rigid body and a reference frame H_ref, and
 * keeps H_ref updated on the client. Configure converts the behaviour's transforms into
 * displacements: H_ref in world, the target-side frame relative to the target body, and the
 * reference-side frame relative to H_ref. Write then streams H_ref's world pose each cycle. The
 * Set methods recompute the same frames at runtime and send them through remote calls.
 */
using System.Threading.Tasks;
using UnityEngine;
using xde.client;
using xde.client.core;
using xde.unity.math;
using XdeNetwork;

namespace RalmeTor.Core.Component
{
    using formc = xde_types.core.xde_formf;

    internal class UCCartesianPDCoupling : UnityComponent<CartesianPDCoupling, XdeCartesianPDcoupling>
    {
        public override void Configure()
        {
            // The target is linked only when it is enabled in the hierarchy.
            if (XdeBehaviour.EnabledInHierarchy(m_behaviour.targetRigidBody))
            {
                m_icc.target_body = m_behaviour.targetRigidBody.Component;
            }

            m_icc.p_h_ref = m_behaviour.H_ref != null ?
                Displacementd.FromTransformWorld(m_behaviour.H_ref) : Displacementd.identity;
            // The target-side frame is expressed in the target body's frame as the inverse of the
            // target's world pose times its own world pose. If either transform is missing, it
            // becomes identity.
            m_icc.p_h_ic_0_t0 = (m_behaviour.H_ic_0_t0 != null) && (m_behaviour.targetRigidBody != null) ?
                Displacementd.Inverse(Displacementd.FromTransformWorld(m_behaviour.targetRigidBody.transform)) * Displacementd.FromTransformWorld(m_behaviour.H_ic_0_t0) : Displacementd.identity;
            // The reference-side frame is stored relative to H_ref, or to the identity frame when
            // H_ref is missing.
            m_icc.p_h_jc_0_t0 = m_behaviour.H_jc_0_t0 != null ?
                (m_behaviour.H_ref != null ? Displacementd.Inverse(Displacementd.FromTransformWorld(m_behaviour.H_ref)) : Displacementd.identity) * Displacementd.FromTransformWorld(m_behaviour.H_jc_0_t0) : Displacementd.identity;
            
            m_icc.p_kr = m_behaviour.kr;
            m_icc.p_kt = m_behaviour.kt;
            m_icc.p_br = m_behaviour.br;
            m_icc.p_bt = m_behaviour.bt;

            m_icc.p_max_linear_velocity = m_behaviour.maxLinearVelocity;
            m_icc.p_max_angular_velocity = m_behaviour.maxAngularVelocity;

            m_icc.p_saturation_enabled = m_behaviour.saturationEnabled;
            m_icc.p_linear_saturation_threshold = m_behaviour.linearSaturationThreshold;
            m_icc.p_angular_saturation_threshold = m_behaviour.angularSaturationThreshold;

            // The name combines the object name with its instance ID, so each coupling gets a
            // distinct name.
            m_icc.p_enabled_at_startup = m_behaviour.enableOnStart;
            m_icc.p_name = m_behaviour.name + "_cpdc_" + m_behaviour.GetInstanceID();
        }

        public override void Write()
        {
            // Write does nothing until the component exists, H_ref is set and the behaviour's
            // permission check passes.
            if (m_icc == null || m_behaviour == null || m_behaviour.H_ref == null || !m_behaviour.CheckPermission()) return;
            m_icc.write_h_ref(Displacementd.FromTransformWorld(m_behaviour.H_ref));
        }

        public async Task<bool> SetTarget(XdeRigidBody target)
        {
            bool rep = m_icc != null;
            // Returns false without a remote call when m_icc is missing; otherwise it returns the
            // client's answer.
            if (rep) rep = await m_icc.call_set_targetAsync(target.Component.getId());
            return rep;
        }
    
        public async Task<bool> SetGains(double kt, double kr, double bt, double br)
        {
            bool rep = m_icc != null;
            if (rep) rep = await m_icc.call_set_gainsAsync(kt, kr, bt, br);
            return rep;
        }

        public async Task EnableCoupling()
        {
            if (m_icc != null)
                await m_icc.call_enableAsync();
        }

        public async Task DisableCoupling()
        {
            if (m_icc != null)
                await m_icc.call_disableAsync();
        }

        public async Task SetH_ref(Transform t)
        {
            // A null transform sends the identity displacement rather than skipping the call.
            Displacementd H = t != null ? Displacementd.FromTransformWorld(t) : Displacementd.identity;
            if (m_icc != null)
                await m_icc.call_set_H_refAsync(H);
        }

        public async Task SetH_ic_i(Transform t)
        {
            // Uses the same target-relative conversion as Configure, based on the current target
            // body pose.
            Displacementd H = (t != null) && (m_behaviour.targetRigidBody != null) ? 
                Displacementd.Inverse(Displacementd.FromTransformWorld(m_behaviour.targetRigidBody.transform)) * Displacementd.FromTransformWorld(t) : Displacementd.identity;
            if (m_icc != null)
                await m_icc.call_set_H_ic_iAsync(H);
        }

        public async Task SetH_jc_j(Transform t)
        {
            // Uses the same H_ref-relative conversion as Configure; when H_ref is unset, the world
            // pose is sent as is.
            Displacementd H =  t != null ? 
                (m_behaviour.H_ref != null ? Displacementd.Inverse(Displacementd.FromTransformWorld(m_behaviour.H_ref)) : Displacementd.identity) * Displacementd.FromTransformWorld(t) : Displacementd.identity;
            if (m_icc != null)
                await m_icc.call_set_H_jc_jAsync(H);
        }
    }
}
