/*
 * Rebuilds the tracker's table that links device indices to bone names, choosing one of six fixed
 * tables by skeleton device type and, for ART and OpenVR, by a flag on the concrete device object.
 * It overrides UpdateBoneMapping from XdeSkeletonTracker, which owns the boneMapping list and the
 * device field read here. Each call replaces the whole list, so entries from an earlier call never
 * survive. The same index can name different bones from one table to the next, so the table and
 * the device setup must be chosen together.
 */
using UnityEngine;
using System.Collections.Generic;

// XDE
using RalmeTor.Core;

namespace RalmeTor.Human {
    [AddComponentMenu("XDE/Human/Xde Human Tracker")]
    public class XdeHumanTracker : XdeSkeletonTracker {
        /// <summary>
        /// The deviceType argument picks the branch, but the flags are read from the device field
        /// through a cast, so the two are checked independently; a failed cast takes the first
        /// table of that branch.
        /// </summary>
        public override void UpdateBoneMapping (XdeSkeletonDevice.SkeletonDeviceType deviceType) {
            // Every branch below assigns a new list, so the cleared list object is dropped; any
            // other holder of the old reference is left with an empty list.
            boneMapping.Clear ();
            switch (deviceType) {
                case XdeSkeletonDevice.SkeletonDeviceType.ART:
                    var deviceArt = device as XdeArtSkeletonDevice;
                    // The as-cast yields null when device is not an XdeArtSkeletonDevice, so a
                    // missing or mismatched device gets the 14-bone table, the same one CD3DT
                    // uses.
                    if (deviceArt == null || !deviceArt.useArtHuman) {
                        this.boneMapping = new List<PairIntString> {
                            new PairIntString (1, "Head"),
                            new PairIntString (2, "Right Hand"),
                            new PairIntString (3, "Right ForeArm"),
                            new PairIntString (4, "Right Arm"),
                            new PairIntString (5, "Left Hand"),
                            new PairIntString (6, "Left ForeArm"),
                            new PairIntString (7, "Left Arm"),
                            new PairIntString (8, "Waist"),
                            new PairIntString (9, "Right Thigh"),
                            new PairIntString (10, "Right Leg"),
                            new PairIntString (11, "Right Ankle"),
                            new PairIntString (12, "Left Thigh"),
                            new PairIntString (13, "Left Leg"),
                            new PairIntString (14, "Left Ankle")
                        };
                    } else {
                        // Ids start at 1 and skip 3 and 5, so 19 entries span ids 1 to 21 and add
                        // spine, neck and clavicle bones that the plain ART table lacks.
                        this.boneMapping = new List<PairIntString> {
                            new PairIntString (1, "Waist"),
                            new PairIntString (2, "Lumbar Spine 5"),
                            new PairIntString (4, "Thoracic Spine 4"),
                            new PairIntString (6, "Neck"),
                            new PairIntString (7, "Head"),
                            new PairIntString (8, "Left Clavicular"),
                            new PairIntString (9, "Left Arm"),
                            new PairIntString (10, "Left ForeArm"),
                            new PairIntString (11, "Left Hand"),
                            new PairIntString (12, "Right Clavicular"),
                            new PairIntString (13, "Right Arm"),
                            new PairIntString (14, "Right ForeArm"),
                            new PairIntString (15, "Right Hand"),
                            new PairIntString (16, "Left Thigh"),
                            new PairIntString (17, "Left Leg"),
                            new PairIntString (18, "Left Ankle"),
                            new PairIntString (19, "Right Thigh"),
                            new PairIntString (20, "Right Leg"),
                            new PairIntString (21, "Right Ankle")
                        };
                    }
                    break;
                // Same 14 entries as ART without useArtHuman, ids 1 to 14 in one-based order.
                case XdeSkeletonDevice.SkeletonDeviceType.CD3DT:
                    this.boneMapping = new List<PairIntString> {
                        new PairIntString (1, "Head"),
                        new PairIntString (2, "Right Hand"),
                        new PairIntString (3, "Right ForeArm"),
                        new PairIntString (4, "Right Arm"),
                        new PairIntString (5, "Left Hand"),
                        new PairIntString (6, "Left ForeArm"),
                        new PairIntString (7, "Left Arm"),
                        new PairIntString (8, "Waist"),
                        new PairIntString (9, "Right Thigh"),
                        new PairIntString (10, "Right Leg"),
                        new PairIntString (11, "Right Ankle"),
                        new PairIntString (12, "Left Thigh"),
                        new PairIntString (13, "Left Leg"),
                        new PairIntString (14, "Left Ankle")
                    };
                    break;
                case XdeSkeletonDevice.SkeletonDeviceType.OPENVR:
                    var deviceOpenVR = device as XdeOpenVRSkeletonDevice;
                    // OpenVR tables are zero-based, unlike the ART and CD3DT ones; a null or
                    // mismatched device takes the shorter 8-entry table.
                    if (deviceOpenVR == null || !deviceOpenVR.useTrackerRoles) {
                        this.boneMapping = new List<PairIntString> {
                            new PairIntString (0, "Head"),
                            new PairIntString (1, "Right Hand"),
                            new PairIntString (2, "Left Hand"),
                            new PairIntString (3, "Right ForeArm"),
                            new PairIntString (4, "Left ForeArm"),
                            new PairIntString (5, "Right Leg"),
                            new PairIntString (6, "Left Leg"),
                            new PairIntString (7, "Waist")
                        };
                    } else {
                        // Thirteen entries 0 to 12; indices shift meaning against the table above,
                        // e.g. index 3 is Right ForeArm without tracker roles but Right Ankle with
                        // them, and Waist moves from 7 to 11.
                        this.boneMapping = new List<PairIntString> {
                            new PairIntString (0, "Head"),                            
                            new PairIntString (1, "Right Hand"),
                            new PairIntString (2, "Left Hand"),
                            new PairIntString (3, "Right Ankle"),
                            new PairIntString (4, "Left Ankle"),
                            new PairIntString (5, "Right Arm"),
                            new PairIntString (6, "Left Arm"),
                            new PairIntString (7, "Right ForeArm"),
                            new PairIntString (8, "Left ForeArm"),
                            new PairIntString (9, "Right Leg"),
                            new PairIntString (10, "Left Leg"),
                            new PairIntString (11, "Waist"),
                            new PairIntString (12, "Thoracic Spine 4"),
                        };
                    }
                    break;
                default:
                    // Any other device type gets eight zero-based entries with the same bones as
                    // the OpenVR default table but a different order: hands sit at 6 and 7 instead
                    // of 1 and 2.
                    this.boneMapping = new List<PairIntString> {
                        new PairIntString (0, "Head"),
                        new PairIntString (1, "Right ForeArm"),
                        new PairIntString (2, "Left ForeArm"),
                        new PairIntString (3, "Right Leg"),
                        new PairIntString (4, "Left Leg"),
                        new PairIntString (5, "Waist"),
                        new PairIntString (6, "Right Hand"),
                        new PairIntString (7, "Left Hand")
                    };
                    break;
            }
        }
    }
}
