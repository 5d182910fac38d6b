using UnityEngine;
using RalmeTor.Core;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// The operator's two hands as manipulators. It tells which part each hand holds, can weld a
    /// released part where it is left, and can dismount a placed part the operator pulls away: when
    /// the tracked hand gets farther than the threshold from its simulated palm (held back by the
    /// welded part), the part is unwelded.
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Xde Asb Operator Manipulator")]
    public class XdeAsbOperatorManipulator : MonoBehaviour
    {
        public XdeManipulator manipulatorLeft;
        public XdeManipulator manipulatorRight;

        [Tooltip("Weld the part to the void when a hand releases it.")]
        public bool weldOnDetach = false;

        [HideInInspector] public bool pullToDisassemble = false;
        [HideInInspector] public float disassembleThreshold = 0.1f;

        /// <summary>
        /// Simulated palms and tracked hands compared when pulling to disassemble.
        /// </summary>
        public Transform physicBodyLeft;
        public Transform trackedBodyLeft;
        public Transform physicBodyRight;
        public Transform trackedBodyRight;

        /// <summary>
        /// When set, a hand that takes a part uses its manipulator's object as simulated palm.
        /// </summary>
        protected bool updatePhysicBodiesAtAttach = true;

        protected XdeScene scene;

        private XdeAsbPart lastPartLeft, lastPartRight;
        private bool pulledLeft, pulledRight;

        public XdeAsbPart AttachedPartLeft { get { return GetAttachedPart(manipulatorLeft); } }
        public XdeAsbPart AttachedPartRight { get { return GetAttachedPart(manipulatorRight); } }

        private static XdeAsbPart GetAttachedPart(XdeManipulator manipulator)
        {
            if (manipulator == null || manipulator.AttachedRigidBody == null)
                return null;
            return manipulator.AttachedRigidBody.GetComponent<XdeAsbPart>();
        }

        protected virtual void Start()
        {
            scene = XdeScene.Instance;
        }

        protected virtual void FixedUpdate()
        {
            UpdateHand(manipulatorLeft, ref lastPartLeft, ref pulledLeft, ref physicBodyLeft, trackedBodyLeft);
            UpdateHand(manipulatorRight, ref lastPartRight, ref pulledRight, ref physicBodyRight, trackedBodyRight);
        }

        private void UpdateHand(XdeManipulator manipulator, ref XdeAsbPart lastPart, ref bool pulled, ref Transform physicBody, Transform trackedBody)
        {
            XdeAsbPart part = GetAttachedPart(manipulator);
            if (part != lastPart)
            {
                if (lastPart != null && weldOnDetach)
                    _ = lastPart.SetWeldedAsync(true);
                if (part != null && updatePhysicBodiesAtAttach)
                    physicBody = manipulator.transform;
                lastPart = part;
                pulled = false;
            }

            // The part is unwelded once per grasp.
            if (pullToDisassemble && !pulled && part != null && part.isPlaced && physicBody != null && trackedBody != null
                && Vector3.Distance(physicBody.position, trackedBody.position) > disassembleThreshold)
            {
                pulled = true;
                _ = part.SetWeldedAsync(false);
            }
        }
    }
}
