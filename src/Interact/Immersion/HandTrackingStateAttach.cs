/*
 * Keeps one of two skeleton trackers attached to follow the hand device. When the device is
 * tracked, the lost-hand tracker is detached and the tracked-hand tracker attached; when tracking
 * is lost, the reverse happens. Requests come from tracking events and from the simulation
 * becoming ACTIVE, and are acted on only while the simulation is ACTIVE and the permission filter
 * allows. Attach and Detach chain through m_lastOperation, so each switch waits for the one before
 * it, and the two flags drop a request of the same kind that is already running.
 */
using UnityEngine;
using Interact.XdeExtension;
using RalmeTor.Core;
using Interact.Simulation;
using System.Threading.Tasks;

namespace Interact.Immersion
{
public class HandTrackingStateAttach : MonoBehaviour, IXdePermissionUser
{
    [SerializeField]
    private XdeOpenXRHandDevice m_handDevice;
    [SerializeField]
    private XdeSkeletonTracker m_trackedHandTracker;
    [SerializeField]
    private XdeSkeletonTracker m_lostHandTracker;

    private IXdePermissionFilter m_permissionFilter;
    private XdeScene m_xdeScene;

    private bool m_isAttaching = false;
    private bool m_isDetaching = false;
    /// <summary>
    /// Completion of the most recently queued switch; it starts completed so the first switch runs
    /// at once.
    /// </summary>
    private Task m_lastOperation = Task.CompletedTask;

    private void Awake()
    {
        // The scene is fetched in Awake because OnEnable, which runs right after, subscribes to
        // it.
        m_xdeScene = InteractPhysicsManager.Instance.XdeScene;
        UpdatePermission();
    }

    private void OnEnable()
    {
        m_xdeScene.SimulationStateChangedEvent += OnSimulationStateChanged;
        m_handDevice.onTrackingAcquired += OnTrackingAcquired;
        m_handDevice.onTrackingLost += OnTrackingLost;
    }

    private void OnDisable()
    {
        m_xdeScene.SimulationStateChangedEvent -= OnSimulationStateChanged;
        m_handDevice.onTrackingAcquired -= OnTrackingAcquired;
        m_handDevice.onTrackingLost -= OnTrackingLost;
    }

    async void OnSimulationStateChanged(SIMULATION_STATE p_state)
    {
        if (!CheckPermission())
        {
            return;
        }
        // On activation the trackers are set to match the current tracking state; other states are
        // ignored.
        if (p_state == SIMULATION_STATE.ACTIVE)
        {
            if (m_handDevice.IsTracked)
            {
                await Attach();
            }
            else
            {
                await Detach();
            }
        }
    }

    async void OnTrackingAcquired()
    {
        if (!CheckPermission())
        {
            return;
        }
        // The guard only blocks a duplicate attach. An attach and a detach run one after the other
        // if tracking flickers.
        if (!m_isAttaching && m_xdeScene.SimulationState == SIMULATION_STATE.ACTIVE)
        {
            await Attach();
        }
    }

    async void OnTrackingLost()
    {
        if (!CheckPermission())
        {
            return;
        }
        if (!m_isDetaching && m_xdeScene.SimulationState == SIMULATION_STATE.ACTIVE)
        {
            await Detach();
        }
    }

    async Task DetachAll()
    {
        m_isDetaching = true;
        await m_lostHandTracker.DetachAsync();
        await m_trackedHandTracker.DetachAsync();
        await m_trackedHandTracker.targetSkeleton.GoToResetPostureAsync();
        m_isDetaching = false;
    }

    async Task Attach()
    {
        // Clearing the other flag lets a tracking-lost event that arrives while this waits be
        // queued behind it instead of dropped.
        m_isAttaching = true;
        m_isDetaching = false;
        // This switch's completion is swapped in before awaiting the previous one, so a later call
        // queues behind this one even before it starts.
        var previous = m_lastOperation;
        var done = new TaskCompletionSource<bool>();
        m_lastOperation = done.Task;
        await previous;
        try
        {
            await m_lostHandTracker.DetachAsync();
            await m_trackedHandTracker.AttachAsync();
        }
        finally
        {
            // Runs even if a tracker call throws, so queued switches are released; the exception
            // still reaches the async void caller.
            m_isAttaching = false;
            done.SetResult(true);
        }
    }

    async Task Detach()
    {
        m_isDetaching = true;
        m_isAttaching = false;
        var previous = m_lastOperation;
        var done = new TaskCompletionSource<bool>();
        m_lastOperation = done.Task;
        await previous;
        try
        {
            await m_trackedHandTracker.DetachAsync();
            await m_lostHandTracker.AttachAsync();
        }
        finally
        {
            m_isDetaching = false;
            done.SetResult(true);
        }
    }
    
    public bool CheckPermission()
    {
        var hasPermission = true;
        if (m_permissionFilter != null)
        {
            hasPermission = m_permissionFilter.HasPermission();
        }
        return hasPermission;
    }
    
    public void UpdatePermission()
    {
        m_permissionFilter = GetComponent<IXdePermissionFilter>();
    }
}
}
