/*
 * Decides each frame when the hand tracker should be attached or detached, and only acts while the
 * permission check passes and the scene simulation is ACTIVE. When detachWhenOutOfField is false,
 * the tracker attaches once after attachTimer seconds and stays attached. When it is true, the
 * distance between headNode and skeletonNode is compared with distThreshold. The hand must stay
 * within range for attachTimer seconds to attach and out of range as long to detach, and
 * outfieldTracker is swapped in the opposite direction. The isAttached, isAttaching and attachTime
 * state is shared by Update and the async helpers, and it is cleared when the simulation becomes
 * INACTIVE.
 */
using XdeNetwork;

using UnityEngine;

namespace RalmeTor.Hand
{
    /// <summary>
    /// A component that manages simple (i.e. naive implementations like those from XdeArtHandTracker) or more complex (like network's XdeHandTracker) trackers, accordingly, to the hand XdeSkeleton position and state.
    /// If "detachWhenOutOfField" is false, the tracker is attached after the attach timer time and will never be detached.<br></br>
    /// If "detachWhenOutOfField" is true, the tracker is only attached when the user's hand is in the XDE skeleton bounding box, for a minimum attach timer time.<br></br>
    /// </summary>
    public class HandSmartAttach : MonoBehaviour, Core.IXdePermissionUser
    {
        /// <summary>
        /// A head-to-skeleton distance below this value counts as in the field. It is only read
        /// when detachWhenOutOfField is true.
        /// </summary>
        [HideInInspector]
        public float distThreshold = 0.7f;

        /// <summary>
        /// Seconds a condition must hold over consecutive frames before a transition runs; at 60
        /// frames per second, 0.5 takes about 30 frames.
        /// </summary>
        [HideInInspector]
        public float attachTimer = 0.5f;

        [HideInInspector, System.Obsolete]
        public string clientId = "";

        [Zenject.Inject]
        private ClientConfig xdeClient = null;

        public RalmeTor.Core.XdeSkeletonTracker handTracker;

        public bool detachWhenOutOfField;

        /// <summary>
        /// Detached just before the hand tracker attaches, and attached right after it detaches, in
        /// field mode only.
        /// </summary>
        [HideInInspector]
        public RalmeTor.Core.XdeSkeletonTracker outfieldTracker;
        /// <summary>
        /// Both nodes are read every active frame in field mode, so they must be assigned whenever
        /// detachWhenOutOfField is true.
        /// </summary>
        [HideInInspector]
        public Transform headNode = null;
        [HideInInspector]
        public Transform skeletonNode = null;

        private Core.IXdePermissionFilter permissionFilter = null;

        private Core.XdeScene xdeScene;

        private bool isAttached;
        /// <summary>
        /// Set while an attach or detach is awaiting. Because Update is async void, later frames
        /// keep running during the await, and this flag makes them skip a second transition.
        /// </summary>
        private bool isAttaching;

        private float attachTime;

        private void Reset()
        {
            // Editor default only: an XdeHandTracker on the same GameObject becomes the hand
            // tracker.
            handTracker = GetComponent<XdeHandTracker>();
        }

        private void Awake()
        {
            xdeScene = Core.XdeScene.Instance;

            // The filter is looked up first, so the warning below sees whether one exists.
            UpdatePermission();
            if (detachWhenOutOfField && permissionFilter == null)
                Debug.LogWarning("HandSmartAttach has no permission filter (XdeIdentity): this could lead to awkward behaviours in collaborative scenarios.");
        }

        private void OnEnable()
        {
            xdeScene.SimulationStateChangedEvent += SimulationStateChanged;
        }

        private void OnDisable()
        {
            xdeScene.SimulationStateChangedEvent -= SimulationStateChanged;
        }

        private void SimulationStateChanged(Core.SIMULATION_STATE state)
        {
            // Clearing all state means the next ACTIVE period starts the attach countdown from
            // zero.
            if(state == Core.SIMULATION_STATE.INACTIVE)
            {
                isAttached = false;
                isAttaching = false;
                attachTime = 0;
            }
        }

        public bool CheckPermission()
        {
            bool ret = true;
            // Without a filter, permission is granted.
            if (permissionFilter != null)
            {
                ret = permissionFilter.HasPermission();
            }
            return ret;
        }

        public void UpdatePermission()
        {
            permissionFilter = GetComponent<Core.IXdePermissionFilter>();
        }

        private async void Update()
        {
            if (!CheckPermission())
                return;

            if (xdeScene.SimulationState != Core.SIMULATION_STATE.ACTIVE)
                return;

            if (!detachWhenOutOfField)
            {
                if (!isAttached)
                {
                    // The timer only advances while detached, so a failed attach (isAttached stays
                    // false) is retried after another attachTimer seconds.
                    attachTime += Time.deltaTime;
                    if (attachTime >= attachTimer)
                    {
                        await AttachAsync();

                        attachTime = 0.0f;
                    }
                }
            }
            else
            {
                float distHeadSkeleton = Vector3.Distance(headNode.position, skeletonNode.position);

                if (!isAttached)
                {
                    // Leaving the field restarts the countdown, so the hand has to stay in the
                    // field continuously.
                    if (distHeadSkeleton >= distThreshold)
                    {
                        attachTime = 0.0f;
                        return;
                    }
                    attachTime += Time.deltaTime;
                    if (attachTime >= attachTimer)
                    {
                        await AttachAsync();

                        attachTime = 0.0f;
                    }
                }
                else
                {
                    // Coming back into the field cancels a pending detach.
                    if (distHeadSkeleton < distThreshold)
                    {
                        attachTime = 0.0f;
                        return;
                    }
                    attachTime += Time.deltaTime;
                    if (attachTime >= attachTimer)
                    {
                        await DetachAsync();

                        attachTime = 0.0f;
                    }
                }
            }
        }

        private async System.Threading.Tasks.Task AttachAsync()
        {
            // A new transition is refused while already attached or while another one is still in
            // progress.
            if (isAttached || isAttaching) return;

            isAttaching = true;

            if (detachWhenOutOfField && outfieldTracker != null)
                await outfieldTracker.DetachAsync();

            // isAttached takes the tracker's own result rather than being set to true
            // unconditionally.
            isAttached = await handTracker.AttachAsync();
            isAttaching = false;
        }

        private async System.Threading.Tasks.Task DetachAsync()
        {
            if (!isAttached || isAttaching) return;

            isAttaching = true;

            await handTracker.DetachAsync();

            if (detachWhenOutOfField && outfieldTracker != null)
                await outfieldTracker.AttachAsync();

            // Marked detached regardless of what the tracker calls did.
            isAttached = false;
            isAttaching = false;
        }
    }
}
