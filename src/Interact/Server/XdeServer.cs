/*
 * Launches the physics server as an external process, connects this client to it through XdeScene
 * and starts the simulation. Before the start it shows an optional loading screen; after it, it
 * waits for the scene manager to report the server online, connects, and starts physics when
 * AutoStartPhysics is set. Process arguments depend on whether the client is primary (host
 * options) or a replica (connection string) and carry the license TOTP stored by ShouldRun. The
 * global client description and connection settings are saved as JSON in Awake and written back in
 * OnDestroy, so runtime edits to them are undone.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Interact.LicenseManager;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using RalmeTor.Core;
using XdeNetwork;

namespace Interact.Server
{
    public class XdeServer : AServer
    {
        public bool AutoStartPhysics
        {
            get { return m_autoStartPhysics; }
            set => m_autoStartPhysics = value;
        }

        /// <summary>
        /// Set once in Awake: true when the scene holds more than one PlayerInfo.
        /// </summary>
        public bool IsMultiplayer { get; private set; }

        public bool IsClientConnected { get; private set; }
        
        /// <summary>
        /// Reads the XdeScene found in Awake, so it is only usable after Awake.
        /// </summary>
        public bool IsPhysicsStarted => m_xdeScene.SimulationState == SIMULATION_STATE.ACTIVE;

        [Zenject.Inject]
        private XsmSceneManager m_sceneManager;
        
        
        // Events
        public delegate Task BeforeStartPhysicsHandler(XdeServer p_server);
        /// <summary>
        /// StartPhysicsProcess awaits these handlers one by one before the scene's physics starts.
        /// </summary>
        public event BeforeStartPhysicsHandler BeforeStartPhysics;

        /// <summary>
        /// Cached on first use from ClientDescription.connection, so edits go to that same object.
        /// </summary>
        public ConnectionSettings ConnectionSettings
        {
            get
            {
                if (m_connectionSettings == null)
                    m_connectionSettings = ClientDescription.connection;
                return m_connectionSettings;
            }
        }

        /// <summary>
        /// Cached on first read from the description returned by
        /// ClientSettings.getClientSettings().
        /// </summary>
        public ClientDescription ClientDescription
        {
            get
            {
                if (m_clientDescription == null)
                    m_clientDescription = ClientSettings.getClientSettings().desc;
                
                return m_clientDescription;
            }
        }
        
        [Tooltip("Optional, if you leave this to null there will be no loading screen waiting physics to start")]
        [SerializeField]
        private SimulationLoadingScreen m_loadingScreenPrefab;
        
        [Tooltip("Check if you want physics to be active directly after server started. If you combine it with StartOnPlay it will start both server and physics when you enter play mode.")]
        [FormerlySerializedAs("m_startPhysicsOnPlay")] 
        [SerializeField]
        private bool m_autoStartPhysics;
        
        private SimulationLoadingScreen m_loadingUi;
        
        private XdeScene m_xdeScene;
        
        private ConnectionSettings m_connectionSettings;
        private ClientDescription m_clientDescription;
        
        private string m_xdeConnectionSettingsBackup = null;
        private string m_xdeClientDescBackup = null;

        private string m_signature;

        private void Awake()
        {
            // Check if there is more than one player info
            IsMultiplayer = FindObjectsByType<PlayerInfo>(FindObjectsSortMode.None).Length > 1;

            m_xdeScene = FindFirstObjectByType<XdeScene>();
            
            // Snapshots are taken before defaults or overrides are applied, so OnDestroy restores
            // the values from before this component ran.
            m_xdeClientDescBackup = JsonUtility.ToJson(ClientSettings.getClientSettings().desc);
            m_xdeConnectionSettingsBackup = JsonUtility.ToJson(ClientSettings.getClientSettings().desc.connection);
            
            // An empty id or role defaults to player_1.
            if (string.IsNullOrEmpty(ClientDescription.id))
                ClientDescription.id = "player_1";

            if (string.IsNullOrEmpty(ClientDescription.role))
                ClientDescription.role = "player_1";
        }

        /// <summary>
        /// FromJsonOverwrite copies the saved values back into the existing objects instead of
        /// replacing them.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            // Restore values to backup
            JsonUtility.FromJsonOverwrite(m_xdeClientDescBackup, ClientSettings.getClientSettings().desc);
            JsonUtility.FromJsonOverwrite(m_xdeConnectionSettingsBackup, ClientSettings.getClientSettings().desc.connection);
        }

        /// <summary>
        /// Only in play mode: physics is stopped first, then every root object of every loaded
        /// scene is deactivated, one at a time.
        /// </summary>
        protected override async Task OnBeforeStopProcess()
        {
            if (Application.isPlaying)
            {
                // Stop physics
                await m_sceneManager.StopPhysic();
                
                // Deactivat game objects
                for (int l_i = 0; l_i < SceneManager.sceneCount; ++l_i)
                {
                    GameObject[] rootGameObjects = SceneManager.GetSceneAt(l_i).GetRootGameObjects();
                    foreach (GameObject i_go in rootGameObjects)
                    {
                        await m_xdeScene.DeactivateGameObjectAsync(i_go, true);
                    }
                }
            }
        }

        protected override Task OnAfterStopProcess()
        {
            IsClientConnected = false;

            return Task.CompletedTask;
        }

        public override Task OnBeforeStartProcess()
        {
            CreateLoadingScreen();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Connects first because StartPhysics starts at once only when the client is already
        /// connected.
        /// </summary>
        public override async Task OnAfterStartProcess()
        {
            await ConnectToServer();
            
            if(AutoStartPhysics)
                await StartPhysics();
        }


        /// <summary>
        /// Returns at once when already connected. Otherwise waits for the server, registers a
        /// handler that marks the connection, asks the scene to connect with the current
        /// description, and polls every 100 ms until that handler has fired.
        /// </summary>
        public async Task ConnectToServer()
        {
            if (IsClientConnected)
                return;
            await WaitForServerOnline();
            
            m_xdeScene.OnServerConnection += () =>
            {
                IsClientConnected = true;
                return Task.CompletedTask;
            };
            
            m_xdeScene.ConnectToServer(ClientDescription);

            // Wait until is connected
            while (IsClientConnected == false)
                await Task.Delay(100);
        }

        /// <summary>
        /// Does nothing when physics is active. Without a connection the start is deferred to the
        /// scene's next OnServerConnection event, and this task completes without waiting for
        /// physics.
        /// </summary>
        public async Task StartPhysics()
        {
            if (IsPhysicsStarted)
                return;
            
            if (IsClientConnected)
                await StartPhysicsProcess();
            else
               m_xdeScene.OnServerConnection += async () => await StartPhysicsProcess();
        }

        public async Task StopPhysics()
        {
            if (!IsPhysicsStarted)
                return;
            
            await m_xdeScene.StopPhysicAsync();
        }

        /// <summary>
        /// Returns the license result and stores the TOTP in m_signature, which GetArguments
        /// requires. In the editor it comes from the license service for "run_server", in a build
        /// from LicenseSignature.
        /// </summary>
        private bool IsLicenseValid()
        {
            // in the editor case we have to use the public api
            if (Application.isEditor)
            {
                InteractLicenseManager.Instance.Service.CheckLicense();
                bool isValid = InteractLicenseManager.Instance.Service.IsLicenseValid;
                InteractLicenseManager.Instance.Service.GetTOTP("run_server", out var totp);
                m_signature = totp;
                return isValid;
            }
            // in the build case we already computed the data we need
            else
            {
                bool isValid = LicenseSignature.GetSignature(out var totp);
                m_signature = totp;
                return isValid;   
            }
        }
        
        protected override bool ShouldRun()
        {
            return IsLicenseValid();
        }

        /// <summary>
        /// Primary clients get host arguments, replicas client arguments; both add a persistence
        /// path ending in "/" and the TOTP. Throws when m_signature is empty, so ShouldRun must
        /// have run before. Example in the editor: -P "&lt;dataPath&gt;/../.xde-persistence/" is
        /// appended.
        /// </summary>
        protected override string GetArguments()
        {
            string l_args = ClientDescription.isPrimary ? GetHostArgs() : GetClientArgs();
            
            // The persistence path must also end with "/"
            string l_persistencePath = Application.isEditor ? $"{Application.dataPath}/../.xde-persistence" : $"{Application.dataPath}/XDE/Persistence";
         
            l_args += $" -P \"{l_persistencePath}/\"";
            
            if (!string.IsNullOrEmpty(m_signature))
                l_args += $" --totp {m_signature}";
            else
                throw new Exception("TOTP key was missing");
            
            return l_args;
        }

        /// <summary>
        /// Port, realm and location are each quoted; realm and location are escaped first.
        /// </summary>
        private string GetHostArgs()
        {
            string l_args = $" --port \"{ConnectionSettings.serverPort}\"";
            l_args += $" --realm \"{EscapeArgument(ConnectionSettings.serverRealm)}\"";
            l_args += $" --location \"{EscapeArgument(ConnectionSettings.location)}\"";

            return l_args;
        }

        /// <summary>
        /// Replicas pass the full connection string from GetConnectionString plus the location.
        /// </summary>
        private string GetClientArgs()
        {
            string l_args = "--server \"" + EscapeArgument(GetConnectionString()) + "\"";
            l_args += $" --location \"{EscapeArgument(ConnectionSettings.location)}\"";

            return l_args;
        }

        // Escapes a value so that it stays a single quoted command line argument
        private static string EscapeArgument(string p_value)
        {
            if (string.IsNullOrEmpty(p_value))
                return p_value;

            // Backslashes before a quote are doubled and the quote escaped, then trailing
            // backslashes are doubled so they do not escape the closing quote the caller adds.
            // Example: a\"b becomes a\\\"b, and dir\ becomes dir\\.
            string l_escaped = Regex.Replace(p_value, @"(\\*)""", @"$1$1\""");
            return Regex.Replace(l_escaped, @"(\\+)$", "$1$1");
        }

        public string GetConnectionString()
        {
            string l_string = "";

            string l_protocol = ConnectionSettings.useWss ? "wss" : "ws";
            
            try
            {
                string l_password = (string.IsNullOrEmpty(ConnectionSettings.userName)) ? "" : ConnectionSettings.password;
                UriBuilder l_uriBuilder = new(l_protocol, ConnectionSettings.serverAddress, ConnectionSettings.serverPort, "ws")
                {
                    UserName = ConnectionSettings.userName,
                    Password = l_password
                };

                string l_realm = (string.IsNullOrEmpty(ConnectionSettings.serverRealm)) ? "" : ConnectionSettings.serverRealm + "@";
                l_string = $"{l_realm}{l_uriBuilder.Uri}";
            }
            catch (UriFormatException l_e)
            {
                Debug.LogError(l_e);
            }

            return l_string;
        }

        /// <summary>
        /// Always waits at least one 100 ms step, then keeps waiting until the injected scene
        /// manager exists and reports INACTIVE.
        /// </summary>
        private async Task WaitForServerOnline()
        {
            do
            {
                await Task.Delay(100);
            } while(m_sceneManager == null || m_sceneManager.SimulationState != SIMULATION_STATE.INACTIVE);
        }

        /// <summary>
        /// Does nothing without a prefab. The canvas renders on a camera named "UICam" if one
        /// exists (the last one found wins), else on Camera.main; a desktop player's camera
        /// switches it to screen-space overlay.
        /// </summary>
        private void CreateLoadingScreen()
        {
            if(m_loadingScreenPrefab == null) 
                  return;

          Camera l_rendCam = Camera.main;
          
            foreach (Camera l_cam in Camera.allCameras)
            {
                if (l_cam.gameObject.name.Equals("UICam"))
                {
                    l_rendCam = l_cam;
                }
            }
            
            
            m_loadingUi = Instantiate(m_loadingScreenPrefab);
                
            m_loadingUi.XdeServer = this;
            m_loadingUi.SceneManager = m_sceneManager;
            m_loadingUi.GetComponent<Canvas>().worldCamera    = l_rendCam;
            m_loadingUi.GetComponent<Canvas>().planeDistance = 10;
            if (l_rendCam != null 
                    && l_rendCam.transform.root.GetComponent<PlayerInfo>() != null 
                    && l_rendCam.transform.root.GetComponent<PlayerInfo>().DisplayDevice == DisplayDevice.DESKTOP)
                
                m_loadingUi.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            
        }

        /// <summary>
        /// Start the local xde server process
        /// </summary>
        /// <param name="p_showConsole">if true the server console window will be shown</param>
        /// <returns>the success of the start</returns>
        public async Task<bool> StartLocalServer(bool p_showConsole = false)
        {
            // The license check also stores the TOTP that the process arguments need.
            if (!ShouldRun())
            {
                Debug.LogError("Failed to validate license at start local server");
                return false;
            }
            
            // ShowConsole is changed only for this start and restored afterwards.
            bool showConsole = ShowConsole;
            ShowConsole = p_showConsole;
            await InternalStartProcess();
            ShowConsole = showConsole;
            return true;
        }

        public async void StopLocalServer()
        {
            await StopProcess();
        }
        
        /// <summary>
        /// Handlers are taken from the invocation list and awaited one at a time, since invoking
        /// the event directly would yield only the last handler's task. A throwing handler is
        /// logged as a warning, and the remaining handlers and the physics start still run.
        /// </summary>
        private async Task StartPhysicsProcess()
        {
            if (BeforeStartPhysics != null)
            {
                foreach (BeforeStartPhysicsHandler l_handler in BeforeStartPhysics.GetInvocationList())
                {
                    try
                    {
                        await l_handler(this);
                    }
                    catch (Exception l_e)
                    {
                        Debug.LogWarning("Crash occurred on executing delegate BeforeStartPhysics. Exception : \n" + l_e.Message + "\n" + l_e.StackTrace);
                    }
                }
            }

            await m_xdeScene.StartPhysicAsync();
        }
    }
}
