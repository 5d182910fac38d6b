/*
 * Moves a robot through an ordered list of keypoints by repeatedly moving the reference transform
 * H_ref of a Cartesian PD coupling. On activation a primary client in an active simulation enables
 * the coupling and saves the part's state. It then snaps H_ref so that the commanded frame sits on
 * the robot's current effector frame, and restarts from the first keypoint. On every client, each
 * physics tick calls MoveToTarget for the current keypoint. That call steps the commanded frame
 * toward the keypoint at the keypoint's speeds, and moves on to the next keypoint once the
 * effector is within tolerance. The step completes after the last keypoint. SolveAsync jumps
 * straight to the last keypoint, and UndoAsync restores the saved part state and the earlier
 * coupling activation.
 */
using UnityEngine;
using xde.unity;
using xde.unity.math;
using RalmeTor.Core;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// Robot move step class
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Robot/Xde Asb Robot Move")]
    [Icon("Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/asb_target16.png")]
    public class XdeAsbRobotMove : XdeAsbStep
    {

        /// <summary>
        /// A serializable UnityEvent subclass, so listeners that take the reached keypoint can be
        /// bound in the inspector.
        /// </summary>
        [System.Serializable]
        public class RobotKeypointEvent : UnityEngine.Events.UnityEvent<XdeAsbRobotKeypoint> { }

        [UnityEngine.SerializeField]
        public RobotKeypointEvent keypointReached;

        /// <summary>
        /// Index of the keypoint being approached; it equals keypoints.Count once all have been
        /// reached.
        /// </summary>
        protected int currentKeypoint = 0;
        public List<XdeAsbRobotKeypoint> keypoints = new List<XdeAsbRobotKeypoint>();
        public XdeCartesianPDcoupling robotCoupling;

        /// <summary>
        /// Wait for the robot if coupling is too weak or if obstacles can block the robot movements.
        /// </summary>
        [Tooltip("Wait for the robot if coupling is too weak or if obstacles can block the robot movements.")]
        public bool waitForRobot = false;
        /// <summary>
        /// Maximum distance threshold before stopping any position update of the coupling H_ref in order to wait for the robot (in meter).
        /// Set on 0 to disable.
        /// </summary>
        [Tooltip("Maximum distance threshold before stopping any position update of the coupling H_ref in order to wait for the robot (in meter). Set on 0 to disable.")]
        public float waitDistanceThreshold = 0.1f;
        /// <summary>
        /// Maximum distance threshold before stopping any rotation update of the coupling H_ref in order to wait for the robot (in degree).
        /// Set on 0 to disable.
        /// </summary>
        [Tooltip("Maximum distance threshold before stopping any rotation update of the coupling H_ref in order to wait for the robot (in degree). Set on 0 to disable.")]
        public float waitAngleThreshold = 45f;

        /// <summary>
        /// Coupling activation before this step turned it on; UndoAsync puts it back.
        /// </summary>
        protected bool initialCartesianCouplingActivation = false;

        /// <summary>
        /// Effector samples for the stand-still speed estimate, refreshed at most every 0.1 s.
        /// </summary>
        protected Vector3 lastPosition;
        protected Quaternion lastRotation;
        protected float lastTime;

        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            if (UpdateForbidden || isCompleted)
            {
                return;
            }

            // to be executed by every client
            if (simulationState == SIMULATION_STATE.ACTIVE && isActive)
            {
                if (currentKeypoint < keypoints.Count)
                {
                    if (keypoints[currentKeypoint] != null)
                    {
                        MoveToTarget(keypoints[currentKeypoint]);
                    }
                }
                else if (currentKeypoint == keypoints.Count)
                {
                    // An empty keypoint list completes on the first active tick.
                    Complete();
                }
            }
        }

        public void MoveToTarget(XdeAsbRobotKeypoint keypoint)
        {
            // couplerToMove is the commanded frame that is moved directly. couplerTarget is the
            // robot-side frame that follows it through the coupling and is used to check arrival.
            var targetTransform = Displacement.FromTransformWorld(keypoint.transform);
            var couplerToMove = robotCoupling.H_jc_0_t0 != null ? robotCoupling.H_jc_0_t0 : robotCoupling.H_ref;
            var couplerTarget = robotCoupling.H_ic_0_t0 != null ? robotCoupling.H_ic_0_t0 : robotCoupling.targetRigidBody.transform;

            var positionDistance = Vector3.Distance(couplerToMove.position, targetTransform.position);
            var angleDistance = Quaternion.Angle(couplerToMove.rotation, targetTransform.rotation);

            // -1 is below any non-negative threshold, so without waitForRobot, or with a threshold
            // of 0, the position always advances.
            var distance = -1f;
            if (waitForRobot && waitDistanceThreshold > 0f)
            {
                // The gap between the commanded frame and the robot's frame; once it reaches
                // waitDistanceThreshold the position freezes until the robot catches up.
                distance = (couplerToMove.position - couplerTarget.position).magnitude;
            }
            var nextPosition = couplerToMove.position;
            if (distance < waitDistanceThreshold && positionDistance > float.Epsilon)
            {
                // With t = dt * speed / distance the step length is about speed * dt, and Lerp
                // clamps t to 1, so it never overshoots. Example: 0.5 m left, 0.1 m/s and a 0.02 s
                // tick give t = 0.004, a 2 mm step.
                nextPosition = Vector3.Lerp(couplerToMove.position, targetTransform.position, Time.deltaTime * keypoint.linearSpeed / positionDistance);
            }

            var angle = -1f;
            if (waitForRobot && waitAngleThreshold > 0f)
            {
                angle = Quaternion.Angle(couplerToMove.rotation, couplerTarget.rotation);
            }
            var nextRotation = couplerToMove.rotation;
            if (angle < waitAngleThreshold && angleDistance > float.Epsilon)
            {
                // Same scheme for rotation: at 90 deg/s and 0.02 s the frame turns about 1.8
                // degrees per tick toward the keypoint.
                nextRotation = Quaternion.Lerp(couplerToMove.rotation, targetTransform.rotation, Time.deltaTime * keypoint.angularSpeed / angleDistance);
            }

            var nextTransform = new Displacement(nextPosition, nextRotation);
            var displacement = Displacement.FromTransformWorld(couplerToMove);
            // Applies to H_ref the displacement that carries couplerToMove from its current pose
            // to the next pose. When couplerToMove is H_ref itself, this simply sets H_ref to that
            // pose.
            var dispToSetTransform = nextTransform * displacement.inverse * Displacement.FromTransformWorld(robotCoupling.H_ref);
            dispToSetTransform.ToTransformWorld(robotCoupling.H_ref);

            // Arrival is judged on the robot-side frame, not only on the commanded one, so a
            // lagging robot delays the switch to the next keypoint.
            if (IsAtKeypointWithTolerance(couplerTarget, keypoint))
            {
                currentKeypoint++;
            }
        }

        private bool IsAtKeypointWithTolerance(Transform effector, XdeAsbRobotKeypoint keypoint)
        {
            Vector3 effectorFwd;
            Vector3 refFwd;
            Vector3 effectorAxisN1;
            Vector3 refAxisN1;
            // The main axis chooses which pair of axes is compared: Forward checks forward then
            // up, Up checks up then right, and anything else checks right then forward.
            if (keypoint.mainAxis == XdeAsbKeypoint.MainAxis.Forward)
            {
                effectorFwd = effector.forward;
                refFwd = keypoint.transform.forward;
                effectorAxisN1 = effector.up;
                refAxisN1 = keypoint.transform.up;
            }
            else if (keypoint.mainAxis == XdeAsbKeypoint.MainAxis.Up)
            {
                effectorFwd = effector.up;
                refFwd = keypoint.transform.up;
                effectorAxisN1 = effector.right;
                refAxisN1 = keypoint.transform.right;
            }
            else
            {
                effectorFwd = effector.right;
                refFwd = keypoint.transform.right;
                effectorAxisN1 = effector.forward;
                refAxisN1 = keypoint.transform.forward;
            }

            var distanceToKeypoint = Vector3.Distance(effector.position, keypoint.transform.position);
            // Stays 0, which always passes the distance test below, when the coupling has neither
            // frame.
            var couplerDistanceToKeypoint = 0f;

            if (robotCoupling != null && robotCoupling.H_jc_0_t0 != null)
            {
                couplerDistanceToKeypoint = Vector3.Distance(robotCoupling.H_jc_0_t0.position, keypoint.transform.position);
            }
            else if (robotCoupling != null && robotCoupling.H_ref != null)
            {
                couplerDistanceToKeypoint = Vector3.Distance(robotCoupling.H_ref.position, keypoint.transform.position);
            }

            // Both the robot frame and the commanded frame must be strictly closer than
            // distanceTolerance before the orientation is checked.
            if (distanceToKeypoint < keypoint.distanceTolerance && couplerDistanceToKeypoint < keypoint.distanceTolerance)
            {
                var fwdAngle = Vector3.Angle(effectorFwd, refFwd);
                var upAngle = Vector3.Angle(effectorAxisN1, refAxisN1);
                bool axis1tol = false;
                if (Mathf.Abs(fwdAngle) < keypoint.angleToleranceAxis1)
                {
                    axis1tol = true;
                }
                else if (keypoint.symmetryToleranceAxis1)
                {
                    // With symmetry enabled an opposite axis also matches: an angle of 175 degrees
                    // is compared as 5 degrees.
                    fwdAngle = 180f - fwdAngle;
                    if (Mathf.Abs(fwdAngle) < keypoint.angleToleranceAxis1)
                    {
                        axis1tol = true;
                    }
                }

                bool axis2tol = false;
                if (Mathf.Abs(upAngle) < keypoint.angleToleranceAxis2)
                {
                    axis2tol = true;
                }
                else if (keypoint.symmetryToleranceAxis2)
                {
                    upAngle = 180f - upAngle;
                    if (Mathf.Abs(upAngle) < keypoint.angleToleranceAxis2)
                    {
                        axis2tol = true;
                    }
                }

                // Once orientation passes, standStill makes arrival also require a measured speed
                // below tolerance; axis1tol is reused to carry that result.
                if (keypoint.standStill && axis1tol && axis2tol)
                {
                    axis1tol = false;
                    var time = Time.time;
                    var deltatime = time - lastTime;
                    // A sample older than 1 s is only refreshed, not used. So the first check
                    // after a long pause only records a sample, and arrival is measured at least
                    // 0.1 s later. Example: 0.0001 m moved in 0.2 s gives 0.0005 m/s, which passes
                    // a 0.001 tolerance.
                    if (deltatime >= 0.1f)
                    {
                        if (deltatime < 1f)
                        {
                            var frequency = 1f / deltatime;
                            var linearSpeed = (effector.position - lastPosition).magnitude * frequency;
                            var angularSpeed = Quaternion.Angle(effector.rotation, lastRotation) * frequency;
                            if (linearSpeed <= keypoint.linearSpeedTolerance && angularSpeed <= keypoint.angularSpeedTolerance)
                            {
                                axis1tol = true;
                            }
                        }
                        lastTime = Time.time;
                        lastPosition = effector.position;
                        lastRotation = effector.rotation;
                    }
                }

                if (axis1tol && axis2tol)
                {
                    // Both events fire once per reached keypoint, because the caller then advances
                    // the index.
                    updateEvent?.Invoke(this);
                    keypointReached?.Invoke(keypoint);
                    return true;
                }
            }

            return false;
        }

        public override void Activate(bool delayed = false)
        {
            if (!delayed)
            {
                if (robotCoupling == null)
                {
                    // Without a coupling it returns before base.Activate, so the step never
                    // becomes active.
                    return;
                }

                if (simulationState == SIMULATION_STATE.ACTIVE)
                {
                    if (clientConfig != null && clientConfig.isPrimary)
                    {
                        initialCartesianCouplingActivation = robotCoupling.CouplingEnabled;
                        robotCoupling.EnableCoupling(true); //ensure the robot is moving as expected
                        var part = robotCoupling.H_ref.GetComponent<XdeAsbPart>();
                        if (part != null)
                        {
                            // The part state is saved under this step so UndoAsync can restore it.
                            part.SaveCurrentState(this);
                        }
                        var initialTransform = Displacement.FromTransformWorld(robotCoupling.H_jc_0_t0 != null ? robotCoupling.H_jc_0_t0 : robotCoupling.H_ref);
                        var otherTransform = Displacement.FromTransformWorld(robotCoupling.H_ic_0_t0 != null ? robotCoupling.H_ic_0_t0 : robotCoupling.targetRigidBody.transform);
                        // Moves H_ref so the commanded frame lands on the robot's current frame,
                        // so motion starts from where the robot actually is instead of jumping.
                        var dispToSetTransform = otherTransform * initialTransform.inverse * Displacement.FromTransformWorld(robotCoupling.H_ref);
                        dispToSetTransform.ToTransformWorld(robotCoupling.H_ref);
                        // Only the primary client resets the index here; Reinitialise and
                        // UndoAsync reset it on every client.
                        currentKeypoint = 0;
                    }
                }
            }
            base.Activate(delayed);
        }

        public override void Reinitialise()
        {
            currentKeypoint = 0;
            base.Reinitialise();
        }

        /// <summary>
        /// Places the commanded frame directly on the last keypoint with the same transform algebra
        /// as MoveToTarget, then completes. Intermediate keypoints are skipped and no keypoint
        /// events fire.
        /// </summary>
        public override async Task SolveAsync()
        {
            var lastKeypoint = keypoints.Count > 0 ? keypoints[keypoints.Count - 1] : null;
            if (lastKeypoint != null && robotCoupling != null)
            {
                var initialTransform = Displacement.FromTransformWorld(robotCoupling.H_jc_0_t0 != null ? robotCoupling.H_jc_0_t0 : robotCoupling.H_ref);
                var closeDisplacement = Displacement.FromTransformWorld(lastKeypoint.transform);
                closeDisplacement = closeDisplacement * initialTransform.inverse * Displacement.FromTransformWorld(robotCoupling.H_ref);
                closeDisplacement.ToTransformWorld(robotCoupling.H_ref);
            }
            Complete();
            await Task.FromResult(0);
        }

        public override async Task UndoAsync()
        {
            // The progress is cleared before awaiting the part restore, so the step is already
            // back at the start while the restore runs.
            isCompleted = false;
            currentKeypoint = 0;

            if (robotCoupling != null)
            {
                var part = robotCoupling.H_ref.GetComponent<XdeAsbPart>();
                if (part != null)
                {
                    await part.RestoreStateAsync(this);
                }

                for (int i = 0; i < keypoints.Count; i++)
                {
                    if (keypoints[i] != null)
                    {
                        // Clears the isUsed flag on every listed keypoint; that flag is not set in
                        // this file.
                        keypoints[i].isUsed = false;
                    }
                }
                if (clientConfig != null && clientConfig.isPrimary)
                {
                    // Only the primary client changed the coupling on activation, so only it
                    // restores the coupling.
                    robotCoupling.EnableCoupling(initialCartesianCouplingActivation);
                }
            }
            Uncomplete();
        }

        /// <summary>
        /// Called on editor UI update
        /// </summary>
        public void DisplayPartsPreview()
        {
            // Previews are created or removed only in edit mode, following each keypoint's
            // showPreview flag.
            if (!Application.isPlaying)
            {
                foreach (var keypoint in keypoints)
                {
                    if (keypoint != null)
                    {
                        if (keypoint.showPreview)
                        {
                            keypoint.DisplayPartPreview();
                        }
                        else
                        {
                            keypoint.RemovePartPreview(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called on editor UI update
        /// </summary>
        public void RemovePartsPreview()
        {
            // Unlike DisplayPartsPreview, this removes previews even while playing.
            foreach (var keypoint in keypoints)
            {
                if (keypoint != null)
                {
                    keypoint.RemovePartPreview(true);
                }
            }
        }
    }
}
