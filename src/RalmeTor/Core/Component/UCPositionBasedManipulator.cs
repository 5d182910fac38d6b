/*
 * Connects a position-based manipulator behaviour to its client component. Create subscribes the
 * behaviour's handler to the manager's SimulationStarted event, and Destroy removes that
 * subscription. Configure copies gains, time constants, offset and saturation settings. Write
 * sends the base and observation frames as world displacements whenever the behaviour's permission
 * check passes. The async methods attach to or detach from the target rigid body, select the input
 * device, and retune gains, time constants, saturation and offset at runtime. Most of them return
 * false without contacting the component unless it exists and the simulation state is ACTIVE;
 * otherwise they return the component's answer.
 */
using System;
using UnityEngine;
using System.Threading.Tasks;
using XDE;
using xde.client.core;
using xde.unity.math;
using xde.physics.core;

namespace RalmeTor.Core.Component
{
    internal class UCPositionBasedManipulator : UnityComponent<xde.client.core.PositionBasedManipulator, XdePositionBasedManipulator>
    {
        /// <summary>
        /// Without a manager no subscription is made, and UnregisterEvents likewise skips the
        /// removal.
        /// </summary>
        public void RegisterEvents()
        {
            if(m_manager != null)
                m_manager.SimulationStarted += OnSimulationStarted;
        }

        public void UnregisterEvents()
        {
            if (m_manager != null)
                m_manager.SimulationStarted -= OnSimulationStarted;
        }

        public async Task OnSimulationStarted()
        {
            await m_behaviour.OnSimulationStarted();
        }

        /// <summary>
        /// The event handler is subscribed before the base creation runs.
        /// </summary>
        public override void Create()
        {
            RegisterEvents();
            base.Create();
        }

        public override void Configure()
        {
            m_icc.p_autocompute_gains = m_behaviour.autoComputeGains;
            m_icc.p_kt = m_behaviour.kt;
            m_icc.p_kr = m_behaviour.kr;
            m_icc.p_bt = m_behaviour.bt;
            m_icc.p_br = m_behaviour.br;
            m_icc.p_tau = m_behaviour.tau;
            m_icc.p_rot_tau = m_behaviour.rotationTau;

            m_icc.p_autocompute_rotation_gains = m_behaviour.autoComputeRotationGains;
           
            m_icc.p_autocompute_offset = m_behaviour.computeOffsetOnAttach;
            // The behaviour's lever-arm flag picks between the two offset modes: true gives
            // LEVER_ARM and false gives PVA. SetOffsetMode uses the same mapping.
            m_icc.p_offset_mode = m_behaviour.enableLeverArm ? 
                xde.client.core.PositionBasedManipulator.OffsetMode.LEVER_ARM :
                xde.client.core.PositionBasedManipulator.OffsetMode.PVA;
            m_icc.p_attach_offset = Displacementd.CastAndNormalize(m_behaviour.offset);

            m_icc.p_enable_saturation = m_behaviour.enableSaturation;
            m_icc.p_saturation_translation = m_behaviour.saturationTranslation;
            m_icc.p_saturation_rotation = m_behaviour.saturationRotation;
        }

        public override void Destroy()
        {
            UnregisterEvents();
            base.Destroy();
        }

        public async Task<bool> Attach()
        {
            // Attaching needs the component, a target rigid body and an ACTIVE simulation. If any
            // of these is missing, the method returns false without a call.
            if(m_icc == null || m_behaviour.targetRigidBody == null || m_manager.SimulationState != SIMULATION_STATE.ACTIVE)
            {
                return false;
            }
            // The target is identified by its component's id, which is also handed to the
            // behaviour to record the attached body.
            var componentId = m_behaviour.targetRigidBody.Component.getId();
            var attached = await m_icc.call_attachAsync(componentId);
            if(attached)
            {
                // The behaviour is updated only when the component confirms the attachment; a
                // refused attach leaves it unchanged.
                m_behaviour.RefreshAttachedRigidBody(true, componentId);
            }
            return attached;
        }

        /// <summary>
        /// This overload makes the same checks and does the same bookkeeping as the parameterless
        /// Attach, but the attach point is given explicitly in the target body's frame.
        /// </summary>
        public async Task<bool> Attach(Displacementd attachPointInBodyFrame)
        {
            if (m_icc == null || m_behaviour.targetRigidBody == null || m_manager.SimulationState != SIMULATION_STATE.ACTIVE)
            {
                return false;
            }
            var componentId = m_behaviour.targetRigidBody.Component.getId();
            var attached = await m_icc.call_attachAtFrameAsync(componentId, attachPointInBodyFrame);
            if (attached)
            {
                m_behaviour.RefreshAttachedRigidBody(true, componentId);
            }
            return attached;
        }

        public async Task<bool> Detach()
        {
            if (m_icc != null)
            {
                // Detaching does not depend on the simulation state. Once the call completes, the
                // behaviour is told that no body is attached, using -1 as the id, and the method
                // returns true.
                await m_icc.call_detachAsync();
                m_behaviour.RefreshAttachedRigidBody(false, -1L);
                return true;
            }
            return false;
        }

        public async Task<bool> SetDevice()
        {
            // A device counts only if it is assigned and is active and enabled in Unity; its
            // DeviceId is then passed on and the component's result returned. No simulation-state
            // check applies here.
            var succeeded = m_icc != null && m_behaviour.device != null && m_behaviour.device.isActiveAndEnabled;
            if(succeeded)
                succeeded = await m_icc.call_setDeviceAsync(m_behaviour.device.DeviceId);
            return succeeded;

        }
        public async Task<bool> IsAttached()
        {
            // Outside an ACTIVE simulation this reports false without asking the component.
            var attached = m_icc != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE;
            if (attached)
                attached = await m_icc.call_isAttachedAsync();
            return attached;
        }

        public override void Write()
        {
            // Nothing is written when the behaviour's permission check fails.
            if (!m_behaviour.CheckPermission())
            {
                return;
            }

            if (m_icc != null && m_behaviour.baseFrame != null)
            {
                // The base frame's world pose is sent as a displacement each time Write runs.
                m_icc.write_base_frame(Displacementd.FromTransformWorld(m_behaviour.baseFrame), false);
            }

            // The observation frame is sent only when its use is enabled and a transform is
            // assigned; an enabled flag with no transform sends nothing.
            if (m_icc != null && m_behaviour.useObservationFrame)
            {
                if(m_behaviour.observationFrame != null)
                {
                    m_icc.write_observation_frame(Displacementd.FromTransformWorld(m_behaviour.observationFrame), false);
                }
            }
        }

        // Tuning
        public async Task<bool> SetAutoComputeGains(bool autoCompute)
        {
            // All tuning and offset setters below share this pattern: they return false without a
            // component or outside ACTIVE, and otherwise return the component's boolean result.
            var succeeded = m_icc != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE;
            if (succeeded)
                succeeded = await m_icc.call_setAutoComputeGainsAsync(autoCompute);
            return succeeded;
        }

        public async Task<bool> SetGains(double kt, double kr, double bt, double br)
        {
            var succeeded = m_icc != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE;
            if (succeeded)
                succeeded = await m_icc.call_setGainsAsync(kt, kr, bt, br);
            return succeeded;
        }

        public async Task<bool> SetTau(double posTau, double rotTau)
        {
            var succeeded = m_icc != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE;
            if (succeeded)
                succeeded = await m_icc.call_setTauAsync(posTau, rotTau);
            return succeeded;
        }

        public async Task<bool> SetAutoComputeRotationGains(bool autoCompute)
        {
            var succeeded = m_icc != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE;
            if (succeeded)
                succeeded = await m_icc.call_setAutoComputeRotationGainsAsync(autoCompute);
            return succeeded;
        }

        public async Task<bool> EnableSaturation(bool enable)
        {
            var succeeded = m_icc != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE;
            if (succeeded)
                succeeded = await m_icc.call_enableSaturationAsync(enable);
            return succeeded;
        }

        public async Task<bool> SetSaturation(double transSaturation, double rotSaturation)
        {
            var succeeded = m_icc != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE;
            if (succeeded)
                succeeded = await m_icc.call_setSaturationAsync(transSaturation, rotSaturation);
            return succeeded;
        }

        // Offset
        public async Task<bool> SetAutoComputeOffset(bool autoCompute)
        {
            var succeeded = m_icc != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE;
            if (succeeded)
                succeeded = await m_icc.call_setAutoComputeOffsetAsync(autoCompute);
            return succeeded;
        }

        public async Task<bool> SetDeviceOffset(Displacementd offset)
        {     
            var succeeded = m_icc != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE;
            if (succeeded)
                succeeded = await m_icc.call_setDeviceOffsetAsync(offset);
            return succeeded;
        }

        public async Task<bool> SetOffsetMode(bool enableLeverArm)
        {
            var succeeded = m_icc != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE;
            if (succeeded)
                succeeded = await m_icc.call_setOffsetModeAsync(enableLeverArm ? xde.client.core.PositionBasedManipulator.OffsetMode.LEVER_ARM : 
                    xde.client.core.PositionBasedManipulator.OffsetMode.PVA);
            return succeeded;
        }
    }
}
