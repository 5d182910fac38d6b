/*
 * Simulates grasping by kinematic attachment. When a hand closes, AttachHandAsync picks the
 * nearest grabbable part within GraspDistance of the hand's monitored finger transforms and
 * records the part's pose in the hand's frame. LateUpdate then rewrites the part's world pose from
 * the hand every frame until DetachHandAsync clears that record. Each hand holds at most one part,
 * kept in heldRight or heldLeft. Hands come either from XdeHandParameters (useFingers) or from
 * plain transforms, and finger points are found by transform name.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Hand;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// The operator's hands without physics: a closing hand takes the nearest grabbable part within
    /// reach of its monitored fingers, and the part then follows the hand until it opens.
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Xde Asb Operator No Physic")]
    public class XdeAsbOperatorNoPhysic : MonoBehaviour
    {
        /// <summary>
        /// Distance in meter from a monitored finger within which a part can be taken.
        /// </summary>
        protected const float GraspDistance = 0.1f;

        public bool useFingers = true;
        public XdeHandParameters rightHand;
        public XdeHandParameters leftHand;
        public Transform humanRightHand;
        public Transform humanLeftHand;

        public bool monitorIndex = true;
        public bool monitorMiddle = true;
        public bool monitorPalm = true;
        public bool monitorPinky = false;
        public bool monitorRing = false;
        public bool monitorThumb = true;

        [HideInInspector] public bool showAdvanceSettings = false;
        [HideInInspector] public bool firstEnable = true;

        /// <summary>
        /// The held part's pose in the hand's frame, captured at grasp time.
        /// </summary>
        private class Held
        {
            public XdeAsbPart part;
            public Vector3 localPosition;
            public Quaternion localRotation;
        }

        private Held heldRight, heldLeft;

        public Transform RightHandTransform { get { return useFingers ? (rightHand != null ? rightHand.transform : null) : humanRightHand; } }
        public Transform LeftHandTransform { get { return useFingers ? (leftHand != null ? leftHand.transform : null) : humanLeftHand; } }

        /// <summary>
        /// The returned tasks are discarded. They finish at once because they only await an already
        /// completed task.
        /// </summary>
        public void AttachRightHand() { _ = AttachHandAsync(true); }
        public void DetachRightHand() { _ = DetachHandAsync(true); }
        public void AttachLeftHand() { _ = AttachHandAsync(false); }
        public void DetachLeftHand() { _ = DetachHandAsync(false); }

        public void DetachBothHands()
        {
            DetachRightHand();
            DetachLeftHand();
        }

        protected virtual async Task AttachHandAsync(bool right)
        {
            Transform hand = right ? RightHandTransform : LeftHandTransform;
            // A hand that already holds a part keeps it, and a second attach is ignored.
            if (hand == null || (right ? heldRight : heldLeft) != null)
                return;
            XdeAsbPart part = FindPartToGrasp(hand);
            if (part == null)
                return;
            // Example: with the hand at (0,1,0) unrotated and the part at (0,1,0.05), the local
            // position is (0,0,0.05), so the part stays 5 cm ahead of the hand as it moves and
            // turns.
            var held = new Held
            {
                part = part,
                localPosition = Quaternion.Inverse(hand.rotation) * (part.transform.position - hand.position),
                localRotation = Quaternion.Inverse(hand.rotation) * part.transform.rotation,
            };
            if (right) heldRight = held; else heldLeft = held;
            // Awaiting a completed task keeps the async signature for overrides without yielding.
            await Task.CompletedTask;
        }

        protected virtual async Task DetachHandAsync(bool right)
        {
            // Only the record is cleared; the part stays where it was last placed.
            if (right) heldRight = null; else heldLeft = null;
            await Task.CompletedTask;
        }

        protected virtual void LateUpdate()
        {
            // LateUpdate runs after every Update, so hand moves made in Update are applied before
            // the part follows.
            Follow(heldRight, RightHandTransform);
            Follow(heldLeft, LeftHandTransform);
        }

        private static void Follow(Held held, Transform hand)
        {
            if (held == null || held.part == null || hand == null)
                return;
            held.part.transform.SetPositionAndRotation(hand.position + hand.rotation * held.localPosition, hand.rotation * held.localRotation);
        }

        /// <summary>
        /// Nearest grabbable part within reach of one of the monitored fingers (or of the hand when
        /// no finger is found).
        /// </summary>
        protected XdeAsbPart FindPartToGrasp(Transform hand)
        {
            List<Transform> points = GetGraspPoints(hand);
            XdeAsbPart best = null;
            // The search starts at the reach limit, so a part farther than 0.1 m from every point
            // never qualifies. Because a distance equal to the best also replaces it, ties go to
            // the part checked later.
            float bestDistance = GraspDistance;
            foreach (XdeAsbPart part in FindObjectsByType<XdeAsbPart>(FindObjectsSortMode.InstanceID))
            {
                // Parts already placed under the hand in the hierarchy are skipped.
                if (!part.Grabbable || !part.isActiveAndEnabled || part.transform.IsChildOf(hand))
                    continue;
                foreach (Transform point in points)
                {
                    // Measures to the part's origin, not to its surface.
                    float distance = Vector3.Distance(point.position, part.transform.position);
                    if (distance <= bestDistance)
                    {
                        bestDistance = distance;
                        best = part;
                    }
                }
            }
            return best;
        }

        private List<Transform> GetGraspPoints(Transform hand)
        {
            var points = new List<Transform>();
            if (useFingers)
            {
                foreach (Transform t in hand.GetComponentsInChildren<Transform>())
                {
                    // Matching is a case-insensitive substring test on transform names, so names
                    // such as "RightIndex2" or "index_tip" count. Both "pinky" and "little" count
                    // as the pinky.
                    string n = t.name.ToLower();
                    if ((monitorIndex && n.Contains("index")) || (monitorMiddle && n.Contains("middle")) || (monitorRing && n.Contains("ring"))
                        || (monitorPinky && (n.Contains("pinky") || n.Contains("little"))) || (monitorThumb && n.Contains("thumb")) || (monitorPalm && n.Contains("palm")))
                        points.Add(t);
                }
            }
            // If no finger name matches, or useFingers is off, the hand transform alone becomes
            // the grasp point.
            if (points.Count == 0)
                points.Add(hand);
            return points;
        }
    }
}
