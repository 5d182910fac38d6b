/*
 * Grasps the physics bodies that lie in a configured overlap volume by handing them to an
 * XdeGraspManipulator and attaching it to the closest one. Grasp and Ungrasp run one at a time
 * through a single-slot semaphore, so an attach sequence and a detach never interleave. Each
 * raises OnAttachedChanged with the resulting Attached state. GraspAsync collects candidates from
 * two sources: the collider overlap, kept only for mesh colliders on grabbable rigid bodies, and
 * the circular-beam overlap. It merges them in a static set, then awaits the manipulator's steps
 * in order: attach distance, targets, closest target, grasp offset, attach.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Interact.Immersion.Overlap;
using UnityEngine;
using RalmeTor.Assembly;
using RalmeTor.Core;
using RalmeTor.Core.Collision.Monitoring;
using RalmeTor.Human;

namespace Interact.Immersion
{
    public class OverlapGrasper : MonoBehaviour
    {
        public event Action<bool> OnAttachedChanged;

        [SerializeField] private XdeGraspManipulator m_graspManipulator;
        [SerializeField] private AOverlap m_overlap;
        [SerializeField] private CircularBeamOverlap m_circularBeamOverlap;
        
        /// <summary>
        /// An initial and maximum count of 1 makes this a mutex: a second Grasp or Ungrasp waits
        /// until the running one releases it in its finally block.
        /// </summary>
        private readonly SemaphoreSlim m_graspSemaphore = new SemaphoreSlim(1, 1);
        
        public bool Attached { get; private set; }

        /// <summary>
        /// This is async void, so callers cannot await completion; they learn of the new state only
        /// through OnAttachedChanged.
        /// </summary>
        public async void Ungrasp()
        {
            await m_graspSemaphore.WaitAsync();
            try
            {
                m_graspManipulator.Detach();
                Attached = false;
                OnAttachedChanged?.Invoke(Attached);
            }
            finally
            {
                m_graspSemaphore.Release();
            }
        }

        public async void Grasp()
        {
            await m_graspSemaphore.WaitAsync();
            try
            {
                // GraspAsync takes no lock itself, so the semaphore held here is what keeps it
                // from overlapping Ungrasp.
                await GraspAsync();
                OnAttachedChanged?.Invoke(Attached);
            }
            finally
            {
                m_graspSemaphore.Release();
            }
        }

        public bool CheckOverlap()
        {
            // Each loop returns on the first item it yields, so the iterator stops early; rigid
            // bodies are checked before beams.
            foreach (XdeRigidBody l_rigidBody in EnumerateTargetRigidBodies()) return true;
            foreach (XdeCircularBeam l_circularBeam in EnumerateTargetCircularBeams()) return true;
            return false;
        }

        /// <summary>
        /// These are static buffers shared by every instance: a fixed 100-slot collider array and a
        /// set that merges a body reported by both overlaps. Both are overwritten on each use.
        /// </summary>
        private static readonly Collider[] S_COLLIDERS = new Collider[100];
        private static readonly HashSet<XdeBody> S_BODY_HASH = new HashSet<XdeBody>();
        
        private IEnumerable<XdeRigidBody> EnumerateTargetRigidBodies()
        {
            int l_count = m_overlap.Run(S_COLLIDERS);
            
            for (int i = 0; i < l_count; i++)
            {
                Collider l_collider = S_COLLIDERS[i];
                
                // Only colliders carrying an XdeMeshCollider count. The rigid body is then
                // searched from the collider's object upward.
                if (!l_collider.GetComponent<XdeMeshCollider>()) continue;
                
                XdeRigidBody l_rigidBody = l_collider.gameObject.GetComponentInParent<XdeRigidBody>();
                if (!l_rigidBody) continue;
                
                XdeAsbPart l_part = l_rigidBody.GetComponent<XdeAsbPart>();
                
                // A body without an XdeAsbPart is kept; only a part whose Grabbable flag is false
                // is skipped.
                if (l_part && !l_part.Grabbable) continue;
                yield return l_rigidBody;
            }
        }

        private IEnumerable<XdeCircularBeam> EnumerateTargetCircularBeams()
        {
            foreach (XdeCircularBeam l_beam in m_circularBeamOverlap.Run())
            {
                XdeAsbPart l_part = l_beam.GetComponent<XdeAsbPart>();
                if (l_part && !l_part.Grabbable) continue;
                yield return l_beam;
            }
        }

        public async Task GraspAsync()
        {
            S_BODY_HASH.Clear();
            // The set removes duplicates, so a body reported by two colliders appears once in
            // targetBodies.
            S_BODY_HASH.UnionWith(EnumerateTargetRigidBodies());
            S_BODY_HASH.UnionWith(EnumerateTargetCircularBeams());
            
            m_graspManipulator.targetBodies.Clear();
            m_graspManipulator.targetBodies.AddRange(S_BODY_HASH);
            
            Stopwatch l_stopwatch = Stopwatch.StartNew();
            
            // The attach distance is twice the overlap Size; for example, a Size of 0.05 gives
            // 0.1.
            m_graspManipulator.attachMinDist = m_overlap.Size * 2;
            await m_graspManipulator.UpdateAttachMinDistAsync();
            _ = l_stopwatch.ElapsedMilliseconds;
            l_stopwatch.Reset();

            await m_graspManipulator.UpdateTargetsAsync();
            _ = l_stopwatch.ElapsedMilliseconds;
            l_stopwatch.Reset();

            XdeBody l_closestTarget = await m_graspManipulator.GetClosestTargetAsync();
            _ = l_stopwatch.ElapsedMilliseconds;
            
            // With no target, Attached becomes false and the method returns without attaching,
            // leaving targetBodies filled.
            if (!l_closestTarget)
            {
                Attached = false;
                return;
            }
            l_stopwatch.Reset();
            
            bool l_isPuppet = CheckPuppet(l_closestTarget);
            m_graspManipulator.graspOffsetMode = 
                l_isPuppet ? 
                xde_types.core.grasp_offset_mode.attach_offset :
                xde_types.core.grasp_offset_mode.object_center;
            
            // Avoid offseting the grasp when we attach to a puppet as the offset is ignored anyway because of the biomechanics.
            await m_graspManipulator.UpdateGraspOffsetAsync();
            _ = l_stopwatch.ElapsedMilliseconds;
            l_stopwatch.Reset();
            
            // Attached takes the manipulator's own success result for this target.
            Attached = await m_graspManipulator.AttachAtMinimalDistanceAsync(l_closestTarget);
            _ = l_stopwatch.ElapsedMilliseconds;
        }

        /// <summary>
        /// Returns true when the body sits under an XdeSkeletonController; a null body gives false.
        /// </summary>
        private static bool CheckPuppet(XdeBody p_body)
        {
            return p_body && p_body.GetComponentInParent<XdeSkeletonController>();
        }
    }
}
