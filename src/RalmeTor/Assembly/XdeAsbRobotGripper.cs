/*
 * Defines an abstract gripper with a reported state, a pending gripping action and a posture id,
 * plus a step that commands a gripper and waits for it. Subclasses implement only the
 * parameterless open and close and the one-argument SetAtPosture. The overloads that take a
 * GrippingAction store it first and then delegate to them. The move step records the gripper's
 * state when it activates, and only a primary client in an active simulation sends a command. Each
 * physics tick it then polls the gripper state until the target state is reached. UndoAsync sends
 * the command that matches the recorded state.
 */
using UnityEngine;
using xde.unity;
using System.Threading.Tasks;
using XdeCore = RalmeTor.Core;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// Base class for gripper behaviours related to Xde Assembly.
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Robot/Xde Asb Robot Gripper Base")]
    public abstract class XdeAsbRobotGripperBase : MonoBehaviour
    {
        public enum GripperState
        {
            Opened,
            Closed,
            Opening,
            Closing,
            Blocked,
            Moving,
            Positioned,
        }

        /// <summary>
        /// Open and Close map to the open and close commands; Position0 to Position9 (values 2 to
        /// 11) become posture ids 0 to 9 by subtracting Position0.
        /// </summary>
        public enum GripperPosture
        {
            Open = 0,
            Close = 1,
            Position0 = 2,
            Position1 = 3,
            Position2 = 4,
            Position3 = 5,
            Position4 = 6,
            Position5 = 7,
            Position6 = 8,
            Position7 = 9,
            Position8 = 10,
            Position9 = 11
        }

        public enum GrippingAction
        {
            Grip,
            Release,
            None
        }

        /// <summary>
        /// Stays -1 until SetAtPosture is first called.
        /// </summary>
        protected int currentPostureId = -1;
        protected GripperState state;
        protected GrippingAction grippingAction;

        public GripperState State { get { return state; } }
        public GrippingAction Action { get { return grippingAction; } }

        public abstract void OpenGripper();
        public abstract void CloseGripper();

        /// <summary>
        /// A call written as OpenGripper() binds to the abstract parameterless overload, not this
        /// one, because overload resolution prefers a candidate that needs no default arguments.
        /// Such calls, like those in UndoAsync, leave grippingAction unchanged; the same holds for
        /// CloseGripper() and SetAtPosture(id).
        /// </summary>
        public virtual void OpenGripper(GrippingAction action = GrippingAction.None)
        {
            grippingAction = action;
            OpenGripper();
        }

        public virtual void CloseGripper(GrippingAction action = GrippingAction.None)
        {
            grippingAction = action;
            CloseGripper();
        }

        public virtual void SetAtPosture(int postureId)
        {
            currentPostureId = postureId;
        }

        /// <summary>
        /// Stores the action before delegating, so a subclass overriding SetAtPosture(int) already
        /// sees the new action when it runs.
        /// </summary>
        public virtual void SetAtPosture(int postureId, GrippingAction action = GrippingAction.None)
        {
            grippingAction = action;
            SetAtPosture(postureId);
        }

        public int CurrentPostureId => currentPostureId;

        public virtual GripperState GetGripperState() => state;
        public virtual GrippingAction GetGrippingAction() => grippingAction;
    }

    /// <summary>
    /// Obsolete component, please use 'XdeAsbRobotGripper' instead
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Robot/Xde Asb Robot Gripper Generic")]
    [System.Obsolete("Obsolete component, please use XdeAsbRobotGripper instead")]
    public class XdeAsbRobotGripperGeneric : XdeAsbRobotGripper
    {

    }

    /// <summary>
    /// Component to simulate generic robot grippers.
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Robot/Xde Asb Robot Gripper Move")]
    public class XdeAsbRobotGripperMove : XdeAsbStep
    {
        public XdeAsbRobotGripperBase gripper;
        public XdeAsbRobotGripperBase.GripperPosture gripperPosture;
        public XdeAsbRobotGripperBase.GrippingAction grippingAction = XdeAsbRobotGripperBase.GrippingAction.None;
        /// <summary>
        /// Snapshot taken at activation; UndoAsync uses it to send the gripper back.
        /// </summary>
        private XdeAsbRobotGripperBase.GripperState initialGripperState;
        /// <summary>
        /// Assigned only when the gripper was Moving or Positioned at activation; otherwise it
        /// keeps -1 or the value from an earlier activation.
        /// </summary>
        private int initialGripperPositionId = -1;

        public override void Activate(bool delayed = false)
        {
            // Only a fresh, non-delayed activation of an uncompleted step with a gripper takes the
            // snapshot and sends a command; base.Activate runs in every case.
            if (!delayed && !isActive && !isCompleted && gripper != null)
            {
                initialGripperState = gripper.State;
                if (initialGripperState == XdeAsbRobotGripperBase.GripperState.Moving || initialGripperState == XdeAsbRobotGripperBase.GripperState.Positioned)
                {
                    initialGripperPositionId = gripper.CurrentPostureId;
                }
                // Only the primary client sends the command; other clients only record the
                // snapshot.
                if (clientConfig != null && clientConfig.isPrimary && simulationState == XdeCore.SIMULATION_STATE.ACTIVE)
                {
                    if (gripperPosture == XdeAsbRobotGripperBase.GripperPosture.Close)
                    {
                        gripper.CloseGripper(grippingAction);
                    }
                    else if (gripperPosture == XdeAsbRobotGripperBase.GripperPosture.Open)
                    {
                        gripper.OpenGripper(grippingAction);
                    }
                    else
                    {
                        // Example: Position3 has value 5, and 5 - 2 gives posture id 3.
                        gripper.SetAtPosture((int)gripperPosture - (int)XdeAsbRobotGripperBase.GripperPosture.Position0, grippingAction);
                    }
                }
            }
            base.Activate(delayed);

        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            // Polling stops once the step is complete or updates are not allowed.
            if (UpdateForbidden || isCompleted)
            {
                return;
            }

            UpdateState();
        }

        private void UpdateState()
        {
            // Same primary-client and active-simulation condition as the command, so only the
            // client that commanded the gripper completes the step here.
            if (clientConfig != null && clientConfig.isPrimary && simulationState == XdeCore.SIMULATION_STATE.ACTIVE
                && isActive && !isCompleted && gripper != null)
            {
                var gripperState = gripper.State;
                if (gripperPosture == XdeAsbRobotGripperBase.GripperPosture.Close)
                {
                    // Blocked also counts as done, so a gripper that stops on an object before
                    // fully closing still completes the step.
                    if (gripperState == XdeAsbRobotGripperBase.GripperState.Closed || gripperState == XdeAsbRobotGripperBase.GripperState.Blocked)
                    {
                        Complete();
                    }
                }
                else if (gripperPosture == XdeAsbRobotGripperBase.GripperPosture.Open)
                {
                    if (gripperState == XdeAsbRobotGripperBase.GripperState.Opened || gripperState == XdeAsbRobotGripperBase.GripperState.Blocked)
                    {
                        Complete();
                    }
                }
                else
                {
                    // Intermediate postures complete only on Positioned; a Blocked gripper does
                    // not complete this branch.
                    if (gripperState == XdeAsbRobotGripperBase.GripperState.Positioned)
                    {
                        Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Sends the command matching the recorded state through the parameterless overloads, so
        /// the stored gripping action is not changed; a recorded Blocked state sends nothing. The
        /// base undo runs afterwards.
        /// </summary>
        public override async Task UndoAsync()
        {
            if (gripper != null)
            {
                if (initialGripperState == XdeAsbRobotGripperBase.GripperState.Opened || initialGripperState == XdeAsbRobotGripperBase.GripperState.Opening)
                {
                    gripper.OpenGripper();
                }
                else if (initialGripperState == XdeAsbRobotGripperBase.GripperState.Closed || initialGripperState == XdeAsbRobotGripperBase.GripperState.Closing)
                {
                    gripper.CloseGripper();
                }
                else if (initialGripperState == XdeAsbRobotGripperBase.GripperState.Positioned || initialGripperState == XdeAsbRobotGripperBase.GripperState.Moving)
                {
                    gripper.SetAtPosture(initialGripperPositionId);
                }
            }

            await base.UndoAsync();
        }

    }
}
