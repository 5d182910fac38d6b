using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using RalmeTor.Core;
using System.Threading.Tasks;
using System;
using Zenject;
using XdeNetwork;


namespace RalmeTor.Assembly
{


    /// <summary>
    /// The XdeAsbManager class is a component used to manage a set of XdeAsbScenario in order
    /// to manage numerous steps of assembly and disassembly.
    /// XdeAsbManager is initialized when the object on which it is attached is enabled. The manager
    /// will initialize its steps and its scenarii. Then, the steps will initialize the parts and the
    /// interactions between them. The manager handles reset management, verify that every
    /// scenarios are terminated, and allows to returns back to previous steps.
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Xde Asb Manager")]
    public class XdeAsbManager : MonoBehaviour
    {
        [Inject] protected ClientConfig clientConfig;

        #region Public member declarations
        public bool showScenarios = false;
        public XdeAsbScenario[] scenarios; // Reference to every XdeAssemblyScenario managed by this object.
        public bool setScenariosFromHierarchy = true;
        #endregion

        /// <summary>
        /// Accessor for isApplicationQuitting.
        /// </summary>
        public static bool IsApplicationQuitting
        {
            get { return isApplicationQuitting; }
        }

        /// <summary>
        /// Static so it stays true for every manager once quitting has begun.
        /// </summary>
        private static bool isApplicationQuitting = false;

        /// <summary>
        /// The method is called when the XdeAsbManager is first instantiated, a call to the
        /// method Quit is added to the applicationQuitting event.
        /// </summary>
        private void Awake()
        {
            // Subscribed here and removed in OnDestroy, so a destroyed manager is never called on
            // quit.
            Application.quitting += Quit;
        }

        XdeScene scene;
        /// <summary>
        /// Called when the XdeAsbManager is initialized.
        /// </summary>
        private void Start()
        {
            scene = XdeScene.Instance;
        }

        /// <summary>
        /// Called when the XdeAsbManager is enabled.
        /// </summary>
        private void OnEnable()
        {
            // Runs on each enable, so scenarios and free parts are re-read from the hierarchy and
            // the scene every time the object is re-enabled.
            Initialise();
        }

        /// <summary>
        /// Initializes every XdeAsbScenario contained by this object.
        /// </summary>
        public void Initialise()
        {
            ReadScenariosFromHierarchy();
            InitialiseScenarios();
            UpdateListPartsOutOfScenario();
        }

        public void InitialiseScenarios()
        {
            foreach (XdeAsbScenario s in scenarios)
            {
                if (s.completedEvent == null) { s.completedEvent = new XdeAsbStep.StepEvent(); }
                // Removing first keeps repeated Initialise calls from registering
                // ScenarioCompleted twice.
                s.completedEvent.RemoveListener(ScenarioCompleted);
                s.completedEvent.AddListener(ScenarioCompleted);
            }
        }

        List<XdeAsbPart> partsOutOfScenario = new List<XdeAsbPart>();
        public void UpdateListPartsOutOfScenario()
        {
            partsOutOfScenario.Clear();
            // Scans every XdeAsbPart in the scene; a part is out of scenario only if no XdePlacing
            // step of any managed scenario lists it.
            foreach (XdeAsbPart p in FindObjectsByType<XdeAsbPart>(FindObjectsSortMode.InstanceID))
            {
                bool contained = false;
                foreach (XdeAsbScenario s in scenarios)
                {
                    foreach (XdeAsbStep step in s.steps)
                    {
                        XdeAsbPlacing placing = step as XdeAsbPlacing;
                        if (placing != null && placing.Parts.Contains(p))
                        { contained = true; }
                    }
                }
                if (!contained && !partsOutOfScenario.Contains(p))
                {
                    partsOutOfScenario.Add(p);
                }
            }
        }


        /// <summary>
        /// Disables every XdeAsbScenario contained by this object when this object is disabled.
        /// Ignores all event calls and such if Application is quitting.
        /// </summary>
        private void OnDisable()
        {
            // On quit, objects are torn down in no set order, so touching scenarios then is
            // skipped.
            if (!IsApplicationQuitting) // If the application is not quit, the programme will enter the loop
            {                           // to disable every XdeAsbScenario contains by this object.
                foreach (XdeAsbScenario scenario in scenarios)
                {
                    scenario.enabled = false;
                }
            }
        }

        private void OnDestroy()
        {
            Application.quitting -= Quit;
        }

        /// <summary>
        /// This method is called when the event Application.quit is called. It sets the
        /// isApplicationQuitting to true, which is used to prevent the calling of some methods that could cause bad
        /// behavioring on the scene.
        /// </summary>
        private void Quit()
        {
            isApplicationQuitting = true;
        }

        /// <summary>
        /// Searches for every XdeAsbScenario contained within this object, and updates this object's scenarios
        /// with the result.
        /// </summary>
        public void ReadScenariosFromHierarchy()
        {
            if (!setScenariosFromHierarchy) { return; }
            // Replaces the serialized list; only components under this object are kept.
            scenarios = GetComponentsInChildren<XdeAsbScenario>();
        }
        /// <summary>
        /// Resets the scenario and make it active.
        /// </summary>
        public void Reinitialise()
        {
            XdeIdentity identity = GetComponent<XdeIdentity>();
            // With an identity, the reset is sent as an RPC so every client runs it; otherwise it
            // runs locally.
            if (identity)
                identity.CallRPC(RPCReinitialise);
            else RPCReinitialise();
        }

        [XdeRPC]
        async void RPCReinitialise()
        {
            await ReinitialiseAsync();
        }

        async Task ReinitialiseAsync()
        {
            foreach (XdeAsbScenario s in scenarios)
            {
                // Scenarios are stopped before any part moves so they do not react to parts while
                // they are being repositioned.
                s.StopUpdate();
                s.Deactivate();
            }

            // Only a primary client in play mode takes the scene lock and restores interactions;
            // other cases only reset positions, one part at a time.
            if (clientConfig != null && clientConfig.isPrimary && scene != null && scene.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                List<Task> tasks = new List<Task>();
                await scene.AcquireLock();
                try
                {
                    foreach (XdeAsbPart part in partsOutOfScenario)
                    {
                        tasks.Add(part.SetAtInitialPositionAsync());
                    }
                    // All positions must finish before interactions are restored, so parts do not
                    // interact mid-move.
                    await Task.WhenAll(tasks);
                    tasks.Clear();

                    foreach (XdeAsbPart part in partsOutOfScenario)
                    {
                        tasks.Add(part.RestoreInitialInteractionsAsync(true));
                    }
                    await Task.WhenAll(tasks);
                }
                finally
                {
                    await scene.ReleaseLock();
                }
            }
            else
            {
                foreach (XdeAsbPart part in partsOutOfScenario)
                {
                    await part.SetAtInitialPositionAsync();
                }
            }

            foreach (XdeAsbScenario scenario in scenarios)
            {
                await scenario.ReinitialiseAsync();
            }

            // Update resumes only after every scenario finished its own reset.
            foreach (XdeAsbScenario s in scenarios)
            {
                s.StartUpdate();
                if (s.activateAfterReset)
                {
                    s.enabled = true;
                    s.Activate(false);
                }
                else
                {
                    s.enabled = false;
                }
            }
        }

        private void ScenarioCompleted(XdeAsbStep scenario)
        {
            bool completeAll = true;
            foreach (XdeAsbScenario s in scenarios)
            {
                // The manager event fires only when every scenario is completed, whichever
                // scenario triggered it.
                if (!s.IsCompleted) { completeAll = false; break; }
            }
            if (completeAll) { completedEvent.Invoke(); }
        }

        [SerializeField] public UnityEvent completedEvent;

        /// <summary>
        /// async void: the caller cannot await it and an exception is not returned to the caller.
        /// </summary>
        public async void GoToNextStep()
        {
            foreach (XdeAsbScenario s in scenarios)
            {
                s.StopUpdate();
            }
            foreach (XdeAsbScenario s in scenarios)
            {
                // Completed scenarios are left where they are; the others advance one after
                // another.
                if (!s.IsCompleted)
                {
                    await s.GoToNextStepAsync();
                }
            }
            foreach (XdeAsbScenario s in scenarios)
            {
                s.StartUpdate();
            }
        }

        /// <summary>
        /// nbStepBack is passed to each incomplete scenario; completed scenarios do not move back.
        /// </summary>
        public async void GoToPreviousStep(int nbStepBack = 1)
        {
            foreach (XdeAsbScenario s in scenarios)
            {
                s.StopUpdate();
            }
            foreach (XdeAsbScenario s in scenarios)
            {
                if (!s.IsCompleted)
                {
                    await s.GoToPreviousStepAsync(nbStepBack);
                }
            }
            foreach (XdeAsbScenario s in scenarios)
            {
                s.StartUpdate();
            }
        }
    }
}
