/*
 * Shows a loading status that follows the simulation state reported by the scene manager, and
 * removes its own game object once the simulation becomes active. Start and Update read
 * SimulationState, and only when it differs from the last value seen does SetState choose a
 * per-state handler, which Update then calls every frame. SceneManager must be assigned before
 * Start runs and XdeServer before the inactive handler runs, since both are used without null
 * checks. Status text goes to a LoadingAnimation component on the same object.
 */
using System;
using Interact.Server;
using RalmeTor.Core;

namespace Interact
{
    public class SimulationLoadingScreen : UnityEngine.MonoBehaviour
    {
        #region Attributes
        private XsmSceneManager m_sceneManager;
        private XdeServer m_xdeServer;
        /// <summary>
        /// Per-frame handler chosen by SetState; it is replaced only on a state change.
        /// </summary>
        private Action m_updater;

        private RalmeTor.Core.SIMULATION_STATE m_lastKnownState;
        #endregion

        public XsmSceneManager SceneManager
        {
            get => m_sceneManager; 
            set => m_sceneManager = value;
        }

        public XdeServer XdeServer
        {
            get => m_xdeServer; 
            set => m_xdeServer = value;
        }
        private void Start()
        {
            SetState(m_sceneManager.SimulationState);
            m_lastKnownState = m_sceneManager.SimulationState;
        }

        private void Update()
        {
            if (m_sceneManager.SimulationState != m_lastKnownState)
            {
                SetState(m_sceneManager.SimulationState);
                m_lastKnownState = m_sceneManager.SimulationState;
            }
            // m_updater is called every frame once set; it stays null if the first state seen is UNKNOWN.
            m_updater?.Invoke();
        }

        private void SetState(RalmeTor.Core.SIMULATION_STATE p_newState)
        {
            switch (p_newState)
            {
                case RalmeTor.Core.SIMULATION_STATE.ACTIVE:
                    m_updater = UpdateActive;
                    break;
                case RalmeTor.Core.SIMULATION_STATE.INACTIVE:
                    m_updater = UpdateInactive;
                    break;
                case RalmeTor.Core.SIMULATION_STATE.LOADING:
                    m_updater = UpdateLoading;
                    break;
                case RalmeTor.Core.SIMULATION_STATE.UNKNOWN:
                    // UNKNOWN keeps whichever handler was already running, so the last status
                    // stays on screen.
                    m_updater = m_updater;
                    break;

                default:
                    // Any enum value not listed above throws here.
                    throw new ArgumentOutOfRangeException(nameof(p_newState), p_newState, null);
            }
        }
        private void UpdateActive()
        {
            // Runs on the first frame the state is ACTIVE, ending the loading screen for good.
            Destroy(gameObject);
        }
        private void UpdateInactive()
        {
            // Checks go in order: missing settings, then no connection, then waiting. For example,
            // with settings present and the client not yet connected, the status shows the
            // connecting message with the server address. This runs every frame, so the error is
            // logged on each frame while settings are missing.
            if (m_xdeServer.ConnectionSettings == null)
            {
                GetComponent<LoadingAnimation>().Status = "No Connection Settings Found";
                UnityEngine.Debug.LogError("No connection settings found! Please create and configure a ConnectionSettings and ClientSettings scriptable object. This is required to start the physics server!");
                return;
            }

            if (!m_xdeServer.IsClientConnected)
            {
                GetComponent<LoadingAnimation>().Status = "Connecting to simulation server " + m_xdeServer.ConnectionSettings.serverAddress;
                return;
            }
            GetComponent<LoadingAnimation>().Status = "Waiting to start physics";
        }

        private void UpdateLoading()
        {
            GetComponent<LoadingAnimation>().Status = "Loading physics";
        }
    }
}
