/*
 * Drives the client side of a simulation run against the physics server through Zenject's
 * initialize, tick and dispose calls. A server connection triggers OnConnectedToServer, which can
 * call StartPhysic. StartPhysic moves the state to LOADING and orders, creates and configures
 * components in PrepareClientSide. On the primary it then uploads meshes and the scene and
 * creates, configures and registers components on the server before CompleteServerStart starts the
 * simulation; replicas wait for ComponentsRegistered instead. Once the start is DONE, Tick pumps
 * messages, reads component states and interpolates bodies, and StopPhysic or CleanupFailedLoading
 * destroy components in reverse order.
 */
using UnityEngine;
using System.Threading.Tasks;
using xde.client;
using System;
using System.Collections.Generic;
using System.Linq;
using RalmeTor.Core.Component;
using xde.client.core;
using RalmeTor.Core.Utils;
using Zenject;
using XdeNetwork;
using p = xde.client;
using px = xde.client.core;
using System.Collections.Concurrent;
using UnityEngine.Serialization;

namespace RalmeTor.Core
{
    public  class XsmSceneManager : IInitializable, ITickable, IDisposable
    {
        [Inject]
        ClientConfig client_config;
        [Inject]
        XsmClient m_client;
        [Inject]
        XdeInterpolation m_interpolation;
        [Inject]
        XdeStopWatchManager m_watch_manager;
        [Inject]
        XdeAutoReduction m_auto_reduction;
        private XdeStopWatch m_read_watch;
        /// <summary>
        /// Keyed by the id each component reports through ICComponent.getId(), and rebuilt on every
        /// PrepareClientSide.
        /// </summary>
        private Dictionary<long, IUnityComponent> componentMap;
        /// <summary>
        /// The body and collider maps are only created in PrepareClientSide, so registering or
        /// looking up bodies and colliders needs a prepared run. Each start replaces both maps with
        /// empty ones.
        /// </summary>
        private Dictionary<p.core.Body, XdeBody> bodyMap;
        private Dictionary<p.core.Collider, XdeMeshCollider> colliderMap;
        private float startPhyTime;
        /// <summary>
        /// Nesting depth of LockPhysic; only the step between 0 and 1 sends a request to the
        /// server.
        /// </summary>
        private int lockLevel;

        public bool dumpScene;
        public XdeStateSaver stateSaver;

        // internal use
        private List<IUnityComponent> m_components = new List<IUnityComponent>();
        public delegate void LogPublisher(string value);

        SIMULATION_STATE m_state;
        /// <summary>
        /// Set by StepSimulation and consumed by the next Tick once the start is DONE.
        /// </summary>
        bool stepping;
        enum STARTING_STATE {OFF, RUNNING, DONE, FAILED};
        /// <summary>
        /// Tick only steps or reads states while this is DONE.
        /// </summary>
        STARTING_STATE starting_state;

        [FormerlySerializedAs("slaveAutoStart")]
        private bool replicaAutoStart = true;
        private bool autoStart = true;
        private bool autoConnect = true;
        private bool connected = false;
        private bool startInPausedMode  = false;
        // External usage
        public delegate Task SimulationStartedHandler();
        public delegate Task SimulationEndedHandler();
        public delegate void SimulationLoadingHandler();
        public delegate Task PostconfigurationHandler();

        public event SimulationStartedHandler SimulationStarted;
        public event SimulationEndedHandler SimulationEnded;
        public event SimulationLoadingHandler SimulationLoadingStart;
        public event SimulationLoadingHandler SimulationLoadingEnd;

        /// <summary>
        /// This event is triggered after the simulation has been configured but has not starting yet.
        /// This can be useful for subscribers who don't want to handle components destruction/creation
        /// themselves but still need to execute instructions after the simulation has been configured
        /// especially if the components shouldn't start moving right away.
        /// The function execution will be blocking and the simulation will start after all the subscribers
        /// are done with their job.
        /// </summary>
        public event PostconfigurationHandler OnPostConfiguration;
        public event LogPublisher LogReport;

        /// <summary>
        /// Zenject calls this after field injection, so m_client is already set when the connection
        /// handler is attached.
        /// </summary>
        [Inject]
        public void PostInject() {
            m_read_watch = new XdeStopWatch(m_watch_manager, "scene update");
            m_client.OnServerConnection += OnConnectedToServer;
        }

        public bool ServerOK {
            get {
                return m_client != null && m_client.serverOK;
            }
        }

        public  p.XdeClient Client
        {
            get {
                return m_client.client;
            }
        }

        public Dictionary<long, IUnityComponent> ComponentMap {
            get { return componentMap;}
        }

        public float StartingPhyTime {
            get { return startPhyTime; }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException when the collider is already registered in this
        /// run, and RegisterBody behaves the same for bodies.
        /// </summary>
        public void RegisterCollider(p.core.Collider ccoll, XdeMeshCollider xcoll) {
            colliderMap.Add(ccoll, xcoll);
        }

        public void RegisterBody(p.core.Body cbody, XdeBody sbody) {
            bodyMap.Add(cbody, sbody);
        }

        /// <summary>
        /// Returns null for objects that were not registered in the current run.
        /// </summary>
        public XdeMeshCollider GetCollider(p.core.Collider coll) {
            if (colliderMap.ContainsKey(coll))
                return colliderMap[coll];
            return null;
        }

        public XdeBody GetBody(p.core.Body body) {
            if (bodyMap.ContainsKey(body))
                return bodyMap[body];
            return null;
        }

        public int NumComponents
        {
            get { return m_components.Count; }
        }

        public bool AutoStart {
            get { return autoStart; }
            set { autoStart = value; }
        }

        public bool ReplicaAutoStart {
            set { replicaAutoStart = value; }
        }

        public bool AutoConnect {
            set { autoConnect = value; }
        }

        public bool StartInPausedMode {
            set { startInPausedMode = value; }
        }

        public SIMULATION_STATE SimulationState {
            get { return m_state;}
        }


        public void RegisterComponent(IUnityComponent c) {
            m_components.Add(c);
        }

        public void UnRegisterComponent(IUnityComponent c) {
            m_components.Remove(c);
        }

        /// <summary>
        /// Connects immediately unless AutoConnect was set to false before Zenject initialized this
        /// object.
        /// </summary>
        public void Initialize() {
            Application.runInBackground = true; // for char to work when using css.
            if (autoConnect) {
                ConnectToServer();
            }
        }

        public void ConnectToServer() {
            m_client.TryServerConnection();
        }

        private bool isPrimary() {
            return client_config.isPrimary;
        }

        private bool isReplica() {
            return client_config.isReplica;
        }

        /// <summary>
        /// Builds a deterministic component order so that client and server assign matching
        /// component ids, then creates and configures the components in that order and maps them by
        /// id. Components are grouped by behaviour Id in ascending order. Inside a group they are
        /// ordered by Unity instance id compared as a string, so "100" sorts before "25".
        /// Components without a behaviour go into group -2, which sorts before -1 and every
        /// positive Id.
        /// </summary>
        private void PrepareClientSide()
        {
          try {
                colliderMap = new Dictionary<p.core.Collider, XdeMeshCollider>();
                bodyMap = new Dictionary<p.core.Body, XdeBody>();
                m_client.client.Clear();
                componentMap = new Dictionary<long, IUnityComponent> (m_components.Count);
                UCWeldableJoint.ResetWelder();
                m_auto_reduction.ResolveKinematicGraphReduction(true);
                SortedDictionary<int, SortedDictionary<string,IUnityComponent>> sortbehaviour = new SortedDictionary<int, SortedDictionary<string,IUnityComponent>>();
                foreach (var u in m_components) {
                    if (u.GetBehaviour() != null){
                        int behaviorId = u.GetBehaviour().Id;
                        if (!sortbehaviour.ContainsKey(behaviorId)){
                            sortbehaviour.Add(behaviorId,new SortedDictionary<string,IUnityComponent>() );
                        }
                        var instanceId = u.GetBehaviour().GetInstanceID();
                        string instanceKey = instanceId.ToString();

                        // A repeated instance id in the same group gets the behaviour and type
                        // names appended, giving a key such as "123|<name>|<type>". A second
                        // collision throws and aborts the start.
                        if (sortbehaviour[behaviorId].ContainsKey(instanceKey)){
                            instanceKey += "|" + u.GetBehaviour().name + "|" + u.GetType().Name;
                            if (sortbehaviour[behaviorId].ContainsKey(instanceKey)){
                                string errormsg = string.Format("There seems to be multiple elements in the scene with the same xsmuid ({0}), unity instanceID ({1}), behaviour name ({2}) and type ({3}). Please change this to ensure a deterministic initialization of the server.", behaviorId, instanceKey, u.GetBehaviour().name, u.GetType().Name);
                                throw new Exception(errormsg);
                                // this can happen when the prefab are only differentiated by their name.
                                // Because the unity instance iD will be the same on server and client side and because our SortedDictionary isn't stable (ie entry with the sam talue can have there place swapped), then both entry will have instanceiD with value 1 and 2
                                // but the entry will actuall be swapped on the client and server leading to theflipped component ids surprises we had.
                            }
                        }
                      sortbehaviour[behaviorId][instanceKey]= u;
                    } else {
                        const int noId= -2; // normal id are -1 or positive int.
                        if (! sortbehaviour.ContainsKey(noId)) {
                            sortbehaviour.Add(noId, new SortedDictionary<string, IUnityComponent>());
                        }
                        // Keys are the group's current size as a string, "0", "1" and so on. With
                        // more than ten entries, "10" sorts between "1" and "2" rather than last.
                        sortbehaviour[noId][sortbehaviour[noId].Count.ToString()]= u;
                    }
                }
                var sortedcomponents = new List<IUnityComponent>();
                foreach (var b in sortbehaviour) {
                    foreach(var t in b.Value) {
                        sortedcomponents.Add(t.Value);
                    }
                }


                // Every Create in this order runs before any Configure. Generated behaviours skip
                // Create and Configure but still get GenericConfigure. Components without a
                // behaviour get Create and Configure but no GenericConfigure.
                foreach (var u in sortedcomponents)
                {
                    if (u.GetBehaviour() == null || !u.GetBehaviour().generated){
                        u.Create();
                    }
                }
                foreach (var u in sortedcomponents)
                {
                    if (u.GetBehaviour() != null) {
                        u.GenericConfigure();
                    }
                    if (u.GetBehaviour() == null || !u.GetBehaviour().generated){
                        u.Configure();
                    }
                }
                // Ids are read after configuration, and a repeated id overwrites the earlier
                // entry.
                foreach (var u in sortedcomponents)
                {
                    long id = u.ICComponent.getId();
                    componentMap[id] = u;
                }
            } catch (System.Exception e) {
                Debug.LogError(e);
                throw e;
            }
            // mapping computation and registering interpolation
            try {
                // Every XdeBody in the scene, taken in instance-id order, must have been injected.
                // A single missing BodyInterface or BodyClientComponent throws and fails the
                // start.
                XdeBody[] bodies = UnityEngine.Object.FindObjectsByType<XdeBody>(UnityEngine.FindObjectsSortMode.InstanceID);
                foreach (XdeBody b in bodies)
                {
                    if (b.BodyInterface == null || b.BodyClientComponent == null) {
                        Debug.LogError("The body " + b.name + " was not injected", b);
                        throw new System.Exception("The body " + b.name + " was not injected");
                    }
                    b.BodyInterface.RegisterInterpolation();
                }
                XdeRigidBodyStateMap.FillBodyMap();
            }  catch (System.Exception e) {
                Debug.LogError(e);
                throw e;
            }
        }

        // Simple helpers to wait for async call and raise corresponding event
        private async Task<int> UploadStartData()
        {
            var start = DateTime.Now;
            var tasks = new System.Collections.Generic.List<Task>();
            // The trimesh clear request joins the first wave of tasks.
            tasks.Add(Client.CLEAR_TRIMESHESAsync());
            List<IMeshComponent> meshesComponent = new List<IMeshComponent>();
            foreach (var c in m_components)
            {
                if (c is IMeshComponent && ! c.GetBehaviour().generated ) {
                    meshesComponent.Add(c as IMeshComponent);
                }
            }
            // The smallest meshes are sent first.
            var orderedMeshes = meshesComponent.OrderBy(o => o.VertexCount).ToList();
            int meshPerWave  = 200; // send this amount of mesh per wave
            int queue = 0;
            int numWaves = 0;
            foreach (var c in orderedMeshes)
            {
                tasks.Add(c.UploadMesh(Client)); // Add the UploadMeshAsync call to the task list
                queue += 1;
                // Because the test is queue > meshPerWave, a wave is awaited after 201 uploads.
                // For 450 meshes the code waits after 201 and after 402 uploads, and the remaining
                // 48 are awaited below, so numWaves ends at 3. Any failed upload logs the error
                // and ends the method with -1.
                if (queue > meshPerWave) { // if we are enough sending wait for the host to receive before sending more
                    try {
                        await Task.WhenAll(tasks);
                        tasks.Clear();
                        queue = 0;
                        numWaves ++;
                    } catch (Exception e) {
                        Debug.LogError(e.ToString());
                        LogReport?.Invoke(e.Message);
                        return -1;
                    }
                }
            }

            if (queue > 0){
                try {
                    await Task.WhenAll(tasks);
                    numWaves ++;
                } catch (Exception e) {
                    Debug.LogError(e.ToString());
                    LogReport?.Invoke(e.Message);
                    return -1;
                }
            }

            var javgSpeed = (DateTime.Now - start).TotalSeconds;
            Debug.Log("Mesh uploaded in " + javgSpeed.ToString() + " seconds in "+ numWaves +" waves.");

            // On success the result of sending the scene is returned, and StartPhysic compares it
            // to -1.
            return await m_client.client.send_scene_to_server();
        }

        private async Task ConfigureServerComponents()
        {
            // Configure the components
            await m_client.client.CONFIGURE_COMPONENTSAsync();
        }


        /// <summary>
        /// Final start step on the primary after server registration. It runs the optional dump,
        /// then the OnPostConfiguration handlers, then starts or pauses according to
        /// startInPausedMode. After that every live component calls Write, the state becomes ACTIVE
        /// and SimulationStarted is raised.
        /// </summary>
        private async Task CompleteServerStart() {
            // Stays FAILED until the end, so an exception from any await below leaves the state
            // that CleanupFailedLoading requires.
            starting_state = STARTING_STATE.FAILED;
            if (dumpScene) {
                await m_client.client.DUMPAsync();
            }

            if (OnPostConfiguration != null) {
                await OnPostConfiguration.Invoke();
            }

            // start the components
            if (! startInPausedMode ) {
              await m_client.client.START_SIMULATIONAsync();
            } else {
              await m_client.client.PAUSE_SIMULATIONAsync();
            }

            // send join for components that we didn't create
            foreach(var c in m_components) {
                // Null entries are skipped, and a component without a behaviour is only reported,
                // not written.
                if (c != null && c.GetBehaviour() != null) {
                    c.Write();
                } else if (c != null) {
                    Debug.LogError("A component of type " + c.GetType() + " was not properly unregistered. ");
                }
            }

            // Tick can start reading states from here on, even while SimulationStarted handlers
            // are still being awaited.
            starting_state = STARTING_STATE.DONE;
            m_state = SIMULATION_STATE.ACTIVE;

            if( SimulationStarted != null)
                await SimulationStarted();
            startPhyTime = Time.realtimeSinceStartup;
            m_interpolation.InitPhyTimeStep();
        }


        /// <summary>
        /// Acts only from ACTIVE or FAILED; in any other state it does nothing. With a live server,
        /// the primary stops the simulation, optionally snapshots and reapplies the state, then
        /// unregisters components and clears the scene. Replicas and a crashed server only destroy
        /// local components.
        /// </summary>
        public async Task StopPhysic() {
            if (m_state == SIMULATION_STATE.ACTIVE) {
                if (m_client.serverOK) { // server have to stop
                    if (isPrimary()) {
                        await m_client.client.STOP_SIMULATIONAsync();
                        if (XdeBehaviour.EnabledInHierarchy(stateSaver))
                            XdeStateSaver.ApplyState(XdeStateSaver.LoadStateFromMemory(await stateSaver.SaveStateToMemoryAsync("Stop physic")), true);
                        m_auto_reduction.ResetReduction();
                    }

                    starting_state = STARTING_STATE.OFF;
                    // Counting down keeps the indexes valid if a Destroy call removes its own
                    // entry through UnRegisterComponent.
                    for(int i = m_components.Count - 1; i >= 0; i--) {
                        m_components[i].Destroy();
                    }
                    if (isPrimary()) {
                        await m_client.client.UNREGISTER_COMPONENTS();
                        var result = await m_client.client.CLEAR_SCENEAsync();
                        // A failed scene clear is reported with the server's last errors but does
                        // not stop the shutdown.
                        if (result == -1)
                        {
                            Debug.LogError("Fail during component cleanup");
                            var errors = await m_client.client.GET_LAST_ERRORSAsync(true);
                            foreach(var m in errors.data)
                            {
                                LogReport?.Invoke(m);
                                Debug.LogError(m);
                            }
                        }
                    }
                    m_client.client.Clear();
                } else { // no need to reset server it's ok (its crashed)
                    starting_state = STARTING_STATE.OFF;
                    for(int i = m_components.Count - 1; i >= 0; i--) {
                        m_components[i].Destroy();
                    }
                }
                m_state = SIMULATION_STATE.INACTIVE;
                if( SimulationEnded != null)
                    await SimulationEnded();
            } else if (m_state == SIMULATION_STATE.FAILED) {
                starting_state = STARTING_STATE.OFF;
                m_state = SIMULATION_STATE.INACTIVE;
                if( SimulationEnded != null)
                    await SimulationEnded();
            }
        }

        // Cleaning in case start failed
        private async Task CleanupFailedLoading()
        {
            // Acts only when a start failed while LOADING. Moving to FAILED lets StartPhysic be
            // called again and lets StopPhysic finish the reset.
            if (m_state == SIMULATION_STATE.LOADING && starting_state == STARTING_STATE.FAILED) {
                m_state = SIMULATION_STATE.FAILED;
                SimulationLoadingEnd?.Invoke();
                if (m_client.serverOK) {
                    if (isPrimary()) {
                        await m_client.client.STOP_SIMULATIONAsync();
                    }
                    starting_state = STARTING_STATE.OFF;
                    // The unlock in finally runs only when this lock was granted, so a refused
                    // lock never lowers the level held by others.
                    bool locked = await LockPhysic(false);
                    try {
                        for(int i = m_components.Count - 1; i >= 0; i--) {
                            // Each Destroy is guarded on its own, so one failure does not leave
                            // the later components alive.
                            try
                            {
                                m_components[i].Destroy();
                            } catch (Exception e)
                            {
                                LogReport?.Invoke(e.Message);
                                Debug.LogError("Error while destroying a component during cleanup: " + e);
                            }
                        }
                    } finally {

                        if (locked) {
                            await UnlockPhysic();
                        }
                    }
                    if (isPrimary()) {
                        await m_client.client.CLEAR_SCENEAsync();
                    }
                } else { // no need to reset server it's ok (its crashed)
                    starting_state = STARTING_STATE.OFF;
                }
            }
        }

        private async Task logError() {
            var errors = await m_client.client.GET_LAST_ERRORSAsync(true);
            foreach (var m in errors.data)
            {
                LogReport?.Invoke(m);
                Debug.LogError(m);
            }
        }

        /// <summary>
        /// Runs only from INACTIVE or FAILED, and only after the server connection was reported.
        /// Each primary server step signals failure with -1. A failure logs the server errors,
        /// marks the start FAILED, cleans up and throws, so callers see an exception rather than a
        /// return code.
        /// </summary>
        public async Task StartPhysic() {
            if (m_state != SIMULATION_STATE.INACTIVE && m_state != SIMULATION_STATE.FAILED)
                return;
            if (!connected) {
                Debug.LogWarning("Can't start simulation until connected to server");
                return;
            }

            m_state = SIMULATION_STATE.LOADING;
            SimulationLoadingStart?.Invoke();

            try {
                PrepareClientSide();
            } catch (System.Exception e)  {
                LogReport?.Invoke(e.Message);
                starting_state = STARTING_STATE.FAILED;
                await CleanupFailedLoading();
                throw new System.Exception("Failure during PrepareClient " + e);
            }

            if (isPrimary()) {
                if (await UploadStartData() == -1) {
                    await logError();
                    starting_state = STARTING_STATE.FAILED;
                    await CleanupFailedLoading();
                    throw new System.Exception("Failure during Scene Upload");
                }
                if (await m_client.client.CREATE_COMPONENTSAsync() == -1) {
                    await logError();
                    starting_state = STARTING_STATE.FAILED;
                    await CleanupFailedLoading();
                    throw new System.Exception("Failure during Create");
                }
                if (await m_client.client.CONFIGURE_COMPONENTSAsync() == -1) {
                    await logError();
                    starting_state = STARTING_STATE.FAILED;
                    await CleanupFailedLoading();
                    throw new System.Exception("Failure during Configure");
                }
                if (await m_client.client.REGISTER_COMPONENTS() == -1) {
                    await logError();
                    starting_state = STARTING_STATE.FAILED;
                    await CleanupFailedLoading();
                    throw new System.Exception("Failure during REGISTER_COMPONENTS");
                }
                try {
                    await CompleteServerStart();
                } catch (System.Exception e) {
                    LogReport?.Invoke(e.Message);
                    await CleanupFailedLoading();
                    throw;
                }
                SimulationLoadingEnd?.Invoke();
                starting_state = STARTING_STATE.DONE;
                m_state = SIMULATION_STATE.ACTIVE;
                return;
            } else while(! m_client.client.ComponentsRegistered) {
                await Task.Yield();
            }
            starting_state = STARTING_STATE.DONE;
            m_state = SIMULATION_STATE.ACTIVE;
            if (SimulationStarted != null) // happens if req already served before adding the handle : ex double top lvl lock
                await SimulationStarted();
        }

        /// <summary>
        /// Both auto-start flags are tested against isPrimary, so at most one StartPhysic call runs
        /// per connection.
        /// </summary>
        async Task OnConnectedToServer()
        {
            connected = true;
            Debug.Log("Connected to Phy server ");
            if (autoStart && isPrimary()) {  // server start the simulation at launch
                await StartPhysic();
            }
            if (replicaAutoStart && !isPrimary()) { // replica start the simulation at launch
                await StartPhysic();
            }
        }

        /// <summary>
        /// UID updates run every frame, even before a client exists. Once the start is DONE, a
        /// pending step is sent and waited for synchronously, blocking the frame while messages are
        /// pumped. New component states, when the server delivered any, are then read into
        /// published components, and every registered body is interpolated each frame.
        /// </summary>
        public void Tick()
        {
            XsmUIDManager.Update(); // Notify behaviour of component's XSMUID that they can fetch their nUID.
            if (m_client.xsmClient == null)
                return;

            m_client.xsmClient.Update(); // parse available messages
            if (stepping &&  starting_state == STARTING_STATE.DONE) {
                Debug.Log("Stepping");
                if (m_client.serverOK) {
                    var t = m_client.client.sync_step();
                    while (!t.IsCompleted)
                        m_client.xsmClient.Update(); // parse available messages
                }
                // The step request is cleared even when the server is down, so it is never retried
                // later.
                stepping = false;
            }
            // Now update values
            if (m_client.serverOK && starting_state == STARTING_STATE.DONE) {
                if (m_client.client.update_components_state()) {
                    for(int i =0;  i < m_components.Count;++i) {
                        if (m_components[i].ICComponent.Published)
                            m_components[i].Read();
                    }
                    m_interpolation.UpdatePhyTimes();
                }
                // Interpolation time advances every frame, not only when a new state arrives.
                m_interpolation.UpdateTimeValues();
                foreach(XdeBody b in bodyMap.Values) {
                    b.BodyInterface.Interpolate(b.UnityComponent.ICComponent.Published);
                }
            }
        }

        /**
         * Ask server to pause the simulation
         */
        public async Task<int> PauseSimulation()
        {
            // Also drops a pending step. Replicas and a disconnected server get 0 back without
            // sending anything.
            int r = 0;
            stepping = false;
            if (m_client.serverOK && isPrimary()) {
                r = await m_client.client.PAUSE_SIMULATIONAsync();
            }
            return r;
        }

        /**
         * Ask the server to resume the simulation
         * CAN FAIL: Server might have resume for another reason.
         */
        public async Task<int> ResumeSimulation()
        {
            // Cleared so that a later start does not come up paused. No request is sent during
            // LOADING, and 0 is returned then.
            startInPausedMode = false;
            stepping = false;
            int r = 0;
            if (m_client.serverOK && isPrimary() && SimulationState != SIMULATION_STATE.LOADING) {
                r = await m_client.client.RESUME_SIMULATIONAsync();
            }
            return r;
        }

        public int StepSimulation()
        {
            // Only sets a flag; the next Tick executes the step once the start is DONE, and 0 is
            // always returned.
            stepping = true;
            return 0;
        }

        /// <summary>
        /// Lock physic thread. does not support multithreading.
        /// </summary>
        /// <returns>whether the lock was acquired</returns>
        public async Task<bool> LockPhysic(bool toplevel = false)
        {
            // A re-entrant counter in which only the first level sends LOCK_PHYSIC. A top-level
            // request is refused while any lock is held. With the server down, r stays 0, so the
            // level still rises. Example: Lock gives level 1 and sends the request, a second Lock
            // gives 2, Unlock gives 1, and the last Unlock sends UNLOCK and gives 0.
            if (toplevel && lockLevel > 0)
                return false;
            int r = 0;
            if (lockLevel == 0 && m_client.serverOK) {
                r = await m_client.client.LOCK_PHYSICAsync();
            }
            if (r == 0)
                ++lockLevel;

            return r == 0;
        }

        /// <summary>
        /// Unlock physic thread. does not support multithreading.
        /// </summary>
        /// <returns>the updated lock level</returns>
        public async Task<int> UnlockPhysic()
        {
            // Levels 0 and 1 both send UNLOCK when the server is up and reset the level to 0, so
            // extra unlocks never make it negative.
            if (lockLevel <= 1 ) {
                if (m_client.serverOK) {
                    await m_client.client.UNLOCK_PHYSICAsync();
                }
                lockLevel = 0;
            } else {
                --lockLevel;
            }
            return lockLevel;
        }

        public void Dispose()
        {
            // Replicas skip all cleanup.
            if (!isPrimary())
                return;
            if (stepping || m_state == SIMULATION_STATE.ACTIVE)
            {
                // Dispose cannot await, so the task is polled while messages are pumped, a
                // millisecond apart. After 10000 polls with a start still in progress, cleanup
                // gives up.
                var t = StopPhysic();
                // The 10000-poll limit only applies while starting_state is not OFF. StopPhysic
                // sets OFF only after the server answers the stop request and the optional state
                // save. An unresponsive server therefore aborts cleanup after at least ten seconds
                // of polling, while the unregister and clear that follow are waited for without a
                // limit.
                int count = 0;
                while (!t.IsCompleted)
                {
                    if (starting_state != STARTING_STATE.OFF &&  count > 10000)
                    {
                        Debug.LogError("Connection with the server seems lost. Aborting cleanup. " +
                            "We advise you to restart the server before starting a new simulation");
                        return;
                    }
                    m_client.client.XsmClient.Update();
                    System.Threading.Thread.Sleep(1);
                    ++count;
                }
            }
            else
            {
                // Clamping to 1 lets the single UnlockPhysic call below release the lock in one
                // request, whatever the nesting depth. This loop has no sleep, so its 10000 limit
                // counts message pumps, not milliseconds.
                lockLevel = Math.Min(1, lockLevel);
                if (lockLevel > 0)
                {
                    var t = UnlockPhysic();
                    int count = 0;
                    while (!t.IsCompleted)
                    {
                        if (starting_state != STARTING_STATE.OFF &&  count > 10000)
                        {
                            Debug.LogError("Connection with the server seems lost. Aborting cleanup. " +
                                "We advise you to restart the server before starting a new simulation");
                            return;
                        }
                        m_client.client.XsmClient.Update();
                        ++count;
                    }
                }
            }
        }
    }
}
