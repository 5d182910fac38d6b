using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Hand.Device;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// The operator's hands with physics: each hand gets a position based manipulator that attaches
    /// the part the closing hand takes. Opening and closing come from the Leap Motion hand grasping
    /// events (wired by the inspector). Without manipulators the hands grasp as without physics.
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Xde Asb Operator Hands")]
    public class XdeAsbOperatorHands : XdeAsbOperatorNoPhysic
    {
        [Tooltip("Weld parts to the void when a hand releases them.")]
        public bool weldToVoid = false;

        [HideInInspector] public LeapMotionTransforms leapMotionTranforms;

        /// <summary>
        /// Index of each persistent listener added on the hand grasping events; -1 when not added.
        /// </summary>
        [HideInInspector] public int listenerIdAttachR = -1, listenerIdDetachR = -1, listenerIdAttachL = -1, listenerIdDetachL = -1;

        /// <summary>
        /// First step that failed when the grasping callbacks were created; -1 when none did.
        /// </summary>
        [HideInInspector] public int graspingCreationError = -1;

        [SerializeField, HideInInspector] private XdePositionBasedManipulator manipulatorRight;
        [SerializeField, HideInInspector] private XdePositionBasedManipulator manipulatorLeft;

        public bool AreHandGraspingCallbacksCreated()
        {
            return listenerIdAttachR != -1 && listenerIdDetachR != -1 && listenerIdAttachL != -1 && listenerIdDetachL != -1
                && leapMotionTranforms != null && leapMotionTranforms.GetComponent<XdeAsbLeapMotionHandGrasping>() != null;
        }

        public bool AreManipulatorsCreated()
        {
            return manipulatorRight != null && manipulatorLeft != null;
        }

        /// <summary>
        /// Adds a position based manipulator on each hand that has none.
        /// </summary>
        public void CreateManipulators()
        {
            if (manipulatorRight == null)
                manipulatorRight = CreateManipulator(RightHandTransform);
            if (manipulatorLeft == null)
                manipulatorLeft = CreateManipulator(LeftHandTransform);
        }

        private static XdePositionBasedManipulator CreateManipulator(Transform hand)
        {
            if (hand == null)
                return null;
            var manipulator = hand.gameObject.AddComponent<XdePositionBasedManipulator>();
            manipulator.device = hand.GetComponentInParent<XdePositionDevice>(true);
            return manipulator;
        }

        public void CleanManipulators()
        {
            if (manipulatorRight != null)
                DestroyImmediate(manipulatorRight);
            if (manipulatorLeft != null)
                DestroyImmediate(manipulatorLeft);
            manipulatorRight = null;
            manipulatorLeft = null;
        }

        protected override async Task AttachHandAsync(bool right)
        {
            XdePositionBasedManipulator manipulator = right ? manipulatorRight : manipulatorLeft;
            if (manipulator == null)
            {
                await base.AttachHandAsync(right);
                return;
            }
            Transform hand = right ? RightHandTransform : LeftHandTransform;
            if (hand == null || manipulator.AttachedRigidBody != null)
                return;
            XdeAsbPart part = FindPartToGrasp(hand);
            if (part != null && part.Body != null)
                await manipulator.AttachRigidBodyAsync(part.Body);
        }

        protected override async Task DetachHandAsync(bool right)
        {
            XdePositionBasedManipulator manipulator = right ? manipulatorRight : manipulatorLeft;
            if (manipulator == null)
            {
                await base.DetachHandAsync(right);
                return;
            }
            XdeAsbPart part = manipulator.AttachedRigidBody != null ? manipulator.AttachedRigidBody.GetComponent<XdeAsbPart>() : null;
            await manipulator.DetachAsync();
            if (weldToVoid && part != null)
                await part.SetWeldedAsync(true);
        }
    }
}
