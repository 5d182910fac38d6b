/*
 * Keeps one LineRenderer per unplaced interest point of each placing step it is given, and redraws
 * these lines every frame. UpdateVisualGuide adds lines for points whose part is not placed and
 * drops lines whose part is placed. UpdateLines runs from UpdateVisualGuide and from LateUpdate;
 * it picks the nearest free keypoint again each frame and prunes lines whose point, part or
 * renderer is gone or whose part got placed. The list of lines is the only shared state. The Clear
 * overloads and AssemblyEnd empty it through RemoveLine, which also destroys each line's
 * GameObject.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// This <see cref="XdeAsbVisualGuide"/> draws, for each part still to be placed by an active
    /// placing step, a line from the part to the nearest free keypoint, starting from the nearest
    /// operator hand while the part is not held. A "GuidingLineOrigin" child of the part and a
    /// "GuidingLineDestination" child of the keypoint replace their ends.
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Guide/Xde Asb Guiding Line")]
    public class XdeAsbGuidingLine : XdeAsbVisualGuide
    {
        public Color color = XdeAsbVisualGuide.defaultVisualGuideColor;
        public float lineWidth = 0.005f;
        public Material material;
        public XdeAsbOperatorGraspManipulator operatorGraspManipulator;
        public Transform operatorHandLeft;
        public Transform operatorHandRight;

        /// <summary>
        /// One drawn line, keyed by the pair of placing step and interest point, so each pair gets
        /// a single renderer however often the step is updated.
        /// </summary>
        private class Line
        {
            public XdeAsbPlacing placing;
            public XdeAsbInterestPoint point;
            public LineRenderer renderer;
        }

        private readonly List<Line> lines = new List<Line>();

        /// <summary>
        /// Takes the tracked hands (else the simulated palms) of the grasp manipulator as the
        /// operator hands, for hands not set yet.
        /// </summary>
        public void SetOperatorHandsFromGraspManipulator()
        {
            if (operatorGraspManipulator == null)
                return;
            if (operatorHandLeft == null)
                operatorHandLeft = operatorGraspManipulator.trackedBodyLeft != null ? operatorGraspManipulator.trackedBodyLeft : operatorGraspManipulator.physicBodyLeft;
            if (operatorHandRight == null)
                operatorHandRight = operatorGraspManipulator.trackedBodyRight != null ? operatorGraspManipulator.trackedBodyRight : operatorGraspManipulator.physicBodyRight;
        }

        private void Start()
        {
            // Filled at Start, before the first LateUpdate draws a line. With no hand set, lines
            // simply begin at the part.
            SetOperatorHandsFromGraspManipulator();
        }

        public override void UpdateVisualGuide(XdeAsbStep step)
        {
            // Only placing steps get lines. Any other step kind leaves the existing lines as they
            // are.
            XdeAsbPlacing placing = step as XdeAsbPlacing;
            if (placing == null || placing.interestPoints == null)
                return;
            foreach (XdeAsbInterestPoint point in placing.interestPoints)
            {
                if (point == null || point.part == null)
                    continue;
                // The lookup matches both step and point, so the same point in two placing steps
                // gets two separate lines.
                Line line = lines.Find(l => l.placing == placing && l.point == point);
                if (point.part.isPlaced)
                {
                    if (line != null)
                        RemoveLine(line);
                }
                else if (line == null)
                {
                    // A new line starts with no positions. UpdateLines at the end of this method
                    // gives it its points in the same call.
                    var go = new GameObject("Guiding line " + point.name);
                    go.transform.SetParent(transform, false);
                    var renderer = go.AddComponent<LineRenderer>();
                    // Uses world space because the points come from transforms anywhere in the
                    // scene, while the line object sits under this guide.
                    renderer.useWorldSpace = true;
                    renderer.startWidth = lineWidth;
                    renderer.endWidth = lineWidth;
                    renderer.startColor = color;
                    renderer.endColor = color;
                    if (material != null)
                        renderer.sharedMaterial = material;
                    lines.Add(new Line { placing = placing, point = point, renderer = renderer });
                }
            }
            UpdateLines();
        }

        public override void Clear(XdeAsbStep step)
        {
            // Iterates a copy because RemoveLine removes from the list being walked.
            foreach (Line line in lines.ToArray())
            {
                if (line.placing == step)
                    RemoveLine(line);
            }
        }

        public override void Clear()
        {
            foreach (Line line in lines.ToArray())
                RemoveLine(line);
        }

        public override void AssemblyEnd()
        {
            Clear();
        }

        private void RemoveLine(Line line)
        {
            lines.Remove(line);
            if (line.renderer != null)
            {
                // Destroy is deferred and only allowed in play mode. Outside play mode the object
                // has to be removed at once.
                if (Application.isPlaying)
                    Destroy(line.renderer.gameObject);
                else
                    DestroyImmediate(line.renderer.gameObject);
            }
        }

        private void LateUpdate()
        {
            UpdateLines();
        }

        private void UpdateLines()
        {
            // Walks a copy for the same reason as Clear: lines may be removed during the walk.
            foreach (Line line in lines.ToArray())
            {
                // Pruning here, and not only in UpdateVisualGuide, stops drawing a part that is
                // placed or destroyed between step updates in the same frame.
                if (line.point == null || line.point.part == null || line.renderer == null || line.point.part.isPlaced)
                {
                    RemoveLine(line);
                    continue;
                }
                XdeAsbPart part = line.point.part;
                Transform originChild = line.point.transform.Find("GuidingLineOrigin");
                Vector3 origin = originChild != null ? originChild.position : line.point.transform.position;

                // The target is recomputed every frame, so when keypoints become used or inactive
                // the line moves to the next nearest free one.
                XdeAsbKeypoint keypoint = NearestFreeKeypoint(line.placing, origin);
                if (keypoint == null)
                {
                    // With no free keypoint the line is emptied rather than removed, so it shows
                    // again once a keypoint is free.
                    line.renderer.positionCount = 0;
                    continue;
                }
                Transform destinationChild = keypoint.transform.Find("GuidingLineDestination");
                Vector3 destination = destinationChild != null ? destinationChild.position : keypoint.transform.position;

                var points = new List<Vector3>();
                // A part counts as held when it has any manipulator, and then the line starts at
                // the part. Example: an unheld part with the right hand nearer gives right hand,
                // origin, destination (three points); a held part gives origin, destination (two).
                bool held = part.manipulators != null && part.manipulators.Count > 0;
                Transform hand = held ? null : NearestHand(origin);
                if (hand != null)
                    points.Add(hand.position);
                points.Add(origin);
                points.Add(destination);
                line.renderer.positionCount = points.Count;
                line.renderer.SetPositions(points.ToArray());
            }
        }

        private static XdeAsbKeypoint NearestFreeKeypoint(XdeAsbPlacing placing, Vector3 position)
        {
            XdeAsbKeypoint nearest = null;
            float distance = float.MaxValue;
            // Used and inactive keypoints never count. Because only a strictly smaller distance
            // replaces the current best, ties keep the earlier keypoint in list order.
            foreach (XdeAsbKeypoint keypoint in placing.keypoints)
            {
                if (keypoint == null || keypoint.isUsed || !keypoint.gameObject.activeInHierarchy)
                    continue;
                float d = Vector3.Distance(position, keypoint.transform.position);
                if (d < distance)
                {
                    distance = d;
                    nearest = keypoint;
                }
            }
            return nearest;
        }

        private Transform NearestHand(Vector3 position)
        {
            if (operatorHandLeft == null)
                return operatorHandRight;
            if (operatorHandRight == null)
                return operatorHandLeft;
            // When both distances are equal, the left hand is chosen.
            return Vector3.Distance(operatorHandLeft.position, position) <= Vector3.Distance(operatorHandRight.position, position) ? operatorHandLeft : operatorHandRight;
        }
    }
}
