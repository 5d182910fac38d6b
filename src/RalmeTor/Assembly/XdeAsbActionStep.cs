/*
 * Runs one scenario action when the step is activated without delay, and marks the step complete
 * before the action starts. The `type` field picks the action: enable and activate a scenario,
 * deactivate and disable it, reinitialise it, or reset everything. Resetting everything waits one
 * second, then reinitialises every scenario in the scene and then moves every part back to its
 * initial position. The asynchronous actions start from `async void` wrappers, so Activate returns
 * before they finish. On a primary client the scene lock is held across both reset phases.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

namespace RalmeTor.Assembly
{
    public class XdeAsbActionStep : XdeAsbStep
    {
        public enum XdeAsbActionType
        {
            ACTIVATE,
            DEACTIVATE,
            RESET_ALL, RESET,
        }

        public XdeAsbActionStep.XdeAsbActionType type;
        public XdeAsbScenario scenario;

        public override void Activate(bool delayed = false)
        {
            base.Activate(delayed);

            // The action fires only when the call is not delayed and base.Activate has left the
            // step active.
            if (!delayed && isActive)
            {
                // Complete is called before the action runs, so the step already counts as done
                // while an asynchronous reset is still in progress.
                Complete();
                switch (type)
                {
                    case XdeAsbActionType.ACTIVATE:
                        ActivateScenario(scenario);
                        break;
                    case XdeAsbActionType.DEACTIVATE:
                        DeactivateScenario(scenario);
                        break;
                    case XdeAsbActionType.RESET_ALL:
                        // 1f is the wait in seconds before the global reset starts.
                        ResetAllScenariosInDt(1f);
                        break;
                    case XdeAsbActionType.RESET:
                        ResetScenario(scenario);
                        break;
                }
            }
        }

        private void ActivateScenario(XdeAsbScenario scenario)
        {
            // The order is enable, initialise, then activate without delay; DeactivateScenario
            // reverses it, deactivating before disabling.
            scenario.enabled = true;
            scenario.Initialise();
            scenario.Activate(false);
        }

        private void DeactivateScenario(XdeAsbScenario scenario)
        {
            scenario.Deactivate();
            scenario.enabled = false;
        }

        /// <summary>
        /// Fire-and-forget wrapper: Activate cannot await it, and an exception from
        /// ReinitialiseAsync does not reach the caller.
        /// </summary>
        private async void ResetScenario(XdeAsbScenario scenario)
        {
            await ResetScenarioAsync(scenario);
        }

        private async Task ResetScenarioAsync(XdeAsbScenario scenario)
        {
            await scenario.ReinitialiseAsync();
        }

        private async Task ResetAllScenariosAsync()
        {
            if (clientConfig != null && clientConfig.isPrimary)
            {
                // Only the primary takes the scene lock; it is released once the scenario and
                // part resets have finished, even if one of them throws.
                await scene.AcquireLock();
            }
            try
            {
                var tasks = new List<Task>();
                var scenarios = GameObject.FindObjectsByType<XdeAsbScenario>(FindObjectsSortMode.InstanceID);
                for (int i = 0; i < scenarios.Length; i++)
                {
                    tasks.Add(ResetScenarioAsync(scenarios[i]));
                }
                // Every scenario finishes reinitialising before any part is moved, so parts return
                // to their initial positions only after all scenario resets.
                await Task.WhenAll(tasks);
                tasks.Clear();

                var parts = GameObject.FindObjectsByType<XdeAsbPart>(FindObjectsSortMode.InstanceID);
                foreach (var part in parts)
                {
                    tasks.Add(part.SetAtInitialPositionAsync());
                }
                await Task.WhenAll(tasks);
            }
            finally
            {
                if (clientConfig != null && clientConfig.isPrimary)
                {
                    await scene.ReleaseLock();
                }
            }
        }

        private async void ResetAllScenariosInDt(float dt)
        {
            await ResetAllScenariosInDtAsync(dt);
        }

        private async Task ResetAllScenariosInDtAsync(float dt)
        {
            // Waits by polling the wall clock and yielding once per pass, so dt = 1 means at least
            // one real second, whatever Unity's time scale is.
            var time = DateTime.Now;
            while ((DateTime.Now - time).TotalSeconds < dt)
            {
                await Task.Yield();
            }
            await ResetAllScenariosAsync();
        }
    }
}
