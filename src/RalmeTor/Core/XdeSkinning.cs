using System.Collections.Generic;
using UnityEngine;
using xde.unity.math;

namespace RalmeTor.Core
{
    /// <summary>
    /// Moves the bones of a skinned mesh (skinBones) with the bones of a simulated skeleton
    /// (skeletonBones), slot by slot, keeping the offsets they had when Init ran.
    /// </summary>
    public abstract class XdeSkinning : MonoBehaviour
    {
        public List<Transform> skeletonBones = new List<Transform>();
        public List<Transform> skinBones = new List<Transform>();
        /// <summary>
        /// Pose of each skin bone in the frame of its skeleton bone.
        /// </summary>
        public List<Displacement> offsets = new List<Displacement>();
        [Tooltip("Move the skin after the other scripts (LateUpdate) rather than in Update")]
        public bool lateUpdate = true;

        public abstract void InitSkinBones();

        public abstract void InitSkeletonBones();

        /// <summary>
        /// Records, for each slot, the skin bone's pose relative to the skeleton bone as they
        /// stand now.
        /// </summary>
        public virtual void InitOffsets()
        {
            offsets.Clear();
            for (int i = 0; i < skinBones.Count; i++)
            {
                Transform skel = i < skeletonBones.Count ? skeletonBones[i] : null;
                Transform skin = skinBones[i];
                offsets.Add(skel != null && skin != null
                    ? Displacement.FromTransformWorld(skel).inverse * Displacement.FromTransformWorld(skin)
                    : Displacement.identity);
            }
        }

        /// <summary>
        /// Finds the bones and records their offsets.
        /// </summary>
        public void Init()
        {
            InitSkeletonBones();
            InitSkinBones();
            InitOffsets();
        }

        /// <summary>
        /// Places each skin bone at its offset from its skeleton bone (an unset offset, with a
        /// zero rotation, counts as none).
        /// </summary>
        public void UpdateSkinBones()
        {
            int n = Mathf.Min(skinBones.Count, Mathf.Min(skeletonBones.Count, offsets.Count));
            for (int i = 0; i < n; i++)
            {
                Transform skel = skeletonBones[i];
                Transform skin = skinBones[i];
                if (skel == null || skin == null)
                    continue;
                Displacement offset = offsets[i];
                Quaternion q = offset.rotation;
                if (q.x == 0 && q.y == 0 && q.z == 0 && q.w == 0)
                    offset.rotation = Quaternion.identity;
                (Displacement.FromTransformWorld(skel) * offset).ToTransformWorld(skin);
            }
        }

        private void Update()
        {
            if (!lateUpdate)
                UpdateSkinBones();
        }

        private void LateUpdate()
        {
            if (lateUpdate)
                UpdateSkinBones();
        }
    }
}
