/*
 * Rebuilds the bone mapping of a hand skeleton tracker for a given device type. Each entry pairs
 * an integer index with a bone name prefixed by the hand side. The side is read from the target
 * skeleton's hand parameters, and each device type selects its own index layout and set of bones.
 * The whole list is replaced on every call, so earlier entries never survive.
 */
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Device;

namespace RalmeTor.Hand
{
    [AddComponentMenu("XDE/Hand/Xde Hand Tracker")]
    public class XdeHandTracker : XdeSkeletonTracker
    {
        /// <summary>
        /// The hand side is read anew on each call, so after a change to isLeft this must run again
        /// for the bone names to follow.
        /// </summary>
        public override void UpdateBoneMapping(XdeSkeletonDevice.SkeletonDeviceType deviceType)
        {
            boneMapping.Clear();
            // Only an XdeParametricHand exposes parameters here; any other target, or no target at
            // all, leaves handParams null.
            XdeHandParameters handParams = targetSkeleton is XdeParametricHand ? (targetSkeleton as XdeParametricHand).parameters : null;
            // The prefix is "Left " only for a parametric hand whose parameters set isLeft; every
            // other case, including a null target, falls back to "Right ". The trailing space
            // yields names such as "Left Palm".
            string hand_side = targetSkeleton != null && handParams != null && handParams.isLeft ? "Left " : "Right ";

            switch (deviceType)
            {
                case XdeSkeletonDevice.SkeletonDeviceType.LEAP_MOTION:
                    {
                        // Leap Motion layout: the palm is at 1, followed by segments 0 to 3 for
                        // each finger in thumb, index, middle, annular, little order, numbered
                        // consecutively up to 21.
                        boneMapping = new List<PairIntString> {
                            new PairIntString(1, hand_side + "Palm"),
                            new PairIntString(2, hand_side + "Thumb 0"),
                            new PairIntString(3, hand_side + "Thumb 1"),
                            new PairIntString(4, hand_side + "Thumb 2"),
                            new PairIntString(5, hand_side + "Thumb 3"),
                            new PairIntString(6, hand_side + "Index 0"),
                            new PairIntString(7, hand_side + "Index 1"),
                            new PairIntString(8, hand_side + "Index 2"),
                            new PairIntString(9, hand_side + "Index 3"),
                            new PairIntString(10, hand_side + "Middle 0"),
                            new PairIntString(11, hand_side + "Middle 1"),
                            new PairIntString(12, hand_side + "Middle 2"),
                            new PairIntString(13, hand_side + "Middle 3"),
                            new PairIntString(14, hand_side + "Annular 0"),
                            new PairIntString(15, hand_side + "Annular 1"),
                            new PairIntString(16, hand_side + "Annular 2"),
                            new PairIntString(17, hand_side + "Annular 3"),
                            new PairIntString(18, hand_side + "Little 0"),
                            new PairIntString(19, hand_side + "Little 1"),
                            new PairIntString(20, hand_side + "Little 2"),
                            new PairIntString(21, hand_side + "Little 3"),
                        };
                    }
                    break;
                case XdeSkeletonDevice.SkeletonDeviceType.NEURON:
                    {
                        // The Neuron layout covers only the palm and the segment-3 bone of each
                        // finger, numbered 1 to 6.
                        boneMapping = new List<PairIntString> {
                            new PairIntString(1, hand_side + "Palm"),
                            new PairIntString(2, hand_side + "Thumb 3"),
                            new PairIntString(3, hand_side + "Index 3"),
                            new PairIntString(4, hand_side + "Middle 3"),
                            new PairIntString(5, hand_side + "Annular 3"),
                            new PairIntString(6, hand_side + "Little 3"),
                        };
                    }
                    break;
                case XdeSkeletonDevice.SkeletonDeviceType.VIVE_HANDTRACKING:
                    {
                        // The Vive layout keeps the same 21 bones but leaves 6, 11, 16 and 21
                        // unused between fingers, so indices run up to 25. For example, on a left
                        // hand index 7 maps to "Left Index 0" and index 12 to "Left Middle 0".
                        boneMapping = new List<PairIntString> {
                            new PairIntString(1, hand_side + "Palm"),
                            new PairIntString(2, hand_side + "Thumb 0"),
                            new PairIntString(3, hand_side + "Thumb 1"),
                            new PairIntString(4, hand_side + "Thumb 2"),
                            new PairIntString(5, hand_side + "Thumb 3"),
                            new PairIntString(7, hand_side + "Index 0"),
                            new PairIntString(8, hand_side + "Index 1"),
                            new PairIntString(9, hand_side + "Index 2"),
                            new PairIntString(10, hand_side + "Index 3"),
                            new PairIntString(12, hand_side + "Middle 0"),
                            new PairIntString(13, hand_side + "Middle 1"),
                            new PairIntString(14, hand_side + "Middle 2"),
                            new PairIntString(15, hand_side + "Middle 3"),
                            new PairIntString(17, hand_side + "Annular 0"),
                            new PairIntString(18, hand_side + "Annular 1"),
                            new PairIntString(19, hand_side + "Annular 2"),
                            new PairIntString(20, hand_side + "Annular 3"),
                            new PairIntString(22, hand_side + "Little 0"),
                            new PairIntString(23, hand_side + "Little 1"),
                            new PairIntString(24, hand_side + "Little 2"),
                            new PairIntString(25, hand_side + "Little 3"),
                        };
                    }
                    break;
                default:
                    {
                        // Any other device type uses the 21 bones of the Leap layout shifted down
                        // by one, so the palm is at 0 and the last segment at 20.
                        boneMapping = new List<PairIntString> {
                            new PairIntString(0, hand_side + "Palm"),
                            new PairIntString(1, hand_side + "Thumb 0"),
                            new PairIntString(2, hand_side + "Thumb 1"),
                            new PairIntString(3, hand_side + "Thumb 2"),
                            new PairIntString(4, hand_side + "Thumb 3"),
                            new PairIntString(5, hand_side + "Index 0"),
                            new PairIntString(6, hand_side + "Index 1"),
                            new PairIntString(7, hand_side + "Index 2"),
                            new PairIntString(8, hand_side + "Index 3"),
                            new PairIntString(9, hand_side + "Middle 0"),
                            new PairIntString(10, hand_side + "Middle 1"),
                            new PairIntString(11, hand_side + "Middle 2"),
                            new PairIntString(12, hand_side + "Middle 3"),
                            new PairIntString(13, hand_side + "Annular 0"),
                            new PairIntString(14, hand_side + "Annular 1"),
                            new PairIntString(15, hand_side + "Annular 2"),
                            new PairIntString(16, hand_side + "Annular 3"),
                            new PairIntString(17, hand_side + "Little 0"),
                            new PairIntString(18, hand_side + "Little 1"),
                            new PairIntString(19, hand_side + "Little 2"),
                            new PairIntString(20, hand_side + "Little 3"),
                        };
                    }
                    break;
            }
        }
    }
}
