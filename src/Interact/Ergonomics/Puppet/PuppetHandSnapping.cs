/*
 * Lets grasp toggle buttons weld a puppet hand to a target root body and back to its arm. Start
 * may replace the serialized laser manipulator with one found on the skeleton helper. Each frame,
 * Update checks which hand rigid body that laser targets and routes presses of both toggles to
 * that hand. A press flips the hand between snapped and unsnapped: its joint is unwelded,
 * reparented and rewelded, its mesh material is swapped, and the skeleton's target weights for
 * hand, scapula and spine are lowered or restored to 1.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using RalmeTor.Core;
using RalmeTor.Human;

namespace Interact.Ergonomics.Puppet
{
    public class PuppetHandSnapping : MonoBehaviour
    {
        #region Variables
        [SerializeField] private XdeSkeletonController m_skeletonController;
        [SerializeField] private SkeletonControllerHelper m_skeletonControllerHelper;

        [SerializeField] private XdePositionBasedManipulator m_VRLaserManipulator;

        [SerializeField] private XdeRigidBody m_rightHandRb;
        [SerializeField] private XdeRigidBody m_leftHandRb;
        [SerializeField] private XdeRigidBody m_rightArmRb;
        [SerializeField] private XdeRigidBody m_leftArmRb;
        [SerializeField] private XdeRigidBody m_targetRootRb;

        [SerializeField] private InputActionReference m_leftGraspToggle;
        [SerializeField] private InputActionReference m_rightGraspToggle;

        /// <summary>
        /// One latch per button: it is set on the first pressed frame and cleared on release, so
        /// holding a button fires a single toggle.
        /// </summary>
        private bool m_leftGraspTogglePressed = false;
        private bool m_rightGraspTogglePressed = false;

        private List<XdeManipulator> m_manipulators = new List<XdeManipulator>();

        /// <summary>
        /// Per-hand toggle state read by TargetInteraction; it is set only after the weld sequence
        /// has finished.
        /// </summary>
        private bool m_rightHandSnapped = false;
        private bool m_leftHandSnapped = false;

        [SerializeField] private Material m_snappedMaterial;
        [SerializeField] private Material m_unsnappedMaterial;
        #endregion

        private void Start()
        {
            // Gathers both manipulator lists. Any manipulator named LaserManipulator with a
            // PlayerInfo above it overrides the serialized laser, and if several match, the last
            // one wins.
            if (m_skeletonControllerHelper != null)
            {
                m_manipulators.AddRange(m_skeletonControllerHelper.m_manipulators);
                m_manipulators.AddRange(m_skeletonControllerHelper.m_graspManipulators);

                for (int l_manipulatorKey = 0; l_manipulatorKey < m_manipulators.Count; l_manipulatorKey++)
                {
                    if (m_manipulators[l_manipulatorKey].name == "LaserManipulator" &&
                        m_manipulators[l_manipulatorKey].GetComponentInParent<PlayerInfo>())
                    {
                        m_VRLaserManipulator = m_manipulators[l_manipulatorKey] as XdePositionBasedManipulator;
                    }
                }
            }
        }
        private void Update()
        {
            // When the laser targets neither hand, no button is read, so a latch set earlier stays
            // set until a release is seen in a later frame.
            if (m_VRLaserManipulator.targetRigidBody == m_rightHandRb)
            {
                HandleButtonPress(m_rightGraspToggle, ref m_rightGraspTogglePressed, TargetInteraction, isRightHand: true);
                HandleButtonPress(m_leftGraspToggle, ref m_leftGraspTogglePressed, TargetInteraction, isRightHand: true);
            }
            else if (m_VRLaserManipulator.targetRigidBody == m_leftHandRb)
            {
                HandleButtonPress(m_rightGraspToggle, ref m_rightGraspTogglePressed, TargetInteraction, isRightHand: false);
                HandleButtonPress(m_leftGraspToggle, ref m_leftGraspTogglePressed, TargetInteraction, isRightHand: false);
            }
            
        }
        private void HandleButtonPress(InputActionReference action, ref bool buttonState, System.Action<bool> onPress, bool isRightHand)
        {
            // Fires only on the change into the pressed state; the release check runs afterwards
            // in the same frame so that the next press can fire again.
            if (action.action.IsPressed() && !buttonState)
            {
                onPress(isRightHand);
                buttonState = true;
            }
            if (action.action.WasReleasedThisFrame())
            {
                buttonState = false;
            }
        }
        private void TargetInteraction(bool isRightHand)
        {
            if (isRightHand)
            {
                if (m_rightHandSnapped)
                {
                    UnSnapRightTarget();
                    return;
                }
                SnapRightTarget();
            }
            else
            {
                if (m_leftHandSnapped)
                {
                    UnSnapLeftTarget();
                    return;
                }
                SnapLeftTarget();
            }
        }
        /// <summary>
        /// The snapped material is applied at once, but the awaits finish later; until
        /// m_rightHandSnapped becomes true at the end, another press still sees the hand as
        /// unsnapped.
        /// </summary>
        private async void SnapRightTarget()
        {
            var l_rightHandWeldable = m_rightHandRb.GetComponent<XdeWeldableJoint>();

            l_rightHandWeldable.GetComponentInChildren<MeshRenderer>().material = m_snappedMaterial;

            // The joint is unwelded before parentBody changes, then welded and rewelded against
            // the target root body.
            await l_rightHandWeldable.UnweldAsync();
            l_rightHandWeldable.parentBody = m_targetRootRb;
            await l_rightHandWeldable.WeldAsync();
            await l_rightHandWeldable.ReweldAsync(m_targetRootRb);

            // Lower weights for the right hand, scapula and spine (0.5, 0.4, 0.2) replace the 1
            // that UnSnapRightTarget sets.
            m_skeletonController.SetTargetWeight(Fingers.rightHand, 0.5);
            m_skeletonController.SetTargetWeight(Fingers.rightScapula, 0.4f);
            m_skeletonController.SetTargetWeight(Fingers.spine, 0.2f);

            m_rightHandSnapped = true;
        }
        /// <summary>
        /// Left-hand mirror of SnapRightTarget, using the left hand and scapula weights and the
        /// same spine weight.
        /// </summary>
        private async void SnapLeftTarget()
        {
            var l_leftHandWeldable = m_leftHandRb.GetComponent<XdeWeldableJoint>();

            l_leftHandWeldable.GetComponentInChildren<MeshRenderer>().material = m_snappedMaterial;

            await l_leftHandWeldable.UnweldAsync();
            l_leftHandWeldable.parentBody = m_targetRootRb;
            await l_leftHandWeldable.WeldAsync();
            await l_leftHandWeldable.ReweldAsync(m_targetRootRb);

            m_skeletonController.SetTargetWeight(Fingers.leftHand, 0.5);
            m_skeletonController.SetTargetWeight(Fingers.leftScapula, 0.4f);
            m_skeletonController.SetTargetWeight(Fingers.spine, 0.2f);

            m_leftHandSnapped = true;
        }
        /// <summary>
        /// Reverses a right snap: it applies the unsnapped material, welds back to the right arm
        /// body, and sets the hand, scapula and spine weights back to 1.
        /// </summary>
        private async void UnSnapRightTarget()
        {
            var l_rightHandWeldable = m_rightHandRb.GetComponent<XdeWeldableJoint>();

            l_rightHandWeldable.GetComponentInChildren<MeshRenderer>().material = m_unsnappedMaterial;

            await l_rightHandWeldable.UnweldAsync();
            l_rightHandWeldable.parentBody = m_rightArmRb;
            await l_rightHandWeldable.WeldAsync();
            await l_rightHandWeldable.ReweldAsync(m_rightArmRb);

            m_skeletonController.SetTargetWeight(Fingers.rightHand, 1f);
            m_skeletonController.SetTargetWeight(Fingers.rightScapula, 1f);
            m_skeletonController.SetTargetWeight(Fingers.spine, 1f);

            m_rightHandSnapped = false;
        }
        /// <summary>
        /// Left-hand counterpart of UnSnapRightTarget, rewelding to the left arm body.
        /// </summary>
        private async void UnSnapLeftTarget()
        {
            var l_leftHandWeldable = m_leftHandRb.GetComponent<XdeWeldableJoint>();

            l_leftHandWeldable.GetComponentInChildren<MeshRenderer>().material = m_unsnappedMaterial;

            await l_leftHandWeldable.UnweldAsync();
            l_leftHandWeldable.parentBody = m_leftArmRb;
            await l_leftHandWeldable.WeldAsync();
            await l_leftHandWeldable.ReweldAsync(m_leftArmRb);

            m_skeletonController.SetTargetWeight(Fingers.leftHand, 1f);
            m_skeletonController.SetTargetWeight(Fingers.leftScapula, 1f);
            m_skeletonController.SetTargetWeight(Fingers.spine, 1f);

            m_leftHandSnapped = false;
        }

    }
}
