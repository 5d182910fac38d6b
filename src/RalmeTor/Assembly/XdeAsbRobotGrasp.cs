using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// Robot grasp step: once the robot effector is at the object to grasp, the gripper closes on
    /// it (Grip) or opens to let it go (Release); the step completes when the gripper has done so.
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Robot/Xde Asb Robot Grasp")]
    public class XdeAsbRobotGrasp : XdeAsbStep
    {
        /// <summary>
        /// Distance in meter between effector and object under which the gripper acts.
        /// </summary>
        private const float ReachTolerance = 0.05f;

        public Transform effector;
        public XdeAsbRobotGripperBase gripper;
        public XdeAsbPart objectToGrasp;
        public XdeAsbRobotGripperBase.GrippingAction gripperAction = XdeAsbRobotGripperBase.GrippingAction.Grip;

        private bool commandSent;

        public override void Activate(bool delayed = false)
        {
            if (!delayed)
                commandSent = false;
            base.Activate(delayed);
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            if (UpdateForbidden || !isActive || isCompleted || gripper == null || simulationState != SIMULATION_STATE.ACTIVE)
                return;

            if (!commandSent)
            {
                if (effector != null && objectToGrasp != null && Vector3.Distance(effector.position, objectToGrasp.transform.position) > ReachTolerance)
                    return;
                commandSent = true;
                if (gripperAction == XdeAsbRobotGripperBase.GrippingAction.Release)
                    gripper.OpenGripper(gripperAction);
                else
                    gripper.CloseGripper(gripperAction);
                return;
            }

            var state = gripper.State;
            bool done = gripperAction == XdeAsbRobotGripperBase.GrippingAction.Release
                ? state == XdeAsbRobotGripperBase.GripperState.Opened || state == XdeAsbRobotGripperBase.GripperState.Blocked
                : state == XdeAsbRobotGripperBase.GripperState.Closed || state == XdeAsbRobotGripperBase.GripperState.Blocked;
            if (done)
                Complete();
        }

        /// <summary>
        /// Does the opposite gripper action.
        /// </summary>
        public override async Task UndoAsync()
        {
            if (gripper != null && commandSent)
            {
                if (gripperAction == XdeAsbRobotGripperBase.GrippingAction.Release)
                    gripper.CloseGripper(XdeAsbRobotGripperBase.GrippingAction.Grip);
                else
                    gripper.OpenGripper(XdeAsbRobotGripperBase.GrippingAction.Release);
            }
            commandSent = false;
            await base.UndoAsync();
        }
    }
}
