/*
 * Fills the inherited bodies list with the XdeRigidBody of each named skeleton bone, followed by
 * the palm and finger joints of each optional hand, before the base monitor builds its monitors.
 * The list is rebuilt on Awake and again before contact or interference monitors are created, so
 * current skeleton and hand references are used each time. The order of bodies sets the bone
 * indices that the exporter's Bone i columns and the popup view pair with BodyColliders.
 */
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Collision;
using RalmeTor.Core.Collision.Monitoring;

namespace RalmeTor.Ergo
{
    /// <summary>
    /// Monitoring component for the collisions on human skeleton bones.
    /// </summary>
    public class XdeSkeletonCollisionMonitor : XdeColliderMonitor
    {
        [Tooltip("Optional skeleton to monitor collisions on full body")]
        public Transform skeleton;
        [Tooltip("Optional right hand to monitor collisions on fingers")]
        public Transform rightHand;
        [Tooltip("Optional left hand to monitor collisions on fingers")]
        public Transform leftHand;

        /// <summary>
        /// Deprecated: you should use <see cref="XdeColliderMonitor.bodies"/> instead.
        /// </summary>
        [System.Obsolete("Deprecated: you should use bodies instead.")]
        public List<XdeRigidBody> SkeletonBones => bodies;
        /// <summary>
        /// Deprecated: you should use <see cref="XdeColliderMonitor.BodyColliders"/> instead.
        /// </summary>
        [System.Obsolete("Deprecated: you should use BodyColliders instead.")]
        public List<XdeBodyColliders> SkeletonColliders => bodyColliders;

        /// <summary>
        /// Bones are gathered first so that bodies is already filled when base.Awake runs.
        /// </summary>
        protected override void Awake()
        {
            InitSkeletonBones();
            base.Awake();
        }

        public override void CreateContactMonitors()
        {
            InitSkeletonBones();
            base.CreateContactMonitors();
        }

        public override void CreateInterferenceMonitors()
        {
            InitSkeletonBones();
            base.CreateInterferenceMonitors();
        }

        protected virtual void InitSkeletonBones()
        {
            // Clearing keeps the repeated calls from Awake and the two Create methods from adding
            // each bone again.
            bodies.Clear();

            // set skeleton
            AddSkeletonBone(skeleton, "waist");
            AddSkeletonBone(skeleton, "lumbar_spine_5");
            AddSkeletonBone(skeleton, "thoracic_spine_4");
            
            AddSkeletonBone(skeleton, "neck");
            AddSkeletonBone(skeleton, "head");

            // set right arm
            AddSkeletonBone(skeleton, "right_clavicular");
            AddSkeletonBone(skeleton, "right_arm");

            // set right forearm
            AddSkeletonBone(skeleton, "right_forearm");

            // set right hand
            AddSkeletonBone(skeleton, "right_hand");

            // set left arm
            AddSkeletonBone(skeleton, "left_clavicular");
            AddSkeletonBone(skeleton, "left_arm");

            // set left forearm
            AddSkeletonBone(skeleton, "left_forearm");

            // set left hand
            AddSkeletonBone(skeleton, "left_hand");

            // set right leg
            AddSkeletonBone(skeleton, "right_thigh");
            AddSkeletonBone(skeleton, "right_leg");
            AddSkeletonBone(skeleton, "right_ankle");
            AddSkeletonBone(skeleton, "right_toes");

            // set left leg
            AddSkeletonBone(skeleton, "left_thigh");
            AddSkeletonBone(skeleton, "left_leg");
            AddSkeletonBone(skeleton, "left_ankle");
            AddSkeletonBone(skeleton, "left_toes");

            // set right hand
            AddHandBone(rightHand);

            // set left hand
            AddHandBone(leftHand);
        }

        protected void AddSkeletonBone(Transform skel, string boneName)
        {
            // A null skeleton or hand adds nothing, which makes all three transform references
            // optional.
            if (skel == null) return;

            Transform tr = skel.Find(boneName);
            // Find with a plain name looks only at direct children. A found bone without an
            // XdeRigidBody still adds a null entry, so readers of bodies must check for null.
            if (tr != null) bodies.Add(tr.GetComponent<XdeRigidBody>());
        }

        protected void AddHandBone(Transform hand)
        {
            // Per hand this adds the palm, then thumb, index, middle, annular and little for joint
            // 0, then the same five for joints 1 to 3, up to 21 entries.
            AddSkeletonBone(hand, "palm");
            for (int i = 0; i <= 3; i++)
            {
                AddSkeletonBone(hand, "thumb_" + i);
                AddSkeletonBone(hand, "index_" + i);
                AddSkeletonBone(hand, "middle_" + i);
                AddSkeletonBone(hand, "annular_" + i);
                AddSkeletonBone(hand, "little_" + i);
            }
        }
    }
}
