/*
 * Finds cable attach points that sit at the same world position and merges each group onto one
 * game object. MakeGroups gathers every (cable, attach) pair under the given objects and groups
 * them by a per-axis distance tolerance. MergeAttachs takes those groups and, for each group with
 * more than one member, replaces the later attaches with new attach components on the first
 * member's object, as one undo step.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEditor;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.EFlexible;

namespace InteractEditor.Simulation {
    public static class MergeCableAttachPoints {

        /// <summary>
        /// Per-axis tolerance in world units, shared by all calls; changing it affects later
        /// grouping.
        /// </summary>
        private static float m_attachPointMergingTolerance = 0.0001f;

        public static float AttachPointMergingTolerance {
            get => m_attachPointMergingTolerance;
            set => m_attachPointMergingTolerance = value;
        }

        /// <summary>
        /// Greedy grouping: each unvisited pair seeds a group and takes every later unvisited pair
        /// within tolerance of the seed, not of other members. With tolerance 0.0001 and x
        /// positions 0, 0.00008 and 0.00016, the first two group together and the third starts its
        /// own group.
        /// </summary>
        public static List<(XdeCircularBeam, XdeCircularBeamAttach)[]> MakeGroups(GameObject[] p_objects) {
            var l_allAttaches = p_objects
                .SelectMany(go => go.GetComponentsInChildren<XdeCircularBeam>()) // All cables in selection and children
                .SelectMany(p_beam => p_beam.attachPoints.Select(p_attach => (p_beam, p_attach)))
                .ToArray();

            var l_analyzedAttaches = new bool[l_allAttaches.Length];
            var l_resultGroups = new List<(XdeCircularBeam, XdeCircularBeamAttach)[]>();
            for (int i = 0; i < l_allAttaches.Length; ++i) {
                var l_current = l_allAttaches[i].Item2;
                if (l_analyzedAttaches[i]) {
                    continue;
                }
                var l_currentGroup = new List<(XdeCircularBeam, XdeCircularBeamAttach)>();
                // Starting at i compares the seed with itself, which always matches, so every pair
                // lands in exactly one group, singletons included.
                for (int j = i; j < l_allAttaches.Length; j++) {
                    var l_attachJ = l_allAttaches[j].Item2;
                    if (l_analyzedAttaches[j]) {
                        continue;
                    }

                    if (IsSameAttach(l_attachJ, l_current)) {
                        l_currentGroup.Add((l_allAttaches[j].Item1, l_attachJ));
                        l_analyzedAttaches[j] = true;
                    }
                }
                if (l_currentGroup.Count > 0) {
                    l_resultGroups.Add(l_currentGroup.ToArray());
                }
            }

            return l_resultGroups;
        }

        private static bool IsSameAttach(XdeCircularBeamAttach p_attachI, XdeCircularBeamAttach p_attachJ) {
            //If it is the same object then the attach point is the same as itself
            if (p_attachJ.gameObject != p_attachI.gameObject || p_attachJ == p_attachI) {
                Vector3 l_posI = p_attachI.transform.position;
                Vector3 l_posJ = p_attachJ.transform.position;
                float l_distX = Mathf.Abs(l_posI.x - l_posJ.x);
                float l_distY = Mathf.Abs(l_posI.y - l_posJ.y);
                float l_distZ = Mathf.Abs(l_posI.z - l_posJ.z);
                return l_distX <= m_attachPointMergingTolerance && l_distY <= m_attachPointMergingTolerance && l_distZ <= m_attachPointMergingTolerance;
            }
            return false;
        }

        /// <summary>
        /// Expects MakeGroups output; the first member of each family is the one that is kept.
        /// </summary>
        public static void MergeAttachs(List<(XdeCircularBeam, XdeCircularBeamAttach)[]> p_families) {
            // Opening a new undo group and collapsing back to its index turns every change below
            // into one undo entry.
            Undo.IncrementCurrentGroup();
            var l_groupIndex = Undo.GetCurrentGroup();
            Undo.SetCurrentGroupName("Merge Cable Attach Points");
            int l_mergedCount = 0; //Counts the number of attached having either a new rigid body master or a new cable master
            foreach (var l_family in p_families) {
                var go = l_family[0].Item2.gameObject;
                // Single-member families need no merging and are skipped.
                if (l_family.Length > 1) {
                    Undo.RecordObject(go, "Merge Cable Attach Points");
                    var l_decoupleJoint = go.GetComponent<XdeWeldableJoint>(); //Disable its possibility to decouple eventually
                    if (l_decoupleJoint != null) {
                        l_decoupleJoint.weldAtStart = false;
                    }
                    // Each other member becomes a new attach on the kept object, copying its mode
                    // and nodeId and taking the kept object's rigid body.
                    for (int j = 1; j < l_family.Length; j++) {
                        var l_attachToRemove = l_family[j].Item2;
                        var l_attachRegistered = Undo.AddComponent<XdeCircularBeamAttach>(go);
                        var l_registeredCable = l_family[j].Item1;
                        Undo.RecordObject(l_registeredCable, "Merge Cable Attach Points");
                        // attachPoints is an array, so it is edited as a list and then reassigned.
                        var l_currentFamilies = l_registeredCable.attachPoints.ToList();

                        l_attachRegistered.mode = l_attachToRemove.mode;
                        l_attachRegistered.body = go.GetComponent<XdeRigidBody>();
                        l_attachRegistered.nodeId = l_attachToRemove.nodeId;

                        l_currentFamilies.Remove(l_attachToRemove);
                        l_currentFamilies.Add(l_attachRegistered);
                        l_registeredCable.attachPoints = l_currentFamilies.ToArray();
                        // The removed attach's whole game object is destroyed, not just the
                        // component.
                        Undo.DestroyObjectImmediate(l_attachToRemove.gameObject);
                        ++l_mergedCount;
                    }
                }
            }
            Undo.CollapseUndoOperations(l_groupIndex);
            // Adds one to the merged count, so one family of three attaches logs 3.
            Debug.Log($"[CABLE] {l_mergedCount + 1} cables are connected");
        }
    }
}
