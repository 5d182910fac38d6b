/*
 * Keeps a recorder/replayer client component in step with its Unity behaviour. Configure sets the
 * start-up recording flag and the behaviour's initial state. Read polls replay progress every
 * frame while the behaviour is Playing. The async methods forward recording, replay and file
 * commands to the client. Replay and ReplayPositions set a flag that suppresses the first
 * end-of-data check that Read makes afterwards.
 */
using System.Threading.Tasks;
using xde.client.core;

namespace RalmeTor.Core.Component
{
    internal class UCInputReplay : UnityComponent<xde.client.core.LocalInputRecorder, XdeInputReplay>
    {
        /// <summary>
        /// Set by Replay and ReplayPositions. Read clears it on its next Playing pass, whatever
        /// completion value it reads then.
        /// </summary>
        private bool skipNextCompletionReport;

        public override void Configure()
        {
            m_icc.p_record_at_startup = m_behaviour.recordAtStartup;
            // The behaviour's state starts as Recording only when recording at startup was
            // requested, so it matches what the client was told.
            m_behaviour.state = m_behaviour.recordAtStartup ? RecordState.Recording : RecordState.Idle;
        }

        public override void Read()
        {
            if (m_behaviour.state == RecordState.Playing)
            {
                float completion = 0;
                m_icc.read_replay_completion(ref completion);
                // Completion is a fraction where exactly 1 means the end. It only stops the replay
                // when the skip flag is not set, so the first Playing read after a replay starts
                // never stops it.
                if (completion == 1 && !skipNextCompletionReport)
                {
                    UnityEngine.Debug.Log("End of recorded data");
                    m_behaviour.StopReplay();
                }
                skipNextCompletionReport = false;
                // Stored as a percentage, so a fraction of 0.25 becomes 25.
                m_behaviour.replayCompletion = 100 * completion;
            }
        }

        public async Task StartRecording()
        {
            await m_icc.call_startRecordingAsync();
        }

        public async Task StopRecording()
        {
            await m_icc.call_stopRecordingAsync();
        }

        public async Task Replay(bool restore_configuration)
        {
            skipNextCompletionReport = true;
            await m_icc.call_replayAsync(restore_configuration);
        }

        public async Task ReplayPositions()
        {
            skipNextCompletionReport = true;
            await m_icc.call_replayPositionAsync();
        }

        public async Task StopReplay()
        {
            await m_icc.call_stopRecordingAsync();
        }

        /// <summary>0 once the server wrote the file, else -1.</summary>
        public async Task<int> SaveReplayData(string path)
        {
            // Maps the client's boolean result to an int status: true gives 0 and false gives -1.
            return await m_icc.call_saveReplayDataAsync(path) ? 0 : -1;
        }

        /// <summary>0 once the server read the file, else -1.</summary>
        public async Task<int> LoadReplayData(string path)
        {
            return await m_icc.call_loadReplayDataAsync(path) ? 0 : -1;
        }
    }
}
