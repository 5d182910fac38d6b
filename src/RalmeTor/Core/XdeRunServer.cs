/*
 * Starts the external physics server process for a primary client and closes it when the
 * application quits. Awake reads boolean switches from the command line, and Start calls RunServer
 * when runAtStart is set. RunServer kills any process with the server's name, then launches a new
 * one with arguments from GetServerSettings. On Windows the executable runs directly; elsewhere it
 * runs inside gnome-terminal.
 */
using UnityEngine;
using System;
using System.IO;
using System.Diagnostics;
using XdeUtils.unity3d;
using XdeNetwork;
using RalmeTor.Core.Utils;
using Zenject;

namespace RalmeTor.Core {
    public class XdeRunServer : MonoBehaviour {
        [Inject] ClientConfig clientSettings;
        private Process xdeProcess;
        private String xdeServerName = "run_server";
        public bool runAtStart = true;
        public bool showConsole = false;
        public bool verbose = false;
        public bool useWan = false;

        /// <summary>
        /// Switches are matched by prefix and take the text after the first '=', as in
        /// "-verbose=true". A switch without '=', or with a value that is not a boolean, makes
        /// Boolean.Parse throw FormatException. A later occurrence of a switch overrides an earlier
        /// one.
        /// </summary>
        private void FetchAppArgs() {
            String[] args = Environment.GetCommandLineArgs();
            foreach (var arg in args) {
                if (arg.StartsWith("-runAtStart")) {
                    var pos = arg.IndexOf("=");
                    runAtStart = Boolean.Parse(arg.Substring(pos + 1));
                } else if (arg.StartsWith("-showConsole")) {
                    var pos = arg.IndexOf("=");
                    showConsole = Boolean.Parse(arg.Substring(pos + 1));
                }  else if (arg.StartsWith("-verbose")) {
                    var pos = arg.IndexOf("=");
                    verbose = Boolean.Parse(arg.Substring(pos + 1));
                } else if (arg.StartsWith("-useWan")) {
                    var pos = arg.IndexOf("=");
                    useWan = Boolean.Parse(arg.Substring(pos + 1));
                }
            }
        }

        private void Awake() {
          FetchAppArgs();
        }

        // Start is called before the first frame update
        void Start() {
            if (runAtStart)
                RunServer();
        }

        void OnApplicationQuit() {
            CloseXdeProcess();
        }

        public void RunServer() {
            if (! clientSettings.desc.isPrimary) {
                return;
            }
            // Kills servers left over from earlier runs, so only the newly started one stays
            // alive.
            CloseXdeProcesses();
            var path = Plugins.Path;
            var executableExtension = Plugins.ExecutableExtension;

            // Plugins.Path is joined to the file name without a separator, and the result sits
            // under the Unity data folder.
            var executable = System.IO.Path.Combine(Application.dataPath, path + xdeServerName + executableExtension);
            if (! File.Exists(executable)) {
                UnityEngine.Debug.LogError("XDE server was not found at " + executable);
                return;
            }

            xdeProcess = new Process();
            if (Plugins.IsWindows) {

                xdeProcess.StartInfo.WindowStyle = (showConsole) ? ProcessWindowStyle.Normal : ProcessWindowStyle.Hidden;
                xdeProcess.StartInfo.FileName = executable;
                xdeProcess.StartInfo.Arguments = GetServerSettings();
            } else {
                Environment.SetEnvironmentVariable("LD_LIBRARY_PATH", path);
                xdeProcess.StartInfo.FileName = "/usr/bin/gnome-terminal";
                // The trailing sleep keeps the terminal open for ten seconds after the server
                // exits. On this path xdeProcess is the terminal process, not the server.
                xdeProcess.StartInfo.Arguments =  "-- bash -c '\"" + executable + "\" " + GetServerSettings() + "; sleep 10'";
            }

            xdeProcess.Start();
        }

        /// <summary>
        /// Each option begins with a space. Without WAN the server gets the address, port and
        /// realm. With WAN it gets the endpoint and location, plus --trust-certificates only when
        /// useWss and trustAllCertificates are both set. The persistence folder is always passed.
        /// </summary>
        private string GetServerSettings() {
            string result = "";
            if (verbose) {
                result += " -v";
            }

            if (! useWan) {
                result +=  " --server_ip " + clientSettings.desc.connection.serverAddress;
                result +=  " -p " + clientSettings.desc.connection.serverPort.ToString();
                result +=  " --realm " + clientSettings.desc.connection.serverRealm;
            } else {
                result +=  " -s \"" + clientSettings.desc.connection.getEndpoint() + "\"";
                result +=  " -l \"" + clientSettings.desc.connection.location + "\"";
                if (clientSettings.desc.connection.useWss && clientSettings.desc.connection.trustAllCertificates) {
                    result += " --trust-certificates";
                }
            }
            result += " -P \"" + Application.dataPath + "/../.xde-persistence/\"";

            return result;
        }

        // Call this only when you want to close it on application exit.
        // It can be easier to see server ouput if you close it manually after the unity program stops (by default MainWindow is NOT closed)
        private void CloseXdeProcess()
        {
            if (xdeProcess == null) return;

            // CloseMainWindow returns false when there is no main window, such as a hidden
            // console, and the process is then killed instead.
            if (!xdeProcess.CloseMainWindow()) {
              xdeProcess.Kill();
            }
        }

        private void CloseXdeProcesses()
        {
            Process[] process = Process.GetProcessesByName(xdeServerName);
            foreach(Process p in process)
            {
                if (p == null) continue;
                if (!p.CloseMainWindow()) {
                  p.Kill();
                }
            }
        }
    }
}
