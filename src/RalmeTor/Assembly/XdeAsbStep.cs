/*
 * Base component for one assembly step. It holds the active and completed flags, a list of
 * dependency steps, and UnityEvents that report activation, deactivation, update, completion and
 * uncompletion to listeners such as a scenario. On each FixedUpdate while the simulation is ACTIVE
 * and the stop counter is zero, the step activates itself once its dependencies are completed,
 * deactivates when they stop being so, and counts down any delayed activation. The scene reference
 * is static and shared by all steps; each Start subscribes to its simulation state changes.
 */
using System;
using System.Threading.Tasks;
using UnityEngine.Events;
using UnityEngine.Serialization;
using System.Collections.Generic;
using RalmeTor.Core;
using XdeNetwork;
using Zenject;

using UnityEngine;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// The class represents a step in the assembly process.
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Xde Asb Step")]
    public class XdeAsbStep : MonoBehaviour
    {
        [Serializable]
        public class StepEvent : UnityEvent<XdeAsbStep> { }

        /// <summary>
        /// Starts at 1, so a new step does not update until it gets a StartUpdate. Stop and start
        /// calls nest: 1, Stop gives 2, Start gives 1, Start gives 0, and a further Start stays at
        /// 0.
        /// </summary>
        [HideInInspector]
        private int stopCounter = 1;
        /// <summary>
        /// -1 means no activation is pending; 0 or more is a countdown in permitted FixedUpdate
        /// calls.
        /// </summary>
        protected int delayedActivation = -1;

        [FormerlySerializedAs("mandatoryDependentSteps")]
        [FormerlySerializedAs("dependentSteps")]
        public List<XdeAsbStep> dependencies = new List<XdeAsbStep>();

        [SerializeField]
        public StepEvent activationEvent = new StepEvent(),
            deactivationEvent = new StepEvent(),
            updateEvent = new StepEvent(),
            uncompletedEvent = new StepEvent();
        [SerializeField]
        [FormerlySerializedAs("allKeypointsReached")]
        [FormerlySerializedAs("tempoOver")]
        [FormerlySerializedAs("gripperActionCompleted")]
        public StepEvent completedEvent = new StepEvent();

        protected static RalmeTor.Core.XdeScene scene;
        [Inject] protected ClientConfig clientConfig;

        [HideInInspector]
        protected bool isActive = false, isCompleted = false;
        public bool IsActive { get { return isActive; } }
        public bool IsCompleted { get { return isCompleted; } }

        public bool UpdateForbidden
        {
            get
            {
                return stopCounter > 0;
            }
        }

        public void StopUpdate()
        {
            ++stopCounter;
        }

        public void StartUpdate()
        {
            --stopCounter;
            if (stopCounter < 0)
                stopCounter = 0;
        }

        public virtual void ResetStopCounter()
        {
            stopCounter = 1;
        }

        [HideInInspector]
        public ScriptableObject node;

        [HideInInspector]
        public Vector2 nodePosition;

        [HideInInspector]
        public bool foldoutNode = false;

        [HideInInspector]
        public bool foldoutEvents = false;

        [HideInInspector]
        public bool hideInTaskList = false;

        protected SIMULATION_STATE simulationState;

        public bool DelayedActivation
        {
            get
            {
                return delayedActivation >= 0;
            }
        }

        /// <summary>
        /// A delayed activation keeps the step inactive and sets the countdown to 2. The step
        /// becomes active on the third permitted FixedUpdate: 2 goes to 1, 1 goes to 0, then 0
        /// activates.
        /// </summary>
        public virtual void Activate(bool delayed = false)
        {
            if (delayed)
            {
                isActive = false;
                delayedActivation = 2;
            }
            else
            {
                isActive = true;
                if (activationEvent != null)
                    activationEvent.Invoke(this);
            }
        }

        public virtual void Deactivate()
        {
            // Also cancels any pending delayed activation.
            isActive = false;
            delayedActivation = -1;
            if (deactivationEvent != null)
                deactivationEvent.Invoke(this);
        }

        /// <summary>
        /// Like Solve and Undo, this wrapper freezes updates while the async version runs and
        /// lowers the counter again when it finishes.
        /// </summary>
        public virtual async void Reinitialise()
        {
            StopUpdate();
            await ReinitialiseAsync();
            StartUpdate();
        }

        public virtual async Task ReinitialiseAsync()
        {
            Uncomplete();
            Deactivate();
            await Task.FromResult(0);
        }

        public virtual async void Solve()
        {
            StopUpdate();
            await SolveAsync();
            StartUpdate();
        }

        public virtual async Task SolveAsync()
        {
            Complete();
            await Task.FromResult(0);
        }

        public virtual async void Undo()
        {
            StopUpdate();
            await UndoAsync();
            StartUpdate();
        }

        public virtual async Task UndoAsync()
        {
            Uncomplete();
            await Task.FromResult(0);
        }

        public virtual void Complete()
        {
            // Raising the counter around the event keeps UpdateForbidden true while the listeners
            // run.
            StopUpdate();
            isCompleted = true;
            if (completedEvent != null)
                completedEvent.Invoke(this);
            StartUpdate();
        }

        public virtual void Uncomplete()
        {
            StopUpdate();
            isCompleted = false;
            if (uncompletedEvent != null)
                uncompletedEvent.Invoke(this);
            StartUpdate();
        }

        protected virtual void Start()
        {
            scene = RalmeTor.Core.XdeScene.Instance;
            if (scene)
            {
                scene.SimulationStateChangedEvent += OnSimulationStateChanged;
                // The current state is applied immediately, so a step started during a simulation
                // does not wait for the next change.
                OnSimulationStateChanged(scene.SimulationState);
            }
        }
        protected virtual void OnDestroy()
        {
            if (scene)
                scene.SimulationStateChangedEvent -= OnSimulationStateChanged;


        }
        protected virtual void FixedUpdate()
        {
            if (simulationState != SIMULATION_STATE.ACTIVE)
                return;

            if (UpdateForbidden)
                return;

            CheckDependenciesForActivation();
            UpdateDelayedActivation();

        }

        protected virtual void OnDisable()
        {
            // If OnDisable is called at the application quit, the UnityEvent may be null..
            if (!XdeAsbManager.IsApplicationQuitting)
                Deactivate();
        }

        /// <summary>
        /// Returns true only when this call activates the step. A pending delayed activation blocks
        /// this path. An active step whose dependencies no longer hold is deactivated and returns
        /// false. An inactive or disabled component always returns false.
        /// </summary>
        public virtual bool CheckDependenciesForActivation()
        {
            if (!isActiveAndEnabled)
            {

                return false;
            }

            if (!isActive && (delayedActivation == -1))
            {
                if (CheckDependencies())
                {
                    Activate(false);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (isActive)
            {
                if (!CheckDependencies())
                {
                    Deactivate();
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Each enabled dependency must be completed. A disabled or inactive dependency is looked
        /// through to its own dependencies. Null entries and a null list count as met. Example: A
        /// depends on disabled B, which depends on enabled, uncompleted C, so A's check is false.
        /// </summary>
        public virtual bool CheckDependencies()
        {
            if (dependencies != null)
            {
                foreach (XdeAsbStep step in dependencies)
                {
                    if (step != null)
                    {
                        if (step.isActiveAndEnabled)
                        {
                            if (!step.isCompleted)
                                return false;
                        }
                        else
                        {
                            if (!step.CheckDependencies())
                                return false;
                        }

                    }
                }
                return true;
            }
            else
            {
                return true;
            }
        }

        protected virtual void OnSimulationStateChanged(SIMULATION_STATE state)
        {
            simulationState = state;
        }


        protected void UpdateDelayedActivation()
        {
            if (delayedActivation == 0)
            {
                delayedActivation = -1;
                Activate(false);
            }
            else if (delayedActivation > 0)
                delayedActivation--;
        }
    }
}
