/*
 * Configures the UI input module for XR. It limits the tracked-device position and orientation
 * actions to the binding group of the active hand, and updates that limit whenever the
 * ActiveControllerTracker reports a change. When the simulation becomes active, it sets the
 * module's tracking origin to the root of the local player.
 */
using Interact.Immersion;
using Interact.Simulation;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using RalmeTor.Core;

namespace Interact.InputManagement
{
    [RequireComponent(typeof(InputSystemUIInputModule))]
    public class InteractEventSystem: MonoBehaviour
    {
        [SerializeField]
        private ActiveControllerTracker m_controllerTracker;

        private InputSystemUIInputModule m_inputModule;

        void Awake()
        {
            m_inputModule = GetComponent<InputSystemUIInputModule>();
            // Subscribed in Awake and removed only in OnDestroy, so the tracking origin is still
            // updated while the component is disabled.
            InteractPhysicsManager.Instance.XdeScene.SimulationStateChangedEvent += OnSimulationStateChanged;
        }

        void OnEnable()
        {
            m_controllerTracker.OnActiveControllerChanged += OnActiveControllerChanged;
            // Applies the current hand immediately instead of waiting for the first change.
            OnActiveControllerChanged(m_controllerTracker.ActiveControllerType);
        }

        void OnDisable()
        {
            m_controllerTracker.OnActiveControllerChanged -= OnActiveControllerChanged;
        }

        void OnDestroy()
        {
            // The manager may already be gone, for example when the scene unloads.
            if (InteractPhysicsManager.TryGetInstance(out var l_physicsManager))
            {
                l_physicsManager.XdeScene.SimulationStateChangedEvent -= OnSimulationStateChanged;
            }
        }

        private void OnActiveControllerChanged(ActiveControllerTracker.Controller p_controller)
        {
            // Any value other than LEFT selects the right-hand group; both masks also keep the
            // Simulated group.
            InputBinding binding = (p_controller == ActiveControllerTracker.Controller.LEFT)
                ? new InputBinding { groups = "ActiveLeft;Simulated" }
                : new InputBinding { groups = "ActiveRight;Simulated" };

            m_inputModule.trackedDevicePosition.action.bindingMask = binding;
            m_inputModule.trackedDeviceOrientation.action.bindingMask = binding;
        }

        private void OnSimulationStateChanged(SIMULATION_STATE p_state)
        {
            if (p_state == SIMULATION_STATE.ACTIVE)
            {
                // The player id is the second underscore-separated part of the client id; for
                // example, "x_2" gives 2. A missing part or a non-integer throws.
                int l_playerId = int.Parse(InteractPhysicsManager.Instance.StartServers.XdeServer.ClientDescription.id.Split("_")[1]);
                // First throws if no PlayerInfo in the scene has the matching id.
                Transform l_playerRoot = FindObjectsByType<PlayerInfo>(FindObjectsSortMode.None).First(p_player => p_player.PlayerId == l_playerId).transform;
                m_inputModule.xrTrackingOrigin = l_playerRoot;
            }
        }
    }
}
