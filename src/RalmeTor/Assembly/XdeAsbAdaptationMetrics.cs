/*
 * Picks the scenario step the operator is working on each time UpdateMetrics runs. It times how
 * long each step stays current, checks whether that step's parts fall inside the head camera's
 * view, and records whether a part of the step is held, either by the grasp manipulator's hands or
 * by the space mouse manipulator. For a held part it also measures the distance to the nearest
 * keypoint of the step and two axis angle differences to that keypoint. The methods share state
 * through fields: currentStep decides which parts and keypoints the helpers return, and
 * IsGraspedPart fills graspedPart, secondGraspedPart and twoGraspedParts, which GetCurrentStep and
 * IsGraspedCurrentStepPart read afterwards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RalmeTor.Assembly
{
    public class XdeAsbAdaptationMetrics
    {
        public XdeAsbScenario scenario;
        public XdeAsbOperatorGraspManipulator graspManipulator;
        public List<XdeAsbStep> currentSteps = new List<XdeAsbStep>();

        private float startTime;
        private float endTime;
        public float taskElapsedTime;
        public Dictionary<string, float> tasksElapsedTime = new Dictionary<string, float>();
        private bool isTiming;

        public XdeAsbStep currentStep;
        private List<XdeAsbStep> previousSteps = new List<XdeAsbStep>();

        public Camera head;
        private Plane[] cameraFrustum;
        public bool IsPartVisible;

        public bool isGraspingCurrentStepPart;
        public XdeAsbPart graspedPartCurrentStep;

        public bool isGraspedPart;
        public XdeAsbPart graspedPart;

        public bool twoGraspedParts;
        public XdeAsbPart secondGraspedPart;

        /// <summary>
        /// Starts at 10000 and stays there until a current-step part is held; a held part with a
        /// null transform, or a step with an empty keypoint list, yields positive infinity.
        /// </summary>
        public float distancePartKeyPoint = 10000;
        public XdeAsbKeypoint theClosestKeypoint;

        public float angAxis1Diff;
        public float angAxis2Diff;

        /// <summary>
        /// Starts with three zeros; after the first angle measurement it holds the two entries from
        /// GetMainAxisAngTolerance, and it keeps its last value whenever the part or keypoint is
        /// missing.
        /// </summary>
        public List<float> angleDiff = new List<float>() { 0, 0, 0 };

        public List<XdeAsbPart> currentStepParts;
        public List<XdeAsbKeypoint> currentStepKeyPoints;

        public bool isUsingSpaceMouse;
        public RalmeTor.Core.XdeVelocityBasedManipulator spaceMouseManipulator;

        public XdeAsbAdaptationMetrics(XdeAsbScenario scenario, Camera head, XdeAsbOperatorGraspManipulator graspManipulator)
        {
            this.scenario = scenario;
            this.head = head;
            this.graspManipulator = graspManipulator;
        }

        public void UpdateMetrics()
        {
            // Each GetCurrentStep call re-reads the scenario and re-checks the hands; when it
            // returns null, currentStep keeps the step from the previous update.
            if (GetCurrentStep() != null)
            {
                currentStep = GetCurrentStep();
            }

            // Both lists come from currentStep, so they are non-null only when it is an
            // XdeAsbPlacing whose Parts and keypoints are set; in any other case currentStep is
            // cleared below, and the next update then depends on GetCurrentStep alone.
            if (GetCurrentStepKeyPoints() != null && GetCurrentStepParts() != null)
            {
                currentStepParts = GetCurrentStepParts();
                currentStepKeyPoints = GetCurrentStepKeyPoints();
                TasksElapsedTime(currentStep);


                // IsPartsVisible runs before the grasp flags are refreshed below, so its grasp
                // check reads isGraspedPart and twoGraspedParts as left by the previous update or
                // by GetCurrentStep.
                if (IsPartsVisible())
                {
                    IsPartVisible = true;
                }
                else
                {
                    IsPartVisible = false;
                }

                // With the space mouse both grasp flags are forced true; the held part is taken
                // from the manipulator's attached rigid body, and if that body has no XdeAsbPart,
                // graspedPartCurrentStep keeps its earlier value.
                if (isUsingSpaceMouse)
                {
                    isGraspedPart = true;
                    isGraspingCurrentStepPart = true;

                    if (spaceMouseManipulator != null)
                    {
                        if (spaceMouseManipulator.AttachedRigidBody?.GetComponent<XdeAsbPart>() != null)
                        {
                            graspedPartCurrentStep = spaceMouseManipulator.AttachedRigidBody.GetComponent<XdeAsbPart>();
                        }
                    }
                }
                else
                {
                    // IsGraspedPart must run first because it refreshes graspedPart,
                    // secondGraspedPart and twoGraspedParts, which IsGraspedCurrentStepPart then
                    // matches against the step's parts.
                    isGraspedPart = IsGraspedPart();
                    if (IsGraspedCurrentStepPart())
                    {
                        isGraspingCurrentStepPart = true;
                    }
                    else
                    {
                        isGraspingCurrentStepPart = false;
                    }
                }


                if (isGraspingCurrentStepPart)
                {
                    // With a null part transform the search logs a warning and returns positive
                    // infinity with no keypoint.
                    distancePartKeyPoint = FindClosestKeypoint(graspedPartCurrentStep?.transform, currentStepKeyPoints).Item1;
                    theClosestKeypoint = FindClosestKeypoint(graspedPartCurrentStep?.transform, currentStepKeyPoints).Item2;

                    // When either is null, angleDiff keeps its last value, so the two angles below
                    // can come from an earlier measurement.
                    if (graspedPartCurrentStep != null && theClosestKeypoint != null)
                    {
                        angleDiff = GetMainAxisAngTolerance(graspedPartCurrentStep, theClosestKeypoint);
                    }

                    angAxis1Diff = angleDiff[0];
                    angAxis2Diff = angleDiff[1];
                }
            }
            else
            {
                currentStep = null;
            }
        }


        private void StartTaskTiming()
        {
            isTiming = true;
            startTime = Time.time;
        }

        /// <summary>
        /// Saves endTime minus startTime, in seconds of Time.time, under the step name, replacing
        /// any earlier entry for that name, and zeroes the running taskElapsedTime; a start at 12.0
        /// and a stop at 15.5 stores 3.5.
        /// </summary>
        private void StopTaskTiming(string stepName)
        {
            isTiming = false;
            endTime = Time.time;
            taskElapsedTime = 0f;
            tasksElapsedTime[stepName] = endTime - startTime;
        }


        /// <summary>
        /// Detects a change of step by comparing selectedStep by reference with the last entry of
        /// previousSteps, which grows by one entry per change. On a change the timer stops for the
        /// step that ended and restarts for the new one; otherwise taskElapsedTime is refreshed
        /// with the time since the start. For example, step A current from 2 s to 7 s and then step
        /// B stores 5 under A and restarts at 7 s; if A returns later, its entry is overwritten.
        /// </summary>
        private void TasksElapsedTime(XdeAsbStep selectedStep)
        {
            if (selectedStep != null)
            {
                // If timing is already running while the history is empty, the stopped duration is
                // stored under the new step's own name.
                if (previousSteps.Count <= 0)
                {
                    currentStep = selectedStep;
                    previousSteps.Add(currentStep);

                    if (isTiming)
                    {
                        StopTaskTiming(selectedStep.name);
                        StartTaskTiming();
                    }
                    else
                    {
                        StartTaskTiming();
                    }
                }
                else
                {
                    if (previousSteps[previousSteps.Count - 1] != selectedStep)
                    {
                        currentStep = selectedStep;
                        previousSteps.Add(currentStep);

                        if (isTiming)
                        {
                            // The stopped duration is stored under the name of the step that just
                            // ended.
                            StopTaskTiming(previousSteps[previousSteps.Count - 2].name);
                            StartTaskTiming();
                        }
                        else
                        {
                            StartTaskTiming();
                        }
                    }
                    else
                    {
                        taskElapsedTime = Time.time - startTime;
                    }
                }
            }
            else
            {
                Debug.LogWarning("The current step is null !!");
            }
        }


        /// <summary>
        /// No active incomplete step gives null, and a single one is returned as is. With several,
        /// when a hand holds a part, the first placing step whose Parts contain that part (or
        /// either part when two are held) wins; otherwise the first step with an XdeAsbPlacing
        /// component is returned, or null. Calling it refreshes the currentSteps field and the
        /// grasp fields.
        /// </summary>
        private XdeAsbStep GetCurrentStep()
        {
            currentSteps = GetCurrentSteps();
            if (currentSteps.Count == 1)
            {
                return currentSteps[0];
            }
            else if (currentSteps.Count > 1)
            {
                if (IsGraspedPart())
                {
                    for (int i = 0; i < currentSteps.Count; i++)
                    {
                        if (!twoGraspedParts)
                        {
                            if (currentSteps[i].GetComponent<XdeAsbPlacing>() != null)
                            {
                                if ((currentSteps[i] as XdeAsbPlacing).Parts != null && (currentSteps[i] as XdeAsbPlacing).Parts.Contains(graspedPart))
                                {
                                    return currentSteps[i];
                                }
                            }
                        }
                        else
                        {
                            if (currentSteps[i].GetComponent<XdeAsbPlacing>() != null)
                            {
                                if ((currentSteps[i] as XdeAsbPlacing).Parts != null)
                                {
                                    if ((currentSteps[i] as XdeAsbPlacing).Parts.Contains(graspedPart) || (currentSteps[i] as XdeAsbPlacing).Parts.Contains(secondGraspedPart))
                                    {
                                        return currentSteps[i];
                                    }
                                }
                            }
                        }
                    }
                }

                foreach (XdeAsbStep s in currentSteps)
                {
                    if (s.GetComponent<XdeAsbPlacing>() != null)
                    {
                        return s;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Walks the scenario's active steps by index, skipping completed ones and repeats; the
        /// local list hides the currentSteps field.
        /// </summary>
        private List<XdeAsbStep> GetCurrentSteps()
        {
            List<XdeAsbStep> currentSteps = new List<XdeAsbStep>();
            for (int i = 0; i < scenario.ActiveStepsCount; i++)
            {
                if (!scenario.GetActiveStep(i).IsCompleted && !currentSteps.Contains(scenario.GetActiveStep(i)))
                {
                    currentSteps.Add(scenario.GetActiveStep(i));
                }
            }

            return currentSteps;
        }

        /// <summary>
        /// Returns null when there is no current step or it is not an XdeAsbPlacing; callers treat
        /// null as no parts.
        /// </summary>
        private List<XdeAsbPart> GetCurrentStepParts()
        {
            if (currentStep != null)
            {
                return (currentStep as XdeAsbPlacing)?.Parts;
            }
            return null;
        }

        private List<XdeAsbKeypoint> GetCurrentStepKeyPoints()
        {
            if (currentStep != null)
            {
                return (currentStep as XdeAsbPlacing)?.keypoints;
            }
            return null;
        }

        /// <summary>
        /// Both hand manipulators must be present. Right only or left only sets graspedPart to that
        /// hand's part; both held sets twoGraspedParts, with the right part as graspedPart and the
        /// left as secondGraspedPart. When nothing is held it returns false without clearing these
        /// fields.
        /// </summary>
        private bool IsGraspedPart()
        {
            if (graspManipulator?.manipulatorRight != null)
            {
                if (graspManipulator?.manipulatorLeft != null)
                {
                    if (graspManipulator.AttachedPartRight != null && graspManipulator.AttachedPartLeft == null)
                    {
                        twoGraspedParts = false;
                        graspedPart = graspManipulator.AttachedPartRight;
                        return true;
                    }
                    else if (graspManipulator.AttachedPartLeft != null && graspManipulator.AttachedPartRight == null)
                    {
                        twoGraspedParts = false;
                        graspedPart = graspManipulator.AttachedPartLeft;
                        return true;
                    }
                    else if (graspManipulator.AttachedPartLeft != null && graspManipulator.AttachedPartRight != null)
                    {
                        twoGraspedParts = true;
                        graspedPart = graspManipulator.AttachedPartRight;
                        secondGraspedPart = graspManipulator.AttachedPartLeft;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Compares by reference with the current step's parts and returns false when the step has
        /// no part list.
        /// </summary>
        public bool CheckPart(XdeAsbPart partToCheck)
        {
            if (GetCurrentStepParts() != null)
            {
                foreach (XdeAsbPart p in GetCurrentStepParts())
                {
                    if (partToCheck == p)
                    {
                        return true;
                    }
                }

                return false;
            }
            return false;
        }

        /// <summary>
        /// Also sets graspedPartCurrentStep to the matching part; with two held parts the
        /// right-hand part is checked first. A false result leaves graspedPartCurrentStep
        /// unchanged.
        /// </summary>
        private bool IsGraspedCurrentStepPart()
        {
            if (GetCurrentStepParts() != null)
            {
                if (isGraspedPart && !twoGraspedParts)
                {
                    if (GetCurrentStepParts().Contains(graspedPart))
                    {
                        graspedPartCurrentStep = graspedPart;
                        return true;
                    }
                }
                else if (isGraspedPart && twoGraspedParts)
                {

                    if (GetCurrentStepParts().Contains(graspedPart))
                    {
                        graspedPartCurrentStep = graspedPart;
                        return true;
                    }
                    else if (GetCurrentStepParts().Contains(secondGraspedPart))
                    {
                        graspedPartCurrentStep = secondGraspedPart;
                        return true;
                    }
                }

                return false;
            }
            return false;
        }

        /// <summary>
        /// Scans linearly by world distance between the part and each keypoint's transform, and
        /// ties keep the earlier keypoint. An empty list returns positive infinity and null, as do
        /// null arguments, which also log a warning.
        /// </summary>
        private Tuple<float, XdeAsbKeypoint> FindClosestKeypoint(Transform partTransform, List<XdeAsbKeypoint> keypoints)
        {
            float minDistance = float.PositiveInfinity;
            XdeAsbKeypoint closestKeypoint = null;

            if (partTransform != null && keypoints != null)
            {
                foreach (XdeAsbKeypoint keypoint in keypoints)
                {
                    float distance = Vector3.Distance(partTransform.position, keypoint.GetComponent<Transform>().position);
                    if (distance < minDistance)
                    {
                        minDistance = distance;
                        closestKeypoint = keypoint;
                    }
                }

                return Tuple.Create(minDistance, closestKeypoint);
            }
            else
            {
                Debug.LogWarning("Keypoint or/and part is/are null");
            }


            return Tuple.Create(minDistance, closestKeypoint);
        }

        /// <summary>
        /// Gives the angles in degrees, 0 to 180, between the forward, up and right axes of the
        /// part and the keypoint; keypoints not validated on orientation give three zeros.
        /// </summary>
        private List<float> GetAngleDifference(XdeAsbPart part, XdeAsbKeypoint keypoint)
        {
            if (keypoint.validationTarget == XdeAsbKeypoint.ValidationTarget.Orientation)
            {
                List<float> diff = new List<float>();
                diff.Add(Vector3.Angle(part.transform.forward, keypoint.transform.forward));
                diff.Add(Vector3.Angle(part.transform.up, keypoint.transform.up));
                diff.Add(Vector3.Angle(part.transform.right, keypoint.transform.right));

                return diff;
            }

            return new List<float>() { 0,0,0};
        }

        /// <summary>
        /// Returns two angles in degrees, 0 to 180: the main axis first, then a second axis
        /// (Forward pairs with up, Right with forward, Up with right). Keypoints not validated on
        /// orientation, or with another main axis, give two zeros. For example, a part turned 90
        /// degrees about its forward axis against a Forward keypoint gives 0 and 90.
        /// </summary>
        private List<float> GetMainAxisAngTolerance(XdeAsbPart part, XdeAsbKeypoint keypoint)
        {
            if (keypoint.validationTarget == XdeAsbKeypoint.ValidationTarget.Orientation)
            {
                if(keypoint.mainAxis == XdeAsbKeypoint.MainAxis.Forward)
                {
                    List<float> diff = new List<float>();
                    diff.Add(Vector3.Angle(part.transform.forward, keypoint.transform.forward));
                    diff.Add(Vector3.Angle(part.transform.up, keypoint.transform.up));
                    return diff;
                }
                else if (keypoint.mainAxis == XdeAsbKeypoint.MainAxis.Right)
                {
                    List<float> diff = new List<float>();
                    diff.Add(Vector3.Angle(part.transform.right, keypoint.transform.right));
                    diff.Add(Vector3.Angle(part.transform.forward, keypoint.transform.forward));
                    return diff;
                }
                else if(keypoint.mainAxis == XdeAsbKeypoint.MainAxis.Up)
                {
                    List<float> diff = new List<float>();
                    diff.Add(Vector3.Angle(part.transform.up, keypoint.transform.up));
                    diff.Add(Vector3.Angle(part.transform.right, keypoint.transform.right));
                    return diff;
                }
            }

            return new List<float>() { 0, 0 };
        }


        #region check if parts are visible

        /// <summary>
        /// Counts the step's parts as visible when one of them is held. Otherwise each part is
        /// tested in turn, and the first one whose shrunken bounds touch the head camera frustum
        /// returns true; the frustum is recomputed for every part tested.
        /// </summary>
        private bool IsPartsVisible()
        {
            if (IsGraspedCurrentStepPart())
            {
                return true;
            }

            if (GetCurrentStepParts() != null)
            {
                for (int i = 0; i < GetCurrentStepParts().Count; i++)
                {
                    XdeAsbPart part = GetCurrentStepParts()[i];
                    // A part without renderers uses a box at its position sized by its local
                    // scale; Bounds takes a full size, so the extents are half the scale before
                    // being cut to 1%.
                    if (part.GetComponentsInChildren<Renderer>().Length == 0)
                    {
                        Bounds partBounds = new Bounds(part.transform.position, part.transform.localScale);
                        // Cutting the extents to 1% reduces the test to a small box around the
                        // centre, so a 0.4 m box becomes 0.004 m.
                        partBounds.extents = Vector3.Scale(partBounds.extents, new Vector3(0.01f, 0.01f, 0.01f));
                        cameraFrustum = GeometryUtility.CalculateFrustumPlanes(head);
                        if (GeometryUtility.TestPlanesAABB(cameraFrustum, partBounds))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        Renderer[] renderers = part.GetComponentsInChildren<Renderer>();
                        Renderer largestRenderer = null;
                        float largestRendererSize = 0f;

                        foreach (Renderer currentRenderer in renderers)
                        {
                            float rendererSize = currentRenderer.bounds.size.magnitude;
                            if (rendererSize > largestRendererSize)
                            {
                                largestRendererSize = rendererSize;
                                largestRenderer = currentRenderer;
                            }
                        }

                        // Reached only when every renderer has zero-size bounds, since a size must
                        // exceed 0 to be picked.
                        if(largestRenderer == null)
                        {
                            largestRenderer = renderers[0];
                        }

                        Bounds partBounds = largestRenderer.bounds;
                        partBounds.extents = Vector3.Scale(partBounds.extents, new Vector3(0.01f, 0.01f, 0.01f));
                        cameraFrustum = GeometryUtility.CalculateFrustumPlanes(head);
                        if (GeometryUtility.TestPlanesAABB(cameraFrustum, partBounds))
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                Debug.LogWarning("No parts in the current step!!");
            }
            return false;
        }

        #endregion
    }
}
