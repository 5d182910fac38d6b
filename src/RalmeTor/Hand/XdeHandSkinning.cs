/*
 * Sets up hand skinning with sixteen skin bone slots and a matching list of sixteen skeleton
 * bones, looked up by name under an XdeParametricHand.
 */
using UnityEngine;
using RalmeTor.Core;

namespace RalmeTor.Hand
{
    [AddComponentMenu("XDE/Hand/Hand Skinning")]
    public class XdeHandSkinning : XdeSkinning
    {
        public XdeParametricHand skeleton;
        
        void Reset()
        {
            InitSkinBones();
        }

        public override void InitSkinBones()
        {
            // Keeps existing assignments; only an empty list gets sixteen null placeholders to be
            // filled later, matching the sixteen skeleton bones.
            if (skinBones.Count > 0) { return; }

            skinBones.Clear();
            for (int i = 0; i < 16; i++)
            {
                skinBones.Add(null);
            }
        }

        public override void InitSkeletonBones()
        {
            skeletonBones.Clear();
            // With no skeleton assigned, the list stays empty.
            if (!skeleton) { return; }

            // Order is the palm, then three segments for each finger from thumb to little. Find
            // searches only direct children and yields null for a missing name, so every position
            // in the list stays fixed.
            skeletonBones.Add(skeleton.transform.Find("palm"));
            skeletonBones.Add(skeleton.transform.Find("thumb_1"));
            skeletonBones.Add(skeleton.transform.Find("thumb_2"));
            skeletonBones.Add(skeleton.transform.Find("thumb_3"));
            skeletonBones.Add(skeleton.transform.Find("index_1"));
            skeletonBones.Add(skeleton.transform.Find("index_2"));
            skeletonBones.Add(skeleton.transform.Find("index_3"));
            skeletonBones.Add(skeleton.transform.Find("middle_1"));
            skeletonBones.Add(skeleton.transform.Find("middle_2"));
            skeletonBones.Add(skeleton.transform.Find("middle_3"));
            skeletonBones.Add(skeleton.transform.Find("annular_1"));
            skeletonBones.Add(skeleton.transform.Find("annular_2"));
            skeletonBones.Add(skeleton.transform.Find("annular_3"));
            skeletonBones.Add(skeleton.transform.Find("little_1"));
            skeletonBones.Add(skeleton.transform.Find("little_2"));
            skeletonBones.Add(skeleton.transform.Find("little_3"));
        }
    }
}
