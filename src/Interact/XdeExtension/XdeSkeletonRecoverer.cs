/*
 * Drops collisions for a physics-driven body part that has drifted too far from its tracked
 * counterpart, then restores them once the two are close again. Body parts can be set by hand or
 * resolved from a skeleton device, either in the editor through OnValidate or at Start. Start also
 * snapshots the physical part's collision groups and caches the scene and rule-set singletons.
 * Each frame, while the permission filter allows it and the simulation is active, the distance
 * between the two parts decides whether to remove every sibling rigid body from those groups or
 * add them back.
 */
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Collision;

namespace Interact.XdeExtension
{
    public class XdeSkeletonRecoverer : MonoBehaviour, IXdePermissionUser
    {
        [Tooltip("If the Skeleton Device is set, the Client Id, the Tracked and Physical Body Parts are automatically set.")]
        public XdeSkeletonDevice skeletonDevice;

        [Tooltip("Let the Skeleton Device unset to define the Body Part.")]
        public Transform trackedBodyPart;
        [Tooltip("Let the Skeleton Device unset to define the Body Part.")]
        public Transform physicalBodyPart;

        /// <summary>
        /// Snapshot of the physical part's collision groups taken in SaveCollisionGroups; these are
        /// the groups that get removed and restored.
        /// </summary>
        XdeCollisionGroup[] groupsBodyPart;
        XdeRigidBody mainBodyPart;
        /// <summary>
        /// Every XdeRigidBody under the physical part's parent, the physical part included. Stays
        /// null when the part has no parent.
        /// </summary>
        XdeRigidBody[] allBodyParts;

        XdeScene scene;
        /// <summary>
        /// True between a disable and its matching restore, so Update doesn't repeat either step
        /// every frame.
        /// </summary>
        bool recoveringInProcess = false;
        XdeCollisionRuleSet ruleSet;
        IXdePermissionFilter permissionFilter;

        public float startRecoveringDistanceThreshold = 0.75f;
        public float stopRecoveringDistanceThreshold = 0.1f;

        [HideInInspector]
        [System.Obsolete]
        public string clientId = "";

        void Awake()
        {
            // Resolved in Awake so CheckPermission works from the first Update.
            UpdatePermission();
            if (permissionFilter == null)
            {
                Debug.LogWarning("XdeHandRecoverer has no permission filter (XdeIdentity): this could lead to awkward behaviours in collaborative scenarios.");
            }
        }

        public bool CheckPermission()
        {
            // Without a filter, this instance is always allowed to act.
            bool hasPermission = true;
            if (permissionFilter != null)
            {
                hasPermission = permissionFilter.HasPermission();
            }
            return hasPermission;
        }

        public void UpdatePermission()
        {
            // Searches only this GameObject, not its parents or children.
            permissionFilter = GetComponent<RalmeTor.Core.IXdePermissionFilter>();
        }


        void Start()
        {
            // Body parts must be resolved first, because saving the groups reads physicalBodyPart.
            SetBodyPartsFromSkeleton();
            SaveCollisionGroups();

            scene = XdeScene.Instance;
            ruleSet = XdeCollisionRuleSet.Instance;
        }

        public void SetBodyPartsFromSkeleton()
        {
            // Only empty fields are filled, so parts assigned in the inspector are kept.
            if (skeletonDevice != null && physicalBodyPart == null)
            {
                physicalBodyPart = skeletonDevice.transform.Find("palm");
            }
            if (skeletonDevice != null && trackedBodyPart == null)
            {
                XdeTransformSkeletonDevice skeletonTransform = skeletonDevice as XdeTransformSkeletonDevice;
                if (skeletonTransform)
                {
                    // With no trackers the field stays null and Update skips recovery.
                    if (skeletonTransform.trackers.Count > 0)
                    {
                        trackedBodyPart = skeletonTransform.trackers[0];
                    }
                }
                else
                {
                    RalmeTor.Hand.XdeLeapSkeletonDevice leapDevice = skeletonDevice as RalmeTor.Hand.XdeLeapSkeletonDevice;
                    if (leapDevice)
                    {
                        // If several transforms match the hand side and wrist bone, the last one
                        // found wins, because the loop doesn't stop at the first match.
                        RalmeTor.Hand.Device.LeapMotionTransform[] motionTransforms = leapDevice.transform.parent.GetComponentsInChildren<RalmeTor.Hand.Device.LeapMotionTransform>();
                        foreach (RalmeTor.Hand.Device.LeapMotionTransform motionTransform in motionTransforms)
                        {
                            if (motionTransform.handSide == leapDevice.handSide && motionTransform.boneId == xde_types.leap_bones.WRIST)
                            {
                                trackedBodyPart = motionTransform.transform;
                            }
                        }
                    }
                }
            }
        }

        public void SaveCollisionGroups()
        {
            if (physicalBodyPart != null)
            {
                XdeRigidBody rigidBodyPart = physicalBodyPart.GetComponent<XdeRigidBody>();
                if (rigidBodyPart != null)
                {
                    mainBodyPart = rigidBodyPart;
                    // Copied to an array so later edits to the body's group list don't change what
                    // gets removed and restored.
                    groupsBodyPart = rigidBodyPart.collisionGroups.ToArray();
                    if (rigidBodyPart.transform.parent != null)
                    {
                        allBodyParts = rigidBodyPart.transform.parent.GetComponentsInChildren<XdeRigidBody>();
                    }
                }
            }
        }

        // Update is called once per frame
        void Update()
        {
            // Without permission, this instance leaves interactions untouched.
            if (!CheckPermission()) {
                return;
            }

            if (trackedBodyPart != null && physicalBodyPart != null && scene != null && scene.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                float bodyPartDistance = Vector3.Distance(trackedBodyPart.position, physicalBodyPart.position);
                // The gap between the thresholds gives hysteresis. With the defaults, parts 0.8
                // apart lose their collisions, at 0.5 apart nothing changes, and only below 0.1
                // are collisions restored.
                if (!recoveringInProcess && bodyPartDistance >= startRecoveringDistanceThreshold)
                {
                    DisableEveryInteractions();
                }
                else if (recoveringInProcess && bodyPartDistance < stopRecoveringDistanceThreshold)
                {
                    RestoreEveryInteractions();
                }
            }
        }

        void DisableEveryInteractions()
        {
            if (ruleSet != null)
            {
                // Returning here leaves recoveringInProcess false, so Update retries every frame
                // while the parts stay far apart.
                if(allBodyParts == null || allBodyParts.Length == 0) {
                    return;
                }
                if(groupsBodyPart == null || groupsBodyPart.Length == 0) {
                    return;
                }
                int lastBodyPartIndex = allBodyParts.Length - 1;
                int lastGroupIndex = groupsBodyPart.Length - 1;
                // Removes every body part from every saved group and skips null group slots. Only
                // the final pair passes true as the third argument.
                for (int i=0; i<allBodyParts.Length; ++i) {
                    for (int j=0; j<groupsBodyPart.Length; ++j) {
                        if (groupsBodyPart[j] != null) {
                            bool isLastUpdate = i == lastBodyPartIndex && j == lastGroupIndex;

                            //Update the Collision Group + except for the last time to trigger FixedUpdate in corresponding device 
                            ruleSet.RemoveBodyFromGroup(groupsBodyPart[j], allBodyParts[i], isLastUpdate, true);
                        }
                    }
                }
                recoveringInProcess = true;
            }
        }

        void RestoreEveryInteractions()
        {
            // Mirrors DisableEveryInteractions: it adds each body part back to each saved group,
            // then clears the recovering flag.
            if (ruleSet != null)
            {
                if(allBodyParts == null || allBodyParts.Length == 0) {
                    return;
                }
                if(groupsBodyPart == null || groupsBodyPart.Length == 0) {
                    return;
                }
                int lastBodyPartIndex = allBodyParts.Length - 1;
                int lastGroupIndex = groupsBodyPart.Length - 1;
                for (int i=0; i<allBodyParts.Length; ++i) {
                    for (int j=0; j<groupsBodyPart.Length; ++j) {
                        if (groupsBodyPart[j] != null) {
                            bool isLastUpdate = i == lastBodyPartIndex && j == lastGroupIndex;

                            //Update the Collision Group + except for the last time to trigger FixedUpdate in corresponding device 
                            ruleSet.AddBodyToGroup(groupsBodyPart[j], allBodyParts[i], isLastUpdate, true);
                        }
                    }
                }
                recoveringInProcess = false;
            }
        }

        /// <summary>
        /// Runs in the editor when inspector values change, so parts derived from a newly assigned
        /// device show in their fields right away.
        /// </summary>
        void OnValidate()
        {
            if(skeletonDevice != null) {
                SetBodyPartsFromSkeleton();
            }
        }
    }
}
