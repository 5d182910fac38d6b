/*
 * Keeps the target-body lists of the left and right grasp manipulators in step with the scene's
 * assembly parts, and finds the palm and tracked bodies for them. The base class's left and right
 * manipulators are cast to grasp manipulators, and a side whose cast gives null is skipped in the
 * update methods. UpdateParts adds every grabbable part body in bulk, and UpdatePart adds or
 * removes a single part according to its Grabbable flag. Both push the new lists through
 * UpdateTargets only while the scene simulation is active. FindPalms fills only the physic and
 * tracked body fields that are still null.
 */
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Hand.Device;

namespace RalmeTor.Assembly
{
    [AddComponentMenu("XDE/Assembly/Xde Asb Operator Grasp Manipulator")]
    public class XdeAsbOperatorGraspManipulator : XdeAsbOperatorManipulator
    {
        #region protected-members
        /// <summary>
        /// These are cached casts, and a side stays null when its manipulator is not a grasp
        /// manipulator.
        /// </summary>
        XdeGraspManipulator graspManipulatorLeft;
        XdeGraspManipulator graspManipulatorRight;

        #endregion

        #region public-member-functions

        //Supposition : this function is called after no parts are grasped.
        private void FindGraspManipulators()
        {
            // Only empty caches are filled, so repeated calls, including the one from FindPalms,
            // keep the first result.
            if (graspManipulatorLeft == null) { graspManipulatorLeft = manipulatorLeft as XdeGraspManipulator; }
            if (graspManipulatorRight == null) { graspManipulatorRight = manipulatorRight as XdeGraspManipulator; }
        }
       

        // Start is called before the first frame update
        protected override void Start()
        {
            base.Start();
            FindGraspManipulators();
            UpdateParts();
            
            updatePhysicBodiesAtAttach = false;
        }


        public void UpdateParts()
        {
            // The scene is scanned only if at least one side has a grasp manipulator. Otherwise
            // parts stays null and neither loop below runs.
            XdeAsbPart[] parts = null;
            if (graspManipulatorLeft != null || graspManipulatorRight != null)
            {
                parts = FindObjectsByType<XdeAsbPart>(FindObjectsSortMode.InstanceID);
            }
            if (graspManipulatorLeft != null)
            {
                // Entries whose body was destroyed are dropped first. The Contains check then
                // keeps each body in the list once, however often this runs.
                graspManipulatorLeft.targetBodies.RemoveAll(bodie => bodie == null);
                foreach (var part in parts)
                {
                    if (part.Body != null && part.Grabbable && !graspManipulatorLeft.targetBodies.Contains(part.Body))
                    {
                        graspManipulatorLeft.targetBodies.Add(part.Body);
                    }
                }
                // Outside an active simulation only the list changes, and the manipulator is not
                // told until a later call runs while the simulation is active.
                if (scene && scene.SimulationState == SIMULATION_STATE.ACTIVE)
                {
                    graspManipulatorLeft.UpdateTargets();
                }
            }
            if (graspManipulatorRight != null)
            {
                graspManipulatorRight.targetBodies.RemoveAll(bodie => bodie == null);
                foreach (var part in parts)
                {
                    if (part.Body != null && part.Grabbable && !graspManipulatorRight.targetBodies.Contains(part.Body))
                    {
                        graspManipulatorRight.targetBodies.Add(part.Body);
                    }
                }
                if (scene && scene.SimulationState == SIMULATION_STATE.ACTIVE)
                {
                    graspManipulatorRight.UpdateTargets();
                }
            }
        }

        public void UpdatePart(XdeAsbPart part)
        {
            if (graspManipulatorLeft != null)
            {
                // A part that is not grabbable has its body removed, and a grabbable one has its
                // body added if it is missing. In both cases UpdateTargets follows only while the
                // simulation is active.
                if (!part.Grabbable)
                {
                    graspManipulatorLeft.targetBodies.Remove(part.Body);
                    if (scene && scene.SimulationState == SIMULATION_STATE.ACTIVE)
                    {
                        graspManipulatorLeft.UpdateTargets();
                    }
                }
                else
                {
                    if (!graspManipulatorLeft.targetBodies.Contains(part.Body)) { graspManipulatorLeft.targetBodies.Add(part.Body); }
                    if (scene && scene.SimulationState == SIMULATION_STATE.ACTIVE)
                    {
                        graspManipulatorLeft.UpdateTargets();
                    }
                }
            }
            if (graspManipulatorRight != null)
            {
                if (!part.Grabbable)
                {
                    graspManipulatorRight.targetBodies.Remove(part.Body);
                    if (scene && scene.SimulationState == SIMULATION_STATE.ACTIVE)
                    {
                        graspManipulatorRight.UpdateTargets();
                    }
                }
                else
                {
                    if (!graspManipulatorRight.targetBodies.Contains(part.Body)) { graspManipulatorRight.targetBodies.Add(part.Body); }
                    if (scene && scene.SimulationState == SIMULATION_STATE.ACTIVE)
                    {
                        graspManipulatorRight.UpdateTargets();
                    }
                }
            }
        }

        public void FindPalms()
        {
            FindGraspManipulators();
            if (physicBodyLeft == null)
            {
                // Both grasp manipulators must be non-null here, since their mainGraspBody is read
                // without a check. The physic palm is the child named palm of the main grasp
                // body's parent.
                physicBodyLeft = graspManipulatorLeft.mainGraspBody.transform.parent.Find("palm");
            }
            if (physicBodyRight == null)
            {
                physicBodyRight = graspManipulatorRight.mainGraspBody.transform.parent.Find("palm");
            }

            if (trackedBodyLeft == null)
            {
                // The tracked body is the first tracker of the nearest XdeTransformSkeletonDevice
                // at or above the main grasp body.
                var deliverSkeleton = graspManipulatorLeft.mainGraspBody.GetComponentInParent<XdeTransformSkeletonDevice>();
                if (deliverSkeleton != null)
                {
                    trackedBodyLeft = deliverSkeleton.trackers[0];
                }
            }
            if (trackedBodyRight == null)
            {
                var deliverSkeleton = graspManipulatorRight.mainGraspBody.GetComponentInParent<XdeTransformSkeletonDevice>();
                if (deliverSkeleton != null)
                {
                    trackedBodyRight = deliverSkeleton.trackers[0];
                }
            }

            // If either side is still missing, the palm children of a LeapMotionTransforms object
            // found anywhere in the scene are used instead. A side stays null if no such object
            // exists.
            if (trackedBodyLeft == null || trackedBodyRight == null)
            {
                var leapMotionTransforms = FindAnyObjectByType<LeapMotionTransforms>();
                if (trackedBodyLeft == null && leapMotionTransforms != null)
                { trackedBodyLeft = leapMotionTransforms.transform.Find("leap_lefthandleap_palm"); }
                if (trackedBodyRight == null && leapMotionTransforms != null)
                { trackedBodyRight = leapMotionTransforms.transform.Find("leap_righthandleap_palm"); }
            }
        }
        #endregion
    }
}
