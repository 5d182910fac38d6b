using System.Threading.Tasks;
using xde.client.core;

namespace RalmeTor.Core.Component
{
    /// <summary>
    /// Records the inputs of the simulation on the server and hands them to the behaviour's data
    /// handler, or feeds the handler's data back to the server for a replay.
    /// </summary>
    internal class UCRemoteInputReplay : UnityComponent<RemoteInputRecorder, XdeRemoteInputReplay>
    {
        public override void Configure()
        {
            m_icc.p_record_at_startup = m_behaviour.recordAtStartup;
            m_icc.p_record_period = m_behaviour.recordPeriod;
            m_icc.p_replay_period = m_behaviour.replayPeriod;
            if (m_behaviour.recordAtStartup && m_behaviour.dataHandler != null)
            {
                m_behaviour.dataHandler.OnStartRecord();
                m_behaviour.state = RecordState.Recording;
            }
        }

        public async Task StartRecordingAsync()
        {
            if (m_icc == null)
                return;
            m_behaviour.dataHandler.OnStartRecord();
            await m_icc.call_startRecordingAsync();
            m_behaviour.state = RecordState.Recording;
        }

        public async Task StopRecording()
        {
            if (m_icc != null)
                await m_icc.call_stopRecordingAsync();
        }

        public async Task Replay(bool restore_configuration)
        {
            if (m_icc == null)
                return;
            m_behaviour.dataHandler.OnStartReplay();
            await m_icc.call_replayAsync(restore_configuration);
        }

        public async Task ReplayPositions()
        {
            if (m_icc == null)
                return;
            m_behaviour.dataHandler.OnStartReplay();
            await m_icc.call_replayPositionAsync();
        }

        public async Task StopReplay()
        {
            if (m_icc != null)
                await m_icc.call_stopReplayAsync();
        }

        /// <summary>
        /// One exchange with the server: the recorded data to the handler while recording, the
        /// handler's next data to the server while replaying; the completion follows the handler's
        /// frame count.
        /// </summary>
        public async Task OnUpdate()
        {
            if (m_icc == null)
                return;
            if (m_behaviour.state == RecordState.Recording)
            {
                byte[] data = await m_icc.call_getRecordDataAsync();
                if (data != null && data.Length > 0)
                    m_behaviour.dataHandler.OnRecord(data);
            }
            else if (m_behaviour.state == RecordState.Playing)
            {
                byte[] data = m_behaviour.dataHandler.OnReplay();
                if (data == null)
                {
                    m_behaviour.replayCompletion = 1;
                    return;
                }
                await m_icc.call_pushReplayDataAsync(data);
                int frames = m_behaviour.dataHandler.FrameCount();
                m_behaviour.replayCompletion = frames > 0 ? System.Math.Min(1f, m_behaviour.replayCompletion + 1f / frames) : 1;
            }
        }
    }
}
