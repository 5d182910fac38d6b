using UnityEngine;
using RalmeTor.Core;

namespace RalmeTor.Human
{
    /// <summary>
    /// Skins a human avatar on a simulated humanoid: 21 skin bone slots (hips, two spine bones,
    /// neck, head, then shoulder, arm, forearm and hand of the right and left side, then thigh,
    /// leg, foot and toes of the right and left side, as its inspector names them) follow the
    /// humanoid's bones of the same rank.
    /// </summary>
    [AddComponentMenu("XDE/Human/Human Skinning")]
    public class XdeHumanSkinning : XdeSkinning
    {
        public XdeHumanoid skeleton;

        /// <summary>
        /// The humanoid's bones (its generated children) for the 21 slots, in slot order.
        /// </summary>
        static readonly string[] skeletonBoneNames =
        {
            "waist", "lumbar_spine_1", "thoracic_spine_4", "neck", "head",
            "right_clavicular", "right_arm", "right_forearm", "right_hand",
            "left_clavicular", "left_arm", "left_forearm", "left_hand",
            "right_thigh", "right_leg", "right_ankle", "right_toes",
            "left_thigh", "left_leg", "left_ankle", "left_toes",
        };

        void Reset()
        {
            skeleton = GetComponentInParent<XdeHumanoid>();
            // the 21 slots, sized here rather than by the virtual InitSkinBones, which a subclass
            // (RPMHumanSkinning) fills from its skin, not set yet
            if (skinBones.Count == 0) { skinBones.AddRange(new Transform[skeletonBoneNames.Length]); }
        }

        public override void InitSkinBones()
        {
            // Keeps bones already assigned in the Inspector; the list is only sized the first
            // time, to 21 null slots.
            if (skinBones.Count > 0) { return; }

            for (int i = 0; i < skeletonBoneNames.Length; i++)
            {
                skinBones.Add(null);
            }
        }

        public override void InitSkeletonBones()
        {
            // A missing bone adds null and keeps the slots aligned.
            skeletonBones.Clear();
            if (!skeleton) { return; }

            foreach (string bone in skeletonBoneNames)
            {
                skeletonBones.Add(skeleton.transform.Find(bone));
            }
        }
    }
}
