/*
 * Connects a velocity-based manipulator behaviour to its server component. The behaviour follows
 * simulation start and end through the manager's events, which are registered at creation and
 * removed at destruction. Write sends the observation frame's world pose every frame. Device
 * selection, attaching and detaching are remote calls, and the attached body is reported back to
 * the behaviour.
 */
using System.Threading.Tasks;
using xde.client.core;
using xde.unity.math;

namespace RalmeTor.Core.Component
{
    /// <summary>
    /// Manipulator driving a rigid body at the velocity of a device, seen from an observation
    /// frame (sent every frame).
    /// </summary>
    internal class UCVelocityBasedManipulator : UnityComponent<VelocityBasedManipulator, XdeVelocityBasedManipulator>
    {
        public void RegisterEvents()
        {
            if (m_manager != null)
            {
                m_manager.SimulationStarted += m_behaviour.OnSimulationStarted;
                m_manager.SimulationEnded += m_behaviour.OnSimulationEnded;
            }
        }

        public void UnregisterEvents()
        {
            if (m_manager != null)
            {
                m_manager.SimulationStarted -= m_behaviour.OnSimulationStarted;
                m_manager.SimulationEnded -= m_behaviour.OnSimulationEnded;
            }
        }

        public override void Create()
        {
            // Events are hooked before base creation and unhooked before base destruction. The two
            // calls are paired so that a handler is never added twice or left on a destroyed
            // component.
            RegisterEvents();
            base.Create();
        }

        public override void Destroy()
        {
            UnregisterEvents();
            base.Destroy();
        }

        public override void Configure()
        {
            m_icc.p_tau = m_behaviour.tau;
            m_icc.p_use_observation_frame = m_behaviour.useObservationFrame;
        }

        /// <summary>
        /// The pose of the observation frame in the world.
        /// </summary>
        public override void Write()
        {
            if (m_icc != null && m_behaviour.observationFrame != null)
                m_icc.write_observation_frame(Displacementd.FromTransformWorld(m_behaviour.observationFrame), false);
        }

        public async Task<bool> SetDevice()
        {
            // The device is only set when it is active and enabled; otherwise the result is false
            // with no call.
            bool ok = m_icc != null && m_behaviour.device != null && m_behaviour.device.isActiveAndEnabled;
            if (ok)
                ok = await m_icc.call_setDeviceAsync(m_behaviour.device.DeviceId);
            return ok;
        }

        public async Task<bool> Attach()
        {
            if (m_icc == null || m_behaviour.targetRigidBody == null || m_behaviour.targetRigidBody.Component == null)
                return false;
            long bodyId = m_behaviour.targetRigidBody.Component.getId();
            bool attached = await m_icc.call_attachAsync(bodyId);
            if (attached)
                m_behaviour.RefreshAttachedRigidBody(true, bodyId);
            return attached;
        }

        public async Task<bool> Detach()
        {
            if (m_icc == null)
                return false;
            await m_icc.call_detachAsync();
            // The behaviour is told it is detached after the call returns, and the method always
            // reports true whenever a server component exists.
            m_behaviour.RefreshAttachedRigidBody(false, -1L);
            return true;
        }

        public async Task<bool> IsAttached()
        {
            // The server is only asked while the simulation is ACTIVE; in any other state the
            // result is false.
            bool attached = m_icc != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE;
            if (attached)
                attached = await m_icc.call_isAttachedAsync();
            return attached;
        }
    }
}
