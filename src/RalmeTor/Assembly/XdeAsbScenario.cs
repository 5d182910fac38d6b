/*
 * Drives an assembly scenario made of child step components. It collects the steps, subscribes to
 * their activation, deactivation, update, completion and uncompletion events, and keeps two lists:
 * the active steps, and the completed steps in the order they completed. Step events flow into the
 * private Step* handlers, which show or clear the visual guides attached to the same GameObject
 * and decide when the scenario itself completes, loops or deactivates. Initialise must run before
 * Activate so that the step list, stop counters and listeners are in place;
 * OnSimulationStateChanged does both when the simulation becomes ACTIVE. Reset, skip-forward and
 * undo requests go through CallRPC when a network identity exists, and on the primary client they
 * run under the scene lock.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Linq;
using RalmeTor.Core;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace RalmeTor.Assembly
{
    [AddComponentMenu("XDE/Assembly/Xde Asb Scenario")]
    public class XdeAsbScenario : XdeAsbStep
    {
        /// <summary>
        /// When true, ReadStepsFromHierarchy replaces steps with the step components found under
        /// this object; when false, the serialized list is kept as it is.
        /// </summary>
        [HideInInspector]
        public bool setStepsFromHierarchy = true;
        /// <summary>
        /// Child steps the scenario listens to; InitialiseStepsListeners, Deactivate, reset and
        /// undo all iterate this list.
        /// </summary>
        public List<XdeAsbStep> steps = new List<XdeAsbStep>();
        /// <summary>
        /// Filled by StepActivation and emptied by StepDeactivation, Deactivate and reset. A step
        /// that completes stays here until it deactivates, so completion checks test IsCompleted on
        /// each entry.
        /// </summary>
        List<XdeAsbStep> activeSteps = new List<XdeAsbStep>();
        /// <summary>
        /// Visual guide components on this GameObject, filled by InitialiseVisualHelpers; a guide's
        /// enabled flag decides whether most handlers update or clear it.
        /// </summary>
        List<XdeAsbVisualGuide> assistances = new List<XdeAsbVisualGuide>();

        /// <summary>
        /// When true, Initialise disables every visual guide right after collecting them.
        /// </summary>
        public bool StartOnHardMode;
        public bool showVisualGuideButtons;
        public bool showScenario;

        /// <summary>
        /// Read at the end of ReinitialiseAsync: true re-enables the scenario and delay-activates
        /// it if the scene is ACTIVE, false disables the component.
        /// </summary>
        [FormerlySerializedAs("activateAtStart")]
        public bool activateAfterReset = true;
        /// <summary>
        /// Set by ShowVisualHelpersForThisStep so that StepUpdate also redraws disabled guides;
        /// StepCompleted clears it when a step completes while others are still active.
        /// </summary>
        bool helpActivatedForThisStep = false;
        /// <summary>
        /// When true, completing the scenario calls Reinitialise instead of ending the guides, so
        /// the assembly starts over.
        /// </summary>
        public bool loop;
        /// <summary>
        /// Completed steps in completion order, each at most once; StepUncompleted removes entries,
        /// and the undo methods unwind the list from its end.
        /// </summary>
        List<XdeAsbStep> stepsLog = new List<XdeAsbStep>();

        public int ActiveStepsCount
        {
            get
            {
                return this.activeSteps.Count;
            }
        }

        /// <summary>
        /// Indexes activeSteps directly, so index must be below ActiveStepsCount; entries are in
        /// the order the steps activated.
        /// </summary>
        public XdeAsbStep GetActiveStep(int index)
        {
            return activeSteps[index];
        }

        /// <summary>
        /// Network identity on the same GameObject, looked up in OnEnable. When it is absent,
        /// Reinitialise, GoToNextStep and GoToPreviousStep(int) run locally instead of through
        /// CallRPC.
        /// </summary>
        private XdeNetwork.XdeIdentity xdeIdentity;

        void OnEnable()
        {
            this.xdeIdentity = GetComponent<XdeNetwork.XdeIdentity>();
        }

        protected override void OnDisable()
        {
            // Guides are cleared before the base OnDisable deactivates the scenario.
            ClearVisualHelpers();
            base.OnDisable();
        }

        public void Initialise()
        {
            // Order matters: steps must be read before counters are reset and listeners attached,
            // and guides must exist before hard mode can disable them. After ResetStopCounter each
            // step's counter is 1, InitialiseStepsListeners raises it and lowers it back to 1, and
            // only the later Activate(false) brings it to 0 so the steps start updating.
            ReadStepsFromHierarchy();
            ResetStopCounter();
            InitialiseStepsListeners();
            InitialiseVisualHelpers();
            if (StartOnHardMode) DeactivateVisualHelpers();

        }

        /// <summary>
        /// Sets this scenario's counter and every listed step's counter to 1, so all of them stay
        /// frozen until a matching StartUpdate.
        /// </summary>
        public override void ResetStopCounter()
        {
            base.ResetStopCounter();
            foreach (XdeAsbStep step in steps)
                step.ResetStopCounter();
        }

        /// <summary>
        /// Handler for a step's activationEvent. A step already in activeSteps is ignored, so
        /// repeated events add it only once. An inactive scenario schedules its own delayed
        /// activation rather than activating at once.
        /// </summary>
        private void StepActivation(XdeAsbStep step)
        {
            if (!activeSteps.Contains(step))
            {
                if (!IsActive)
                {
                    Activate(true);
                }

                activeSteps.Add(step);

                //This call is in charge of showing animations for this step
                //It is done with a delay in case a sequence of steps is activated at once to prevent the spawn time of components.
                StepUpdateDelayed(step, 500);

                // An active, uncompleted non-operator step means the scenario is no longer
                // finished, so a completed scenario is marked uncompleted; logical operators do
                // not reopen it.
                if (!(step is XdeAsbLogicalOperator) && isCompleted && !step.IsCompleted)
                {
                    Uncomplete();
                }

            }
        }

        /// <summary>
        /// Counts only XdeAsbPlacing entries in steps. Example: three placing steps, one completed
        /// and another active, return 3, with completed 1 and activated-or-completed 2. A step that
        /// is both active and completed counts once in the last figure.
        /// </summary>
        public int GetPlacingStepCount(out int placingStepsCompletedCount, out int placingStepsActivatedOrCompletedCount)
        {
            int placingStepCount = 0;
            placingStepsCompletedCount = 0;
            placingStepsActivatedOrCompletedCount = 0;
            foreach (XdeAsbStep step in steps)
            {
                if (step is XdeAsbPlacing)
                {
                    placingStepCount++;
                    if (step.IsCompleted) placingStepsCompletedCount++;
                    if (step.IsActive || step.IsCompleted) placingStepsActivatedOrCompletedCount++;
                }
            }
            return placingStepCount;
        }

        /// <summary>
        /// Handler for a step's deactivationEvent; a step not in activeSteps is ignored. The step's
        /// guides are cleared. When the last active step leaves while the scenario is active, the
        /// children are scanned to decide whether the scenario has finished.
        /// </summary>
        private void StepDeactivation(XdeAsbStep step)
        {
            if (activeSteps.Remove(step))
            {
                for (int i = 0; i < assistances.Count; i++)
                {
                    if (assistances[i].enabled)
                    {
                        assistances[i].Clear(step);
                    }
                }
                if (this.IsActive && activeSteps != null && activeSteps.Count == 0)
                {
                    bool dependenciesForActivationMet = false;
                    bool dependenciesForCompletionMet = false;
                    // CheckDependenciesForActivation activates a ready step as a side effect and
                    // returns true only then. The scan therefore stops at the first step it
                    // activates, whose event has already put it back into activeSteps.
                    foreach (XdeAsbStep childStep in steps)
                    {
                        if (childStep.CheckDependenciesForActivation())
                        {
                            dependenciesForActivationMet = true;
                            break;
                        }
                        XdeAsbLogicalOperator logicalOperator = childStep as XdeAsbLogicalOperator;

                        //Verify if a logical operator whose dependencies are validated to complete it
                        //In that case, the scenario can't be completed
                        if (logicalOperator != null && logicalOperator.TestDependenciesForCompletion())
                        {
                            dependenciesForCompletionMet = true;
                            break;
                        }
                    }

                    //If no step has been activated and if no logical operator can be completed
                    //then the scenario is completed
                    if (!dependenciesForActivationMet && !dependenciesForCompletionMet && activeSteps.Count == 0)
                    {
                        // isActive is cleared directly instead of through Deactivate, so children
                        // and guides are not torn down; deactivationEvent is raised explicitly
                        // after Complete.
                        isActive = false;
                        Complete();
                        if (deactivationEvent != null)
                            deactivationEvent.Invoke(this);
                    }
                }
            }
        }

        public override void Complete()
        {
            // The base sets isCompleted and raises completedEvent. A looping scenario then
            // restarts through Reinitialise; otherwise every guide is told the assembly has ended.
            base.Complete();

            if (loop)
            {
                this.Reinitialise();
            }
            else
            {
                for (int i = 0; i < assistances.Count; i++)
                {
                    assistances[i].AssemblyEnd();
                }
            }
        }

        /// <summary>
        /// Handler for a step's completedEvent, ignored while the scenario is inactive. It clears
        /// the step's guides and records the step in stepsLog. It completes the scenario only when
        /// no step became activatable, no logical operator is ready to complete, and every
        /// non-operator active step is completed.
        /// </summary>
        private void StepCompleted(XdeAsbStep step)
        {
            if (IsActive)
            {

                for (int i = 0; i < assistances.Count; i++)
                {
                    if (assistances[i].enabled)
                    {
                        assistances[i].Clear(step);
                    }
                }

                if (activeSteps.Count > 0)
                {
                    helpActivatedForThisStep = false;

                    bool dependenciesForActivationMet = false;
                    bool dependenciesForCompletionMet = false;

                    // Same scan as in StepDeactivation: it can activate the next step whose
                    // dependencies the completion just met, and it stops at the first one.
                    foreach (XdeAsbStep childStep in steps)
                    {
                        //This step, or a step that can be activated with the completion if this step, has not been completed
                        if (childStep.CheckDependenciesForActivation())
                        {
                            dependenciesForActivationMet = true;
                            break;
                        }

                        //This step is not completed, but may be with the completion of this one
                        XdeAsbLogicalOperator logicalOperator = childStep as XdeAsbLogicalOperator;
                        if (logicalOperator != null && logicalOperator.TestDependenciesForCompletion())
                        {
                            dependenciesForCompletionMet = true;
                            break;
                        }
                    }

                    if (!stepsLog.Contains(step)) stepsLog.Add(step);

                    // Stays true when a newer step was found, but the final test also needs both
                    // flags false, so it only matters when nothing new can start. Example: A and B
                    // are active and nothing is left to activate. A completing while B is
                    // incomplete leaves the scenario open; B's completion then finds both
                    // completed and completes the scenario.
                    bool completedSimultaneously = true;
                    if (!dependenciesForActivationMet && !dependenciesForCompletionMet)
                    {
                        foreach (XdeAsbStep activeStep in activeSteps)
                        {
                            XdeAsbLogicalOperator logicalOperator = activeStep as XdeAsbLogicalOperator;
                            if (logicalOperator == null && !activeStep.IsCompleted)
                            {
                                completedSimultaneously = false;
                                break;
                            }
                        }
                    }


                    if (completedSimultaneously && !dependenciesForActivationMet && !dependenciesForCompletionMet)
                    {
                        Complete();
                    }
                }
            }
        }

        private void StepUncompleted(XdeAsbStep step)
        {
            //This local method is called for each visual guide of the scenario
            //This update method may restore a visual guide that has been removed because the step has been completed
            for (int i = 0; i < assistances.Count; i++)
            {
                StepUpdate(step);
            }

            // Dropping the step from stepsLog is what lets the undo methods unwind the log, since
            // each undone step falls off its end here.
            stepsLog.Remove(step);
        }



        /// <summary>
        /// Handler for a step's updateEvent, and for the delayed update after activation; it does
        /// nothing while the scenario is inactive. Each enabled guide, or every guide while
        /// helpActivatedForThisStep is set, redraws for the step. Guides whose exact type is
        /// XdeAsbAlignmentAnimation are skipped; the test compares exact types, so subclasses of
        /// that type are not skipped.
        /// </summary>
        private void StepUpdate(XdeAsbStep step)
        {
            if (IsActive)
            {
                foreach (XdeAsbVisualGuide visualGuide in assistances)
                {
                    if ((visualGuide && visualGuide.enabled) || (helpActivatedForThisStep))
                    {
                        if (visualGuide.GetType() != typeof(XdeAsbAlignmentAnimation)) visualGuide.UpdateVisualGuide(step);
                    }
                }
            }
        }

        /// <summary>
        /// Waits by polling the clock and yielding until delay milliseconds have passed, then calls
        /// StepUpdate once. Example: with 500 it keeps yielding and updates on the first resume at
        /// or after 500 ms. Being async void, it returns to its caller at the first yield.
        /// </summary>
        private async void StepUpdateDelayed(XdeAsbStep step, int delay)
        {
            System.DateTime start = System.DateTime.Now;
            while ((System.DateTime.Now - start).TotalMilliseconds < delay)
            {
                await Task.Yield();
            }
            StepUpdate(step);
        }

        //On peut regarder si les steps sont des children et attribuer cette liste avec les components trouvé dans les children
        public void ReadStepsFromHierarchy()
        {
            if (setStepsFromHierarchy)
            {
                steps.Clear();
                // includeInactive is false, so steps on inactive GameObjects are left out; the
                // search includes this GameObject, so the scenario itself is removed from the
                // result.
                GetComponentsInChildren<XdeAsbStep>(false, steps);
                steps.Remove(this);
            }
        }

        /// <summary>
        /// Registers the scenario's handlers on each step. Each step is frozen with StopUpdate
        /// while it is wired and released with StartUpdate at the end, which leaves its counter
        /// where it was.
        /// </summary>
        public void InitialiseStepsListeners()
        {
            foreach (XdeAsbStep step in steps)
            {
                step.StopUpdate();

                //Event ne sont pas initialisés pour vérifier si des valeurs ont été sérialisées
                if (step.activationEvent == null) step.activationEvent = new XdeAsbStep.StepEvent();
                if (step.deactivationEvent == null) step.deactivationEvent = new XdeAsbStep.StepEvent();
                if (step.updateEvent == null) step.updateEvent = new XdeAsbStep.StepEvent();
                if (step.completedEvent == null) step.completedEvent = new XdeAsbStep.StepEvent();
                if (step.uncompletedEvent == null) step.uncompletedEvent = new XdeAsbStep.StepEvent();

                //Suppression des valeurs serialisées dans l'éditeur
                step.activationEvent.RemoveListener(StepActivation);
                step.deactivationEvent.RemoveListener(StepDeactivation);
                step.updateEvent.RemoveListener(StepUpdate);
                step.completedEvent.RemoveListener(StepCompleted);
                step.uncompletedEvent.RemoveListener(StepUncompleted);

                //Ajout des methodes du scenario en tant que listener
                step.activationEvent.AddListener(StepActivation);
                step.deactivationEvent.AddListener(StepDeactivation);
                step.updateEvent.AddListener(StepUpdate);
                step.completedEvent.AddListener(StepCompleted);
                step.uncompletedEvent.AddListener(StepUncompleted);

                // A step that was already active before the listeners existed never raised an
                // event the scenario saw, so it is registered here by hand.
                if (step.IsActive) StepActivation(step);
                step.StartUpdate();
            }
        }


        /// <summary>
        /// An immediate activation while the simulation is ACTIVE also lowers the stop counters of
        /// the scenario and of each non-null step, releasing the freeze set by ResetStopCounter. A
        /// delayed activation only schedules itself through the base class.
        /// </summary>
        public override void Activate(bool delayed = false)
        {
            if (!delayed)
            {
                if (simulationState == SIMULATION_STATE.ACTIVE)
                {
                    StartUpdate();
                    foreach (XdeAsbStep step in steps)
                    {
                        if (step != null)
                            step.StartUpdate();
                    }
                }
            }
            base.Activate(delayed);
        }

        /// <summary>
        /// Stores the state itself instead of calling the base. Each time the simulation turns
        /// ACTIVE while the component is enabled, the scenario is rebuilt with Initialise and
        /// activated immediately.
        /// </summary>
        protected override void OnSimulationStateChanged(SIMULATION_STATE state)
        {
            simulationState = state;
            if (simulationState == SIMULATION_STATE.ACTIVE && enabled)
            {
                Initialise();
                this.Activate(false);
            }
        }

        public override void Deactivate()
        {
            // The base runs first, so isActive is already false when the children deactivate.
            // Their events then reach StepDeactivation, which skips its completion check while
            // activeSteps empties.
            base.Deactivate();
            foreach (XdeAsbStep step in steps.ToArray())
            {
                if (step != null)
                {
                    // Each child gets an extra StopUpdate and stays frozen until a later
                    // StartUpdate or ResetStopCounter.
                    step.StopUpdate();
                    step.Deactivate();
                }
            }
            this.ClearVisualHelpers();
            if (activeSteps != null) activeSteps.Clear();
        }

        public void InitialiseVisualHelpers()
        {
            assistances.Clear();
            // Only guides on this same GameObject are collected, not guides on children.
            XdeAsbVisualGuide[] visualHelpers = GetComponents<XdeAsbVisualGuide>();
            foreach (XdeAsbVisualGuide visuHelper in visualHelpers)
            {
                assistances.Add(visuHelper);
            }
        }

        public void ActivateVisualHelpers()
        {
            for (int i = 0; i < assistances.Count; i++)
            {
                assistances[i].enabled = true;
            }
            // Enabling alone draws nothing, so the guides are redrawn at once for the current
            // active steps.
            UpdateVisualHelpers();
        }

        /// <summary>
        /// Redraws each enabled guide for each active step that is not completed; unlike
        /// StepUpdate, it does not skip XdeAsbAlignmentAnimation.
        /// </summary>
        public void UpdateVisualHelpers()
        {
            if (activeSteps != null)
                for (int i = 0; i < activeSteps.Count; i++)
                {
                    if (!activeSteps[i].IsCompleted)
                    {
                        for (int j = 0; j < assistances.Count; j++)
                        {
                            if (assistances[j].enabled)
                            {
                                assistances[j].UpdateVisualGuide(activeSteps[i]);
                            }
                        }
                    }
                }
        }

        public void ClearVisualHelpers()
        {
            for (int i = 0; i < assistances.Count; i++)
            {
                assistances[i].Clear();
            }
        }

        public void DeactivateVisualHelpers()
        {
            // Clearing before disabling leaves nothing drawn by guides that will no longer be
            // updated.
            ClearVisualHelpers();
            for (int i = 0; i < assistances.Count; i++)
            {
                assistances[i].enabled = false;
            }
        }

        /// <summary>
        /// Draws help for the current active steps now, then sets the flag so later StepUpdate
        /// calls keep drawing even disabled guides until StepCompleted resets it.
        /// </summary>
        public void ShowVisualHelpersForThisStep()
        {
            UpdateVisualHelpers();
            helpActivatedForThisStep = true;
        }

        /// <summary>
        /// With a network identity, the reset goes through CallRPC to RPCReinitialise; without one,
        /// it runs locally.
        /// </summary>
        public override void Reinitialise()
        {
            if (this.xdeIdentity)
            {
                this.xdeIdentity.CallRPC(RPCReinitialise);
            }
            else
            {
                RPCReinitialise();
            }
        }

        [XdeNetwork.XdeRPC]
        async void RPCReinitialise()
        {
            // The scenario's own updates stay suspended for the whole awaited reset and are
            // restored after it.
            base.StopUpdate();

            await ReinitialiseAsync();

            base.StartUpdate();

        }

        /// <summary>
        /// Resets the children, the lists and the guides, and moves every part used by the steps
        /// back to its initial position. It then re-activates or disables the scenario according to
        /// activateAfterReset.
        /// </summary>
        public override async Task ReinitialiseAsync()
        {
            // Move objects to their initial position
            if (XdeAsbStep.scene != null && simulationState == SIMULATION_STATE.ACTIVE)
            {
                // When in auto mode, deactivate to reset state
                Deactivate();
            }

            // Reinitialise children steps
            for (int i = 0; i < steps.Count; i++)
            {
                // Child Reinitialise returns void, so this loop does not wait for the children to
                // finish resetting.
                steps[i].Reinitialise();
                for (int j = 0; j < assistances.Count; j++)
                {
                    assistances[j].Clear(steps[i]);
                }
            }

            activeSteps.Clear();
            stepsLog.Clear();

            foreach (XdeAsbVisualGuide visualGuide in assistances)
            {
                visualGuide.Clear();
            }

            // The primary client moves all parts in parallel under the scene lock. Once every move
            // has finished, it restores their interactions in a second parallel pass. The lock is
            // released in finally even if a part task throws. Other clients, or an inactive scene,
            // only move the parts one by one without the lock.
            if (this.clientConfig != null && this.clientConfig.isPrimary && XdeAsbStep.scene != null && simulationState == SIMULATION_STATE.ACTIVE)
            {
                List<Task> tasks = new List<Task>();

                await XdeAsbStep.scene.AcquireLock();
                try
                {
                    List<XdeAsbPart> parts = GetScenarioParts();

                    foreach (XdeAsbPart part in parts)
                    {
                        tasks.Add(part.SetAtInitialPositionAsync());
                    }

                    await Task.WhenAll(tasks);
                    tasks.Clear();
                    foreach (XdeAsbPart part in parts)
                    {
                        tasks.Add(part.RestoreInitialInteractionsAsync(true));
                    }

                    await Task.WhenAll(tasks);
                }
                finally
                {
                    await XdeAsbStep.scene.ReleaseLock();
                }
            }
            else
            {
                List<XdeAsbPart> parts = GetScenarioParts();
                foreach (XdeAsbPart part in parts)
                {
                    await part.SetAtInitialPositionAsync();
                }
            }
            isCompleted = false;
            // A delayed activation puts the scenario back into its FixedUpdate countdown. Setting
            // enabled to false triggers OnDisable, which clears the guides.
            if (activateAfterReset && XdeAsbStep.scene != null && XdeAsbStep.scene.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                enabled = true;
                Activate(true);
            }
            else if (!activateAfterReset)
            {
                enabled = false;
            }
        }

        /// <summary>
        /// Routes through CallRPC when a network identity exists, as Reinitialise does.
        /// </summary>
        public void GoToNextStep()
        {
            if (this.xdeIdentity)
            {
                this.xdeIdentity.CallRPC(GoToNextStepRPC);
            }
            else
            {
                GoToNextStepRPC();
            }
        }

        [XdeNetwork.XdeRPC]
        private async void GoToNextStepRPC()
        {
            StopUpdate();
            await GoToNextStepAsync();
            StartUpdate();
        }

        /// <summary>
        /// Solves every currently active step. Nothing happens when the scene is missing, the
        /// simulation is not ACTIVE, or the scenario is inactive.
        /// </summary>
        public async Task GoToNextStepAsync()
        {
            if (XdeAsbStep.scene == null || simulationState != SIMULATION_STATE.ACTIVE)
            {
                return;
            }

            if (!isActive)
            {
                return;
            }

            if (activeSteps.Count != 0)
            {
                // A copy is iterated because solving raises completion events whose handlers can
                // activate further steps and add them to activeSteps. This local array named steps
                // shadows the field.
                XdeAsbStep[] steps = new XdeAsbStep[activeSteps.Count];
                activeSteps.CopyTo(steps);
                // On the primary client, each step is solved and awaited in turn under the scene
                // lock, with updates frozen until the lock is released. Other clients call Solve
                // without waiting for it.
                if (this.clientConfig != null && this.clientConfig.isPrimary)
                {
                    // Stop update of steps to avoid them send their own sync
                    foreach (XdeAsbStep step in steps)
                        step.StopUpdate();

                    await XdeAsbStep.scene.AcquireLock();

                    // This will also stop update of all targets in IK
                    // We keep update of IK state as IK will synchronize all objects
                    foreach (XdeAsbStep step in steps)
                    {
                        await step.SolveAsync();
                        for (int j = 0; j < assistances.Count; j++)
                        {
                            assistances[j].Clear(step);
                        }
                    }

                    await XdeAsbStep.scene.ReleaseLock();

                    foreach (XdeAsbStep step in steps)
                    {
                        step.StartUpdate();
                    }

                }
                else
                {
                    foreach (XdeAsbStep step in steps)
                    {
                        step.Solve();
                        for (int j = 0; j < assistances.Count; j++)
                        {
                            assistances[j].Clear(step);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Suspends the scenario's own updates around the undo back to the given step; this
        /// overload calls the async method directly, without CallRPC.
        /// </summary>
        public async void GoToPreviousStep(XdeAsbStep step)
        {
            StopUpdate();
            await GoToPreviousStepAsync(step);
            StartUpdate();
        }
        /// <summary>
        /// Only the primary client acts, and only when the target step is in stepsLog or currently
        /// active. Active but uncompleted steps are undone first. If the target was logged,
        /// stepsLog is then unwound from its end down to and including the target.
        /// </summary>
        public async Task GoToPreviousStepAsync(XdeAsbStep step)
        {     
            if (XdeAsbStep.scene == null || simulationState != SIMULATION_STATE.ACTIVE)
            {
                return;
            }

            if (this.clientConfig != null && this.clientConfig.isPrimary)
            {
                // Stop update to avoid colliding updates among distributed sessions
                StopUpdate();

                for (int i = 0; i < steps.Count; i++)
                {
                    steps[i].StopUpdate();
                }

                bool stepContained = stepsLog.Contains(step);
                if (stepContained || activeSteps.Contains(step))
                {
                    // When in auto mode, acquire lock
                    await XdeAsbStep.scene.AcquireLock();
                    foreach (XdeAsbStep s in activeSteps)
                    {
                        if (!s.IsCompleted)
                        {
                            await s.UndoAsync();
                        }
                    }

                    if (stepContained)
                    {
                        // With the base UndoAsync, each undo raises uncompletedEvent, and
                        // StepUncompleted removes that step from stepsLog. Example: with log A, B,
                        // C and target A, index 2 undoes C and index 1 undoes B. Index 0 then
                        // matches A, and the undo after the loop removes A, leaving the log empty.
                        int index = stepsLog.Count - 1;
                        while (index >= 0 && index < stepsLog.Count && stepsLog[index] != step)
                        {
                            await stepsLog[index].UndoAsync();
                            index--;
                        }

                        await stepsLog[index].UndoAsync();
                    }

                    // Re-evaluating every step deactivates those whose dependencies were just
                    // uncompleted and activates those that are now ready.
                    foreach (XdeAsbStep otherStep in steps)
                    {
                        otherStep.CheckDependenciesForActivation();
                    }

                    await XdeAsbStep.scene.ReleaseLock();
                }
	
                // Balances the StopUpdate calls made before the lock, whether or not the target
                // was found.
                for (int i = 0; i < steps.Count; i++)
                {
                    steps[i].StartUpdate();
                }

                StartUpdate();

            }
        }

        /// <summary>
        /// Sends nbStepBack as the RPC argument when a network identity exists; otherwise it runs
        /// locally.
        /// </summary>
        public void GoToPreviousStep(int nbStepBack = 1)
        {
            if (this.xdeIdentity)
            {
                this.xdeIdentity.CallRPC<int>(GoToPreviousStepRPC, default(XdeNetwork.XdeRPCMode), null, nbStepBack);
            }
            else
            {
                GoToPreviousStepRPC(nbStepBack);
            }
        }

        [XdeNetwork.XdeRPC]
        public async void GoToPreviousStepRPC(int nbStepBack = 1)
        {          
            StopUpdate();
            await GoToPreviousStepAsync(nbStepBack);
            StartUpdate();
        }

        /// <summary>
        /// Primary-only undo by count. Active uncompleted steps are undone, then the last logged
        /// step is undone nbStepBack times, and dependencies are re-evaluated after the lock is
        /// released.
        /// </summary>
        public async Task GoToPreviousStepAsync(int nbStepBack = 1)
        {            
            if (XdeAsbStep.scene == null || simulationState != SIMULATION_STATE.ACTIVE)
            {
                return;
            }
            if (!isActive)
            {
                return;
            }
            if (this.clientConfig != null && this.clientConfig.isPrimary)
            {
                // Stop update to avoid colliding updates among distributed sessions
                StopUpdate();

                for (int i = 0; i < steps.Count; i++)
                {
                    steps[i].StopUpdate();
                }

                // When in auto mode, acquire lock
                await XdeAsbStep.scene.AcquireLock();
                foreach (XdeAsbStep step in activeSteps)
                {
                    if (!step.IsCompleted)
                    {
                        await step.UndoAsync();
                    }
                }

                // Each undo drops that step from stepsLog through StepUncompleted, so nbStepBack 2
                // with log A, B, C undoes C, then B. Iterations on an empty log do nothing.
                for (int i = 0; i < nbStepBack; i++)
                {
                    if (stepsLog.Count > 0)
                    {
                        await stepsLog[stepsLog.Count - 1].UndoAsync();
                    }
                }

                await XdeAsbStep.scene.ReleaseLock();

                foreach (XdeAsbStep step in steps)
                {
                    step.CheckDependenciesForActivation();
                }

                for (int i = 0; i < steps.Count; i++)
                {
                    steps[i].StartUpdate();
                }

                StartUpdate();
            }
        }

        /// <summary>
        /// Collects each distinct non-null part the steps reference, in first-seen order. A placing
        /// step contributes all its parts. A robot move with a coupling contributes the part on the
        /// coupling's target rigid body and the part on its H_ref transform. Other step types
        /// contribute nothing.
        /// </summary>
        private List<XdeAsbPart> GetScenarioParts()
        {
            List<XdeAsbPart> parts = new List<XdeAsbPart>();
            for (int i = 0; i < steps.Count; i++)
            {
                XdeAsbPlacing placingStep = steps[i] as XdeAsbPlacing;
                XdeAsbRobotMove robotMoveStep = steps[i] as XdeAsbRobotMove;
                if (placingStep != null)
                {
                    for (int j = 0; j < placingStep.Parts.Count; j++)
                    {
                        if (placingStep.Parts[j] != null && !parts.Contains(placingStep.Parts[j]))
                        {
                            parts.Add(placingStep.Parts[j]);
                        }
                    }
                }
                else if (robotMoveStep != null && robotMoveStep.robotCoupling != null)
                {
                    XdeRigidBody rb = robotMoveStep.robotCoupling.targetRigidBody;
                    if (rb != null)
                    {
                        XdeAsbPart part = rb.GetComponent<XdeAsbPart>();
                        if (part != null && !parts.Contains(part))
                        {
                            parts.Add(part);
                        }
                    }

                    Transform grippedPartParentTransform = robotMoveStep.robotCoupling.H_ref;

                    if(grippedPartParentTransform!=null)//I assume here, if there is no parent transform, the algorithme wont see the part
                    {
                        XdeAsbPart partGrip=grippedPartParentTransform.GetComponent<XdeAsbPart>();
                        if(partGrip != null && !parts.Contains(partGrip))
                        {
                            parts.Add(partGrip);
                        }
                    }

                }
            }
            return parts;
        }
    }
}
