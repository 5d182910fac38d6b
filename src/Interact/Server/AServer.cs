using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Interact.Server
{
    /// <summary>
    /// Base of the server processes a simulation starts (physics, tracking). StartProcess asks
    /// ShouldRun first, then runs OnBeforeStartProcess, launches the executable with GetArguments
    /// and runs OnAfterStartProcess; StopProcess mirrors it.
    /// </summary>
    public abstract class AServer : MonoBehaviour
    {
        [Tooltip("Started by StartServers when the simulation starts")]
        [SerializeField]
        private bool m_autoStart = true;

        [Tooltip("Shows the console window of the server process")]
        [SerializeField]
        private bool m_showConsole;

        [SerializeField]
        private ServerPath m_serverPath = new ServerPath();

        private Process m_process;

        public bool AutoStart
        {
            get => m_autoStart;
            set => m_autoStart = value;
        }

        public bool ShowConsole
        {
            get => m_showConsole;
            set => m_showConsole = value;
        }

        public bool IsStarted => m_process != null && !m_process.HasExited;

        /// <summary>
        /// False when ShouldRun refuses or the executable could not be launched; the after-start
        /// step then does not run.
        /// </summary>
        public async Task<bool> StartProcess()
        {
            if (!ShouldRun())
            {
                Debug.LogError($"[INTERACT] Server {name} is not allowed to run.", this);
                return false;
            }

            await OnBeforeStartProcess();
            await InternalStartProcess();
            if (!IsStarted)
                return false;

            await OnAfterStartProcess();
            return true;
        }

        public async Task StopProcess()
        {
            await OnBeforeStopProcess();
            KillProcess();
            await OnAfterStopProcess();
        }

        /// <summary>
        /// Launches the executable alone, without the checks and steps around it.
        /// </summary>
        protected Task InternalStartProcess()
        {
            string l_path = m_serverPath.FilePath;
            string l_args = GetArguments();
            if (string.IsNullOrEmpty(l_path) || !File.Exists(l_path))
            {
                Debug.LogError($"[INTERACT] Server executable of {name} not found: {l_path}", this);
                return Task.CompletedTask;
            }

            Debug.Log($"[INTERACT] Starting {name}: {l_path} {l_args}");
            ProcessStartInfo l_info = new ProcessStartInfo(l_path, l_args)
            {
                WorkingDirectory = Path.GetDirectoryName(l_path),
                UseShellExecute = ShowConsole,
                CreateNoWindow = !ShowConsole,
            };

            try
            {
                m_process = Process.Start(l_info);
            }
            catch (Exception l_e)
            {
                Debug.LogError($"[INTERACT] Server {name} failed to start: {l_e.Message}", this);
                m_process = null;
            }

            return Task.CompletedTask;
        }

        protected virtual bool ShouldRun()
        {
            return true;
        }

        protected virtual string GetArguments()
        {
            return string.Empty;
        }

        public virtual Task OnBeforeStartProcess()
        {
            return Task.CompletedTask;
        }

        public virtual Task OnAfterStartProcess()
        {
            return Task.CompletedTask;
        }

        protected virtual Task OnBeforeStopProcess()
        {
            return Task.CompletedTask;
        }

        protected virtual Task OnAfterStopProcess()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// A process still running when the component goes away is killed with it.
        /// </summary>
        protected virtual void OnDestroy()
        {
            KillProcess();
        }

        private void KillProcess()
        {
            if (IsStarted)
            {
                m_process.Kill();
                m_process.WaitForExit();
            }

            m_process = null;
        }
    }
}
