/*
 * Holds editor settings for the XSM server in an asset that is loaded from a fixed path under
 * Assets/Resources, or created there, and launches the server and its companion executables from
 * the folder the asset names. Each Start method builds a command line from its own settings
 * object, and for the art, Optitrack and OpenVR launchers also from the client connection, then
 * hands it to RunExecutable. RunExecutable joins serverDir with the executable name, logs the
 * command with passwords masked, and starts the process directly on Windows or inside a
 * gnome-terminal elsewhere. SearchRunServer fills serverDir by scanning Assets for the server
 * executable.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using UnityEditor;
using UnityEngine;
using XdeEditor.Core;
using RalmeTor.Core;
using RalmeTor.Core.Utils;
using XdeNetwork;
using Debug = UnityEngine.Debug;

namespace XdeEditor.Network {
    [Serializable]
    public class ServerSettings : ScriptableObject {
        /// <summary>
        /// Selects what PersistenceFolder places in front of persistenceFolderSuffix: nothing, or
        /// Application.dataPath.
        /// </summary>
        public enum PersistenceFolderPrefix { NONE, DATAPATH }

        #region Server binding
        [Header("Server binding")]
        [Tooltip("Realm of the server")]
	    public string realm = "xsm";
        [Tooltip("TCP port of the server")]
	    public int port = Application.platform == RuntimePlatform.LinuxEditor ? 5565 : 5555;
        [Tooltip("(optional) Force IP address of physics server")]
	    public string serverIp = "";
        #endregion

        private const string fname = "XsmServerSettings";
	    private const string path = "Assets\\Resources\\XsmServerSettings.asset";

        #region Location of the XSM server

        [Tooltip("Location of the XSM server")]
	    public string serverDir;

        /// <summary>
        /// The attribute names SearchRunServer, the private method at the end of this class that
        /// fills serverDir.
        /// </summary>
        [InspectorButton("SearchRunServer")]
        public bool searchServerDirInAssets;
        #endregion

        #region WAN Mode
        [Header("WAN mode")]
	    public bool enableWanMode;
        [Tooltip("Connection to remote router, only used if WAN mode is enabled")]
        public XdeNetwork.ConnectionSettings connection;
        #endregion

        #region Server persistence folder
        [Header("Persistence")]
        [Tooltip("Prefix of the persistence folder")]
	    public PersistenceFolderPrefix persistenceFolderPrefix = PersistenceFolderPrefix.DATAPATH;
        [Tooltip("Suffix of the persistence folder")]
        public string persistenceFolderSuffix = "/../.xde-persistence";
        #endregion

        #region Other options
        [Header("Options")]
        [Tooltip("Run server in verbose mode")]
	    public bool verbose;
        [Tooltip("Optional log file")]
	    public string logFile;
        #endregion

        /// <summary>
        /// Returns the asset at path when it exists; otherwise it creates an instance with default
        /// values, warns, and passes it to MakeAllSettings.CreateGenericAsset. RunExecutable also
        /// calls this, so every launch goes through it.
        /// </summary>
        public static ServerSettings GetServerSettings() {
            ServerSettings s = AssetDatabase.LoadAssetAtPath<ServerSettings>(path);
            if(s != null)
                return s;

            s = CreateInstance<ServerSettings>();
            Debug.LogWarning("Please edit the '" + fname + "' file in asset folder and set the paths of your server project", s);
            MakeAllSettings.CreateGenericAsset(s, fname, path);
            return s;
        }

        /// <summary>
        /// Builds the art server command line from XdeArtSettings together with the endpoint and
        /// options of the client connection.
        /// </summary>
        private static void StartArtServerImpl(string exe) {
		    XdeArtSettings artSettings = XdeArtSettings.getARTSettings();
		
		    int artPort = artSettings.artPort;
		    int port = artSettings.port;

            var settings = ClientSettings.getClientSettings();
            string srvEndpoint = settings.desc.connection.getEndpoint();

		    string ip = artSettings.hostAddress != "" ? " --local_ip " + artSettings.hostAddress : "";

		    // Each appended piece brings its own leading space, which is why ip starts with a
		    // space when it is not empty.
		    var args = "-s " + srvEndpoint + " -a " + artPort + ip + " -p " + port;
		    if(!string.IsNullOrEmpty(settings.desc.connection.location)) {
			    args += " --location " + settings.desc.connection.location;
		    }
		    // Certificate trust is passed only when the connection both uses WSS and trusts all
		    // certificates; the art, Optitrack, OpenVR and main server launchers apply the same
		    // test.
		    if(settings.desc.connection.useWss && settings.desc.connection.trustAllCertificates) {
			    args += " --trust-certificates ";
		    }
            if (artSettings.verbose) {
			    args += " -v ";
		    }
            if (!string.IsNullOrEmpty(settings.desc.connection.userName)) {
			    args += " --user " + settings.desc.connection.userName;
		    }
            if (!string.IsNullOrEmpty(settings.desc.connection.password)) {
			    args += " --password " + settings.desc.connection.password;
		    }
		    if(artSettings.fakeMode) {
			    int nbFake = artSettings.nbFakeBodies;
			    args += " -f " + nbFake;
		    }

		    RunExecutable(exe, args);
	    }

        /// <summary>
        /// Gateway arguments come entirely from XdeGatewaySettings, including its own connection;
        /// without a connection it logs an error and starts nothing.
        /// </summary>
        private static void StartGatewayImpl(string exe) {
            XdeGatewaySettings gwSettings = XdeGatewaySettings.getGatewaySettings();
            StringBuilder sb = new StringBuilder();
            int port = gwSettings.port;
            string realm = gwSettings.realm;
            bool verbose = gwSettings.verbose;

            if(gwSettings.connection != null) {
                sb.Append(" -s ").Append(gwSettings.connection.getEndpoint());
            } else {
                Debug.LogError("No WAN connection defined for Gateway. Please edit Resources/XsmGatewaySettings.") ;
                return;
            }

            if(verbose) {
                sb.Append(" -v ");
            }
            if(!string.IsNullOrEmpty(realm)) {
                sb.Append(" -r ").Append(realm);
            }

            // The port is always passed, after the optional verbose and realm flags.
            sb.Append(" -p ").Append(port);
            if(!string.IsNullOrEmpty(gwSettings.connection.userName)) {
                sb.Append(" --user ").Append(gwSettings.connection.userName);
            }
            if(!string.IsNullOrEmpty(gwSettings.connection.password)) {
                sb.Append(" --password ").Append(gwSettings.connection.password);
            }

            RunExecutable(exe, sb.ToString());
        }

        /// <summary>
        /// Builds the Optitrack launcher arguments from XdeOptitrackSettings and the client
        /// connection, with the frame name fixed to optitrack_frame.
        /// </summary>
        private static void StartOptitrackServerImpl(string exe) {
            XdeOptitrackSettings opSettings = XdeOptitrackSettings.getOptitrackSettings();
		    ConnectionSettings connection = ClientSettings.getClientSettings().desc.connection;

		    var args = new StringBuilder();

            args.Append("-s ").Append(connection.getEndpoint());

		    args.Append(" -n ").Append("optitrack_frame");
            if(!string.IsNullOrEmpty(opSettings.hostAddress)) {
                args.Append(" --local_ip ").Append(opSettings.hostAddress);
		    }
            args.Append(" -p ").Append(opSettings.port);

            if(!string.IsNullOrEmpty(connection.location)) {
			    args.Append(" --location ").Append(connection.location);
		    }
		    if(connection.useWss && connection.trustAllCertificates) {
			    args.Append(" --trust-certificates ");
		    }
		    if(!string.IsNullOrEmpty(connection.userName)) {
				args.Append(" --user ").Append(connection.userName);
            }
		    if(!string.IsNullOrEmpty(connection.password)) {
				args.Append(" --password ").Append(connection.password);
            }
            if (opSettings.fakeMode) {
			    args.Append(" -f ").Append(opSettings.fakeBodiesNum);
            }
		    args.Append(" -S ").Append(string.IsNullOrEmpty(opSettings.natnetServer)? "127.0.0.1": opSettings.natnetServer); // Set Motive address
		    args.Append(" -c ").Append(string.IsNullOrEmpty(opSettings.natnetClient)? "127.0.0.1": opSettings.natnetClient);// Set local address

		    RunExecutable(exe, args.ToString());
	    }

        /// <summary>
        /// Follows the Optitrack launcher, but the frame name carries the user id, so a userId of 2
        /// gives openvr_frame_2, and -f takes no count.
        /// </summary>
        private static void StartOpenVRServerImpl(string exe) {
            XdeOpenVRSettings opSettings = XdeOpenVRSettings.getOpenVRSettings();
		    ConnectionSettings connection = ClientSettings.getClientSettings().desc.connection;

		    var args = new StringBuilder();

            args.Append("-s ").Append(connection.getEndpoint());

		    args.Append(" -n ").Append("openvr_frame_" + opSettings.userId);
		    if (!string.IsNullOrEmpty(opSettings.hostAddress)) {
                args.Append(" --local_ip ").Append(opSettings.hostAddress);
		    }
		    args.Append(" -p ").Append(opSettings.port);

            if (!string.IsNullOrEmpty(connection.location)) {
			    args.Append(" --location ").Append(connection.location);
		    }
            if(connection.useWss && connection.trustAllCertificates) {
			    args.Append(" --trust-certificates ");
            }
			if (!string.IsNullOrEmpty(connection.userName)) {
				args.Append(" --user ").Append(connection.userName);
            }
			if (!string.IsNullOrEmpty(connection.password)) {
				args.Append(" --password ").Append(connection.password);
            }
            if (opSettings.fakeMode) {
			    args.Append(" -f");
            }
		
		    // period is multiplied by 1000 and rounded to an int, so a period of 0.011 is sent as
		    // 11.
		    args.Append(" -t ").Append(Mathf.RoundToInt(opSettings.period * 1000));

		    RunExecutable(exe, args.ToString());
	    }

        /// <summary>
        /// Prefix and suffix are joined with no separator added, so the suffix needs its own
        /// leading slash. With the defaults and a dataPath of /proj/Assets this gives
        /// /proj/Assets/../.xde-persistence; with NONE it is the suffix alone.
        /// </summary>
        public string PersistenceFolder {
            get
            {
                StringBuilder sb = new StringBuilder();
                if (persistenceFolderPrefix == PersistenceFolderPrefix.DATAPATH)
                    sb.Append(Application.dataPath);
                sb.Append(persistenceFolderSuffix);
                return sb.ToString();
            }
        }

        /// <summary>
        /// Builds the main server command line. WAN flags are added only when enableWanMode is set,
        /// and in that case a missing connection throws instead of starting the server.
        /// </summary>
        private static string GetServerArgs() {
            ServerSettings settings = GetServerSettings();

            var args = new StringBuilder();
            args.Append("-p ").Append(settings.port);
            args.Append(" --realm ").Append(settings.realm);
            if (settings.enableWanMode) {
                if(settings.connection == null) {
                    throw new Exception("Server settings: WAN mode is enabled, but no connection is defined");
                }
                if(settings.connection.useWss && settings.connection.trustAllCertificates) {
                    args.Append(" --trust-certificates ");
                }
                args.Append(" --server ").Append(settings.connection.getEndpoint());
                if(!string.IsNullOrEmpty(settings.connection.location)) {
                    args.Append(" --location ").Append(settings.connection.location);
                }
                // proxyAddress must not be null here, because its Length is read directly.
                if(settings.connection.proxyAddress.Length > 0) {
                    args.Append(" --proxy ").Append(settings.connection.getProxyData().AuthenticatedUrl);
                }
                if(!string.IsNullOrEmpty(settings.connection.userName)) {
                    args.Append(" --user ").Append(settings.connection.userName);
                }
                if(!string.IsNullOrEmpty(settings.connection.password)) {
                    args.Append(" --password ").Append(settings.connection.password);
                }
            }

            if (!string.IsNullOrEmpty(settings.serverIp))
                args.Append(" --server_ip ").Append(settings.serverIp);

            if (!string.IsNullOrEmpty(settings.logFile))
                args.Append(" --logfile ").Append(settings.logFile);
            if (settings.verbose)
                args.Append(" -v ");
            // The folder is quoted so that a path containing spaces stays a single argument.
            args.Append(" -P \"").Append(settings.PersistenceFolder).Append("\"");
            return args.ToString();
        }

        /// <summary>
        /// Each public Start method only fixes the executable name, adding
        /// Plugins.ExecutableExtension for the platform.
        /// </summary>
        public static void StartServer() {
            RunExecutable("run_server" + Plugins.ExecutableExtension, GetServerArgs());
        }

        public static void StartArtServer() {
            StartArtServerImpl("run_art_server" + Plugins.ExecutableExtension);
        }

        public static void StartGateway() {
            StartGatewayImpl("xsm_gateway" + Plugins.ExecutableExtension);
        }

        public static void StartOptitrackServer() {
            StartOptitrackServerImpl("run_optitrack_server" + Plugins.ExecutableExtension);
        }

        public static void StartOpenVRServer() {
            StartOpenVRServerImpl("run_openvr_server" + Plugins.ExecutableExtension);
        }

        /// <summary>
        /// exe_path is relative to serverDir, and a separator is added only when serverDir lacks a
        /// trailing one: /opt/xsm and run_server give /opt/xsm/run_server. A null serverDir makes
        /// EndsWith throw.
        /// </summary>
        public static void RunExecutable(string exe_path, string args) {
            var separator = Path.DirectorySeparatorChar;
            var serverSettings = GetServerSettings();
            var execPath = serverSettings.serverDir.EndsWith(separator.ToString()) ?
                            serverSettings.serverDir + exe_path
                            : serverSettings.serverDir + separator + exe_path;
            // The console log masks the token after each --password; the process itself still
            // receives the unmasked args.
            Debug.Log(execPath + " " + Regex.Replace(args ?? "", @"--password \S+", "--password ***"));

            if (Plugins.IsWindows)
            {
                System.Diagnostics.Process.Start(execPath, args);
            }
            else
            {
                // export the lib directory of the server directory in LD_LIBRARY_PATH. This is required for Linux.
                System.Environment.SetEnvironmentVariable("LD_LIBRARY_PATH", serverSettings.serverDir);
                // On other platforms the command runs in a new gnome-terminal through bash -c,
                // followed by sleep 10 so the terminal stays open a short while after the process
                // exits.
                var process = new System.Diagnostics.Process();
                process.StartInfo.FileName = "/usr/bin/gnome-terminal";
                // Each single quote becomes '\'' so the whole command can sit in one single-quoted
                // bash string: it's becomes it'\''s.
                var command = (execPath + " " + args).Replace("'", "'\\''");
                process.StartInfo.Arguments = "-- bash -c '" + command + "; sleep 10'";
                process.Start();
            }
        }

        /// <summary>
        /// Counts SearchRunServer presses so that repeated presses step through the matches in
        /// turn; it is private and so not saved with the asset.
        /// </summary>
        int folderIndex;
        void SearchRunServer()
        {
            string server_name = "run_server" + Plugins.ExecutableExtension;
            // The search is recursive from the Assets folder of the project; with no match,
            // serverDir is left as it was.
            string[] files = Directory.GetFiles("Assets", server_name, SearchOption.AllDirectories);
            if(files.Length > 0)
            {
                // With three matches, successive presses pick index 0, 1, 2, then 0 again.
                string foundfile = files[folderIndex++ % files.Length];
                // Remove the name of the server file while keeping the separator
                string sv = foundfile.Substring(0, foundfile.Length - server_name.Length);
                // Only a real change is recorded, so with a single match, later presses add no
                // undo step.
                if (serverDir != sv)
                {
                    Undo.RecordObject(this, "Change Server Dir");
                    serverDir = sv;
                    EditorUtility.SetDirty(this);
                }
            }
        }
    }
}
