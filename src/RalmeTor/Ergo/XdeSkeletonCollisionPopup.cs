/*
 * Turns each of fourteen body-part images red while any monitored bone in that part has colliders,
 * and white otherwise. The constructor defines which bone names belong to each part. Awake binds
 * part i to the child image Images/Image(i+1) under a Collision child, and every Update rescans
 * the monitor's bodies. Finger and palm names appear in both hand groups, so a bone's parent
 * decides which hand image it may light.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using RalmeTor.Core;

namespace RalmeTor.Ergo
{
    /// <summary>
    /// A view to look at simple image popups toggling collision on human skeleton parts.
    /// </summary>
    [AddComponentMenu("XDE/Ergo/Xde Skeleton Collision Popup")]
    public class XdeSkeletonCollisionPopup : MonoBehaviour
    {
        public XdeSkeletonCollisionMonitor collisionMonitor;

        private GameObject collisionPanel;
        private List<RawImage> collisionImages;
        private List<string>[] collisionImageIds;

        private Color noCollisionColor = Color.white;
        private Color collisionColor = Color.red;

        public XdeSkeletonCollisionPopup()
        {
            collisionImages = new();
            // Group order must match the Image1 to Image14 children. Zero-based groups 2 and 5 are
            // the right and left hand, and RefreshCollisionImages refers to them by index.
            collisionImageIds = new List<string>[]
            {
                                new() { "right_clavicular", "right_arm" },
                                new() { "right_forearm" },
                                new()
                                {
                                    "right_hand","palm",
                                    "thumb_0", "thumb_1", "thumb_2", "thumb_3",
                                    "index_0", "index_1", "index_2", "index_3",
                                    "middle_0", "middle_1", "middle_2", "middle_3",
                                    "annular_0", "annular_1", "annular_2", "annular_3",
                                    "little_0", "little_1", "little_2", "little_3"
                                },
                                new() { "left_clavicular", "left_arm" },
                                new() { "left_forearm" },
                                new()
                                {
                                    "left_hand","palm",
                                    "thumb_0", "thumb_1", "thumb_2", "thumb_3",
                                    "index_0", "index_1", "index_2", "index_3",
                                    "middle_0", "middle_1", "middle_2", "middle_3",
                                    "annular_0", "annular_1", "annular_2", "annular_3",
                                    "little_0", "little_1", "little_2", "little_3"
                                },
                                new() { "head", "neck" },
                                new() {"waist", "lumbar_spine_5", "thoracic_spine_4" },
                                new() { "right_thigh" },
                                new() { "right_leg" },
                                new() { "right_ankle", "right_toes" },
                                new() { "left_thigh" },
                                new() { "left_leg" },
                                new() { "left_ankle", "left_toes" }
            };
        }

        private void Awake()
        {
            // The Find results are used without checks, so a missing Collision child or image
            // makes Awake throw.
            collisionPanel = transform.Find("Collision").gameObject;
            for (int i = 0; i < collisionImageIds.Length; i++)
                collisionImages.Add(collisionPanel.transform.Find("Images/Image" + (i + 1)).GetComponent<RawImage>());
        }


        void Update()
        {
            RefreshCollisionImages();
        }


        private void RefreshCollisionImages()
        {
            if (collisionMonitor == null) return;

            for (int i = 0; i < collisionImageIds.Length; i++)
            {
                // Resetting to white first means a part stays red only while a collision is still
                // reported this frame.
                collisionImages[i].color = noCollisionColor;

                for (int j = 0; j < collisionMonitor.bodies.Count; j++)
                {
                    XdeRigidBody bone = collisionMonitor.bodies[j];
                    if (bone != null && collisionImageIds[i].Contains(bone.name))
                    {
                        // A bone directly under rightHand may light only group 2, and one under
                        // leftHand only group 5. For example, a left-hand palm matches group 2 by
                        // name, but its parent is leftHand and i is 2, so it is skipped.
                        if ((bone.transform.parent != collisionMonitor.rightHand || i == 2) &&
                            (bone.transform.parent != collisionMonitor.leftHand || i == 5))
                        {
                            // BodyColliders is read at the same index j as bodies, so the two
                            // lists must stay aligned. The first colliding bone settles the color
                            // and ends the scan for this part.
                            if (collisionMonitor.BodyColliders[j].colliders.Count > 0)
                            {
                                collisionImages[i].color = collisionColor;
                                break;
                            }
                        }
                    }
                }
            }
        }
    }
}
