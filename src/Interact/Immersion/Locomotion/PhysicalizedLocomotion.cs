/*
 * Keeps physically simulated bodies with the user while a locomotion move runs. StartSession hides
 * the avatar renderers, takes the physics scene lock, turns off auto-detach on the grasp
 * manipulators and records, in the user transform's local frame, the pose of each skeleton's free
 * joint and of each grasped rigid body. After the caller has moved the rig, StopSession puts those
 * bodies back at the same relative poses around the user's new world pose. It then releases the
 * lock, shows the avatar again after short delays and turns auto-detach back on. Calls must come
 * in Start/Stop pairs: m_ongoing makes a second start, or a stop with no start, return false.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Hand;
using xde.unity;
using RalmeTor.Human;
using xde.unity.math;

namespace Interact.Immersion.Locomotion
{
    public class PhysicalizedLocomotion : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("Avatar renderers will be hidden during teleport")]
        private Transform m_avatar;

        [SerializeField]
        [Tooltip("User transform will be used to determine skeleton elements to handle during teleportation")]
        private Transform m_user;

        /// <summary>
        /// Found under m_user in OnEnable; their autoDetach is switched around a session, and the
        /// bodies they hold are recorded and restored.
        /// </summary>
        private readonly List<XdeGraspManipulator> m_graspManipulators = new List<XdeGraspManipulator>();
        /// <summary>
        /// Only the renderers that were enabled when the avatar was hidden, so ShowAvatar leaves
        /// renderers that were already off still off.
        /// </summary>
        private List<Renderer> m_avatarRenderers;
        /// <summary>
        /// The full body, if there is one, followed by every parametric hand under m_user, filled
        /// in OnEnable and cleared in OnDisable.
        /// </summary>
        private readonly List<XdeSkeleton> m_skeletons = new List<XdeSkeleton>();
        private OctopclRaycastScene m_scenePcl;
        private XdeScene m_xdeScene;

        /// <summary>
        /// A single-count semaphore, so recording and restoring the displacement caches never run
        /// at the same time.
        /// </summary>
        private SemaphoreSlim m_semaphore = new SemaphoreSlim(1);
        /// <summary>
        /// Stops a second HideAvatar from overwriting the saved renderer list with renderers that
        /// are already off.
        /// </summary>
        private bool m_avatarDisabled;
        /// <summary>
        /// True from a successful StartSession until the matching StopSession.
        /// </summary>
        private bool m_ongoing;

        protected virtual void Awake()
        {
            m_xdeScene = Interact.Simulation.InteractPhysicsManager.Instance.XdeScene;
            
            if (Interact.Simulation.InteractPhysicsManager.Instance.RaycastScene != null)
            {
                m_scenePcl = Interact.Simulation.InteractPhysicsManager.Instance.RaycastScene;
            }
        }

        protected virtual void OnEnable()
        {
            var l_terrain = FindAnyObjectByType<OctopclTree>();
            var l_cloudserver = FindAnyObjectByType<OctopclTreeServer>();
            // The server is started only when a raycast scene exists and at least one terrain or
            // cloud server object is in the scene.
            if (m_scenePcl != null)
            {
                if (l_terrain != null || l_cloudserver != null)
                {
                    //need to call start server AFTER finding the terrain and pclserver elements in the scene
                    m_scenePcl.StartServer();
                }
            }

            var l_body = m_user.GetComponentInChildren<XdeFullBody>();
            if (l_body)
            {
                m_skeletons.Add(l_body);
            }

            // AddRange appends to the lists, so OnDisable clearing them is what keeps a
            // disable/enable cycle from adding duplicates.
            m_skeletons.AddRange(m_user.GetComponentsInChildren<XdeParametricHand>());
            m_graspManipulators.AddRange(m_user.GetComponentsInChildren<XdeGraspManipulator>());
        }

        protected virtual void OnDisable()
        {
            m_skeletons.Clear();
            m_graspManipulators.Clear();
        }

        public async Task<bool> StartSession()
        {
            if (m_ongoing)
            {
                return false;
            }

            // Set before the first await, so a second StartSession made while this one is still
            // awaiting returns false.
            m_ongoing = true;

            HideAvatar();
            await m_xdeScene.AcquireLock();

            // Auto-detach stays off for the whole session and is switched back on only at the end
            // of StopSession.
            AutoDetachManipulators(false);
            
            await RecordPhysicalBodies();

            return true;
        }
        
        public async Task<bool> StopSession()
        {
            if(!m_ongoing)
            {
                return false;
            }
            // Cleared before any await, so a StopSession that overlaps this one returns false.
            m_ongoing = false;
            
            // Yields once, so the rest of the stop runs as a continuation and not synchronously
            // inside the caller.
            await Task.Yield();
            // Restoring reads m_user's current world pose, so it runs while the lock is still held
            // and before the avatar is shown.
            await RestorePhysicalBodies();

            await m_xdeScene.ReleaseLock();

            // Fixed waits of 10 ms and 20 ms separate releasing the lock, showing the avatar and
            // re-enabling auto-detach.
            await Task.Delay(10);
            ShowAvatar();
            await Task.Delay(20);
            
            AutoDetachManipulators(true);

            return true;
        }
        
        private void HideAvatar()
        {
            if (m_avatarDisabled)
            {
                return;
            }

            m_avatarDisabled = true;

            var l_renderers = m_avatar.GetComponentsInChildren<Renderer>();
            m_avatarRenderers = new List<Renderer>(l_renderers.Length);
            for (int i = 0; i < l_renderers.Length; i++)
            {
                if (l_renderers[i].enabled) 
                {
                    m_avatarRenderers.Add(l_renderers[i]); //save previously enabled
                }
            }

            foreach (var l_renderer in m_avatarRenderers)
            {
                l_renderer.enabled = false;
            }
        }

        private void ShowAvatar()
        {
            if (!m_avatarDisabled)
            {
                return;
            }
            
            m_avatarDisabled = false;
            
            // The Unity null check skips renderers destroyed while the avatar was hidden.
            foreach (var l_renderer in m_avatarRenderers)
            {
                if (l_renderer)
                {
                    l_renderer.enabled = true;
                }
            }
        }

        /// <summary>
        /// For one skeleton, its root free joint and that joint's pose in the user's local frame.
        /// </summary>
        private struct HandDisplacementCache
        {
            public XdeSkeleton skeleton;
            public Displacement relativeDisplacement;
            public XdeFreeJoint joint;
        }

        private readonly List<HandDisplacementCache> m_handDisplacements = new List<HandDisplacementCache>();

        /// <summary>
        /// For one grasped body, its pose in the user's local frame plus whichever of its weldable
        /// and free joints it has; either one may be null.
        /// </summary>
        private struct GraspDisplacementCache
        {
            public Displacement relativeDisplacement;
            public XdeWeldableJoint weldableJoint;
            public XdeFreeJoint freeJoint;
        }

        private readonly List<GraspDisplacementCache> m_graspDisplacements = new List<GraspDisplacementCache>();

        private void AutoDetachManipulators(bool p_autoDetach)
        {
            foreach (var l_manipulator in m_graspManipulators)
            {
                l_manipulator.autoDetach = p_autoDetach;
            }
        }

        private async Task RecordPhysicalBodies()
        {
            await m_semaphore.WaitAsync();
            try
            {
                m_handDisplacements.Clear();
                foreach (XdeSkeleton l_skel in m_skeletons)
                {
                    // Only the first free joint found under the skeleton is used, and a skeleton
                    // without one is neither recorded nor restored.
                    XdeFreeJoint l_joint = l_skel.GetComponentInChildren<XdeFreeJoint>();
                    if (l_joint)
                    {
                        // Relative pose = inverse(user world) * joint world. For example, with no
                        // rotation, user at x=0 and joint at x=1 give x=1, and after a move to
                        // x=10 the restore places the joint at x=11.
                        var l_cache = new HandDisplacementCache()
                        {
                            skeleton = l_skel,
                            joint = l_joint,
                            relativeDisplacement = 
                                Displacement.FromTransformWorld(m_user.transform).inverse * 
                                Displacement.FromTransformWorld(l_joint.transform)
                        };
                        
                        m_handDisplacements.Add(l_cache);
                    }
                }

                m_graspDisplacements.Clear();
                foreach (XdeGraspManipulator l_manip in m_graspManipulators)
                {
                    // Manipulators holding nothing are skipped, and so are held bodies that have
                    // neither joint type.
                    if (l_manip.AttachedRigidBody)
                    {
                        XdeWeldableJoint l_weldableJoint =
                            l_manip.AttachedRigidBody.GetComponent<XdeWeldableJoint>();
                        XdeFreeJoint l_freeJoint = l_manip.AttachedRigidBody.GetComponent<XdeFreeJoint>();

                        if (l_weldableJoint || l_freeJoint)
                        {
                            var l_cache = new GraspDisplacementCache()
                            {
                                relativeDisplacement = Displacement.FromTransformWorld(m_user.transform).inverse *
                                                       Displacement.FromTransformWorld(l_manip.AttachedRigidBody
                                                           .transform),
                                weldableJoint = l_weldableJoint,
                                freeJoint = l_freeJoint
                            };
                            
                            m_graspDisplacements.Add(l_cache);
                        }
                    }
                }
            }
            finally
            {
                m_semaphore.Release();
            }
        }

        private async Task RestorePhysicalBodies()
        {
            await m_semaphore.WaitAsync();
            try
            {
                foreach (HandDisplacementCache l_cache in m_handDisplacements)
                {
                    // Each skeleton is updated before its joint is moved, and the items are
                    // awaited one after another in list order.
                    await l_cache.skeleton.UpdateSkeletonPositionAsync();
                    await l_cache.joint.SetPositionAsync(
                        Displacement.FromTransformWorld(m_user.transform) * l_cache.relativeDisplacement);
                }
            
                foreach (GraspDisplacementCache l_cache in m_graspDisplacements)
                {
                    var l_worldDisplacement = 
                        Displacement.FromTransformWorld(m_user.transform) * l_cache.relativeDisplacement;
                    
                    // A body with both joint types has both set to the same world pose.
                    if (l_cache.weldableJoint)
                    {
                        await l_cache.weldableJoint.SetPositionAsync(l_worldDisplacement);
                    }

                    if (l_cache.freeJoint)
                    {
                        await l_cache.freeJoint.SetPositionAsync(l_worldDisplacement);
                    }
                }
            }
            finally
            {
                m_semaphore.Release();
            }
        }
    }
}
