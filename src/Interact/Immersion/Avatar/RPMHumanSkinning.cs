/*
 * Fills the base skinning class's bone and offset lists for a skeleton under skin, finding each
 * bone by a fixed child path below Hips. InitSkinBones sets the bone order. InitOffsets then gives
 * each bone a default Displacement. GenderCalibration overwrites some of those offsets by index,
 * so both Init methods must run before it. When usingManusGloves is set, calibration also rescales
 * the skin's own forearm and hand transforms.
 */
using UnityEngine;

using RalmeTor.Core;
using RalmeTor.Human;

namespace Interact.Immersion.Avatar
{
    [AddComponentMenu("XDE/Human/RPM Human Skinning")]
    public class RPMHumanSkinning : XdeHumanSkinning
    {
        public Transform skin;
        public bool usingManusGloves = false;

        [ReadOnly]
        public bool isWoman = false;

        /// <summary>
        /// Fixes the bone order as 0 Hips, 1 Spine, 2 Spine1, 3 Neck, 4 Head, 5–8 right shoulder to
        /// hand, 9–12 left shoulder to hand, then 13–16 and 17–20 for the right and left leg down
        /// to the toe, 21 in all. Offsets are matched to bones by this index, so reordering changes
        /// which bone each calibration offset lands on.
        /// </summary>
        public override void InitSkinBones()
        {
            skinBones.Clear();

            skinBones.Add(skin.transform.Find("Hips"));
            skinBones.Add(skin.transform.Find("Hips/Spine"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/Neck"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/Neck/Head"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder/RightArm"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm/RightHand"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/LeftShoulder"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm/LeftForeArm"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm/LeftForeArm/LeftHand"));
            skinBones.Add(skin.transform.Find("Hips/RightUpLeg"));
            skinBones.Add(skin.transform.Find("Hips/RightUpLeg/RightLeg"));
            skinBones.Add(skin.transform.Find("Hips/RightUpLeg/RightLeg/RightFoot"));
            skinBones.Add(skin.transform.Find("Hips/RightUpLeg/RightLeg/RightFoot/RightToeBase"));
            skinBones.Add(skin.transform.Find("Hips/LeftUpLeg"));
            skinBones.Add(skin.transform.Find("Hips/LeftUpLeg/LeftLeg"));
            skinBones.Add(skin.transform.Find("Hips/LeftUpLeg/LeftLeg/LeftFoot"));
            skinBones.Add(skin.transform.Find("Hips/LeftUpLeg/LeftLeg/LeftFoot/LeftToeBase"));
        }

        /// <summary>
        /// Adds one default Displacement per bone already in skinBones, so it must run after
        /// InitSkinBones; with 21 bones that gives offsets 0–20.
        /// </summary>
        public override void InitOffsets()
        {
            offsets.Clear();

            for (int i = 0; i < skinBones.Count; ++i)
                offsets.Add(new xde.unity.math.Displacement());
        }

        /// <summary>
        /// Writes only offsets 2, 3, 4, 5, 6, 9 and 10 (Spine1, Neck, Head, both shoulders, both
        /// upper arms) and needs at least 11 entries. Both branches write the same indices, so
        /// calling again with the other value swaps the whole set.
        /// </summary>
        public void GenderCalibration(bool p_isWoman)
        {
            isWoman = p_isWoman;
            if (p_isWoman)
            {
                // The women's values mirror left and right, for example the right arm at (-0.035,
                // 0, -0.025) and the left arm at (0.035, 0, 0.025).
                offsets[2] = new xde.unity.math.Displacement(0, 0, 0, 0, 0.7071068f, 0, 0.7071068f);
                offsets[3] = new xde.unity.math.Displacement(0.01f, 0, 0, 0, 0.7071068f, 0, 0.7071068f);
                offsets[4] = new xde.unity.math.Displacement(0.05f, -0.06f, 0, 0, 0.7071068f, 0, 0.7071068f);
                offsets[5] = new xde.unity.math.Displacement(0, 0.1f, -0.1f, 0, 0.7071068f, -0.7071068f, 0);
                offsets[6] = new xde.unity.math.Displacement(-0.035f, 0, -0.025f, 0, 0.7071068f, -0.7071068f, 0);
                offsets[9] = new xde.unity.math.Displacement(0, 0.1f, 0.1f, 0.7071068f, 0, 0, 0.7071068f);
                offsets[10] = new xde.unity.math.Displacement(0.035f, 0, 0.025f, 0.7071068f, 0, 0, 0.7071068f);
            }
            else
            {
                offsets[2] = new xde.unity.math.Displacement(0, -0.05f, 0, 0, 0.7071068f, 0, 0.7071068f);
                offsets[3] = new xde.unity.math.Displacement(0, 0, 0, 0, 0.7071068f, 0, 0.7071068f);
                offsets[4] = new xde.unity.math.Displacement(0.03f, -0.03f, 0, 0, 0.7071068f, 0, 0.7071068f);
                // For men both shoulders share the translation (-0.04, 0.13, 0).
                offsets[5] = new xde.unity.math.Displacement(-0.04f, 0.13f, 0, 0, 0.7071068f, -0.7071068f, 0);
                offsets[6] = new xde.unity.math.Displacement(0, 0, 0, 0, 0.7071068f, -0.7071068f, 0);
                offsets[9] = new xde.unity.math.Displacement(-0.04f, 0.13f, 0, 0.7071068f, 0, 0, 0.7071068f);
                offsets[10] = new xde.unity.math.Displacement(0, 0, 0, 0.7071068f, 0, 0, 0.7071068f);
            }

            if (usingManusGloves)
            {
                 ManusGlovesGenderCalibration(p_isWoman);
            }
        }

        /// <summary>
        /// A hand is a child of its forearm, so for women the hand ends up at about 1.05 × 1.2 =
        /// 1.26 of the upper arm's scale.
        /// </summary>
        private void ManusGlovesGenderCalibration(bool p_isWoman)
        {
            Transform ForeArmR = skin.transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm");
            Transform ForeArmL = skin.transform.Find("Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm/LeftForeArm");
            Transform HandR= skin.transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm/RightHand");
            Transform HandL = skin.transform.Find("Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm/LeftForeArm/LeftHand");

            if (p_isWoman)
            {
                ForeArmR.localScale = new Vector3(1.05f, 1.05f, 1.05f);
                ForeArmL.localScale = new Vector3(1.05f, 1.05f, 1.05f);
                HandR.localScale = new Vector3(1.2f, 1.2f, 1.2f);
                HandL.localScale = new Vector3(1.2f, 1.2f, 1.2f);
            }
            else
            {
                // Resetting to 1 undoes an earlier woman calibration.
                ForeArmR.localScale = new Vector3(1, 1, 1);
                ForeArmL.localScale = new Vector3(1, 1, 1);
                HandR.localScale = new Vector3(1, 1, 1);
                HandL.localScale = new Vector3(1, 1, 1);
            }
        }
    }
}
