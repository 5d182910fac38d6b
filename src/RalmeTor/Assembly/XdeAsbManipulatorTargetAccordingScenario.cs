/*
 * Steers one velocity-based manipulator toward a part of an assembly scenario. Setting the
 * scenario subscribes to its activation event, and that in turn subscribes UpdateTarget to the
 * activation, deactivation and update events of every step. UpdateTarget lists the unplaced parts
 * with a rigid body from the active, incomplete placings that have keypoints. It picks one of them
 * by targetId, walks up or down the part hierarchy by targetHierarchyId, and hands the result to
 * the manipulator. The four Manipulate methods shift those two indices and rerun the selection,
 * and two flags keep attach changes from overlapping.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using RalmeTor.Core;

namespace RalmeTor.Assembly
{
    public class XdeAsbManipulatorTargetAccordingScenario : MonoBehaviour
    {
        public XdeVelocityBasedManipulator manipulator = null;

        [SerializeField, HideInInspector]
        protected XdeAsbScenario scenario = null;
        public XdeAsbScenario Scenario
        {
            get { return this.scenario; }
            set { SetScenario(value); }
        }

        /// <summary>
        /// targetId indexes the candidate list built in UpdateTarget, which is ordered by active
        /// step and then by each placing's parts. targetsCount is the size of that list from the
        /// last pass. targetHierarchyId is the number of levels to walk, negative toward first
        /// children and positive toward parents.
        /// </summary>
        int targetId = 0;
        int targetsCount = 0;
        int targetHierarchyId = 0;

        void Start()
        {
            SetScenario(scenario);
        }

        private void OnDestroy()
        {
            if (scenario != null)
            {
                RemoveScenarioListeners();
                scenario.activationEvent.RemoveListener(UpdateScenarioListeners);
            }
        }

        /// <summary>
        /// In edit mode only the field is stored, and listeners are wired only while playing. The
        /// old scenario's listeners are removed only when a different scenario replaces it.
        /// </summary>
        public void SetScenario(XdeAsbScenario s)
        {
            if (Application.isPlaying)
            {
                if (scenario != null && scenario != s)
                {
                    RemoveScenarioListeners();
                    scenario.activationEvent.RemoveListener(UpdateScenarioListeners);
                }

                scenario = s;

                if (scenario != null)
                {
                    scenario.activationEvent.AddListener(UpdateScenarioListeners);
                    // For a scenario that is already active, the step listeners are wired and
                    // every active step is processed here, rather than waiting for its activation
                    // event.
                    if (scenario.IsActive)
                    {
                        UpdateScenarioListeners(scenario);
                        for (int i = 0; i < scenario.ActiveStepsCount; i++)
                        {
                            UpdateTarget(scenario.GetActiveStep(i));
                        }
                    }
                }
            }
            else
            {
                scenario = s;
            }
        }

        protected void UpdateScenarioListeners(XdeAsbStep updatescenario)
        {
            // Both indices restart at 0, so a new activation selects the first candidate at the
            // top of its own hierarchy.
            targetId = 0;
            targetHierarchyId = 0;
            // Null events are created first so the listener calls cannot fail. Each listener is
            // removed before it is added, so repeated activations leave a single subscription per
            // event.
            foreach (XdeAsbStep step in scenario.steps)
            {
                if (step.activationEvent == null) { step.activationEvent = new XdeAsbStep.StepEvent(); }
                if (step.deactivationEvent == null) { step.deactivationEvent = new XdeAsbStep.StepEvent(); }
                if (step.updateEvent == null) { step.updateEvent = new XdeAsbStep.StepEvent(); }

                step.activationEvent.RemoveListener(UpdateTarget);
                step.deactivationEvent.RemoveListener(UpdateTarget);
                step.updateEvent.RemoveListener(UpdateTarget);
                step.activationEvent.AddListener(UpdateTarget);
                step.deactivationEvent.AddListener(UpdateTarget);
                step.updateEvent.AddListener(UpdateTarget);
            }
        }

        protected void RemoveScenarioListeners()
        {
            foreach (XdeAsbStep step in scenario.steps)
            {
                if (step.activationEvent != null) { step.activationEvent.RemoveListener(UpdateTarget); }
                if (step.deactivationEvent != null) { step.deactivationEvent.RemoveListener(UpdateTarget); }
                if (step.updateEvent != null) { step.updateEvent.RemoveListener(UpdateTarget); }
            }
        }

        /// <summary>
        /// Holds the placings that supplied candidates in the last pass. An event from one of them
        /// keeps the current indices. An event from any other step resets them to 0, and so does
        /// one from a step that is not a placing, because the cast gives null and the list never
        /// holds null. A null argument, as sent by the Manipulate methods, keeps them.
        /// </summary>
        List<XdeAsbPlacing> updatedPlacings = new List<XdeAsbPlacing>();
        private void UpdateTarget(XdeAsbStep updatestep)
        {
            if (manipulator == null || scenario == null) { return; }

            if (updatestep != null && !updatedPlacings.Contains(updatestep as XdeAsbPlacing))
            {
                targetId = 0;
                targetHierarchyId = 0;
            }

            targetsCount = 0;
            int idcount = 0;
            XdeAsbPart firstTarget = null;
            XdeAsbPart selectedTarget = null;
            updatedPlacings.Clear();
            for (int i = 0; i < scenario.ActiveStepsCount; i++)
            {
                XdeAsbPlacing placing = scenario.GetActiveStep(i) as XdeAsbPlacing;
                if (placing != null && !placing.IsCompleted && placing.keypoints.Count > 0)
                {
                    updatedPlacings.Add(placing);
                    for (int j = 0; j < placing.Parts.Count; j++)
                    {
                        XdeAsbPart part = placing.Parts[j];
                        if (!part.isPlaced && part.RigidBody != null)
                        {
                            // Worked example: with candidates A, B, C, D and targetId 2, C is
                            // selected. With targetId 5 nothing matches, so A stays as firstTarget
                            // and targetId is reset to 0 below. With targetId 0 the first
                            // candidate goes to selectedTarget and firstTarget stays null.
                            if (idcount == targetId)
                            {
                                selectedTarget = part;
                            }
                            else if (idcount == 0)
                            {
                                firstTarget = part;
                            }
                            idcount++;
                        }
                    }
                }
            }
            targetsCount = idcount;

            if (selectedTarget != null || firstTarget != null)
            {
                XdeAsbPart target = null;
                if (selectedTarget != null)
                {
                    target = selectedTarget;
                }
                else
                {
                    target = firstTarget;
                    targetId = 0;
                }
                if (target != null)
                {
                    // Walking down follows childrenParts[0] at each level. If the chain ends
                    // early, targetHierarchyId is clamped to the depth reached: -3 on a part with
                    // one level of children becomes -1, so the next ManipulateTargetParent takes
                    // effect at once.
                    if (targetHierarchyId < 0)
                    {
                        for (int i = 0; i < Mathf.Abs(targetHierarchyId); i++)
                        {
                            if (target.childrenParts.Count > 0)
                            {
                                target = target.childrenParts[0];
                            }
                            else
                            {
                                targetHierarchyId = -i;
                                break;
                            }
                        }
                    }
                    else if (targetHierarchyId > 0)
                    {
                        // Walking up clamps the same way: 3 on a part with only one parent above
                        // it becomes 1.
                        for (int i = 0; i < targetHierarchyId; i++)
                        {
                            if (target.GetParentPart() != null)
                            {
                                target = target.GetParentPart();
                            }
                            else
                            {
                                targetHierarchyId = i;
                                break;
                            }
                        }
                    }
                    ChangeManipulatorAttachAsync(target);
                }
            }
        }

        bool attachChanging = false;
        bool attachChangePending = false;
        async void ChangeManipulatorAttachAsync(XdeAsbPart part)
        {
            // A change asked for while another one is awaiting is made after it, for the target
            // selected then, so two changes never interleave.
            if (attachChanging)
            {
                attachChangePending = true;
                return;
            }
            // Nothing happens when the part's body is already the target. The busy flag is set
            // only past this check, so such a request never blocks later ones.
            if (part != null && this.manipulator.TargetRigidBody != part.RigidBody)
            {
                attachChanging = true;
                try
                {
                    // remove attached part from the manipulator list
                    XdeAsbPart attachPart = this.manipulator.AttachedRigidBody?.GetComponent<XdeAsbPart>();
                    // The old part drops this manipulator from its list before the detach. Detach,
                    // retarget and attach are awaited in that order, and then the new part records
                    // the manipulator once.
                    if (attachPart != null)
                    {
                        attachPart.manipulators.Remove(manipulator);
                    }

                    await this.manipulator.DetachAsync();
                    await this.manipulator.SetTargetRigidBodyAsync(part.RigidBody);
                    await this.manipulator.AttachAsync();

                    // add the target part to the manipulator list
                    if (!part.manipulators.Contains(manipulator))
                    {
                        part.manipulators.Add(manipulator);
                    }
                }
                finally
                {
                    attachChanging = false;
                    // A pending request reruns UpdateTarget with null. The target is then chosen
                    // again from the current indices, and the part passed in by the earlier caller
                    // is not reused.
                    if (attachChangePending)
                    {
                        attachChangePending = false;
                        UpdateTarget(null);
                    }
                }
            }
        }

        public void ManipulateNextTarget()
        {
            // Past the last candidate the index wraps to 0, and with no candidates it stays 0.
            targetId++;
            if (targetId >= targetsCount) { targetId = 0; }
            UpdateTarget(null);
        }

        public void ManipulatePreviousTarget()
        {
            targetId--;
            // Before the first candidate the index wraps to the last one. With no candidates
            // targetId becomes -1, which matches no index, so the next pass falls back to the
            // first candidate and resets targetId to 0.
            if (targetId < 0) { targetId = targetsCount - 1; }
            UpdateTarget(null);
        }

        public void ManipulateTargetChild()
        {
            // No bound is applied here; UpdateTarget clamps the value to the depth it can reach.
            targetHierarchyId--;
            UpdateTarget(null);
        }

        public void ManipulateTargetParent()
        {
            targetHierarchyId++;
            UpdateTarget(null);
        }
    }
}
