/*
 * Watches the distance between a tracked palm transform and its physically simulated counterpart.
 * When they drift too far apart, it removes every rigid body of the hand from the palm's collision
 * groups, and it adds them back once the physical palm has caught up. Start resolves the body
 * parts, takes a snapshot of the groups, and caches the scene and rule set singletons. Update then
 * runs the check each frame, but only while the simulation is active and permission allows it. The
 * recoveringInProcess flag joins the two thresholds into a hysteresis, so the hand does not toggle
 * every frame.
 */
using System;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Collision;
using RalmeTor.Hand.Device;

namespace RalmeTor.Hand
{
    [AddComponentMenu("XDE/Hand/Xde Hand Recoverer")]
    public class XdeHandRecoverer : MonoBehaviour, IXdePermissionUser
    {
        [Tooltip("If the Skeleton Device is set, the Client Id, the Tracked and Physical Body Parts are automatically set.")]
        public XdeSkeletonDevice skeletonDevice;

        [System.Obsolete]
        [HideInInspector]
        public string clientId = "";

        [Tooltip("Let the Skeleton Device unset to define the Body Part.")]
        public Transform trackedBodyPart;
        [Tooltip("Let the Skeleton Device unset to define the Body Part.")]
        public Transform physicalBodyPart;

        /// <summary>
        /// Snapshot of the palm body's collision groups, taken once in SaveCollisionGroups; these
        /// same groups are removed from and restored to every body in allBodyParts.
        /// </summary>
        private XdeCollisionGroup[] groupsBodyPart;
        private XdeRigidBody mainBodyPart;
        /// <summary>
        /// All rigid bodies under the palm's parent, gathered once. It stays null when the palm has
        /// no parent, which makes both interaction methods return early.
        /// </summary>
        private XdeRigidBody[] allBodyParts;

        private XdeScene scene;

        /// <summary>
        /// Hysteresis pair in world units: recovery starts at a distance of at least 0.75 and stops
        /// only below 0.1. For example, at a distance of 0.4 the hand keeps whatever state it is
        /// already in.
        /// </summary>
        public float startRecoveringDistanceThreshold = 0.75f;
        public float stopRecoveringDistanceThreshold = 0.1f;

        /// <summary>
        /// True from a completed DisableEveryInteractions until the next completed
        /// RestoreEveryInteractions.
        /// </summary>
        private bool recoveringInProcess;

        private XdeCollisionRuleSet ruleSet;

        IXdePermissionFilter permissionFilter;

        private void Awake()
        {
            UpdatePermission();
            if (permissionFilter == null)
            {
                Debug.LogWarning("XdeHandRecoverer has no permission filter (XdeIdentity): this could lead to awkward behaviours in collaborative scenarios.");
                return;
            }
        }

        /// <summary>
        /// With no filter component attached, permission defaults to true, so the recoverer runs
        /// whenever no filter is present.
        /// </summary>
        public bool CheckPermission()
        {
            bool res = true;
            if (permissionFilter != null)
            {
                res = permissionFilter.HasPermission();
            }
            return res;
        }

        public void UpdatePermission()
        {
            permissionFilter = GetComponent<IXdePermissionFilter>();

        }

		// Start is called before the first frame update
		void Start()
        {
            // Body parts must be resolved first, because SaveCollisionGroups reads
            // physicalBodyPart.
            SetBodyPartsFromSkeleton();
            SaveCollisionGroups();
            scene = XdeScene.Instance;
            ruleSet = XdeCollisionRuleSet.Instance;
        }

        /// <summary>
        /// Fills only the fields left unset in the inspector. Transform.Find searches direct
        /// children only, so the palm must be a direct child of the device. For a Leap device, the
        /// palm tracker is searched among all LeapMotionTransforms under the device's parent, and
        /// if several match, the last one wins.
        /// </summary>
        public void SetBodyPartsFromSkeleton()
        {
            if (skeletonDevice != null)
            {
                if(physicalBodyPart == null)
                {
                    physicalBodyPart = skeletonDevice.transform.Find("palm");
                }
                
                if (trackedBodyPart == null)
                {
                    XdeTransformSkeletonDevice tsd = skeletonDevice as XdeTransformSkeletonDevice;
                    if (tsd)
                    {
                        if (tsd.trackers.Count > 0)
                        {
                            trackedBodyPart = tsd.trackers[0];
                        }
                    }
                    else
                    {
                        XdeLeapSkeletonDevice lsd = skeletonDevice as XdeLeapSkeletonDevice;
                        if (lsd)
                        {
                            LeapMotionTransform[] trackers = lsd.transform.parent.GetComponentsInChildren<LeapMotionTransform>();
                            foreach (LeapMotionTransform lmt in trackers)
                            {
                                if (lmt.handSide == lsd.handSide && lmt.boneId == xde_types.leap_bones.xleap_bone_plam)
                                {
                                    trackedBodyPart = lmt.transform;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing without an XdeRigidBody on the palm. GetComponentsInChildren also returns
        /// the parent's own body if it has one, so the palm, its siblings and the parent are all
        /// gathered.
        /// </summary>
        public void SaveCollisionGroups()
        {
            if (physicalBodyPart != null)
            {
                XdeRigidBody xde_body = physicalBodyPart.GetComponent<XdeRigidBody>();
                if (xde_body != null)
                {
                    mainBodyPart = xde_body;
                    groupsBodyPart = xde_body.collisionGroups.ToArray();

                    if (xde_body.transform.parent != null)
                    {
                        allBodyParts = xde_body.transform.parent.GetComponentsInChildren<XdeRigidBody>();
                    }
                }

            }
        }

        // Update is called once per frame
        void Update()
        {
            if (!CheckPermission()) { return; }
            
            // No distance is compared unless the simulation is active, so a hand that drifted
            // while paused is only handled once simulation resumes.
            if (trackedBodyPart != null && physicalBodyPart != null && scene != null && scene.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                float distance = Vector3.Distance(trackedBodyPart.position, physicalBodyPart.position);

                if (!recoveringInProcess && distance >= startRecoveringDistanceThreshold)
                {
                    DisableEveryInteractions();
                }
                else if(recoveringInProcess && distance < stopRecoveringDistanceThreshold)
                {
                    RestoreEveryInteractions();
                }
            }
        }

        void DisableEveryInteractions()
        {
            if(ruleSet != null)
            {
                // Returns before recoveringInProcess is set, so when there is nothing to remove
                // the check simply repeats on the next frame.
                if(allBodyParts == null || allBodyParts.Length == 0 || groupsBodyPart == null || groupsBodyPart.Length == 0) { return; }

                // Exactly one call, the one for the last body and the last group, passes true as
                // the third argument. For example, with 3 bodies and 2 groups there are 6 calls,
                // and only a = 2, i = 1 passes true; if the last group slot is null, no call
                // passes true.
                int idMainBody = allBodyParts.Length - 1;
                int idAddGroup = groupsBodyPart.Length - 1;

                for (int a = 0; a < allBodyParts.Length; a++)
                {
                    
                    for (int i = 0; i < groupsBodyPart.Length; i++)
                    {
                        if(groupsBodyPart[i] != null)
                        {
                            bool mainBody = a == idMainBody && i == idAddGroup;
                            ruleSet.RemoveBodyFromGroup(groupsBodyPart[i], allBodyParts[a], mainBody, true);
                        }
                    }
                }
                recoveringInProcess = true;
            }
        }

        void RestoreEveryInteractions()
        {
            if (ruleSet != null)
            {
                if (allBodyParts == null || allBodyParts.Length == 0 || groupsBodyPart == null || groupsBodyPart.Length == 0) { return; }

                int idMainBody = allBodyParts.Length - 1;
                int idAddGroup = groupsBodyPart.Length - 1;

                for (int a = 0; a < allBodyParts.Length; a++)
                {
                    for (int i = 0; i < groupsBodyPart.Length; i++)
                    {
                        if (groupsBodyPart[i] != null)
                        {
                            // Mirrors DisableEveryInteractions, with the same single call for the
                            // last body and last group flagged true.
                            bool mainBody = a == idMainBody && i == idAddGroup;
                            ruleSet.AddBodyToGroup(groupsBodyPart[i], allBodyParts[a], mainBody, true);
                        }
                    }
                }
                recoveringInProcess = false;
            }
        }

        /// <summary>
        /// Editor hook that re-derives the body parts whenever the inspector changes; it still
        /// fills only the fields that are empty.
        /// </summary>
        private void OnValidate()
        {
            if(skeletonDevice != null)
            {
                SetBodyPartsFromSkeleton();
            }
        }
    }
}
