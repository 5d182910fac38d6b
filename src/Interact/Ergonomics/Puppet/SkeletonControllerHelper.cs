/*
 * Links the scene's manipulators to the targets of an XdeSkeletonController. Picking up a target
 * unwelds it so it moves freely. Releasing it snaps it and its dependent limb targets back onto
 * the skeleton and welds them again. Awake sorts the manipulators into grasp and plain lists and
 * subscribes to them, and caches the target bodies, the waist joint's parent and the knees' thigh
 * parents. When the simulation becomes ACTIVE, each target gets its control mode. Grasping the
 * waist detaches the knee targets so the legs stay put; releasing it puts them back on the thighs.
 */
using System.Collections.Generic;
using System.Linq;
using RalmeTor.Core;
using RalmeTor.Human;
using UnityEngine;

namespace Interact.Ergonomics.Puppet
{
    internal class SkeletonControllerHelper : MonoBehaviour
    {
        /// <summary>
        /// Each value is used as an index into m_controller.targets, so the order must match the
        /// controller's target array.
        /// </summary>
        public enum SkeletonTarget
        {
            HeadTarget = 0,
            RightHandTarget = 1,
            RightArmTarget = 2,
            RightUpperArmTarget = 3,
            LeftHandTarget = 4,
            LeftArmTarget = 5,
            LeftUpperArmTarget = 6,
            WaistTarget = 7,
            RightThighTarget = 8,
            RightLegTarget = 9,
            RightFootTarget = 10,
            LeftThighTarget = 11,
            LeftLegTarget = 12,
            LeftFootTarget = 13
        }

        /// <summary>
        /// Control mode given to the head, hand and foot targets in SetControllerPositionMode;
        /// every other target except the waist uses pos.
        /// </summary>
        [SerializeField] private xde_types.human.controller_mode m_tipMode = xde_types.human.controller_mode.pos;
        [SerializeField] private XdeSkeletonController m_controller;
        [SerializeField] private XdeWeldableJoint m_waistTarget;
        [SerializeField] private XdeWeldableJoint m_leftKneeTarget;
        [SerializeField] private XdeWeldableJoint m_rightKneeTarget;


        /// <summary>
        /// Parent bodies of the knee joints, cached in Awake. They are used to put the knees back
        /// after the waist is released and stay null if a knee or its parent is missing.
        /// </summary>
        private XdeRigidBody m_rightThighTarget;
        private XdeRigidBody m_leftThighTarget;

        /// <summary>
        /// Filled by GetManipulators. Grasp manipulators and all other manipulators get different
        /// attach and detach handlers.
        /// </summary>
        internal List<XdeManipulator> m_graspManipulators;
        internal List<XdeManipulator> m_manipulators;
        /// <summary>
        /// Rigid body of each controller target's position, in controller order. A detach on any
        /// other body is ignored unless it is m_targetsParent or tagged LookAt.
        /// </summary>
        private List<XdeRigidBody> m_targets;

        /// <summary>
        /// Parent body of the waist target's XdeJoint, or null when there is no joint. Releasing it
        /// re-welds it like a target.
        /// </summary>
        private XdeRigidBody m_targetsParent;

        private XdeScene m_scene;

        #region Init and quit

        private void Awake()
        {
            m_graspManipulators = new List<XdeManipulator>();
            m_manipulators = new List<XdeManipulator>();
            m_targets = new List<XdeRigidBody>();

            m_scene = FindFirstObjectByType<XdeScene>();
            // Requires an XdeScene in the scene; the handler is removed again in OnDestroy.
            m_scene.SimulationStateChangedEvent += SimulationStateChangedEvent;

            // Collection has to come before InitManipulators, which subscribes to whatever the
            // lists hold.
            GetManipulators();
            InitManipulators();

            ShowTargets(true);

            foreach (var paramters in m_controller.targets)
            {
                m_targets.Add(paramters.position.GetComponent<XdeRigidBody>());
            }

            m_targetsParent = m_controller.targets[(int) SkeletonTarget.WaistTarget].position
                .GetComponent<XdeJoint>()?.parentBody;

            if (m_rightKneeTarget != null && m_rightKneeTarget.parentBody != null)
            {
                m_rightThighTarget = m_rightKneeTarget.parentBody;
            }

            if (m_leftKneeTarget != null && m_leftKneeTarget.parentBody != null)
            {
                m_leftThighTarget = m_leftKneeTarget.parentBody;
            }
        }

        private void OnDestroy()
        {
            if (m_scene != null)
            {
                m_scene.SimulationStateChangedEvent -= SimulationStateChangedEvent;
            }

            // Unsubscribes from the same lists built in Awake, so it undoes exactly those
            // subscriptions.
            DesinitManipulators();
        }

        #endregion

        #region Public

        /// <summary>
        /// Toggles every MeshRenderer under each target position, including nested ones.
        /// </summary>
        public void ShowTargets(bool show)
        {
            foreach (var t in m_controller.targets)
            {
                foreach (var go in t.position.GetComponentsInChildren<MeshRenderer>())
                {
                    go.enabled = show;
                }
            }
        }

        /// <summary>
        /// Enables each target and moves it to where the skeleton currently is.
        /// </summary>
        public void ResetAllTargets()
        {
            for (int i = 0; i < m_controller.targets.Length; i++)
            {
                m_controller.EnableTarget(i);
                m_controller.SetTargetPosAtSkeletonPos(i);
            }
        }

        /// <summary>
        /// Finds the target whose position object is rb's GameObject, enables it and snaps it to
        /// the skeleton, then snaps the targets further down that limb. For example, releasing
        /// RightUpperArmTarget (3) also snaps RightArm (2) and RightHand (1). Releasing the waist
        /// (7) snaps both arms, hands, legs and feet, but not the thighs or the head. Dependent
        /// targets are only moved, not enabled. A body that matches no target changes nothing.
        /// </summary>
        public void ResetTargets(XdeBody rb)
        {
            for (int i = 0; i < m_controller.targets.Length; i++)
            {
                if (m_controller.targets[i].position.gameObject == rb.gameObject)
                {
                    m_controller.EnableTarget(i);
                    m_controller.SetTargetPosAtSkeletonPos(i);

                    if (i == (int) SkeletonTarget.RightUpperArmTarget)
                    {
                        m_controller.SetTargetPosAtSkeletonPos((int) SkeletonTarget.RightArmTarget);
                        m_controller.SetTargetPosAtSkeletonPos((int) SkeletonTarget.RightHandTarget);
                    }

                    if (i == (int) SkeletonTarget.LeftUpperArmTarget)
                    {
                        m_controller.SetTargetPosAtSkeletonPos((int) SkeletonTarget.LeftArmTarget);
                        m_controller.SetTargetPosAtSkeletonPos((int) SkeletonTarget.LeftHandTarget);
                    }

                    if (i == (int) SkeletonTarget.RightArmTarget)
                    {
                        m_controller.SetTargetPosAtSkeletonPos((int) SkeletonTarget.RightHandTarget);
                    }

                    if (i == (int) SkeletonTarget.LeftArmTarget)
                    {
                        m_controller.SetTargetPosAtSkeletonPos((int) SkeletonTarget.LeftHandTarget);
                    }

                    // For a hand, the arm is moved before the hand is snapped a second time.
                    if (i == (int) SkeletonTarget.RightHandTarget)
                    {
                        m_controller.SetTargetPosAtSkeletonPos((int) SkeletonTarget.RightArmTarget);
                        m_controller.SetTargetPosAtSkeletonPos((int) SkeletonTarget.RightHandTarget);
                    }

                    if (i == (int) SkeletonTarget.LeftHandTarget)
                    {
                        m_controller.SetTargetPosAtSkeletonPos((int) SkeletonTarget.LeftArmTarget);
                        m_controller.SetTargetPosAtSkeletonPos((int) SkeletonTarget.LeftHandTarget);
                    }

                    if (i == (int) SkeletonTarget.RightThighTarget)
                    {
                        m_controller.SetTargetPosAtSkeletonPos((int) SkeletonTarget.RightLegTarget);
                        m_controller.SetTargetPosAtSkeletonPos((int) SkeletonTarget.RightFootTarget);
                    }

                    if (i == (int) SkeletonTarget.LeftThighTarget)
                    {
                        m_controller.SetTargetPosAtSkeletonPos((int) SkeletonTarget.LeftLegTarget);
                        m_controller.SetTargetPosAtSkeletonPos((int) SkeletonTarget.LeftFootTarget);
                    }

                    if (i == (int) SkeletonTarget.RightLegTarget)
                    {
                        m_controller.SetTargetPosAtSkeletonPos((int) SkeletonTarget.RightFootTarget);
                    }

                    if (i == (int) SkeletonTarget.LeftLegTarget)
                    {
                        m_controller.SetTargetPosAtSkeletonPos((int) SkeletonTarget.LeftFootTarget);
                    }

                    if (i == (int) SkeletonTarget.WaistTarget)
                    {
                        m_controller.SetTargetPosAtSkeletonPos((int) SkeletonTarget.RightHandTarget);
                        m_controller.SetTargetPosAtSkeletonPos((int) SkeletonTarget.LeftHandTarget);
                        m_controller.SetTargetPosAtSkeletonPos((int) SkeletonTarget.RightArmTarget);
                        m_controller.SetTargetPosAtSkeletonPos((int) SkeletonTarget.LeftArmTarget);
                        m_controller.SetTargetPosAtSkeletonPos((int) SkeletonTarget.RightLegTarget);
                        m_controller.SetTargetPosAtSkeletonPos((int) SkeletonTarget.LeftLegTarget);
                        m_controller.SetTargetPosAtSkeletonPos((int) SkeletonTarget.RightFootTarget);
                        m_controller.SetTargetPosAtSkeletonPos((int) SkeletonTarget.LeftFootTarget);
                    }
                }
            }
        }

        #endregion

        #region Target manipulator management

        private void GetManipulators()
        {
            m_graspManipulators = new List<XdeManipulator>();
            m_manipulators = new List<XdeManipulator>();

            // This overload finds active objects only, and manipulators created later are never
            // subscribed.
            foreach (XdeManipulator manipulator in FindObjectsByType<XdeManipulator>(
                         FindObjectsSortMode.None))
            {
                if (manipulator is XdeGraspManipulator)
                {
                    m_graspManipulators.Add(manipulator);
                }
                else
                {
                    m_manipulators.Add(manipulator);
                }
            }
        }

        private void InitManipulators()
        {
            // Null entries are skipped; this loop and the one below pair with the unsubscribing
            // loops in DesinitManipulators.
            for (int i = 0; i < m_graspManipulators.Count; i++)
            {
                if (m_graspManipulators[i] != null)
                {
                    m_graspManipulators[i].AttachedEvent += OnAttachGraspManipulator;
                    m_graspManipulators[i].DetachedEvent += OnDetachGraspManipulator;
                }
            }

            for (int i = 0; i < m_manipulators.Count; i++)
            {
                if (m_manipulators[i] != null)
                {
                    m_manipulators[i].AttachedEvent += OnAttachManipulator;
                    m_manipulators[i].DetachedEvent += OnDetachManipulator;
                }
            }
        }

        private void DesinitManipulators()
        {
            for (int i = 0; i < m_graspManipulators.Count; i++)
            {
                if (m_graspManipulators[i] != null)
                {
                    m_graspManipulators[i].AttachedEvent -= OnAttachGraspManipulator;
                    m_graspManipulators[i].DetachedEvent -= OnDetachGraspManipulator;
                }
            }

            for (int i = 0; i < m_manipulators.Count; i++)
            {
                if (m_manipulators[i] != null)
                {
                    m_manipulators[i].AttachedEvent -= OnAttachManipulator;
                    m_manipulators[i].DetachedEvent -= OnDetachManipulator;
                }
            }
        }

        private void SimulationStateChangedEvent(SIMULATION_STATE state)
        {
            // Only the switch to ACTIVE sets the modes; every other state is ignored.
            if (state == SIMULATION_STATE.ACTIVE)
            {
                SetControllerPositionMode();
            }
        }

        #endregion

        #region Controller Modes Management

        private void SetControllerPositionMode()
        {
            // Every target is set to pos first, and the calls below then override particular
            // indices, so they must come after this loop.
            for (int i = 0; i < m_controller.targets.Length; i++)
            {
                m_controller.SetTargetMode(i, xde_types.human.controller_mode.pos);
            }

            // The waist uses disp mode instead of pos.
            m_controller.SetTargetMode((int) SkeletonTarget.WaistTarget, xde_types.human.controller_mode.disp);

            m_controller.SetTargetMode((int) SkeletonTarget.RightHandTarget, m_tipMode);
            m_controller.SetTargetMode((int) SkeletonTarget.LeftHandTarget, m_tipMode);
            m_controller.SetTargetMode((int) SkeletonTarget.RightFootTarget, m_tipMode);
            m_controller.SetTargetMode((int) SkeletonTarget.LeftFootTarget, m_tipMode);
            m_controller.SetTargetMode((int) SkeletonTarget.HeadTarget, m_tipMode);
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// A grasp attach first unwelds the body the same way as a plain attach.
        /// </summary>
        private void OnAttachGraspManipulator(XdeBody p_xdeBody)
        {
            OnAttachManipulator(p_xdeBody);

            // if skeleton controller waist target manipulated, 
            // legs will be attached to thight target instead of waist
            // to prevent odd legs movements

            if (p_xdeBody.gameObject == m_waistTarget.gameObject)
            {
                // Gives both knee targets a null parent, so they no longer follow the waist while
                // it is held.
                SetWeldableParents(new XdeWeldableJoint[] {m_leftKneeTarget, m_rightKneeTarget}, null);
            }
        }

        private void OnDetachGraspManipulator(XdeBody p_xdeBody)
        {
            // Snapping runs for every released body, before the filter below.
            ResetTargets(p_xdeBody);

            // Only controller targets, the waist joint's parent, or bodies tagged LookAt get
            // re-welded.
            if (!m_targets.Contains(p_xdeBody as XdeRigidBody) && p_xdeBody != m_targetsParent &&
                !p_xdeBody.CompareTag("LookAt"))
            {
                return;
            }

            XdeWeldableJoint weldable = p_xdeBody.GetComponent<XdeWeldableJoint>();

            if (weldable == null)
            {
                return;
            }

            // The released body is welded before the knees are reattached.
            weldable.Weld();

            if (p_xdeBody.gameObject == m_waistTarget.gameObject)
            {
                // Each knee is unwelded, given back its cached thigh body and welded again,
                // undoing the null parent set when the waist was grasped.
                m_leftKneeTarget.Unweld();
                m_leftKneeTarget.SetParent(m_leftThighTarget);
                m_leftKneeTarget.Weld();

                m_rightKneeTarget.Unweld();
                m_rightKneeTarget.SetParent(m_rightThighTarget);
                m_rightKneeTarget.Weld();
            }

            // Also welds the joint's parent body if it has its own XdeWeldableJoint, one level up
            // only.
            if (weldable.parentBody != null)
            {
                if (weldable.parentBody.GetComponent<XdeWeldableJoint>() is { } parentWeldable)
                {
                    parentWeldable.Weld();
                }
            }
        }


        /// <summary>
        /// Unwelds the body so the manipulator can move it; bodies without an XdeWeldableJoint are
        /// left as they are.
        /// </summary>
        private void OnAttachManipulator(XdeBody p_xdeBody)
        {
            XdeWeldableJoint weldable = p_xdeBody.GetComponent<XdeWeldableJoint>();

            if (weldable == null)
            {
                return;
            }

            weldable.Unweld();
        }

        /// <summary>
        /// Same release path as OnDetachGraspManipulator, but without restoring the knees.
        /// </summary>
        private void OnDetachManipulator(XdeBody p_xdeBody)
        {
            ResetTargets(p_xdeBody);

            if (!m_targets.Contains(p_xdeBody as XdeRigidBody) && p_xdeBody != m_targetsParent &&
                !p_xdeBody.CompareTag("LookAt"))
            {
                return;
            }

            XdeWeldableJoint weldable = p_xdeBody.GetComponent<XdeWeldableJoint>();

            if (weldable == null)
            {
                return;
            }

            weldable.Weld();

            if (weldable.parentBody != null)
            {
                if (weldable.parentBody.GetComponent<XdeWeldableJoint>() is { } parentWeldable)
                {
                    parentWeldable.Weld();
                }
            }
        }

        /// <summary>
        /// For each joint, in order: unweld, set the new parent (null detaches it), weld again.
        /// </summary>
        private void SetWeldableParents(XdeWeldableJoint[] p_weldables, XdeRigidBody p_parent)
        {
            foreach (var weldable in p_weldables)
            {
                weldable.Unweld();
                weldable.SetParent(p_parent);
                weldable.Weld();
            }
        }

        #endregion
    }
}
