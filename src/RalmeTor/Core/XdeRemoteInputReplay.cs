using System.Threading.Tasks;
using UnityEngine;

namespace RalmeTor.Core
{
    /// <summary>
    /// Subclasses store and return the raw device data; the replay component calls them from its
    /// update loop.
    /// </summary>
    public abstract class RemoteRecordDataHandler : MonoBehaviour
    {
        /// <summary>
        /// Called at the beginning of recording
        /// </summary>
        public abstract void OnStartRecord();

        /// <summary>
        /// Called during recording, at every loop on the thread
        /// </summary>
        public abstract void OnRecord(byte[] data);

        /// <summary>
        /// Called at the beginning of replaying
        /// </summary>
        public abstract void OnStartReplay();

        /// <summary>
        /// Called during replaying, at every loop on the thread
        /// </summary>
        public abstract byte[] OnReplay();

        /// <summary>
        /// The frame count for the record, whatever it means
        /// </summary>
        public abstract int FrameCount();
    }

    /// <summary>
	/// This component allows the user to record the evolution of devices during the simulation
	/// and replay it back later. The recordinng is stored in a <see cref="RemoteRecordDataHandler"/> script,
     /// that can be freely processed by the user, and that should be put in the XdeRemoteInputReplay.
	/// </summary>
	/// 
	public class XdeRemoteInputReplay : XdeBehaviour
    {
        [Zenject.Inject]
        private RalmeTor.Core.Component.UCRemoteInputReplay m_component = null;


        /// <summary>
		/// this fields point to the script that will hold the recording data.
        /// This fields is essential : if it is not set, the recording will not work
		/// </summary>
        [SerializeField]
        public RemoteRecordDataHandler dataHandler = null;

        /// <summary>
		/// Whethe to start recording as soon as the simulation starts
		/// </summary>
        [Tooltip("Start recording as soon as the simulation starts")]
        public bool recordAtStartup = false;

        [ReadOnly]
        public RecordState state = RecordState.Idle;

        [ReadOnly]
        public float replayCompletion = 0.0f;

        /// <summary>
		/// Period between two recuperations of data from the server.
        /// A short period causes more frequent operation calls of short duration, 
        /// while a long period may introduce longer break - but more rarely
		/// </summary>
        [Tooltip("Period between two recuperations of data from the server." +
            "A short period causes more frequent operation calls of short duration, " +
            " while a long period may introduce longer break - but more rarely")]
        public double recordPeriod = 0.010;

        /// <summary>
		/// Period between two sending of data to replay [seconds].
        /// A short period will send more data (so the historic on the server side will be big) and can take some time,
        /// A long period can create period during which the server side is waiting for data
		/// </summary>
        [Tooltip("Period between two sending of data to replay [seconds]." +
            "A short period will send more data (so the historic on the server side will be big) and can take some time, " +
            "A long period can create period during which the server side is waiting for data")]
        public double replayPeriod = 0.010;

        /// <summary>Gets wrapped unity component of the corresponding client component.</summary>
        internal RalmeTor.Core.Component.UCRemoteInputReplay Component
        {
            get
            {
                return m_component;
            }
        }

        /// <summary>
        /// The pending OnUpdate task; only one is in flight at a time, so updates never overlap.
        /// </summary>
        private Task component_udpate = null;
        public override RalmeTor.Core.Component.IUnityComponent UnityComponent
        {
            get
            {
                return m_component;
            }
        }

        /// <summary>
		/// This will start the recording on the server. Only one recording can be done at a time.
        /// During recording, at each loop of the component, the function OnRecord of <see cref="dataHandler"/> will be called
		/// </summary>
        public async void StartRecording()
        {
            await StartRecordingAsync();
        }

        /// <summary>
        /// This will start the recording on the server. Only one recording can be done at a time.
        /// During recording, at each loop of the component, the function OnRecord of <see cref="dataHandler"/> will be called
        /// </summary>
        public async Task StartRecordingAsync()
        {
            // Recording is skipped without a data handler, which is where the data ends up.
            if (dataHandler == null) return;
            await m_component.StartRecordingAsync();
        }

		/// <summary>
		/// This finsih the recording. This can be called manually at any time, but can also be called when
		/// the ressource allocated for recording is exhausted - in which case no further data will be recorded.
		/// </summary>
        public async void StopRecording()
        {
			await StopRecordingAsync();
        }

		/// <summary>
		/// This finsih the recording. This can be called manually at any time, but can also be called when
		/// the ressource allocated for recording is exhausted - in which case no further data will be recorded.
		/// </summary>
        public async Task StopRecordingAsync()
        {
            if (dataHandler == null) return;
            await m_component.StopRecording();
            // The state is reset only after the server stop completes; if it throws, the state
            // stays as it was.
            state = RecordState.Idle;
        }

        /// <summary>
        /// This will replay the recording, starting from the begining. Calling both Replay-ish methods at the same time
        /// can lead to unexpected result.
        /// The replaying will proceed from the last recording (ie, it won't go back to the file - see RecordManager for that).
        /// During replaying, at each loop of the component, the function OnReplay ill be called, 
        /// and should return the data to send to the server
        /// </summary>
        /// <param name="restore_configuration"> Wether to restore the initial configuration of the rigid bodies 
        /// </param>
        public async void Replay(bool restore_configuration)
        {
            await ReplayAsync(restore_configuration);
        }

        /// <summary>
        /// This will replay the recording, starting from the begining. Calling both Replay-ish methods at the same time
        /// can lead to unexpected result.
        /// The replaying will proceed from the last recording (ie, it won't go back to the file - see RecordManager for that).
        /// During replaying, at each loop of the component, the function OnReplay ill be called, 
        /// and should return the data to send to the server
        /// </summary>
        /// <param name="restore_configuration"> Wether to restore the initial configuration of the rigid bodies 
        /// </param>
        public async Task ReplayAsync(bool restore_configuration)
        {
            if (dataHandler == null) return;
            // The state is set to Playing before the call, so it still reads Playing if the replay
            // call fails.
            state = RecordState.Playing;
            await m_component.Replay(restore_configuration);
        }

        /// <summary>
        /// This will replay the recording, starting from the begining. 
        /// The replaying will proceed from the last recording (ie, it won't go back to the file - see RecordManager for that).
        /// During replaying, at each loop of the component, the function OnReplay ill be called.
        /// The function return should be position data of the rigid bodies.
        /// </summary>
        public async void ReplayPositions()
        {
            await ReplayPositionsAsync();
        }

        /// <summary>
        /// This will replay the recording, starting from the begining. 
        /// The replaying will proceed from the last recording (ie, it won't go back to the file - see RecordManager for that).
        /// During replaying, at each loop of the component, the function OnReplay ill be called.
        /// The function return should be position data of the rigid bodies.
        /// </summary>
        public async Task ReplayPositionsAsync()
        {
            if (dataHandler == null) return;
            state = RecordState.Playing;
            await m_component.ReplayPositions();
        }

        /// <summary>
        /// This will force the replaying to stop.
        /// Note that replaying will stop automatically when the recording is finished.
        /// </summary>
        public async void StopReplay()
        {
            await StopReplayAsync();
        }

        /// <summary>
        /// This will force the replaying to stop.
        /// Note that replaying will stop automatically when the recording is finished.
        /// </summary>
        public async Task StopReplayAsync()
        {
            // Without a data handler this is a no-op, even if a replay is running.
            if (dataHandler == null) return;
            await m_component.StopReplay();
            state = RecordState.Idle;

        }

        [Zenject.Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
        }

        /// <summary>
        /// Updates the record state
        /// </summary>

        void Update()
        {
            // A new OnUpdate is started only once the previous one has finished, which can take
            // several frames.
            if (m_component != null && dataHandler != null)
            {
                if (component_udpate == null)
                    component_udpate = m_component.OnUpdate();
            }

            // A completed task is cleared on the next frame, including a faulted one whose
            // exception is never read.
            if (component_udpate != null)
                if (component_udpate.IsCompleted)
                    component_udpate = null;
        }
    }
}
