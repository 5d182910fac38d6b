/*
 * Attaches a haptic manipulator to a target rigid body, detaches it, and picks the device that
 * drives it, all through the async client component m_icc. It also relays force readings to the
 * behaviour. Create subscribes to the manager's simulation start and end events, and Destroy runs
 * the end handler under the scene lock before unsubscribing. The private status records how the
 * last attach succeeded, quasi-static or dynamic. Detach uses status to decide whether to remove
 * the rigid body's quasi-static registration and whether to refresh the behaviour. Configure
 * resets status to detached.
 */
using System.Threading.Tasks;
using xde.client.haptic;
using xde.client.core;
using xde.unity;
using xde_types.core;
using RalmeTor.Core.Component;
using RalmeTor.Core;
using RalmeTor.Core.Exceptions;
using UnityEngine;

namespace RalmeTor.Haptic.Component
{
    /// <summary>
    /// Asynchronous component of the XdeHapticManipulator object
    /// </summary>
    internal class UCHapticManipulator : UnityComponent<HapticManipulator, XdeHapticManipulator>
    {
        /// <summary>
        /// Attachment state kept on the Unity side; only the quasi-static case needs extra work on
        /// the rigid body when attaching and detaching.
        /// </summary>
        private enum MANIPULATOR_STATUS
        {
            DETACHED,
            QUASI_STATICALLY_ATTACHED,
            DYNAMICALLY_ATTACHED
        }

        private MANIPULATOR_STATUS status = MANIPULATOR_STATUS.DETACHED;

        #region EventCallbacks
        public async Task OnSimulationStarted()
        {
            await this.m_behaviour.OnSimulationStartedAsync();
        }

        public async Task OnSimulationEnded()
        {
            await this.m_behaviour.OnSimulationEndedAsync();
        }

        /// <summary>
        /// Both subscriptions are skipped when there is no manager, so the simulation callbacks
        /// then never reach the behaviour.
        /// </summary>
        public void RegisterEvent()
        {
            if (m_manager != null)
            {
                m_manager.SimulationStarted += OnSimulationStarted;
                m_manager.SimulationEnded += OnSimulationEnded;
            }
        }

        public void UnregisterEvent()
        {
            if (m_manager != null)
            {
                m_manager.SimulationEnded -= OnSimulationEnded;
                m_manager.SimulationStarted -= OnSimulationStarted;
            }
        }
        #endregion

        #region ICComponent

        /// <summary>
        /// Events are registered before base.Create, so the manager's simulation callbacks are
        /// wired by the time base creation finishes.
        /// </summary>
        public override void Create()
        {
            RegisterEvent();
            base.Create();
        }

        public override void Configure()
        {
            this.status = MANIPULATOR_STATUS.DETACHED;
        }


        // This method removes all references to the component and destroys bindings with server.
        public override void Destroy()
        {
            // The end-of-simulation handler is run under the scene lock before unsubscribing, so
            // the behaviour gets its end notification even when the component is destroyed
            // mid-simulation; without a scene instance this step is skipped.
            var scene = XdeScene.Instance;
            if (scene != null)
            {
                scene.RunWithLock(async () =>
                {
                    await this.OnSimulationEnded();
                });
            }

            UnregisterEvent();
            base.Destroy();
        }

        public override void Read()
        {
            if (this.m_icc == null) return;
            // The force sample is read into the behaviour's force field, and the norms below are
            // derived from it, so they always match the latest read.
            this.m_icc.read_force(ref this.m_behaviour.force);

            this.m_behaviour.forceNorm = this.m_behaviour.force.force.magnitude;
            this.m_behaviour.torqueNorm = this.m_behaviour.force.torque.magnitude;
        }
        #endregion

        #region Public Behaviours

        public async Task<bool> Attach(bool attachAtCenterOfmass)
        {
            // All three preconditions must hold (client component, a target body, an active
            // simulation); otherwise the method returns false without contacting the server.
            bool success = this.m_icc != null
                && this.m_behaviour.targetRigidBody != null
                && this.m_manager.SimulationState == SIMULATION_STATE.ACTIVE;
            if (success)
            {
                long bodyId = this.m_behaviour.targetRigidBody.Component.getId();
                success = await this.m_icc.call_attachAsync(bodyId, attachAtCenterOfmass);
                if (!success)
                {
                    // A failed attach call is followed by an is-attached query, so a manipulator
                    // that is already attached still reports success.
                    success = await this.m_icc.call_isAttachedAsync();
                }

                if (success)
                {
                    // The attach mode comes from the behaviour's manipulationMode at the moment of
                    // attaching; Detach later relies on this status, not on the current mode.
                    if (this.m_behaviour.manipulationMode == gvm_evolution.QUASI_STATIC)
                    {
                        status = MANIPULATOR_STATUS.QUASI_STATICALLY_ATTACHED;
                    }
                    else
                    {
                        status = MANIPULATOR_STATUS.DYNAMICALLY_ATTACHED;
                    }
                    if (status == MANIPULATOR_STATUS.QUASI_STATICALLY_ATTACHED)
                    {
                        await this.m_behaviour.targetRigidBody.Body.AddQuasiStaticManipulator();
                    }
                    // The body id read before the call is passed here, so the behaviour records
                    // the body that was actually attached.
                    this.m_behaviour.RefreshAttachedRigidBody(true, bodyId);
                }
            }

            return success;
        }

        public async Task<bool> AttachAutoGains(bool attachAtCenterOfmass)
        {
            // canAttach is kept apart from success so that the is-attached fallback below runs
            // only when the preconditions held; the && short-circuit skips the server call when
            // they fail.
            bool canAttach = this.m_icc != null
                && this.m_behaviour.targetRigidBody != null
                && this.m_manager.SimulationState == SIMULATION_STATE.ACTIVE;
            bool success = canAttach
                && await this.m_icc.call_attachAutoGainsAsync(this.m_behaviour.targetRigidBody.Component.getId(), attachAtCenterOfmass);

            if (!success && canAttach)
            {
                success = await this.m_icc.call_isAttachedAsync();
            }

            if (success)
            {
                if (this.m_behaviour.manipulationMode == gvm_evolution.QUASI_STATIC)
                {
                    status = MANIPULATOR_STATUS.QUASI_STATICALLY_ATTACHED;
                }
                else
                {
                    status = MANIPULATOR_STATUS.DYNAMICALLY_ATTACHED;
                }

                if (status == MANIPULATOR_STATUS.QUASI_STATICALLY_ATTACHED)
                {
                    await this.m_behaviour.targetRigidBody.Body.AddQuasiStaticManipulator();
                }

                this.m_behaviour.RefreshAttachedRigidBody(true, this.m_behaviour.targetRigidBody.Component.getId());
            }

            return success;
        }

        public async Task<bool> Detach()
        {
            // Without a client component or an active simulation nothing changes, and status is
            // left as it was.
            if (this.m_icc == null || this.m_manager.SimulationState != SIMULATION_STATE.ACTIVE) return false;

            // remove manipulator on rb
            if (status == MANIPULATOR_STATUS.QUASI_STATICALLY_ATTACHED)
                await this.m_behaviour.targetRigidBody.Body.RemoveQuasiStaticManipulator();

            bool success = false;
            // When the server is unreachable, the detach is treated as a success locally, and the
            // behaviour is refreshed only if something was attached. Either way status becomes
            // DETACHED below, even if the server detach call returned false.
            if (this.m_manager.ServerOK)
            {
                success = await this.m_icc.call_detachAsync();
                if (success) this.m_behaviour.RefreshAttachedRigidBody(false, -1);
            }
            else
            {
                success = true;
                if (this.status != MANIPULATOR_STATUS.DETACHED)
                    this.m_behaviour.RefreshAttachedRigidBody(false, -1);
            }


            status = MANIPULATOR_STATUS.DETACHED;
            return success;
        }

        public async Task<bool> SetDevice()
        {
            // The && chain stops at the first failing check, so the server is asked to set the
            // device only for an existing, active and enabled device.
            bool success = this.m_icc != null
                && this.m_behaviour.device != null
                && this.m_behaviour.device.isActiveAndEnabled
                && await this.m_icc.call_setDeviceAsync(this.m_behaviour.device.DeviceId);

            return success;
        }

        #endregion    
    } // end class UCHapticManipulator
} // end namespace
