/*
 * Connects a Unity scene behaviour to the simulation scene manager and its scene client component.
 * RegisterBehaviour stores the behaviour, copies its start and dump flags into m_manager,
 * registers this component with the manager and subscribes to its events. Configure copies the
 * behaviour's physics settings into m_icc, and Write resends LMDmax on each call. The event
 * handlers turn manager lifecycle events into behaviour simulation states. The start, stop,
 * material and contact-law methods forward asynchronous calls to the manager or to m_icc.
 */
using System.Linq;
using System.Threading.Tasks;
using xde.unity.math;
using xde_types.core;

namespace RalmeTor.Core.Component
{

    internal class UCScene : UnityComponent<xde.client.core.Scene,XdeScene>
    {
        public XsmSceneManager Manager
        {
            get
            {
                return m_manager;
            }
        }

        /// <summary>
        /// Reads the manager's state on every access instead of caching it, and throws
        /// NullReferenceException if m_manager is null.
        /// </summary>
        public SIMULATION_STATE SimulationState
        {
            get {
                return m_manager.SimulationState;
            }
        }

        /// <summary>
        /// Must run before Configure and the event handlers, because they all dereference
        /// m_behaviour. RegisterEvents comes last because it binds m_behaviour.PostConfigure, which
        /// would throw if m_behaviour were still null.
        /// </summary>
        public void RegisterBehaviour(XdeScene scene)
        {
            m_behaviour = scene;
            m_manager.AutoStart = m_behaviour.autoStart;
            m_manager.ReplicaAutoStart = m_behaviour.replicaAutoStart;
            m_manager.dumpScene = m_behaviour.dumpScene;
            m_manager.RegisterComponent(this);

            // register events
            RegisterEvents();
        }

        /// <summary>
        /// The saver is handed to the manager as given, with no null check.
        /// </summary>
        public void SetStateSaver(XdeStateSaver stateSaver)
        {
            m_manager.stateSaver = stateSaver;
        }

        /// <summary>
        /// Does nothing when m_manager is null. Each call adds another subscription, so calling it
        /// twice makes every handler run twice per event.
        /// </summary>
        public void RegisterEvents()
        {
            if (m_manager != null)
            {
                m_manager.OnPostConfiguration += new XsmSceneManager.PostconfigurationHandler(m_behaviour.PostConfigure);
                m_manager.SimulationStarted += new XsmSceneManager.SimulationStartedHandler(OnStartSim);
                m_manager.SimulationEnded += new XsmSceneManager.SimulationEndedHandler(OnStopSim);
                m_manager.SimulationLoadingStart += new XsmSceneManager.SimulationLoadingHandler(OnLoadSim);
                m_manager.SimulationLoadingEnd += new XsmSceneManager.SimulationLoadingHandler(OnLoadSimEnd);
            }
        }

        /// <summary>
        /// Delegates compare equal by target and method, so these new delegate instances remove the
        /// ones added in RegisterEvents. The PostConfigure handler is skipped when m_behaviour is
        /// null, because binding it would throw.
        /// </summary>
        public void UnregisterEvents()
        {
            if (m_manager != null)
            {
                m_manager.SimulationLoadingEnd -= new XsmSceneManager.SimulationLoadingHandler(OnLoadSimEnd);
                m_manager.SimulationLoadingStart -= new XsmSceneManager.SimulationLoadingHandler(OnLoadSim);
                m_manager.SimulationEnded -= new XsmSceneManager.SimulationEndedHandler(OnStopSim);
                m_manager.SimulationStarted -= new XsmSceneManager.SimulationStartedHandler(OnStartSim);
                if (m_behaviour != null)
                    m_manager.OnPostConfiguration -= new XsmSceneManager.PostconfigurationHandler(m_behaviour.PostConfigure);
            }
        }

        public override void Configure()
        {
            // The instance id makes the name unique even when two scenes share a GameObject name,
            // e.g. "World" with id 42 becomes "World_scene_42".
            m_icc.p_name = m_behaviour.name + "_scene_" + m_behaviour.GetInstanceID().ToString();
            m_icc.p_timestep = m_behaviour.timeStep;

            Quaterniond q = Quaterniond.CastAndNormalize(m_behaviour.EarthRotation);

            // Up = +Y, right = +X and forward = +Z, together with the left-handed flag below,
            // match Unity's left-handed, Y-up frame.
            m_icc.p_vertical_direction_up = Vector3d.up;
            m_icc.p_earth_rotation = q;
            m_icc.p_first_horizontal_direction = Vector3d.right;
            m_icc.p_second_horizontal_direction = Vector3d.forward;

            m_icc.p_frames_are_left_handed = true;
            m_icc.p_gravity = m_behaviour.gravity;


            // Finds the largest declared collision_solver value by reflection. Any engine above it
            // falls back to LMD with an error. For example, if the largest member has value 3,
            // then 5 is replaced and 3 passes through. Values at or below the maximum are not
            // checked further.
            var collision_engine = System.Enum.GetValues(typeof(xde_types.core.collision_solver)).Cast<xde_types.core.collision_solver>().Max();

            if (m_behaviour.engine > collision_engine)
            {
                UnityEngine.Debug.LogError("The engine specified is not valid (" + m_behaviour.engine.ToString() + "). Using LMD instead.");
                m_icc.p_CollisionEngine = xde_types.core.collision_solver.LMD;
            }
            else
            {
                m_icc.p_CollisionEngine = m_behaviour.engine;
            }

            m_icc.p_LMDmax = m_behaviour.LMDmax;
            m_icc.p_angle_tolerance = m_behaviour.angleTolerance;
            m_icc.p_voxel_size = m_behaviour.voxelSize;
            m_icc.p_contact_monitoring = m_behaviour.contactMonitoring;
            m_icc.p_embedded = m_behaviour.embedded;
            m_icc.p_contact_restitution_mode = m_behaviour.contactMode;
            m_icc.p_contact_penalty_stiffness = m_behaviour.contactPenaltyStiffness;

            m_icc.p_gauss_seidel_linear_position_tolerance = m_behaviour.gaussSeidelLinearPositionTolerance;
            m_icc.p_gauss_seidel_angular_position_tolerance = m_behaviour.gaussSeidelAngularPositionTolerance;
            m_icc.p_gauss_seidel_linear_velocity_tolerance = m_behaviour.gaussSeidelLinearVelocityTolerance;
            m_icc.p_gauss_seidel_angular_velocity_tolerance = m_behaviour.gaussSeidelAngularVelocityTolerance;

            m_icc.p_gauss_seidel_min_iter = m_behaviour.gaussSeidelMinIter;
            m_icc.p_gauss_seidel_max_iter = m_behaviour.gaussSeidelMaxIter;
            m_icc.p_persistence_subfolder = m_behaviour.PersistenceSceneSubFolder;

            m_icc.p_direct_solver_flag = m_behaviour.directSolverType;

            m_icc.p_timestep_control_mode = m_behaviour.timeStepControlMode;

            m_icc.p_enable_temporal_coherency = m_behaviour.enableTemporalCoherency;
            m_icc.p_enable_broadphase = m_behaviour.enableBroadphase;

            m_icc.p_use_velocity_monitoring = m_behaviour.enableRigidBodyVelocityMonitoring;
            m_icc.p_linear_velocity_threshold = m_behaviour.linearVelocityThreshold;
            m_icc.p_angular_velocity_threshold = m_behaviour.angularVelocityThreshold;

            m_icc.p_autosleep = m_behaviour.enableAutoSleep;
            m_icc.p_auto_sleep_threshold = m_behaviour.autoSleepThreshold;

            // This only warns; configuration continues and the zero time step is still sent.
            if (m_behaviour.timeStep == 0)
            {
                UnityEngine.Debug.LogWarning("XdeScene : timeStep=0, physicalized objects will stay idle", m_behaviour);
            }
        }

        /// <summary>
        /// Only LMDmax is pushed per write; every other scene setting is sent once, through
        /// Configure.
        /// </summary>
        public override void Write()
        {
            m_icc.write_lmd_max(m_behaviour.LMDmax,false);
        }

        /// <summary>
        /// The handler delegate type returns a Task, so a completed task is returned after the
        /// synchronous state change.
        /// </summary>
        public Task OnStartSim()
        {
            m_behaviour.SetSimulationState(SIMULATION_STATE.ACTIVE);
            return Task.FromResult(0);
        }

        public Task OnStopSim()
        {
            m_behaviour.SetSimulationState(SIMULATION_STATE.INACTIVE);
            return Task.FromResult(0);
        }

        public void OnLoadSim()
        {
            m_behaviour.SetSimulationState(SIMULATION_STATE.LOADING);
        }

        /// <summary>
        /// Only a manager FAILED state is passed on. Otherwise the behaviour keeps its current
        /// state, such as LOADING set by OnLoadSim.
        /// </summary>
        public void OnLoadSimEnd()
        {
            if(m_manager.SimulationState == SIMULATION_STATE.FAILED)
            {
                m_behaviour.SetSimulationState(SIMULATION_STATE.FAILED);
            }
        }

        /// <summary>
        /// Awaiting passes any exception from the manager's start or stop on to the caller.
        /// </summary>
        public async Task StartPhysic()
        {
            await m_manager.StartPhysic();
        }

        public async Task StopPhysic()
        {
            await m_manager.StopPhysic();
        }

        /// <summary>
        /// Forwards the material name to m_icc unchanged; no check is made for duplicates or empty
        /// names.
        /// </summary>
        public async Task RegisterMaterial(string mat)
        {
            await m_icc.call_add_contact_materialAsync(mat);
        }

        public async Task RegisterContactLaw(contact_law law)
        {
            await m_icc.call_add_contact_lawAsync(law);
        }
    }
}
