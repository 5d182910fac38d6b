/*
 * A placing step that works on every physics tick while it is active and not completed. It moves
 * each interest point's part to the nearest eligible keypoint when the base tolerance check allows
 * it, then updates the parts. Solve completes the step directly, and a non-delayed Activate first
 * clears every part's assigned keypoint.
 */
using UnityEngine;
using RalmeTor.Core;

namespace RalmeTor.Assembly
{
    [AddComponentMenu("XDE/Assembly/Xde Asb Endless Placing")]
    public class XdeAsbEndlessPlacing : XdeAsbPlacing
    {
        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            if (this.UpdateForbidden || isCompleted)
                return;

            //Handling of intpoint :
            if (simulationState == SIMULATION_STATE.ACTIVE && isActive)
            {
                for (int i = 0; i < interestPoints.Count; i++)
                    SetToNearestKeypoint(interestPoints[i]);

                UpdateParts();
            }
        }

        public override void SetToNearestKeypoint(XdeAsbInterestPoint intpoint)
        {
            // With heldParts set, only parts that currently have manipulators are searched.
            if (!heldParts || (heldParts && intpoint.part.manipulators != null))
            {
                //Searching for the closest keypoint
                float distance = float.MaxValue;
                XdeAsbKeypoint targetKeypoint = null;

                for (int i = 0; i < keypoints.Count; i++)
                {
                    if (keypoints[i].gameObject.activeInHierarchy)
                    {
                        // The keypoint the part has already reached is skipped, so the search
                        // always looks for a different one.
                        if (intpoint.part.reachedKeypoint != keypoints[i])
                        {
                            //skip if the keypoint is a descendant of the part
                            bool isChild = false;
                            // A keypoint without a parent, or welded in any mode other than Off,
                            // is never treated as a descendant of the part.
                            if (keypoints[i].parent != null && keypoints[i].welding == XdeAsbPlacing.KeypointWelding.Off)
                            {
                                XdeAsbPart kPart = keypoints[i].parent.GetComponent<XdeAsbPart>();
                                if (intpoint.part.IsPartDescendants(kPart))
                                {
                                    isChild = true;
                                }
                            }
                            if (!isChild)
                            {
                                // The strict comparison keeps the first keypoint on ties; with no
                                // eligible keypoint, nothing changes.
                                float dist = (intpoint.transform.position - keypoints[i].transform.position).magnitude;
                                if (dist < distance)
                                {
                                    distance = dist;
                                    targetKeypoint = keypoints[i];
                                }
                            }
                        }
                    }
                }


                //Updating assembly
                if (targetKeypoint != null)
                    SetAtKeypointIfTolerated(intpoint, targetKeypoint);
            }
        }

        /// <summary>
        /// Marks the keypoint as reached and the part as placed, and frees the keypoint the part
        /// was assigned to; the part's assignedKeypoint is not changed here.
        /// </summary>
        protected override void UnasignedPartAndKeypoint(XdeAsbInterestPoint intPoint, XdeAsbKeypoint keypoint)
        {
            keypoint.assignedInterestPoint = intPoint;
            if (intPoint.part.assignedKeypoint != null)
                intPoint.part.assignedKeypoint.assignedInterestPoint = null;
            intPoint.part.reachedKeypoint = keypoint;
            intPoint.part.isPlaced = true;
        }

        public override void Solve()
        {
            Complete();
        }

        /// <summary>
        /// A delayed activation keeps the existing assignments.
        /// </summary>
        public override void Activate(bool delayed = false)
        {
            if (!delayed)
            {
                for (int i = 0; i < interestPoints.Count; i++)
                    interestPoints[i].part.assignedKeypoint = null;
            }
            base.Activate(delayed);
        }

    }
}
