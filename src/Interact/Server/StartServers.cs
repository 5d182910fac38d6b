/*
 * Decides how the simulation client and its helper server processes start for this scene, then
 * starts them. In single-player it fills the XdeServer's client description (primary, player_1,
 * then command-line overrides) and starts every auto-start server at once. In multiplayer it
 * switches to an external physics server, mutes every audio listener and waits for a player to be
 * picked in a pop-up before doing the same with that player's id and connection settings. Servers
 * start one after another, the XdeServer first and physics last, and a BeforeStartPhysics handler
 * prepares scene objects, cullers, audio and joint checks just before physics runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Interact.Simulation;
using Interact.UserManagement;
using UnityEngine;
using RalmeTor.Core;
using XdeNetwork;
using Debug = UnityEngine.Debug;

#pragma warning disable 4014
namespace Interact.Server
{
    public class StartServers : MonoBehaviour
    {
        /// <summary>
        /// Embedded runs the physics server inside this process, External connects to a separate
        /// one; Start forces External in multiplayer.
        /// </summary>
        [SerializeField]
        private PhysicsServerMode m_physicsServerMode = PhysicsServerMode.Embedded;

        [SerializeField]
        private XdeServer m_xdeServer;
        [SerializeField]
        private StartXr m_startXr;
        
        [Space]
        [SerializeField]
        private GameObject m_playerSelectionPopUpPrefab;
        /// <summary>
        /// Set by ShowPlayerSelectionPopUp and destroyed in OnPlayerSelected once a player is
        /// chosen.
        /// </summary>
        private PlayerSelector m_playerSelectionPopUp;
        
        [Zenject.Inject]
        private ClientConfig m_clientConfig;

        public PhysicsServerMode PhysicsServerMode
        {
            get => m_physicsServerMode;
            set => m_physicsServerMode = value;
        }

        public XdeServer XdeServer => m_xdeServer;


        public void OnEnable()
        {
            // The handler runs each time the XdeServer is about to start physics; OnDisable
            // removes it again through the manager's StartServers instance.
            m_xdeServer.BeforeStartPhysics += BeforeStartPhysics;
        }

        public void OnDisable()
        {
            // Unsubscribes only when InteractPhysicsManager.Instance exists; otherwise the handler
            // stays attached.
            if (InteractPhysicsManager.Instance != null)
                InteractPhysicsManager.Instance.StartServers.XdeServer.BeforeStartPhysics -= BeforeStartPhysics;
        }

        /// <summary>
        /// Zenject calls this inject method after injecting fields, so m_clientConfig is already
        /// set here. Multiplayer scenes are not touched because Start switches them to External.
        /// </summary>
        [Zenject.Inject]
        private void SetEmbedded()
        {
            if (!m_xdeServer.IsMultiplayer)
            {
                if (PhysicsServerMode == PhysicsServerMode.Embedded)
                {
                    // The flag is written both into the injected config and into the server's own
                    // client description so both agree on the mode.
                    m_clientConfig.desc.useEmbeddedServer = true;
                    XdeServer.ClientDescription.useEmbeddedServer = true;
                    
                    // The embedded server gets a log file under the persistent data path and the
                    // license signature as its TOTP before it starts.
                    XsmZMQServer.s_embeddedServerLog = Path.Combine(Application.persistentDataPath, "embedded_server.log");
                    string l_signature;
                    LicenseSignature.GetSignature(out l_signature);
                    XsmZMQServer.s_totp = l_signature;
                }
                else if (PhysicsServerMode == PhysicsServerMode.External)
                {
                    m_clientConfig.desc.useEmbeddedServer = false;
                    XdeServer.ClientDescription.useEmbeddedServer = false;
                }
            }
        }

        /// <summary>
        /// Multiplayer defers configuration and server start to OnPlayerSelected; single-player
        /// does both immediately.
        /// </summary>
        private void Start()
        {
            if (m_xdeServer.IsMultiplayer)
            {
                PhysicsServerMode = PhysicsServerMode.External;
                
                // Every listener is muted until a player is chosen; SetupXdeMultiplayer and later
                // EnableAudioListeners turn the chosen player's listener back on.
                DisableAudioListeners();
                ShowPlayerSelectionPopUp();
            }
            else
            {
                SetupXdeSinglePlayer(XdeServer);
                AutoStartServers();
            }
        }

        /// <summary>
        /// async void, so callers cannot await it; in OnPlayerSelected the OpenXR start runs while
        /// servers are still starting.
        /// </summary>
        private async void AutoStartServers()
        {
            // Collects the other auto-start servers under this object; the XdeServer is left out
            // because it is started first on its own.
            IEnumerable<AServer> l_servers = gameObject.GetComponentsInChildren<AServer>()
                                                       .Where(p_s => p_s.AutoStart && p_s != XdeServer);
            
            // Starts all servers
            bool l_autoStartPhysics = XdeServer.AutoStartPhysics;
            // Physics auto-start is switched off during startup so XdeServer.OnAfterStartProcess
            // only connects; physics is started below once every other server is running. Example:
            // AutoStart true and AutoStartPhysics true gives connect, start the rest, restore the
            // flag, then StartPhysics.
            XdeServer.AutoStartPhysics = false;
            
            if (XdeServer.AutoStart)
                await StartServer(XdeServer);
            
            foreach (AServer i_server in l_servers)
                await StartServer(i_server);
            
            // When either flag is false, AutoStartPhysics stays false after this method.
            if (XdeServer.AutoStart & l_autoStartPhysics)
            {
                XdeServer.AutoStartPhysics = true;
                await XdeServer.StartPhysics();
            }
        }

        private void DisableAudioListeners()
        {
            // Disables audio listeners of all players
            AudioListener[] l_audioListeners = FindObjectsByType<AudioListener>(FindObjectsSortMode.None);

            foreach (AudioListener i_audioListener in l_audioListeners)
                i_audioListener.enabled = false;
        }

        private void ShowPlayerSelectionPopUp()
        {
            // Spawns the player pop up
            GameObject l_g = Instantiate(m_playerSelectionPopUpPrefab);
            
            // The pop-up receives every PlayerInfo in the scene and a reference back to this
            // component.
            m_playerSelectionPopUp = l_g.GetComponent<PlayerSelector>();
            m_playerSelectionPopUp.PlayerInfos = FindObjectsByType<PlayerInfo>(FindObjectsSortMode.None);
            m_playerSelectionPopUp.ServerManager = this;
            m_playerSelectionPopUp.OnPlayerSelected += OnPlayerSelected;
        }

        /// <summary>
        /// Called by the pop-up with the chosen player; the pop-up's whole root object is destroyed
        /// first.
        /// </summary>
        private async void OnPlayerSelected(
            PlayerInfo p_playerInfo,
            PlayerConnectionSettings p_settings)
        {
            // Destroy the player pop-up
            if (m_playerSelectionPopUp)
                Destroy(m_playerSelectionPopUp.transform.root.gameObject);
            
            // Configuration must come before AutoStartServers because starting the XdeServer reads
            // the client description and connection settings.
            SetupXdeMultiplayer(m_xdeServer, p_playerInfo, p_settings);
            AutoStartServers();
            
            if (p_playerInfo.DisplayDevice == DisplayDevice.HMD)
                await m_startXr.StartOpenXr(p_playerInfo);
        }

        /// <summary>
        /// Returns false when the target is already started or connected, otherwise starts it. An
        /// XdeServer that is a replica, or that runs with an embedded physics server, gets no
        /// process of its own: only its start hooks run, which show the loading screen, connect the
        /// client and may start physics.
        /// </summary>
        public async Task<bool> StartServer(AServer p_server)
        {
            // Avoid starting a replica as local server
            if (p_server is XdeServer l_xdeServer 
                && (!l_xdeServer.ClientDescription.isPrimary 
                    || PhysicsServerMode == PhysicsServerMode.Embedded))
            {
                if (l_xdeServer.IsClientConnected)
                {
                    Debug.LogError($"[INTERACT] Client {l_xdeServer.name} is already connected.", l_xdeServer);
                    return false;
                }
                
                await l_xdeServer.OnBeforeStartProcess();
                await l_xdeServer.OnAfterStartProcess();

                return true;
            }

            // Other servers, and a primary XdeServer with an external physics server, launch a
            // process through StartProcess.
            if (p_server.IsStarted)
            {
                Debug.LogError($"[INTERACT] Server {p_server.name} is already started.", p_server);
                return false;
            }

            return await p_server.StartProcess();
        }
        
        /// <summary>
        /// Logs and returns false when the server is not started; otherwise awaits its stop and
        /// returns true.
        /// </summary>
        public async Task<bool> StopServer(AServer p_server)
        {
            if (!p_server.IsStarted)
            {
                Debug.LogError($"[INTERACT] Server {p_server.name} is not started.", p_server);
                return false;
            }

            await p_server.StopProcess();
            return true;
        }

        /// <summary>
        /// Runs before physics starts, in this order: re-activates rigid bodies (single-player
        /// only), culls network objects, picks the audio listener, then warns about joints on
        /// static objects.
        /// </summary>
        private async Task BeforeStartPhysics(XdeServer p_server)
        {
            if (!p_server.IsMultiplayer)
                await ActivateXdeObjects();
            
            ActivateCullers();
            
            EnableAudioListeners(p_server);

            CheckForStaticJoints();
        }

        private void CheckForStaticJoints()
        {
            // Only warns; the exact runtime type is compared, so XdeFixedJoint itself is the only
            // joint accepted on a static object.
            XdeJoint[] l_joints = FindObjectsByType<XdeJoint>(FindObjectsSortMode.None);
            foreach (XdeJoint i_joint in l_joints)
            {
                // check if the joint is on a static game object
                if (i_joint.gameObject.isStatic && i_joint.GetType() != typeof(XdeFixedJoint))
                    Debug.LogWarning(i_joint.gameObject.name + " has a non-fixed joint attached to a static object. This will not work in the simulation.");
            }
        }

        /// <summary>
        /// Includes inactive bodies; each body is deactivated and awaited, then activated again,
        /// one body at a time.
        /// </summary>
        private async Task ActivateXdeObjects()
        {
            XdeScene l_xdeScene = InteractPhysicsManager.Instance.XdeScene;

            XdeRigidBody[] l_bodies = FindObjectsByType<XdeRigidBody>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (XdeRigidBody i_body in l_bodies)
            {
                await l_xdeScene.DeactivateGameObjectAsync(i_body.gameObject, true);
                l_xdeScene.ActivateGameObject(i_body.gameObject);
            }
        }

        /// <summary>
        /// Only cullers whose cullAtAwake is false are culled here, just before physics starts.
        /// </summary>
        public void ActivateCullers()
        {
            XdeNetworkCuller[] l_culler = FindObjectsByType<XdeNetworkCuller>(FindObjectsSortMode.None);
            
            for (int i = 0; i < l_culler.Length; ++i)
                if (!l_culler[i].cullAtAwake)
                    l_culler[i].Cull();
        }

        /// <summary>
        /// Parses the player number from an id of the form player_N and enables only that player's
        /// listener. Example: "player_2" splits into two parts, so the number is 2 and every other
        /// PlayerInfo's listener is disabled; "player" or "player_a_b" fails the split check and
        /// logs an error. int.Parse throws on a non-numeric suffix such as "player_x".
        /// </summary>
        private void EnableAudioListeners(XdeServer p_server)
        {
            ClientDescription l_desc = p_server.ClientDescription;
            
            if (l_desc.id.Split("_").Length != 2)
            {
                Debug.LogError("[INTERACT] Invalid player id " + l_desc.id + " - expected format is player_#. Simulation may not work as expected.", gameObject);
                return;
            }

            int l_playerId = int.Parse(l_desc.id.Split("_")[1]);
            
            PlayerInfo[] l_playerInfos = FindObjectsByType<PlayerInfo>(FindObjectsSortMode.None);

            foreach (PlayerInfo i_player in l_playerInfos)
            {
                AudioListener l_audioListener = i_player.GetComponentInChildren<AudioListener>();
                if (l_audioListener)
                    l_audioListener.enabled = i_player.PlayerId == l_playerId;
            }
        }

        /// <summary>
        /// Kills every running process with these names on the machine, not only those this
        /// component started.
        /// </summary>
        public static void KillPersistentProcesses()
        {
            foreach (Process l_process in Process.GetProcessesByName("run_server"))
            {
                l_process.Kill();
            }
            
            foreach (Process l_process in Process.GetProcessesByName("run_art_server"))
            {
                l_process.Kill();
            }
            
            foreach (Process l_process in Process.GetProcessesByName("run_optitrack_server"))
            {
                l_process.Kill();
            }
        }

        /// <summary>
        /// Single-player is the primary client with id and role player_1 unless command-line
        /// arguments override them.
        /// </summary>
        private static void SetupXdeSinglePlayer(XdeServer p_server)
        {
            p_server.ClientDescription.isPrimary = true;
            p_server.ClientDescription.id = "player_1";
            p_server.ClientDescription.role = "player_1";
            
            // Override with settings if specified
            SetupClientFromCommandArgs(p_server);
        }

        private static void SetupXdeMultiplayer(
            XdeServer p_server, 
            PlayerInfo p_selectedPlayer,
            PlayerConnectionSettings p_settings)
        {
            
            // Player 1 is primary and every other player is a replica; the role always equals the
            // id.
            int l_id = p_selectedPlayer.PlayerId;
            p_server.ClientDescription.isPrimary = l_id == 1;
            p_server.ClientDescription.id = $"player_{l_id}";
            p_server.ClientDescription.role = p_server.ClientDescription.id;

            if (!p_server.ClientDescription.isPrimary)
                Debug.Log("Multiplayer simulation starting, waiting for host ...");
            
            p_server.ConnectionSettings.serverAddress = p_settings.Host;
            p_server.ConnectionSettings.location = p_settings.Path;
            p_server.ConnectionSettings.serverRealm = p_settings.Realm;
            
            // HOST uses the entered port, parsed with int.Parse, and plain ws; CLIENT uses the
            // standard port of the chosen scheme, 443 with wss or 80 with ws.
            if (p_settings.NetworkMode == NetworkMode.HOST)
            {
                p_server.ConnectionSettings.serverPort = int.Parse(p_settings.Port);
                p_server.ConnectionSettings.useWss = false;
            }
            else if (p_settings.NetworkMode == NetworkMode.CLIENT)
            {
                bool l_secure = p_settings.UseSecure;
              
                p_server.ConnectionSettings.serverPort = l_secure ? 443 : 80;
                
                p_server.ConnectionSettings.useWss = l_secure;
            }
            
            // enable player listener
            p_selectedPlayer.GetComponentInChildren<AudioListener>().enabled = true;
            
            // set default layer
            PlayerInfo[] l_playerInfos = FindObjectsByType<PlayerInfo>(FindObjectsSortMode.None);
            // Skinned meshes of every non-selected player move to the Default layer; the selected
            // player's renderers keep their layer.
            foreach (PlayerInfo l_info in l_playerInfos)
            {
                if (l_info != p_selectedPlayer)
                {
                    int l_defaultLayer = LayerMask.NameToLayer("Default");
                    SkinnedMeshRenderer[] l_renderers = l_info.GetComponentsInChildren<SkinnedMeshRenderer>();

                    foreach (SkinnedMeshRenderer l_renderer in l_renderers)
                    {
                        l_renderer.gameObject.layer = l_defaultLayer;
                    }
                }
            }
            
            // Override with settings if specified
            SetupClientFromCommandArgs(p_server);
        }

        /// <summary>
        /// Each argument is matched with Contains, so a flag is found anywhere in it, and its value
        /// is everything after the last "=". Later arguments overwrite earlier ones.
        /// </summary>
        private static void SetupClientFromCommandArgs(XdeServer p_server) 
        {
            string[] l_args = Environment.GetCommandLineArgs();
            
            foreach (string i_arg in l_args)
            {
                if (i_arg.Contains("-slave"))
                    UnityEngine.Debug.LogWarning("-slave is deprecated, use -client or -replica instead");
                
                if (i_arg.Contains("-slave") || i_arg.Contains("-client") || i_arg.Contains("-replica"))
                    p_server.ClientDescription.isPrimary = false;
                
                if (i_arg.Contains("-id"))
                {
                    // expect template -x=..., therefore find "="!
                    int l_substringLoc = i_arg.LastIndexOf("=", StringComparison.Ordinal); // expect template -x=..., therefore find "="
                    
                    if (l_substringLoc != -1)
                        p_server.ClientDescription.id = i_arg.Substring(l_substringLoc + 1);
                }
                
                if (i_arg.Contains("-role"))
                {
                    // expect template -x=..., therefore find "="
                    int l_substringLoc = i_arg.LastIndexOf("=", StringComparison.Ordinal);
                    
                    if (l_substringLoc != -1)
                        p_server.ClientDescription.role = i_arg.Substring(l_substringLoc + 1);
                }
                
                // Example: "-server=host:9000" has "=" at 7 and ":" at 12, so the address is
                // Substring(8, 4) = "host" and the port parses to 9000.
                if (i_arg.Contains("-server"))   // address is in template -server=ip:port
                {
                    int l_addressSubstringStart = i_arg.LastIndexOf("=", StringComparison.Ordinal);
                    int l_portSubstringStart = i_arg.LastIndexOf(":", StringComparison.Ordinal);

                    p_server.ConnectionSettings.serverAddress = i_arg.Substring(
                        l_addressSubstringStart + 1,
                        l_portSubstringStart - l_addressSubstringStart - 1);
                    p_server.ConnectionSettings.serverPort = int.Parse(i_arg.Substring(l_portSubstringStart + 1));
                }
                
                if (i_arg.Contains("-location"))    // location is expected to start with "/"
                {
                    int l_substringIndex = i_arg.LastIndexOf("=", StringComparison.Ordinal);
                    p_server.ConnectionSettings.location = i_arg.Substring(l_substringIndex + 1);;
                }
                if (i_arg.Contains("-realm"))
                {
                    int substringIndex = i_arg.LastIndexOf("=", StringComparison.Ordinal);
                    p_server.ConnectionSettings.serverRealm = i_arg.Substring(substringIndex + 1);
                }
            }
        }

        /// <summary>
        /// Unity calls Reset in the editor when the component is added or reset, filling the server
        /// reference from a child.
        /// </summary>
        private void Reset()
        {
            m_xdeServer = GetComponentInChildren<XdeServer>();
        }
    }
}
#pragma warning restore 4014
