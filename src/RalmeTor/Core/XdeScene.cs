/*
 * Scene-wide behaviour that holds the physics settings, acts as a singleton and connects Unity
 * objects to the physics server client. Register creates a hidden state-saver child, hooks the
 * server and session connection callbacks and claims the singleton. The persistence helpers all go
 * through RunServerAction. It uses the scene's client in edit mode when one exists; otherwise it
 * opens a temporary connection, pumps it until the action ends and then closes it. Lock helpers
 * surround work with AcquireLock and ReleaseLock. The object lifecycle methods inject through
 * Zenject and activate or deactivate each XdeIdentity below a GameObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using RalmeTor.Core.Component;
using Zenject;
using XdeNetwork;
using System.Threading.Tasks;
using xde_types.core;
using static RalmeTor.Core.RecorderPlayerMode;


namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Xde Scene")]
    public class XdeScene : XdeBehaviour
    {
        /// <summary>
        /// Handlers return a Task so PostConfigure can await them.
        /// </summary>
        public delegate Task ScenePostConfigure();
        public event ScenePostConfigure OnScenePostConfigure;

        #region Singleton
        private static XdeScene s_instance;

        /// <summary>
        /// The cached instance is reused only while it is enabled in the hierarchy; otherwise the
        /// getter searches the scene and caches whatever it finds, which can be null.
        /// </summary>
        public static XdeScene Instance
        {
            get
            {
                if (EnabledInHierarchy(s_instance)) return s_instance;
                s_instance = FindAnyObjectByType<XdeScene>();
                return s_instance;
            }
            // The first enabled instance wins: a second one logs an error and is ignored, while a
            // null or disabled current instance is simply replaced.
            private set
            {
                if (s_instance != value)
                {
                    if (EnabledInHierarchy(s_instance))
                        Debug.LogError($"Another XdeScene already exists on {s_instance}. Ignoring the new one.", s_instance);
                    else s_instance = value;
                }
            }
        }
        #endregion

        #region Settings        
        /// <summary>
        /// Copied into Manager.AutoConnect during Register; when true, ConnectToServer refuses to
        /// run.
        /// </summary>
        [Tooltip("Uncheck in order to allow late network connection")]
        [HideInInspector] public bool autoConnect = true;
        [Tooltip("Start the simulation immediately after play")]
        [HideInInspector] public bool autoStart = true;
        [Tooltip("Integration step (s)")]
        [Min(0)]
        public double timeStep = 0.01; // s.
        /// <summary>
        /// Reset per engine by SetDefaultParameters and overwritten from the server by
        /// GetLMDValueAsync while the simulation is active.
        /// </summary>
        [SerializeField, HideInInspector] public double LMDmax = 0.05; //  m
        [SerializeField, HideInInspector] public double angleTolerance = 0.05; // rad
        /// <summary>
        /// FormerlySerializedAs keeps values saved under the old name; the LMDThreshold getter
        /// migrates it once and then stores -1 as a marker.
        /// </summary>
        [SerializeField, HideInInspector, UnityEngine.Serialization.FormerlySerializedAs("LMDThreshold")] private double obsoleteLMDThreshold = 0.01; // m -- this variable is obsolete
        [SerializeField, HideInInspector] public double voxelSize = 0.02; // m
        [SerializeField, HideInInspector] public double contactPenaltyStiffness = 50000; // N/m
        [SerializeField, HideInInspector] public double gaussSeidelLinearPositionTolerance = defaultLinPosTolerance; // m
        [SerializeField, HideInInspector] public double gaussSeidelAngularPositionTolerance = defaultAngPosTolerance; // rad
        [SerializeField, HideInInspector] public double gaussSeidelLinearVelocityTolerance = defaultLinVelTolerance; // m/s
        [SerializeField, HideInInspector] public double gaussSeidelAngularVelocityTolerance = defaultAngVelTolerance; // rad/s
        [SerializeField, HideInInspector] public int gaussSeidelMinIter = 10;// min numbers of iterations for the Gauss-Seidel solver
        [SerializeField, HideInInspector] public int gaussSeidelMaxIter = XdeScene.defaultMaxGSIter;// max numbers of iterations for the Gauss-Seidel solver
        /// <summary>
        /// Read through North, which normalizes it and falls back to (1, 0) when it is zero.
        /// </summary>
        [SerializeField, HideInInspector] public Vector2 northVector = new Vector2(1, 0); // Used to calculate earth rotation
        [SerializeField, HideInInspector] public double gravity = 9.80665; // m/s2
        [SerializeField, HideInInspector] public timestep_control_mode timeStepControlMode = timestep_control_mode.ADAPTIVE_IMPULSES; // timestep control mode
        [SerializeField, HideInInspector] public double autoSleepThreshold = 0.001; // The kinematic energy limit for a body to be asleep
        [SerializeField, HideInInspector] public bool enableBroadphase = true; // enable broadphase detection
        [SerializeField, HideInInspector, UnityEngine.Serialization.FormerlySerializedAs("slaveAutoStart")] public bool replicaAutoStart = true; // replica automatically join the time flow
        #endregion

        #region expose_common_members
        [Tooltip("Dump scene in .yml file")]
        [HideInInspector]
        public bool dumpScene = false; // Dump scene in .yml file

        /// <summary>
        /// The XdeSyncVar attribute names SimulationStateChanged, which starts or stops physics for
        /// ACTIVE and INACTIVE.
        /// </summary>
        [Header("Simulation")]
        [ReadOnly]
        [XdeSyncVar(nameof(SimulationStateChanged))]
        public SIMULATION_STATE SimulationState;

        [Header("Collision")]
        [Tooltip("Engine used")]
        public collision_solver engine;
        [SerializeField, HideInInspector] public bool embedded;
        [Tooltip("Contact restitution mode")]
        public contact_restitution_mode contactMode;
        [Tooltip("Disregard interpenetration at startup")]
        public bool contactMonitoring;

        [SerializeField, HideInInspector] public double customServerPeriod = 0;

        [SerializeField, HideInInspector] public gvm_direct_solver directSolverType;

        [SerializeField, HideInInspector] public bool enableRigidBodyVelocityMonitoring = false;

        [SerializeField, HideInInspector] public float linearVelocityThreshold;

        [SerializeField, HideInInspector] public float angularVelocityThreshold;

        [SerializeField, HideInInspector] public bool enableAutoSleep = false;

        [SerializeField, HideInInspector] public bool enableTemporalCoherency = false;

        [HideInInspector] public string persistenceSceneCustomSubFolder = null;
        /// <summary>
        /// Empty custom folder in a scene with build index 3 gives "3". An edit-mode scene outside
        /// the build list (-1) gives sceneCountInBuildSettings, e.g. "5" with five scenes.
        /// "C:\data" counts as absolute (longer than 2, colon second), so it logs and falls back
        /// the same way. Any other value goes through RemoveDiacritics.
        /// </summary>
        public string PersistenceSceneSubFolder
        {
            get
            {
                bool is_empty = String.IsNullOrEmpty(persistenceSceneCustomSubFolder);
                bool is_absolute = is_empty == false && persistenceSceneCustomSubFolder.Length > 2 && persistenceSceneCustomSubFolder[1] == ':';
                if (is_absolute)
                {
                    Debug.LogError("XdeScene persistence sub folder cannot be absolute. Use the XsmServerSettings to set an absolute path for the persistence folder", this);
                }
                if (is_empty || is_absolute)
                {
                    int buildIndex = UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex;
                    // While playing, a -1 index is kept and returned as "-1".
                    if (Application.isPlaying == false && buildIndex == -1)
                        buildIndex = UnityEngine.SceneManagement.SceneManager.sceneCountInBuildSettings; // Return last number + 1
                    return buildIndex.ToString();
                }
                return XdeRigidBody.RemoveDiacritics(persistenceSceneCustomSubFolder);
            }
        }

        /// <summary>
        /// Returns default(T) without running postAction when no connection can be opened or the
        /// action faults; postAction runs only on success.
        /// </summary>
        public async static Task<T> RunServerAction<T>(Func<xde.client.XdeClient, Task<T>> action, Action<T> postAction)
        {
            xde.client.XdeClient client = null;
            SuperComponentResolve scr = null;
            // Only in edit mode is the running scene's client reused; in play mode a temporary
            // connection is always opened.
            if (Application.isPlaying == false)
            {
                XdeScene scene = XdeScene.Instance;
                if (scene != null && scene.UnityComponent is UCScene uc_scene)
                {
                    client = uc_scene.Manager.Client;
                }
            }
            if(client == null)
            {
                scr = new SuperComponentResolve();
                if(await scr.InitializeServerConnection() == false)
                {
                    return default;
                }
                client = scr.Client;
            }

            T result = default;
            // With a temporary connection, this loop calls XsmClient.Update and yields each turn
            // so replies are processed; it ends once the task completes or faults.
            if (scr != null)
            {
                Task<T> running = action(client);
                while(running.IsCompleted == false && running.IsFaulted == false)
                {
                    client.XsmClient.Update();
                    await Task.Yield();
                }
                // A faulted action logs the outer and every inner exception, closes the temporary
                // connection and skips postAction.
                if (running.IsFaulted)
                {
                    Debug.LogError("Editor action faulted, error=" + running.Exception.Message);
                    foreach (Exception e in running.Exception.InnerExceptions)
                    {
                        Debug.LogError(e.Message);
                    }
                    scr?.EndResolveComponentsClientSide();
                    return result;
                }
                result = running.Result;
            }
            else
            {
                // The scene's own client is awaited directly, with no manual pumping.
                result = await action(client);
            }
            postAction?.Invoke(result);
            // Closes the temporary connection only when one was opened here.
            scr?.EndResolveComponentsClientSide();
            return result;
        }

        /// <summary>
        /// When the server reports success, every XdeRigidBody found in the loaded scenes is marked
        /// as having deprecated persistence.
        /// </summary>
        public async static Task<bool> RemoveAllPersistenceAsync()
        {
            Func<xde.client.XdeClient, Task<bool>> action = (client) => client.CLEAR_PERSISTENCESAsync();
            Action<bool> postAction = (result) =>
            {
                if (result == true)
                {
                    var rigidBodies = FindObjectsByType<XdeRigidBody>(FindObjectsSortMode.None);
                    foreach (XdeRigidBody rb in rigidBodies)
                    {
                        rb.MarkPersistenceAsDeprecated();
                    }
                }
            };
            return await RunServerAction(action, postAction);
        }

        public async Task<bool> RemoveScenePersistenceAsync(bool allButThisScene)
        {
            // The folder comes from PersistenceSceneSubFolder and allButThisScene is passed
            // through unchanged; post-marking is the same as in RemoveAllPersistenceAsync.
            Func<xde.client.XdeClient, Task<bool>> action = (client) => client.CLEAR_SCENE_PERSISTENCESAsync(PersistenceSceneSubFolder, allButThisScene);
            Action<bool> postAction = (result) =>
            {
                if (result == true)
                {
                    var rigidBodies = FindObjectsByType<XdeRigidBody>(FindObjectsSortMode.None);
                    foreach (XdeRigidBody rb in rigidBodies)
                    {
                        rb.MarkPersistenceAsDeprecated();
                    }
                }
            };
            return await RunServerAction(action, postAction);
        }

        /// <summary>
        /// Only bodies with both useMeshColliderPersistence and deprecatedPersistence are sent;
        /// with none, it returns true without contacting the server.
        /// </summary>
        public async Task<bool> ClearDeprecatedPersistencesAsync()
        {
            xde_types.vector_string rbNames = new xde_types.vector_string();
            rbNames.data = new XSMList<string>();
            var rigidBodies = FindObjectsByType<XdeRigidBody>(FindObjectsSortMode.None);
            foreach (XdeRigidBody rb in rigidBodies)
            {
                if(rb.useMeshColliderPersistence && rb.deprecatedPersistence)
                {
                    rbNames.data.Add(rb.PersistenceFilename);
                }
            }

            if(rbNames.data.Count == 0)
            {
                return true;
            }

            Func<xde.client.XdeClient, Task<xde_types.vector_bool>> action = (client) => client.CLEAR_BODIES_PERSISTENCESAsync(PersistenceSceneSubFolder, rbNames, false);
            // Results line up with the request because the same filter walks the same array in the
            // same order: bodies A (match), B (no match), C (match) read result[0] for A and
            // result[1] for C.
            Action<xde_types.vector_bool> postAction = (result) =>
            {
                int index = 0;
                foreach (XdeRigidBody rb in rigidBodies)
                {
                    if (rb.useMeshColliderPersistence && rb.deprecatedPersistence)
                    {
                        if (result.data[index++] == true)
                        {
                            rb.MarkPersistenceAsDeprecated();
                        }
                    }
                }
            };
            await RunServerAction(action, postAction);

            // Returns true whatever the server answered, and also when RunServerAction failed.
            return true;
        }

        /// <summary>
        /// A null or empty list returns null without contacting the server; the names are copied
        /// into an XSMList, and true is passed as the last argument, unlike the false in
        /// ClearDeprecatedPersistencesAsync.
        /// </summary>
        public async static Task<xde_types.vector_bool> ClearBodiesPersistencesAsync(String subfolder, List<String> rbNames)
        {
            if (rbNames == null || rbNames.Count == 0)
                return null;
            xde_types.vector_string vs = new xde_types.vector_string();
            vs.data = new XSMList<String>(rbNames.Count);
            foreach (var n in rbNames)
            {
                vs.data.Add(n);
            }

            Func<xde.client.XdeClient, Task<xde_types.vector_bool>> action = (client) => client.CLEAR_BODIES_PERSISTENCESAsync(subfolder, vs, true);
            return await RunServerAction(action, null);
        }

        public async static Task<xde_types.vector_pair_string_double> BrowsePersistenceAsync()
        {
            Func<xde.client.XdeClient, Task<xde_types.vector_pair_string_double>> action = (client) => client.BROWSE_PERSISTENCESAsync();
            return await RunServerAction(action, null);
        }

        public async static Task<int> GetPersistenceModeAsync()
        {
            Func<xde.client.XdeClient, Task<int>> action = (client) => client.GET_PERSISTENCE_MODEAsync();

            return await RunServerAction(action, null);
        }

        public async static Task<bool> SetPersistenceModeAsync(persistence_mode mode)
        {
            // The enum is sent as its int value; GetPersistenceModeAsync returns the same raw int.
            Func<xde.client.XdeClient, Task<bool>> action = (client) => client.SET_PERSISTENCE_MODEAsync((int)mode);

            return await RunServerAction(action, null);
        }

        public async Task PostConfigure()
        {
            // With several subscribers, invoking the multicast delegate runs them all but returns
            // only the last one's Task, so only that one is awaited.
            if (OnScenePostConfigure != null)
                await OnScenePostConfigure();
        }

        /// <summary>
        /// Runs on every injection, enabled or not: the saver child is created, injected and handed
        /// to the component before the behaviour registers. Connection callbacks are hooked either
        /// way, but the singleton and AutoConnect are set only when enabled.
        /// </summary>
        [Inject]
        private void Register()
        {
            var go = new GameObject(saverGoName);
            go.transform.parent = this.transform;
            XdeStateSaver saver = go.AddComponent<XdeStateSaver>();
            saver.saveMode = XdeStateSaver.SaveMode.Memory; // Default saveMode.

            // AddComponent does not run Zenject injection, so the saver is injected explicitly.
            m_container.Inject(saver);
            saver.hideFlags = HideFlags.HideInInspector;
            m_component.SetStateSaver(saver);

            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);

            m_client.OnServerConnection += this.OnServerConnectionCb;
            m_client.OnSessionConnection += this.OnSessionConnectionCb;


            if (EnabledInHierarchy(this))
            {
                XdeScene.Instance = this;
                m_component.Manager.AutoConnect = this.autoConnect;
            }
        }

        /// <summary>
        /// Unity's editor Reset lets a newly added scene claim the singleton under the setter's
        /// first-wins rule.
        /// </summary>
        private void Reset()
        {
            XdeScene.Instance = this;
        }

        /// <summary>
        /// Shared by Register, which names the saver child, and OnDestroy, which finds it again.
        /// </summary>
        const string saverGoName = "xsm_physics_save";
        [Inject] RalmeTor.Core.Component.UCScene m_component;
        [Inject] private XdeNetwork.XsmClient m_client;
        [Inject] private DiContainer m_container;
        [Inject] private XdeNetwork.ClientConfig m_config;
        public override RalmeTor.Core.Component.IUnityComponent UnityComponent
        {
            get { return m_component; }
        }

        /// <summary>
        /// m_component is null when injection never happened, and then nothing is torn down; the
        /// saver child is looked up only when the client config is primary.
        /// </summary>
        private void OnDestroy()
        {
            if (m_component != null)
            {
                m_component.UnregisterEvents();
                if (m_config.isPrimary == true)
                {
                    Transform savetr = this.transform.Find(saverGoName);
                    if (savetr != null)
                    {
                        Destroy(savetr);
                    }
                }
            }
        }

        public delegate void SimulationStateChangedHandler(SIMULATION_STATE state);
        /// <summary>
        /// Raised only from SetSimulationState, and only when the state actually changes.
        /// </summary>
        public event SimulationStateChangedHandler SimulationStateChangedEvent;

        /// <summary>
        /// On the first read, a stored legacy value is copied into LMDmax with a warning, but only
        /// for the VOXELS engine. The marker is then set to -1 either way, so a saved 0.01 under
        /// VOXELS turns LMDmax into 0.01 once and later reads just return LMDmax.
        /// </summary>
        public double LMDThreshold
        {
            get
            {
                if (obsoleteLMDThreshold != -1)
                {
                    if (engine == collision_solver.VOXELS)
                    {
                        Debug.LogWarning("The variable LMDThreshold is now deprecated. Use LMDmax instead in the future. Note: LMDmax was just set to the last value of LMDThreshold.");
                        LMDmax = obsoleteLMDThreshold;
                    }
                    obsoleteLMDThreshold = -1;
                }
                return LMDmax;
            }
        }

        public event XsmClient.OnSessionConnectionHandle OnSessionConnection;

        /// <summary>
        /// Forwards the session id to subscribers; as with PostConfigure, only the last handler's
        /// Task is awaited.
        /// </summary>
        private async Task OnSessionConnectionCb(ulong id)
        {
            if (OnSessionConnection != null)
                await OnSessionConnection(id);
        }

        /// <summary>
        /// Manual connection only. It refuses when autoConnect is set, when the network client is
        /// not ready, or when a connection already exists. Otherwise it writes desc into the shared
        /// injected config before asking the manager to connect.
        /// </summary>
        public void ConnectToServer(XdeNetwork.ClientDescription desc)
        {
            if (autoConnect)
            {
                Debug.LogError("The api ConnectToServer cannot be used when autoConnect==true");
                return;
            }

            if (m_client?.xsmClient == null)
            {
                Debug.LogError("not ready to connect");
                return;
            }

            if (m_client.xsmClient.ConnectedToServer)
            {
                Debug.LogWarning("ConnectToServer : already connected to server");
                return;
            }
            m_config.desc = desc;
            m_component.Manager.ConnectToServer();
        }

        public event XsmClient.OnServerConnectionHandle OnServerConnection;

        private async Task OnServerConnectionCb()
        {
            if (OnServerConnection != null)
                await OnServerConnection();
        }

        /// <summary>
        /// Engines other than SOLVER_GJK_EPA and VOXELS keep their contact values, but the
        /// Gauss-Seidel tolerances (1e-4) and iteration limits (10 to 100000) are reset for every
        /// engine.
        /// </summary>
        public void SetDefaultParameters()
        {
            switch (engine)
            {
                case collision_solver.SOLVER_GJK_EPA:
                    contactMode = contact_restitution_mode.COLLINEAR_IMPULSES;
                    LMDmax = 0.05;
                    angleTolerance = 0.05;
                    contactPenaltyStiffness = 50000;
                    break;
                case collision_solver.VOXELS:
                    contactMode = contact_restitution_mode.BILATERAL_LCP;
                    voxelSize = 0.02;
                    LMDmax = 0.01;
                    contactPenaltyStiffness = 50000;
                    break;
                default:
                    break;
            }
            gaussSeidelAngularPositionTolerance = defaultAngPosTolerance;
            gaussSeidelLinearPositionTolerance = defaultLinPosTolerance;
            gaussSeidelAngularVelocityTolerance = defaultAngVelTolerance;
            gaussSeidelLinearVelocityTolerance = defaultLinVelTolerance;
            gaussSeidelMinIter = 10;
            gaussSeidelMaxIter = defaultMaxGSIter;
        }

        /// <summary>
        /// Steps the simulation once per frame while paused; Time.deltaTime is scaled, so a zero
        /// timeScale gives no step.
        /// </summary>
        private void Update()
        {
            if (applicationIsPaused && Time.deltaTime > 0)
            {
                m_component.Manager.StepSimulation();
            }
        }
        const double defaultAngPosTolerance = 1e-4; // rad
        const double defaultLinPosTolerance = 1e-4; // meter
        const double defaultAngVelTolerance = 1e-4; // rad/s
        const double defaultLinVelTolerance = 1e-4; // m/s
        const int defaultMaxGSIter = 100000;// max numbers of iterations for the Gauss-Seidel solver

        /// <summary>
        /// Without a component the value is stored locally. Otherwise it is stored only after the
        /// server accepts it, and a refusal returns false with timeStep unchanged.
        /// </summary>
        public async Task<bool> SetTimeStepAsync(double newTimeStep)
        {
            if (m_component == null || m_component == null)
            {
                timeStep = newTimeStep;
                return true;
            }
            if (await m_component.ClientComponent.call_setPhysicalTimeStepAsync(newTimeStep))
            {
                timeStep = newTimeStep;
                return true;
            }
            return false;
        }

        /// <summary>
        /// States other than ACTIVE and INACTIVE are ignored; both branches are async void, so this
        /// returns before physics has started or stopped.
        /// </summary>
        public void SimulationStateChanged(SIMULATION_STATE newState)
        {
            if (newState == SIMULATION_STATE.ACTIVE)
                StartPhysic();
            else if (newState == SIMULATION_STATE.INACTIVE)
                StopPhysic();
        }

        /// <summary>
        /// Assigning the same state again does nothing and raises no event; this does not itself
        /// call SimulationStateChanged.
        /// </summary>
        public void SetSimulationState(SIMULATION_STATE newState)
        {
            if (SimulationState == newState)
                return;

            SimulationState = newState;
            SimulationStateChangedEvent?.Invoke(newState);
        }

        public async Task<int> PauseSimulation()
        {
            return await m_component.Manager.Client.PAUSE_SIMULATIONAsync();
        }

        public async Task<int> ResumeSimulation()
        {
            return await m_component.Manager.Client.RESUME_SIMULATIONAsync();
        }

        public async Task<int> EnableScheduling(bool enabled)
        {
            return await m_component.Manager.Client.ENABLE_SCHEDULINGAsync(enabled);
        }

        /// <summary>
        /// Fire-and-forget wrapper: callers cannot await it or catch its exceptions.
        /// </summary>
        public async void StartPhysic()
        {
            await StartPhysicAsync();
        }

        public async Task StartPhysicAsync()
        {
            // Start is requested only from INACTIVE; any other state makes this a no-op.
            if (SimulationState == SIMULATION_STATE.INACTIVE)
            {
                await m_component.StartPhysic();
            }
        }

        public async void StopPhysic()
        {
            await StopPhysicAsync();
        }

        public async Task StopPhysicAsync()
        {
            // Stop is skipped when m_component is null.
            if (m_component != null) // Can occur when closing the app.
                await m_component.StopPhysic();
        }

        public async Task<bool> AcquireLock()
        {
            return await m_component.Manager.LockPhysic();
        }

        // This lock will won't be robusted on server side if a client disconnect while waiting the lock ack
        public async Task<bool> AcquireTopLevelLock()
        {
            // Differs from AcquireLock only by passing true to LockPhysic.
            return await m_component.Manager.LockPhysic(true);
        }

        /// <summary>
        /// Release runs when f completes, and also if f throws.
        /// </summary>
        public async Task RunWithLockAsync(Func<Task> f)
        {
            // The bool from AcquireLock is not checked, so f runs and ReleaseLock is awaited
            // whatever it returns.
            await AcquireLock();
            try
            {
                await f();
            }
            finally
            {
                await ReleaseLock();
            }
        }

        /// <summary>
        /// Blocking variant: it starts the locked work, then spins on the calling thread calling
        /// XsmClient.Update until the task finishes. The thread is held the whole time. A fault is
        /// rethrown as the task's AggregateException.
        /// </summary>
        public void RunWithLock(Func<Task> f)
        {
            var t = new Func<Task>(async () =>
            {
                await AcquireLock();
                try
                {
                    await f();
                }
                finally
                {
                    await ReleaseLock();
                }
            })();
            while (t.IsCompleted == false)
            {
                m_component.Manager.Client.XsmClient.Update();
            }
            if (System.Threading.Tasks.TaskStatus.Faulted == t.Status)
                throw t.Exception;
        }

        public async Task ReleaseLock()
        {
            await m_component.Manager.UnlockPhysic();
        }

        /// <summary>
        /// Instantiate an XdeBehaviour on a GameObject
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="go"></param>
        /// <returns></returns>
        public T InstantiateXdeBehaviour<T>(GameObject go) where T : UnityEngine.Component
        {
            // AddComponent does not inject, so the container is applied here so [Inject] fields
            // and methods such as Register run.
            T res = go.AddComponent<T>();
            m_container.Inject(res);
            return res;
        }

        /// <summary>
        /// Instantiate a GameObject on the scene
        /// </summary>
        /// <param name="go"></param>
        /// <returns></returns>
        public GameObject InstantiateGameObject(GameObject go)
        {
            GameObject res = GameObject.Instantiate(go);
            // The clone is injected and its identities activated before it is returned.
            ActivateGameObject(res);
            return res;
        }


        /// <summary>
        /// Activate a GameObject on the scene 
        /// </summary>
        /// <param name="go"></param>
        /// <returns></returns>
        public void ActivateGameObject(GameObject go)
        {
            // Init Activate the objects on the scene.
            m_container.InjectGameObject(go);
            // Runs after injection; GetComponentsInChildren without an argument skips inactive
            // children.
            var identities = go.GetComponentsInChildren<XdeIdentity>();
            foreach (XdeIdentity id in identities)
            {
                id.ActivateIdentity();
            }
        }

        public async void DeactivateGameObject(GameObject go, bool includeInactive = false)
        {
            await DeactivateGameObjectAsync(go, includeInactive);
        }

        public async Task DeactivateGameObjectAsync(GameObject go, bool includeInactive = false)
        {
            // Every XdeBehaviour's component is unregistered from the manager first; then
            // identities are deactivated one at a time, each awaited before the next.
            // includeInactive applies to both searches.
            var branch = go.GetComponentsInChildren<XdeBehaviour>(includeInactive);
            for (int i = 0; i < branch.Length; i++)
            {
                m_component.Manager.UnRegisterComponent(branch[i].UnityComponent);
            }

            var ids = go.GetComponentsInChildren<XdeIdentity>(includeInactive);
            for (int i = 0; i < ids.Length; ++i)
            {
                await ids[i].DeactivateIdentityAsync();
            }
        }

        public async void DestroyGameObject(GameObject go, bool includeInactive = false)
        {
            await DestroyGameObjectAsync(go, includeInactive);
        }
        public async Task DestroyGameObjectAsync(GameObject go, bool includeInactive = false)
        {
            await DeactivateGameObjectAsync(go, includeInactive);
            // destroy the object itself:
            UnityEngine.Object.DestroyImmediate(go);
        }

        public GameObject SpawnNetworkObject(GameObject prefab, ref byte[] identity_data)
        {
            // instantiate:
            GameObject clone = UnityEngine.Object.Instantiate(prefab);
            // spawn instance across the network:
            m_container.InjectGameObject(clone);
            // Locally activated identity ids are serialized into identity_data, sized by
            // vector_int's own size function; SpawnRemoteNetworkObject reads back the same format.
            var ids = XdeIdentity.ActivateLocalIdentities(clone);
            xde_types.vector_int v = new xde_types.vector_int();
            v.data = ids;
            int size = xde_types.xde_vector_int.size(ref v);
            identity_data = new byte[size];
            xde_types.xde_vector_int.serialize(identity_data, v);
            return clone;
        }
        public GameObject SpawnRemoteNetworkObject(GameObject prefab, byte[] identity_data)
        {
            // instantiate:
            GameObject clone = UnityEngine.Object.Instantiate(prefab);
            // spawn instance across the network:
            m_container.InjectGameObject(clone);
            var v = new xde_types.vector_int();
            // Decodes the ids written by SpawnNetworkObject and activates the clone's identities
            // with them.
            xde_types.xde_vector_int.deserialize(identity_data, ref v);
            XdeIdentity.ActivateRemoteIdentities(clone, v.data);
            return clone;
        }

        public bool ApplicationIsPaused
        {
            get => applicationIsPaused;
            set => applicationIsPaused = value;
        }


        public void WriteLMDValue()
        {
            // Writes only while the simulation is ACTIVE; otherwise nothing is sent.
            if (SimulationState == SIMULATION_STATE.ACTIVE)
                m_component.Write();
        }

        /// <summary>
        /// Only in play mode with an ACTIVE simulation is the server queried and the answer cached
        /// into LMDmax; otherwise the local value is returned.
        /// </summary>
        public async Task<double> GetLMDValueAsync()
        {
            if (Application.isPlaying)
            {
                if (this.SimulationState == SIMULATION_STATE.ACTIVE)
                {
                    LMDmax = await m_component.ClientComponent.call_getLMDThresholdAsync();
                }
            }
            return LMDmax;
        }


        #region Updates
        /// <summary>
        /// Set through ApplicationIsPaused and read by Update to decide on per-frame stepping.
        /// </summary>
        private bool applicationIsPaused = false;

        /// <summary>
        /// Maps the 2D vector onto the XZ plane: northVector (0, 2) normalizes to (0, 1) and
        /// becomes (0, 0, 1).
        /// </summary>
        public Vector3 North
        {
            get
            {
                Vector2 v = northVector.sqrMagnitude > 0 ? northVector.normalized : new Vector2(1, 0);
                return new Vector3(v.x, 0, v.y);
            }
        }

        /// <summary>
        /// With North (1, 0, 0), the cross product with up is (0, 0, 1), so Direction is the
        /// identity. The result is then just the rotation that turns forward onto up.
        /// </summary>
        public Quaternion EarthRotation
        {
            get
            {
                Vector3 North = this.North;
                Vector3 WorldUp = Vector3.up;
                Quaternion Direction = Quaternion.LookRotation(Vector3.Cross(North, WorldUp), WorldUp); // Direction of the earth
                Quaternion TransformUpAdjust = Quaternion.FromToRotation(Vector3.forward, Vector3.up); // To b a stable rotation
                return Direction * TransformUpAdjust;
            }
        }

        /// <summary>
        /// Null until m_component has been injected.
        /// </summary>
        public XsmSceneManager Manager 
        {
            get  {  
                if(m_component == null)
                    return null;
                return m_component.Manager;
            }
        }

        #endregion
        #endregion
    }
}
