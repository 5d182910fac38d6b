/*
 * Configures a Cartesian sliding-mode control between two rigid bodies and streams its desired
 * relative position and velocity. Configure links each target only if it is enabled, copies gains
 * and saturation limits, and then sets the desired relative position on the behaviour. Write sends
 * that position on each cycle once the permission check passes. The remaining methods change
 * targets, gains, saturation and enabled state through remote calls, and skip them when m_icc is
 * missing.
 */
using System.Threading.Tasks;
using xde.client.core;
using xde.unity.math;

using XdeNetwork;

namespace RalmeTor.Core.Component
{
    internal class UCCartesianSlidingModeControl : UnityComponent<CartesianSlidingModeControl, XdeCartesianSlidingModeControl>
    {
        public override void Configure()
        {
            if (XdeBehaviour.EnabledInHierarchy(m_behaviour.firstTargetRigidBody))
            {
                m_icc.target_body_i = m_behaviour.firstTargetRigidBody.Component;
            }

            if (XdeBehaviour.EnabledInHierarchy(m_behaviour.secondTargetRigidBody))
            {
                m_icc.target_body_j = m_behaviour.secondTargetRigidBody.Component;
            }

            m_icc.p_br = m_behaviour.br;
            m_icc.p_bt = m_behaviour.bt;

            m_icc.p_max_torque = m_behaviour.torqueSaturationThreshold;
            m_icc.p_max_force = m_behaviour.forceSaturationThreshold;

            m_icc.p_enabled_at_startup = m_behaviour.enableOnStart;
            m_icc.p_name = m_behaviour.name + "_csmc_" + m_behaviour.GetInstanceID();

            // A desired-position transform takes precedence; InitializeRelPosition runs only when
            // none is set and autoComputeRelPositionAtStart is on.
            if (m_behaviour.desiredRelativePosition != null)
                m_behaviour.ComputeDesiredPositionFromTransform();
            else if (m_behaviour.autoComputeRelPositionAtStart)
            {
                m_behaviour.InitializeRelPosition();
            }
        }

        public override void Write()
        {
            if (m_icc == null || m_behaviour == null || !m_behaviour.CheckPermission()) return;
            var pos = m_behaviour.relDesPosition;
            var vel = m_behaviour.relDesVelocity;

            // The position is normalized before it is sent; the velocity goes as is.
            m_icc.write_desired_relposition(Displacementd.CastAndNormalize(m_behaviour.relDesPosition));
            m_icc.write_desired_relvelocity(m_behaviour.relDesVelocity);
        }

        public async Task<bool> SetTargetI(XdeRigidBody target)
        {
            bool rep = m_icc != null;
            if (rep) rep = await m_icc.call_set_targetIAsync(target.Component.getId());
            return rep;
        }

        public async Task<bool> SetTargetJ(XdeRigidBody target)
        {
            bool rep = m_icc != null;
            // A null or disabled second target sends -1 in place of a body id.
            if (rep) rep = await m_icc.call_set_targetJAsync(XdeBehaviour.EnabledInHierarchy(target) ? target.Component.getId() : -1);
            return rep;
        }

        public async Task<bool> SetGains(double br, double bt)
        {
            bool rep = m_icc != null;
            if (rep) rep = await m_icc.call_set_gainsAsync(br, bt);
            return rep;
        }
    
        public async Task EnableCoupling()
        {
            // Enable and disable share one remote call and differ only in its flag.
            if (m_icc != null)
                await m_icc.call_enableAsync(true);
        }

        public async Task DisableCoupling()
        {
            if (m_icc != null)
                await m_icc.call_enableAsync(false);
        }

        public async Task SetSaturation(double torque, double force)
        {
            if (m_icc != null)
                await m_icc.call_set_saturationAsync(torque, force);
        }
    }
}
