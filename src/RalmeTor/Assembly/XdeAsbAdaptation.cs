/*
 * Runs once per frame while the scenario is active. It refreshes the metrics and resets the
 * per-step state when the current step changes. It raises the help level from elapsed time and
 * visibility. It also times how long the grasped part stays close to its nearest keypoint and
 * matches its axes. That one timer drives tolerance widening, hand release and advancing the step.
 * Widened tolerances are restored when the step changes or the component is disabled.
 */
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// Adapts the help given to the trainee from the metrics of the current step
    /// (<see cref="XdeAsbAdaptationMetrics"/>): visual helpers after the first and second time
    /// thresholds or when the parts stay out of sight, larger keypoint tolerances when the part is
    /// held near its keypoint without being placed, and direct assistance that releases the part
    /// and goes to the next step once it has been held in place long enough.
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Xde Asb Adaptation")]
    public class XdeAsbAdaptation : MonoBehaviour
    {
        // Global parameters
        public XdeAsbScenario scenario;
        /// <summary>
        /// Handed to the metrics object once, in Start.
        /// </summary>
        public Camera head;
        public bool isUsingSpaceMouse = false;
        public XdeVelocityBasedManipulator spaceMouseManipulator;
        public GameObject rightHand;
        public GameObject leftHand;
        public XdeAsbOperatorGraspManipulator graspManipulator;
        /// <summary>
        /// Compared with metrics.taskElapsedTime. With 30 and 60, an elapsed time of 45 gives one
        /// time level, and 70 gives two.
        /// </summary>
        public float firstTaskTimeThreshold = 30f;
        public float secondTaskTimeThreshold = 60f;

        // Visual assistance
        public bool addVisualHelp = true;
        public float notVisibleTimeThreshold = 5f;
        /// <summary>
        /// The level every step starts at. Time and visibility only ever add to it.
        /// </summary>
        [Range(0, 5)] public int startLevel = 0;

        // Direct assistance
        public bool directAssistance = false;
        public float timeToDetachThreshold = 3f;
        public bool goToNext = false;
        /// <summary>
        /// Compared with the float close time, so 5 means five units of Time.time.
        /// </summary>
        public int goNextThreshold = 5;

        // Tolerances
        public bool increaseTolerance = false;
        public float distancePartKeypointThreshold = 0.1f;
        public float timeCloseToKeypointThreshold = 3f;
        [Range(0, 1)] public float toleranceIncreasePercentage = 0.25f;
        public float angleDifferenceThreshold = 30f;
        [Range(0, 180)] public float maxAngleTolerance = 90f;
        public float maxDistanceTolerance = 0.2f;

        private XdeAsbAdaptationMetrics metrics;
        /// <summary>
        /// Help level of the current step: 1 shows the step's helpers, 2 and more every helper.
        /// </summary>
        private int level;
        private XdeAsbStep step;
        /// <summary>
        /// A value of -1 means the timer is not running.
        /// </summary>
        private float closeSince = -1f, notVisibleSince = -1f;
        private bool detached, wentNext;

        private struct Tolerance { public float distance, angle1, angle2; }
        /// <summary>
        /// Holds each keypoint's tolerances from before its first widening, so they can be restored
        /// exactly.
        /// </summary>
        private readonly Dictionary<XdeAsbKeypoint, Tolerance> initialTolerances = new Dictionary<XdeAsbKeypoint, Tolerance>();

        public int Level { get { return level; } }

        private void Start()
        {
            if (scenario == null)
                scenario = FindAnyObjectByType<XdeAsbScenario>();
            // isUsingSpaceMouse and the manipulator are copied into the metrics once, in Start.
            // Update reads this component's own flag.
            metrics = new XdeAsbAdaptationMetrics(scenario, head, graspManipulator)
            {
                isUsingSpaceMouse = isUsingSpaceMouse,
                spaceMouseManipulator = spaceMouseManipulator,
            };
        }

        private void Update()
        {
            // Nothing runs before Start has built the metrics, or while the scenario is missing,
            // inactive or without active steps.
            if (metrics == null || scenario == null || !scenario.IsActive || scenario.ActiveStepsCount == 0)
                return;

            metrics.UpdateMetrics();
            // A step change resets the timers, flags, level and tolerances before anything else
            // uses them.
            if (metrics.currentStep != step)
                StartStep(metrics.currentStep);
            if (step == null)
                return;

            if (addVisualHelp)
                UpdateVisualHelp();

            // Both axis differences must be under the threshold, not only the distance. Any failed
            // condition stops the close timer.
            bool close = metrics.isGraspingCurrentStepPart && metrics.theClosestKeypoint != null
                && metrics.distancePartKeyPoint < distancePartKeypointThreshold
                && metrics.angAxis1Diff < angleDifferenceThreshold && metrics.angAxis2Diff < angleDifferenceThreshold;
            if (!close)
            {
                closeSince = -1f;
                return;
            }
            if (closeSince < 0f)
                closeSince = Time.time;
            float closeTime = Time.time - closeSince;

            if (increaseTolerance && closeTime >= timeCloseToKeypointThreshold)
            {
                IncreaseTolerance(metrics.theClosestKeypoint);
                // Restarting the timer makes widening repeat once per timeCloseToKeypointThreshold
                // while the part stays close. It also restarts closeTime for the checks below on
                // later frames.
                closeSince = Time.time;
            }

            // Hand release applies only without a space mouse, and at most once per step.
            if (!isUsingSpaceMouse && directAssistance && !detached && closeTime >= timeToDetachThreshold)
            {
                detached = true;
                DetachHands();
            }

            // The flag makes the scenario advance at most once per step, even though the close
            // timer keeps running.
            if (goToNext && (isUsingSpaceMouse || directAssistance) && !wentNext && closeTime >= goNextThreshold)
            {
                wentNext = true;
                scenario.GoToNextStep();
            }
        }

        private void StartStep(XdeAsbStep newStep)
        {
            // Tolerances are restored before the step changes, so widened values never carry into
            // the next step.
            RestoreTolerances();
            step = newStep;
            level = startLevel;
            closeSince = -1f;
            notVisibleSince = -1f;
            detached = false;
            wentNext = false;
            if (addVisualHelp && step != null)
                ApplyLevel();
        }

        private void UpdateVisualHelp()
        {
            // The second threshold is tested first, so an elapsed time past both thresholds gives
            // level 2, not level 1.
            int timeLevel = metrics.taskElapsedTime >= secondTaskTimeThreshold ? 2 : metrics.taskElapsedTime >= firstTaskTimeThreshold ? 1 : 0;
            // Taking the maximum with the current level means the level never drops within a step.
            int wanted = Mathf.Max(level, startLevel + timeLevel);

            if (!metrics.IsPartVisible)
            {
                // The first frame out of sight starts the timer. After notVisibleTimeThreshold the
                // level is at least 1.
                if (notVisibleSince < 0f)
                    notVisibleSince = Time.time;
                else if (Time.time - notVisibleSince >= notVisibleTimeThreshold)
                    wanted = Mathf.Max(wanted, 1);
            }
            else
                notVisibleSince = -1f;

            if (wanted != level)
            {
                // Clamped to 5, the upper end of startLevel's range.
                level = Mathf.Min(wanted, 5);
                ApplyLevel();
            }
        }

        private void ApplyLevel()
        {
            // Every level from 2 up has the same effect. Level 0 applies nothing and hides
            // nothing.
            if (level >= 2)
                scenario.ActivateVisualHelpers();
            else if (level == 1)
                scenario.ShowVisualHelpersForThisStep();
        }

        /// <summary>
        /// Widens the keypoint's tolerances by the percentage, within the maxima; they are given back
        /// when the step changes.
        /// </summary>
        private void IncreaseTolerance(XdeAsbKeypoint keypoint)
        {
            // Only the first widening of a keypoint stores its values, so a restore returns to the
            // values from before any widening.
            if (!initialTolerances.ContainsKey(keypoint))
                initialTolerances[keypoint] = new Tolerance { distance = keypoint.distanceTolerance, angle1 = keypoint.angleToleranceAxis1, angle2 = keypoint.angleToleranceAxis2 };
            float factor = 1f + toleranceIncreasePercentage;
            // The cap is the larger of the maximum and the original value, so a tolerance already
            // above the maximum is not shrunk. For example, with 0.1 and 25%: 0.125, then 0.15625,
            // then 0.1953, then it stops at 0.2.
            keypoint.distanceTolerance = Mathf.Min(keypoint.distanceTolerance * factor, Mathf.Max(maxDistanceTolerance, initialTolerances[keypoint].distance));
            keypoint.angleToleranceAxis1 = Mathf.Min(keypoint.angleToleranceAxis1 * factor, Mathf.Max(maxAngleTolerance, initialTolerances[keypoint].angle1));
            keypoint.angleToleranceAxis2 = Mathf.Min(keypoint.angleToleranceAxis2 * factor, Mathf.Max(maxAngleTolerance, initialTolerances[keypoint].angle2));
        }

        private void RestoreTolerances()
        {
            foreach (var pair in initialTolerances)
            {
                // Keypoints destroyed since they were widened compare equal to null and are
                // skipped.
                if (pair.Key == null)
                    continue;
                pair.Key.distanceTolerance = pair.Value.distance;
                pair.Key.angleToleranceAxis1 = pair.Value.angle1;
                pair.Key.angleToleranceAxis2 = pair.Value.angle2;
            }
            // Clearing makes the next widening record fresh original values.
            initialTolerances.Clear();
        }

        private void DetachHands()
        {
            if (graspManipulator == null)
                return;
            // A hand is detached only if it holds the current step's part. The detach task is not
            // awaited.
            if (graspManipulator.manipulatorLeft != null && graspManipulator.AttachedPartLeft == metrics.graspedPartCurrentStep)
                _ = graspManipulator.manipulatorLeft.DetachAsync();
            if (graspManipulator.manipulatorRight != null && graspManipulator.AttachedPartRight == metrics.graspedPartCurrentStep)
                _ = graspManipulator.manipulatorRight.DetachAsync();
        }

        private void OnDisable()
        {
            // Restoring here keeps widened tolerances from staying on the keypoints after the
            // component is disabled.
            RestoreTolerances();
        }
    }
}
