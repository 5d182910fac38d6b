using System;
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    /*! \brief Record the sequence of inputs of an XDE simulation to replay them later.
     *
     * <p>An XdeInputReplay component can record the state of input devices (like buttons) and
     * operations with XdeManipulators. It also optionally records the state of rigid bodies at the
     * beginning of each frame.</p>
     * 
     * <p>When the replay is enabled, the recording is restarted so that it can replay again the
     * same sequence of inputs. The user may choose not to reinitialize the control inputs.</p>
     */
    public class XdeInputReplay : XdeBehaviour
    {
        #region INTERNALS

#pragma warning disable 0108
        [Zenject.Inject]
        UCInputReplay m_component;
#pragma warning restore 0108

        // When the simulation is playing, we must subscribe to callbacks
        [Zenject.Inject]
        void Register()
        {
            // Bind the identifier of the internal object instance to its client component if relevant
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        // Accessor for internal server component
        internal UCInputReplay Component
        {
            get { return m_component; }
        }

        // Accessor for the generic component view
        public override IUnityComponent UnityComponent
        {
            get { return m_component; }
        }

        #endregion

        #region INSPECTOR

        [Tooltip("Start recording as soon as the simulation starts")]
        public bool recordAtStartup;

        [ReadOnlyAttribute]
        public RecordState state;

        [ReadOnlyAttribute]
        public float replayCompletion;

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Fire-and-forget wrapper for inspector buttons and UnityEvents; exceptions surface on the
        /// synchronization context instead of to the caller.
        /// </summary>
        public async void StartRecording() { await StartRecordingAsync(); }

        public async Task StartRecordingAsync()
        {
            await m_component.StartRecording();
            // The state is set only after the server call completes, so a failing call leaves the
            // displayed state unchanged.
            state = RecordState.Recording; 
        }

        public async void StopRecording() { await StopRecordingAsync(); }

        public async Task StopRecordingAsync()
        {
            await m_component.StopRecording();
            state = RecordState.Idle;
        }

        public async void Replay(bool restore_configuration) { await ReplayAsync(restore_configuration); }

        public async Task ReplayAsync(bool restore_configuration)
        {
            await m_component.Replay(restore_configuration);
            // Replay and position replay both report Playing, so the state does not distinguish
            // the two modes.
            state = RecordState.Playing;
        }

        public async void ReplayPositions() { await ReplayPositionsAsync(); }

        public async Task ReplayPositionsAsync()
        {
            await m_component.ReplayPositions();
            state = RecordState.Playing;
        }

        public async void StopReplay() { await StopReplayAsync(); }

        public async Task StopReplayAsync()
        {
            await m_component.StopReplay();
            state = RecordState.Idle;
        }

        public async Task<int> SaveReplayDataAsync(string path)
        {
            // The server result reaches callers as an int (0 or -1).
            return await m_component.SaveReplayData(path);
        }
    
        public async Task<int> LoadReplayDataAsync(string path)
        {
            return await m_component.LoadReplayData(path);
        }


        #endregion


    }
}
