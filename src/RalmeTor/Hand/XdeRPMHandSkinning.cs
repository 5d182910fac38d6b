using UnityEngine;

namespace RalmeTor.Hand
{
    /// <summary>
    /// Hand skinning of a Ready Player Me avatar: the skin bones are found by name in the avatar's
    /// armature (skin), on the side of the skeleton's hand parameters.
    /// </summary>
    [AddComponentMenu("XDE/Hand/RPM Hand Skinning")]
    public class XdeRPMHandSkinning : XdeHandSkinning
    {
        public Transform skin;

        /// <summary>
        /// Same 16 slots as XdeHandSkinning: the hand, then three phalanges of the thumb, index,
        /// middle, ring and pinky. A bone missing from the armature leaves a null slot.
        /// </summary>
        public override void InitSkinBones()
        {
            skinBones.Clear();
            if (!skin) { return; }

            string side = skeleton != null && skeleton.parameters != null && skeleton.parameters.isLeft ? "Left" : "Right";
            string hand = "Hips/Spine/Spine1/Spine2/" + side + "Shoulder/" + side + "Arm/" + side + "ForeArm/" + side + "Hand";
            skinBones.Add(skin.Find(hand));
            foreach (string finger in new[] { "Thumb", "Index", "Middle", "Ring", "Pinky" })
            {
                string path = hand;
                for (int i = 1; i <= 3; i++)
                {
                    path += "/" + side + "Hand" + finger + i;
                    skinBones.Add(skin.Find(path));
                }
            }
        }
    }
}
