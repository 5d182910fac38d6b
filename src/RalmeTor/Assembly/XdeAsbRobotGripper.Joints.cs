/*
 * Drives a robot gripper's jaws through joint PD controllers and turns each timed motion into an
 * end state. Open, close and posture requests write a target position to every joint controller
 * and start a timer of motionDuration. When the timer runs out, FixedUpdate sets Opened, or, for a
 * close or a posture, hands over to EndMotionAsync, which may attach a target through the grasp
 * manipulator before it settles the state. While that attach is awaited, the attaching flag stops
 * FixedUpdate from ending the same motion again.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// Component to simulate generic robot grippers: joint PD controllers drive the jaws to their
    /// opened, closed or posture positions, which they are taken to reach after motionDuration. On a
    /// close that grips, the grasp manipulator attaches the closest target, and the gripper reports
    /// Blocked when it holds one; an open that releases detaches it first.
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Robot/Xde Asb Robot Gripper")]
    public class XdeAsbRobotGripper : XdeAsbRobotGripperBase
    {
        /// <summary>
        /// Holds the targets of one joint; a joint without a controller is skipped by Write.
        /// </summary>
        [Serializable]
        public class JointController
        {
            public XdeUnitJointPDController controller;
            public double openedPosition;
            public double closedPosition;
            [Tooltip("Joint position of each numbered posture (Position0, Position1...)")]
            public double[] postures = new double[0];
        }

        public XdeGraspManipulator graspManipulator;
        public List<JointController> jointControllers = new List<JointController>();

        [Tooltip("Time in seconds the jaws take to open, close or reach a posture")]
        public float motionDuration = 0.5f;

        private float motionEnd;
        private bool attaching;

        public override void OpenGripper()
        {
            // The detach is started but not awaited, so the jaws get their opening targets in the
            // same call.
            if (grippingAction == GrippingAction.Release && graspManipulator != null)
                _ = graspManipulator.DetachAsync();
            foreach (JointController joint in jointControllers)
                Write(joint, joint.openedPosition);
            StartMotion(GripperState.Opening);
        }

        public override void CloseGripper()
        {
            foreach (JointController joint in jointControllers)
                Write(joint, joint.closedPosition);
            StartMotion(GripperState.Closing);
        }

        public override void SetAtPosture(int postureId)
        {
            base.SetAtPosture(postureId);
            if (grippingAction == GrippingAction.Release && graspManipulator != null)
                _ = graspManipulator.DetachAsync();
            foreach (JointController joint in jointControllers)
            {
                // A postureId outside this joint's postures array leaves that joint on its
                // previous target while the other joints move.
                if (joint.postures != null && postureId >= 0 && postureId < joint.postures.Length)
                    Write(joint, joint.postures[postureId]);
            }
            StartMotion(GripperState.Moving);
        }

        private static void Write(JointController joint, double position)
        {
            if (joint != null && joint.controller != null)
                joint.controller.Write(position, 0.0);
        }

        private void StartMotion(GripperState motion)
        {
            state = motion;
            // Example: a close at Time.time 10 with motionDuration 0.5 ends at the first
            // FixedUpdate at or after 10.5; a new request restarts the timer.
            motionEnd = Time.time + motionDuration;
        }

        private void FixedUpdate()
        {
            // Returns while an attach is pending, because Closing or Moving is still set then and
            // each fixed step would otherwise start another attach.
            if (attaching || Time.time < motionEnd)
                return;
            // Reached states match no case, so nothing is redone until the next motion starts.
            switch (state)
            {
                case GripperState.Opening:
                    state = GripperState.Opened;
                    break;
                case GripperState.Closing:
                    EndMotionAsync(GripperState.Closed);
                    break;
                case GripperState.Moving:
                    EndMotionAsync(GripperState.Positioned);
                    break;
            }
        }

        /// <summary>
        /// A motion that grips ends Blocked when the grasp manipulator took a target.
        /// </summary>
        private async void EndMotionAsync(GripperState reached)
        {
            if (grippingAction != GrippingAction.Grip || graspManipulator == null)
            {
                state = reached;
                return;
            }
            // Set before the await, so the flag is already up at the next FixedUpdate; the finally
            // clears it even if the attach throws.
            attaching = true;
            bool attached = false;
            try
            {
                attached = await graspManipulator.AttachClosestTargetAsync();
            }
            finally
            {
                attaching = false;
            }
            // Only a close can end Blocked; a posture motion ends Positioned even when a target
            // was attached.
            state = attached && reached == GripperState.Closed ? GripperState.Blocked : reached;
        }
    }
}
