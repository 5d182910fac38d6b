/*
 * Receives simulation timer values and per-frame statistics into read-only inspector fields.
 * SetTimes matches each (id, value) pair against XSMTimer ids. SetEndframeData copies the frame
 * statistics and raises failure or alarm callbacks once each time the integration status enters
 * those states. StartLatencyMonitoring runs an async loop until StopLatencyMonitoring clears
 * running. On each pass, under the scene lock, it pauses the simulation and times an Echo round
 * trip. It then resumes, releases the lock and folds the sample into running minimum, maximum,
 * mean and deviation.
 */
using Zenject;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Component;

using System;
using xde.unity;
using System.Threading.Tasks;


namespace RalmeTor.Core.Monitoring
{
    /// <summary>
    /// A XdeBehaviour running a timers monitor in GVM
    /// </summary>
    [AddComponentMenu("XDE/Monitoring/Xde Performances Timer Monitor")]
    public class XdePerformancesTimerMonitor : XdeBehaviour
    {
        /// <summary>
        /// the underlying component
        /// </summary>
        [Inject]
        private UCPerformancesTimerMonitor m_component;

        [Inject]
        private XsmSceneManager m_manager;

        [HideInInspector]
        public DisplayType displayType;

        /// <summary>
        /// Status of last step integration
        /// </summary>
        [Header("GVM timers")]
        [ReadOnly]
        public int IntegrationStatus;
        /// <summary>
        /// Time step value
        /// </summary>
        [ReadOnly]
        [Tooltip("Time Step (ms)")]
        public double TimeStep;
        [ReadOnly]
        [Tooltip("Smallest substep done during last step (ms)")]
        public double MinimalTimeStep;
        [ReadOnly]
        [Tooltip("Number of sub steps")]
        public int NumSubSteps;
        /// <summary>
        /// Collision detection time in ms
        /// </summary>
        [ReadOnly]
        [Tooltip("Collision detection (ms)")]
        public double CD;
        /// <summary>
        /// Global Solver time in ms
        /// </summary>
        [ReadOnly]
        [Tooltip("Solver time (ms)")]
        public double Solver;

        /// <summary>
        /// Highest number of contacts in last step (in all sub-steps)
        /// </summary>
        [ReadOnly]
        [Tooltip("Highest Number of contact points during step")]
        public double Contacts;
        /// <summary>
        /// Number of Gauss-Seidel iterations
        /// </summary>
        [ReadOnly]
        [Tooltip("Number of GS iterations")]
        public int GSIterations;
        /// <summary>
        /// Space dimension of the simulation
        /// </summary>
        [ReadOnly]
        [Tooltip("Space dimension of the simulation (dofs)")]
        public int SpaceDim;

        // XSM timers
        [Header("XSM timers")]
        [ReadOnly]
        [Tooltip("Xsm subscribe time (ms)")]
        public float XsmSubscribe;
        [ReadOnly]
        [Tooltip("PreUpdate + Update + PostUpdate (ms)")]
        public float XsmIntegrate;
        [ReadOnly]
        [Tooltip("Xsm publication time (ms)")]
        public float XsmPublish;
        [ReadOnly]
        [Tooltip("Xsm scheduling wait time (ms). If negative, overrun")]
        public float XsmWaitTime;

        [ReadOnly]
        [Tooltip("Xsm frame size (byte)")]
        public int XsmFrameSize;

        [ReadOnly]
        [Tooltip("Xsm network load for one client (Mbps)")]
        public float XsmClientMpbs;

        [ReadOnly]
        [Tooltip("Count of operations realized outside of lock/paused/stopped states")]
        public float XsmRuntimeOperationCount;

        /// <summary>
        /// Called with the raw integration status code, once at each entry into the error or alarm
        /// state.
        /// </summary>
        public Action<int> OnIntegrationFailure;
        public Action<int> OnIntegrationAlarm;

        /// <summary>
        /// Latches that keep a callback from firing on every frame while the state persists.
        /// </summary>
        private bool errorCBCalled = false;
        private bool alarmCBCalled = false;

        [ReadOnly]
        public double avgLatency;
        [Header("Latency monitoring")]
        [ReadOnly]
        public double minLatency = 1e9;
        [ReadOnly]
        public double maxLatency;
        [ReadOnly]
        public double deviation;
        /// <summary>
        /// Cleared by StopLatencyMonitoring; the loop checks it before each pass, so a measurement
        /// in progress still completes.
        /// </summary>
        private bool running = false;

        /// <summary>
        /// Running sum, sum of squares and sample count, used to get the mean and deviation without
        /// storing samples.
        /// </summary>
        private double sum = 0;
        private double sum2 = 0;
        private int count = 0;

        [Inject]
        private void Register()
        {
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
        }

        /// <summary>
        /// The underlying UnityComponent
        /// </summary>
        public override IUnityComponent UnityComponent
        {
            get { return m_component; }
        }
        public void SetTimes(xde_types.vector_pair_ref_double times)
        {
            for (int i = 0; i < times.data.Count; ++i)
            {
                xde_types.pair_ref_double p = times.data[i];
                // TimeStep and MinimalTimeStep are multiplied by 1000 to give milliseconds; for
                // example 0.001 becomes 1. Ids are compared as doubles, and ids that match nothing
                // are ignored.
                if (p.first == (double)XSMTimer.TimeStep)
                    TimeStep = p.second * 1000;
                if (p.first == (double)XSMTimer.MinimalTimeStep)
                    MinimalTimeStep = p.second * 1000;
                // This starts a separate if/else chain, so the two step checks above are
                // independent tests. The remaining ids are matched in one chain.
                if (p.first == (double)XSMTimer.NumSubsteps)
                    NumSubSteps = (int)p.second;
                else if (p.first == (double)XSMTimer.CD)
                    CD = p.second;
                else if (p.first == (double)XSMTimer.Solver)
                    Solver = p.second;
                else if (p.first == (double)XSMTimer.Contacts)
                    Contacts = p.second;
                else if (p.first == (double)XSMTimer.GSIterations)
                    GSIterations = (int)p.second;
                else if (p.first == (double)XSMTimer.SpaceDim)
                    SpaceDim = (int)p.second;
            }
        }

        public void SetEndframeData(xde_types.frame_stats stats)
        {
            IntegrationStatus = stats.integration_status;
            // Codes other than the five listed results count as neither error nor alarm.
            IntegrationResultType type = (IntegrationResultType)IntegrationStatus;
            bool isError = type == IntegrationResultType.UnknownError
                        || type == IntegrationResultType.LuFactorisationError
                        || type == IntegrationResultType.ConstraintSolverError;
            bool isAlarm = type == IntegrationResultType.VelocityMonitorAlarm
                         || type == IntegrationResultType.MaxSolverIterationsReached;
            // Edge-triggered: statuses error, error, ok, error give two logs and two callbacks,
            // because the first non-error frame re-arms the latch.
            if (isError && !errorCBCalled)
            {
                errorCBCalled = true;
                Debug.LogError("Integration failed with code " + type.ToString(), this);
                if (OnIntegrationFailure != null)
                    OnIntegrationFailure.Invoke(IntegrationStatus);
            }
            else if (!isError && errorCBCalled)
            {
                errorCBCalled = false;
            }
            if (isAlarm && !alarmCBCalled)
            {
                alarmCBCalled = true;
                Debug.LogWarning("Integration raised an issue of type " + type.ToString(), this);
                if (OnIntegrationAlarm != null)
                    OnIntegrationAlarm.Invoke(IntegrationStatus);
            }
            else if (!isAlarm && alarmCBCalled)
            {
                alarmCBCalled = false;
            }
            // These statistics are copied every frame, whatever the integration status.
            XsmSubscribe = stats.subscribe_time;
            XsmIntegrate = stats.integrate_time;
            XsmPublish = stats.publish_time;
            XsmFrameSize = stats.frame_size;
            XsmClientMpbs = stats.client_mbps;
            XsmWaitTime = stats.wait_time;
            XsmRuntimeOperationCount = stats.num_runtime_operations;
        }
        public bool MonitoringInProgress
        {
            get { return running; }
        }
        public void StopLatencyMonitoring()
        {
            running = false;
        }
        /// <summary>
        /// Each start resets all statistics. delay_ms is the minimum gap between the end of one
        /// measurement and the start of the next.
        /// </summary>
        public async void StartLatencyMonitoring(int delay_ms = 1000)
        {
            XdeScene scene = XdeScene.Instance;
            running = true;
            sum = 0;
            count = 0;
            sum2 = 0;
            minLatency = 1e9;
            maxLatency = 0;
            DateTime last_tick = DateTime.Now;

            while (running)
            {
                // Yields to the caller's context until the delay has passed, so waiting does not
                // block it.
                if ((DateTime.Now - last_tick).TotalMilliseconds < delay_ms)
                    await Task.Yield();
                else
                {
                    // The lock is taken before pausing. Both are undone in finally blocks, in
                    // reverse order, so a failing Echo still resumes the simulation and frees the
                    // lock.
                    await scene.AcquireLock();
                    try
                    {
                        await scene.PauseSimulation();
                        try
                        {
                            // Timing starts right before the echo, so the measured interval covers
                            // its round trip.
                            m_manager.Client.XsmClient.StartTiming();
                            await m_component.Echo();
                        }
                        finally
                        {
                            await scene.ResumeSimulation();
                        }
                    }
                    finally
                    {
                        await scene.ReleaseLock();
                    }

                    if (!m_manager.Client.XsmClient.TimingDone())
                        Debug.LogError("timing not done ???");

                    double lat = m_manager.Client.XsmClient.ElapsedMilliseconds();
                    sum += lat;
                    sum2 += (lat * lat);
                    ++count;
                    minLatency = Math.Min(lat, minLatency);
                    maxLatency = Math.Max(lat, maxLatency);
                    avgLatency = sum / count;
                    // Deviation is sqrt(mean of squares minus squared mean); samples 2 and 4 give
                    // sum 6, sum2 20 and mean 3, then 20/2 - 9 = 1, so the deviation is 1.
                    deviation = Math.Sqrt(sum2 / count - avgLatency * avgLatency);
                    // Taken after the measurement, so samples are spaced by delay_ms plus the time
                    // the measurement itself took.
                    last_tick = DateTime.Now;
                }
            }
        }
    }
}
