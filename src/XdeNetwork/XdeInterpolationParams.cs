/*
 * Registers its interpolation mode and sibling XdePhysicalTimeMonitor with the injected
 * XdeInterpolation, and resets the time reference each time a simulation starts.
 */
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Monitoring;
using Zenject;

namespace XdeNetwork
{
    [RequireComponent(typeof(XdePhysicalTimeMonitor))]
    public class XdeInterpolationParams : MonoBehaviour
    {
        /// <summary>
        /// Read by XdeInterpolation.UpdatePosition to pick the extrapolation formula.
        /// </summary>
        public XdeInterpolation.Mode mode = XdeInterpolation.Mode.None;
        [Inject] private XdeInterpolation interpolation;
        
        [Inject] private XsmSceneManager sceneManager;
        
        // Zenject doesn't call Init or Awake for disabled components...
        [Inject]
        private void Register()
        {
            if (enabled && gameObject.activeInHierarchy)
            {
                var monitor = GetComponent<XdePhysicalTimeMonitor>();
                if (monitor != null)
                {
                    interpolation.RegisterParams(this, monitor);
                }

                // Clearing the reference makes the next UpdatePhyTimes re-seed it from the
                // monitor's current server time.
                sceneManager.SimulationStarted += ResetReference;
            }
        }

        private Task ResetReference()
        {
            interpolation.ResetReference();

            return Task.FromResult(0);
        }

    }
}
