/*
 * Connects a Unity grasp-manipulator behaviour (m_behaviour) to its simulation client component
 * (m_icc). Configure copies the behaviour's enabled bodies and parameters into the client
 * component's properties. Each async method first checks that m_icc exists and the simulation is
 * ACTIVE; if not, it returns false (or null) without a remote call, and otherwise it awaits the
 * matching remote call and returns its result. After a successful attach, detach or grasp-body
 * change, the behaviour's attached body is updated and the coupled grasp body list is rebuilt from
 * ids the client reports, followed by a grasp-bodies-changed event.
 */
using System;
using System.Threading.Tasks;
using xde.unity.math;

#pragma warning disable CS4014

namespace RalmeTor.Core.Component
{
    internal class UCGraspManipulator :
        UnityComponent<xde.client.core.GraspManipulator, 
            XdeGraspManipulator>
    {
        /// <summary>
        /// Safe to call again in play mode; the body lists are emptied and rebuilt on each call.
        /// </summary>
        public override void Configure()
        {
            // To be called when play mode starts
            // Assigns body, sets gains, feedback...
            // Used also for updating the parameters at any time in play mode

            // Updates the main body
            if (XdeBehaviour.EnabledInHierarchy(m_behaviour.mainGraspBody))
            {
                // The main body is only overwritten when the new one is enabled; if it is disabled
                // or missing, the previous main_body is kept rather than cleared.
                m_icc.main_body = m_behaviour.mainGraspBody.Component;
            }

            // Updates grasp bodies
            m_icc.grasp_bodies.Clear();
            // Disabled bodies are skipped, so the client list keeps the behaviour's order with the
            // disabled entries removed.
            for (int i = 0; i < m_behaviour.graspBodies.Count; i++)
            {
                if (XdeBehaviour.EnabledInHierarchy(m_behaviour.graspBodies[i]))
                {
                    m_icc.grasp_bodies.Add(m_behaviour.graspBodies[i].Component);
                }
            }

            // Update manipulation targets
            m_icc.target_bodies.Clear();
            for (int i = 0; i < m_behaviour.targetBodies.Count; i++)
            {
                if (XdeBehaviour.EnabledInHierarchy(m_behaviour.targetBodies[i]))
                {
                    // Target entries take each body's BodyClientComponent, while grasp entries
                    // above take Component.
                    m_icc.target_bodies.Add(
                        m_behaviour.targetBodies[i].BodyClientComponent);
                }
            }

            // Updates the manipulation parameters
            m_icc.p_autocompute_gains = m_behaviour.autoComputeGains;
            // Gains are copied even when autoComputeGains is set; the flag is passed along with
            // them.
            m_icc.p_kt = m_behaviour.kt;
            m_icc.p_kr = m_behaviour.kr;
            m_icc.p_bt = m_behaviour.bt;
            m_icc.p_br = m_behaviour.br;

            m_icc.p_tau = m_behaviour.tau;
            m_icc.p_rot_tau = m_behaviour.rotationTau;
            m_icc.p_autocompute_rotation_gains = 
                m_behaviour.autoComputeRotationGains;

            // The offset mode enum is sent as its integer value.
            m_icc.p_grasp_offset_mode = (int)m_behaviour.graspOffsetMode;
            // The behaviour's offset goes through Displacementd.CastAndNormalize before it is
            // stored.
            m_icc.p_grasp_offset = 
                Displacementd.CastAndNormalize(m_behaviour.graspOffset);

            m_icc.p_attach_mindist = m_behaviour.attachMinDist;
            m_icc.p_use_bilateral_coupling = m_behaviour.useBilateralCoupling;

            m_icc.p_enable_saturation = m_behaviour.enableSaturation;
            m_icc.p_pos_saturation = m_behaviour.posSaturation;
            m_icc.p_rot_saturation = m_behaviour.rotSaturation;
        }

        /// <summary>
        /// Uses the behaviour's defaultTargetBody; rb is dereferenced once the guard passes, so it
        /// must be set for the call to reach the client.
        /// </summary>
        public async Task<bool> Attach()
        {
            return await Attach(m_behaviour.defaultTargetBody);
        }

        public async Task<bool> Attach(XdeBody rb)
        {
            // No remote call is made unless a client component exists and the simulation is
            // ACTIVE.
            if (m_icc == null ||
                m_manager.SimulationState != SIMULATION_STATE.ACTIVE)
            {
                return false;
            }

            long id = rb.BodyClientComponent.getId();
            bool result = await m_icc.call_attachAsync(id);

            if (result)
            {
                // Marks the body with this id as attached on the behaviour; the return value of
                // this refresh is not used here, so the result is the remote call's answer alone.
                m_behaviour.RefreshAttachedRigidBody(true, id);

                // This wrapper is not awaited, so the coupled grasp list may still be updating
                // when this task completes; await RefreshCoupledGraspBodiesAsync if the list must
                // be current.
                RefreshCoupledGraspBodies();
            }

            return result;
        }

        public async Task<bool> Attach(Displacementd attachPointInReferenceFrame)
        {
            return await Attach(m_behaviour.defaultTargetBody, 
                attachPointInReferenceFrame);
        }

        public async Task<bool> Attach(XdeBody rb, 
            Displacementd attachPointInReferenceFrame)
        {
            if (m_icc == null ||
                m_manager.SimulationState != SIMULATION_STATE.ACTIVE)
            {
                return false;
            }

            long id = rb.BodyClientComponent.getId();
            bool result = await m_icc.call_attachAtFrameAsync(
                id, attachPointInReferenceFrame);

            if (result)
            {
                m_behaviour.RefreshAttachedRigidBody(true, id);

                RefreshCoupledGraspBodies();
            }

            return result;
        }

        public async Task<bool> AttachAtMinimalDistance()
        {
            return await AttachAtMinimalDistance(m_behaviour.defaultTargetBody);
        }

        public async Task<bool> AttachAtMinimalDistance(XdeBody rb)
        {
            if (m_icc == null ||
                m_manager.SimulationState != SIMULATION_STATE.ACTIVE)
            {
                return false;
            }

            long id = rb.BodyClientComponent.getId();
            bool result = await m_icc.call_attachAtMinDistAsync(id);

            if (result)
            {
                m_behaviour.RefreshAttachedRigidBody(true, id);

                RefreshCoupledGraspBodies();
            }

            return result;
        }

        public async Task<bool> AttachClosestTarget()
        {
            if (m_icc == null ||
                m_manager.SimulationState != SIMULATION_STATE.ACTIVE)
            {
                return false;
            }

            // The client chooses the target and returns only its id.
            long id = await m_icc.call_attachClosestTargetAsync();

            // Here success comes from whether the behaviour accepts the returned id, not from a
            // remote boolean, so the coupled list is refreshed only when the id maps to a body.
            bool result = m_behaviour.RefreshAttachedRigidBody(true, id);

            if (result)
            {
                RefreshCoupledGraspBodies();
            }

            return result;
        }

        public async Task<bool> AttachClosestTarget(Displacementd attachPointInReferenceFrame)
        {
            if (m_icc == null ||
                m_manager.SimulationState != SIMULATION_STATE.ACTIVE)
            {
                return false;
            }

            long id = await m_icc.call_attachClosestTargetAtFrameAsync(
                attachPointInReferenceFrame);

            bool result = m_behaviour.RefreshAttachedRigidBody(true, id);

            if (result)
            {
                RefreshCoupledGraspBodies();
            }

            return result;
        }

        public async Task<bool> AttachClosestTargetAtMinimalDistance()
        {
            if (m_icc == null ||
                m_manager.SimulationState != SIMULATION_STATE.ACTIVE)
            {
                return false;
            }

            long id = await m_icc.call_attachClosestTargetAtMinDistAsync();

            bool result = m_behaviour.RefreshAttachedRigidBody(true, id);

            if (result)
            {
                RefreshCoupledGraspBodies();
            }

            return result;
        }

        public async Task<bool> Detach()
        {
            if (m_icc != null && 
                m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                // On success the behaviour is told that nothing is attached (false, id -1) before
                // the coupled list is rebuilt.
                bool result = await m_icc.call_detachAsync();

                if (result)
                {
                    m_behaviour.RefreshAttachedRigidBody(false, -1);

                    RefreshCoupledGraspBodies();
                }

                return result;
            }

            return false;
        }

        public async Task<bool> IsAttached()
        {
            // A false result means either no active simulation or a remote answer of not attached;
            // callers cannot tell these apart.
            bool b = (m_icc != null && 
                      m_manager.SimulationState == SIMULATION_STATE.ACTIVE);
            if (b)
            {
                b = await m_icc.call_isAttachedAsync();
            }
            return b;
        }

        public async Task<bool> SetAutoComputeGains(bool autoCompute)
        {
            // The setters below follow this pattern, and a false result covers both an inactive
            // simulation and a remote refusal. They leave m_behaviour unchanged, so a later
            // Configure writes the behaviour's own values back to m_icc.
            bool b = (m_icc != null && 
                      m_manager.SimulationState == SIMULATION_STATE.ACTIVE);
            if (b)
            {
                b = await m_icc.call_setAutoComputeGainsAsync(autoCompute);
            }
            return b;
        }

        public async Task<bool> SetGains(double kt, double kr, double bt, double br)
        {
            bool b = (m_icc != null && 
                      m_manager.SimulationState == SIMULATION_STATE.ACTIVE);
            if (b)
            {
                b = await m_icc.call_setGainsAsync(kt, kr, bt, br);
            }
            return b;
        }

        public async Task<bool> SetTau(double posTau, double rotTau)
        {
            bool b = (m_icc != null && 
                      m_manager.SimulationState == SIMULATION_STATE.ACTIVE);
            if (b)
            {
                b = await m_icc.call_setTauAsync(posTau, rotTau);
            }
            return b;
        }

        public async Task<bool> SetAutoComputeRotationGains(bool autoCompute)
        {
            bool b = (m_icc != null && 
                      m_manager.SimulationState == SIMULATION_STATE.ACTIVE);
            if (b)
            {
                b = await m_icc.call_setAutoComputeRotationGainsAsync(autoCompute);
            }
            return b;
        }

        public async Task<bool> SetGraspOffsetMode(
            xde_types.core.grasp_offset_mode mode)
        {
            bool b = (m_icc != null && 
                      m_manager.SimulationState == SIMULATION_STATE.ACTIVE);
            if (b)
            {
                b = await m_icc.call_setGraspOffsetModeAsync((int)mode);
            }
            return b;
        }

        public async Task<bool> SetGraspOffset(Displacementd offset)
        {
            bool b = (m_icc != null && 
                      m_manager.SimulationState == SIMULATION_STATE.ACTIVE);
            if (b)
            {
                b = await m_icc.call_setGraspOffsetAsync(offset);
            }
            return b;
        }

        public async Task<bool> SetGraspOffsets(xde_types.vector_displacementd offsets)
        {
            bool b = (m_icc != null && 
                      m_manager.SimulationState == SIMULATION_STATE.ACTIVE);
            if (b)
            {
                b = await m_icc.call_setGraspOffsetsAsync(offsets);
            }
            return b;
        }

        public async Task<bool> SetAttachMinDist(double minDist)
        {
            bool b = (m_icc != null && 
                      m_manager.SimulationState == SIMULATION_STATE.ACTIVE);
            if (b)
            {
                b = await m_icc.call_setAttachMinDistAsync(minDist);
            }
            return b;
        }

        public async Task<bool> SetBilateralCoupling(bool enable)
        {
            bool b = (m_icc != null && 
                      m_manager.SimulationState == SIMULATION_STATE.ACTIVE);
            if (b)
            {
                b = await m_icc.call_setBilateralCouplingAsync(enable);
            }
            return b;
        }

        public async Task<bool> EnableSaturation(bool enable)
        {
            bool b = (m_icc != null && 
                      m_manager.SimulationState == SIMULATION_STATE.ACTIVE);
            if (b)
            {
                b = await m_icc.call_enableSaturationAsync(enable);
            }
            return b;
        }

        public async Task<bool> SetSaturation(double posSat, double rotSat)
        {
            bool b = (m_icc != null && 
                      m_manager.SimulationState == SIMULATION_STATE.ACTIVE);
            if (b)
            {
                b = await m_icc.call_setSaturationAsync(posSat, rotSat);
            }
            return b;
        }

        public async Task<bool> UpdateTargets()
        {
            // The id list is built before the guard, so it is assembled even when no call follows;
            // only enabled targets are included.
            xde_types.vector_ref tgtVec = new xde_types.vector_ref();
            tgtVec.data = new XSMList<long>();

            for (int i = 0; i < m_behaviour.targetBodies.Count; i++)
            {
                if (XdeBehaviour.EnabledInHierarchy(m_behaviour.targetBodies[i]))
                {
                    tgtVec.data.Add(
                        m_behaviour.targetBodies[i].BodyClientComponent.getId());
                }
            }

            bool b = (m_icc != null && 
                      m_manager.SimulationState == SIMULATION_STATE.ACTIVE);
            if (b)
            {
                // Sends the whole target set at once; m_icc.target_bodies is not updated by this
                // call.
                b = await m_icc.call_setTargetsAsync(tgtVec);
            }
            return b;
        }

        public async Task<bool> UpdateGraspBodies()
        {
            xde_types.vector_ref graspVec = new xde_types.vector_ref();
            graspVec.data = new XSMList<long>();

            for (int i = 0; i < m_behaviour.graspBodies.Count; i++)
            {
                if (XdeBehaviour.EnabledInHierarchy(m_behaviour.graspBodies[i]))
                {
                    // Grasp ids come from Component, matching Configure, whereas targets use
                    // BodyClientComponent.
                    graspVec.data.Add(
                        m_behaviour.graspBodies[i].Component.getId());
                }
            }

            bool b = (m_icc != null && 
                      m_manager.SimulationState == SIMULATION_STATE.ACTIVE);
            if (b)
            {
                b = await m_icc.call_setGraspBodiesAsync(graspVec);
            }

            // The coupled list is rebuilt only when the remote update succeeded.
            if (b)
            {
                RefreshCoupledGraspBodies();
            }

            return b;
        }

        public async Task<XdeBody> GetClosestTarget()
        {
            if (m_icc == null ||
                m_manager.SimulationState != SIMULATION_STATE.ACTIVE)
            {
                return null;
            }

            long id = await m_icc.call_getClosestTargetAsync();

            // The id is resolved through the behaviour, and the result is null when the simulation
            // is not active.
            return m_behaviour.GetBodyFromId(id);
        }

        /// <summary>
        /// Fire-and-forget wrapper: as an async void method, any exception it raises goes to the
        /// synchronization context rather than back to the method that started it.
        /// </summary>
        private async void RefreshCoupledGraspBodies()
        {
            await RefreshCoupledGraspBodiesAsync();
        }
        
        public async Task RefreshCoupledGraspBodiesAsync()
        {
            // Cleared first, so listeners receive an empty list when there is no active
            // simulation.
            m_behaviour.coupledGraspBodies.Clear();

            // Clears the list in this case
            if (m_icc == null ||
                m_manager.SimulationState != SIMULATION_STATE.ACTIVE)
            {
                m_behaviour.SendGraspBodiesChangedEvent();

                return;
            }

            xde_types.vector_ref body_ids = 
                await m_icc.call_getCoupledGraspBodiesAsync();

            for (int i = 0; i < body_ids.data.Count; i++)
            {
                // Each id is resolved and cast with as, so an id that does not map to an
                // XdeRigidBody adds a null entry.
                m_behaviour.coupledGraspBodies.Add(
                    m_behaviour.GetBodyFromId(body_ids.data[i]) as XdeRigidBody);
            }

            m_behaviour.SendGraspBodiesChangedEvent();
        }
    }
}
