/*
 * Shows a part preview on each free keypoint of the placing steps it is given, and removes it once
 * the keypoint is used or the step is cleared. A preview is never removed before it has been up
 * for durationMin seconds, except by Clear(). Show and Hide only update two collections: shown
 * records when each preview appeared, and toHide queues the removals that Update carries out once
 * they are due.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// This <see cref="XdeAsbVisualGuide"/> shows the target destinations of the active placing
    /// steps: a ghost of each part on the free keypoints it must reach. A target stays shown at
    /// least durationMin seconds.
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Guide/Xde Asb Target")]
    public class XdeAsbTarget : XdeAsbVisualGuide
    {
        [Tooltip("Minimum time in seconds a target stays shown")]
        public float durationMin = 1f;

        /// <summary>
        /// Keypoints shown, with the time they were shown at.
        /// </summary>
        private readonly Dictionary<XdeAsbKeypoint, float> shown = new Dictionary<XdeAsbKeypoint, float>();
        private readonly HashSet<XdeAsbKeypoint> toHide = new HashSet<XdeAsbKeypoint>();

        public override void UpdateVisualGuide(XdeAsbStep step)
        {
            XdeAsbPlacing placing = step as XdeAsbPlacing;
            if (placing == null)
                return;
            foreach (XdeAsbKeypoint keypoint in placing.keypoints)
            {
                if (keypoint == null)
                    continue;
                if (keypoint.isUsed)
                    Hide(keypoint);
                else
                    Show(keypoint);
            }
        }

        public override void Clear(XdeAsbStep step)
        {
            XdeAsbPlacing placing = step as XdeAsbPlacing;
            if (placing == null)
                return;
            foreach (XdeAsbKeypoint keypoint in placing.keypoints)
            {
                if (keypoint != null)
                    Hide(keypoint);
            }
        }

        public override void Clear()
        {
            // Removes every preview at once, without waiting for durationMin.
            foreach (XdeAsbKeypoint keypoint in new List<XdeAsbKeypoint>(shown.Keys))
            {
                if (keypoint != null)
                    keypoint.RemovePartPreview(true);
            }
            shown.Clear();
            toHide.Clear();
        }

        private void Show(XdeAsbKeypoint keypoint)
        {
            // Showing a keypoint again cancels its pending hide, and an already shown keypoint
            // keeps its first time instead of being displayed twice.
            toHide.Remove(keypoint);
            if (shown.ContainsKey(keypoint))
                return;
            keypoint.DisplayPartPreview();
            shown[keypoint] = Time.time;
        }

        private void Hide(XdeAsbKeypoint keypoint)
        {
            // Keypoints that were never shown are ignored, so toHide only holds keys of shown.
            if (shown.ContainsKey(keypoint))
                toHide.Add(keypoint);
        }

        private void Update()
        {
            if (toHide.Count == 0)
                return;
            // Iterates over a copy because entries are removed from toHide inside the loop.
            foreach (XdeAsbKeypoint keypoint in new List<XdeAsbKeypoint>(toHide))
            {
                float since;
                // Drops queue entries whose keypoint was destroyed or is no longer shown.
                if (keypoint == null || !shown.TryGetValue(keypoint, out since))
                {
                    toHide.Remove(keypoint);
                    continue;
                }
                // Example: shown at 3.0, durationMin 1, hidden at 3.2; the preview stays until the
                // first Update at 4.0 or later.
                if (Time.time - since < durationMin)
                    continue;
                keypoint.RemovePartPreview(true);
                shown.Remove(keypoint);
                toHide.Remove(keypoint);
            }
        }
    }
}
