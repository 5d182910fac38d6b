/*
 * Switches the user's hand between an infield and an outfield skeleton tracker by distance. Each
 * frame, while the simulation is ACTIVE and permitted, a skeleton farther than distThreshold from
 * the head gets the outfield tracker attached and the infield one detached, and a closer skeleton
 * gets the reverse. isInfieldAttached and isOutfieldAttached cache each tracker's state; they are
 * queried in Awake and after every switch, and cleared when the simulation goes INACTIVE.
 * isAttaching and isDetaching hold off a new switch while one is awaiting.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core;
using Interact.Simulation;

namespace Interact.XdeExtension.Interaction
{
public class XdeAsbHandsSmartAttach : MonoBehaviour
{
    [Tooltip("Threshold (in meters) to determine at what point stretched hands should return to a resting pose")]
    public float distThreshold = 1.0f;

    /// <summary>
    /// The Interact skeleton tracker component that manages the Interact simulation entity
    /// that represents the user's skeleton (infield hand).
    /// </summary>
    public XdeSkeletonTracker infieldTracker;

    /// <summary>
    /// The Interact skeleton tracker component that manages the Interact simulation entity
    /// that represents the ghost user's skeleton (outfield hand).
    /// </summary>
    public XdeSkeletonTracker outfieldTracker;

    /// <summary>
    /// Unity Transform component that represents the user's head.
    /// </summary>
    public Transform headNode;

    /// <summary>
    /// An abstract Transform that contains the Unity transform of the user's skeleton
    /// or their tracked joints.
    /// </summary>
    public Transform skeletonNode;

    private XdeScene xdeScene;
    private IXdePermissionFilter m_permissionFilter;

    private bool isAttaching = false;
    private bool isDetaching = false;

    public bool isInfieldAttached;
    public bool isOutfieldAttached;

    private void Awake()
    {
        xdeScene = InteractPhysicsManager.Instance.XdeScene;
        GetValueAttached();
        UpdatePermission();
    }

    private void OnEnable()
    {
        xdeScene.SimulationStateChangedEvent += SimulationStateChanged;
    }

    private void OnDisable()
    {
        xdeScene.SimulationStateChangedEvent -= SimulationStateChanged;
    }

    void SimulationStateChanged(SIMULATION_STATE p_state)
    {
        // Both flags are cleared without querying the trackers, so the next ACTIVE frame switches
        // again.
        if (p_state == SIMULATION_STATE.INACTIVE)
        {
            isInfieldAttached = false;
            isOutfieldAttached = false;
        }
    }

    void Update()
    {
        if (!CheckPermission())
        {
            return;
        }

        if (skeletonNode == null || !(xdeScene.SimulationState == SIMULATION_STATE.ACTIVE))
            return;

        float dist = Vector3.Distance(headNode.position, skeletonNode.position);

        // Example with distThreshold 1.0: a skeleton 1.3 from the head detaches unless the
        // outfield is already attached; at exactly 1.0 neither branch runs.
        if (dist > distThreshold && !isOutfieldAttached && !isDetaching && !isAttaching)
        {
            DetachSync();
        }
        else if (dist < distThreshold && !isInfieldAttached && !isDetaching && !isAttaching)
        {
            AttachSync();
        }
    }

    /// <summary>
    /// The two queries run in sequence, and callers do not await this, so the flags change some
    /// time after the call returns.
    /// </summary>
    async void GetValueAttached()
    {
        isInfieldAttached = await infieldTracker.IsAttachedAsync();
        isOutfieldAttached = await outfieldTracker.IsAttachedAsync();
    }

    /// <summary>
    /// These async void wrappers let Update start a switch without awaiting it.
    /// </summary>
    async void AttachSync()
    {
        await Attach();
    }

    async void DetachSync()
    {
        await Detach();
    }

    async Task DetachAll()
    {
        isDetaching = true;

        await outfieldTracker.DetachAsync();
        await infieldTracker.DetachAsync();
        await infieldTracker.targetSkeleton.GoToResetPostureAsync();

        GetValueAttached();

        isDetaching = false;
    }

    async Task Attach()
    {
        isAttaching = true;

        await outfieldTracker.DetachAsync();
        await infieldTracker.AttachAsync();

        // Not awaited, so isAttaching clears before the attached flags refresh, and Update reads
        // the older flags in the meantime.
        GetValueAttached();

        isAttaching = false;
    }

    async Task Detach()
    {
        isDetaching = true;

        await infieldTracker.DetachAsync();
        await outfieldTracker.AttachAsync();

        GetValueAttached();

        isDetaching = false;
    }
    
    /// <summary>
    /// With no filter component, every frame is permitted.
    /// </summary>
    private bool CheckPermission()
    {
        var hasPermission = true;
        if (m_permissionFilter != null)
        {
            hasPermission = m_permissionFilter.HasPermission();
        }
        return hasPermission;
    }
    
    private void UpdatePermission()
    {
        m_permissionFilter = GetComponent<IXdePermissionFilter>();
    }
}
}
