using System.Threading.Tasks;
using Interact.LicenseManager;
using Interact.Simulation;
using RalmeTor.Assembly;
using UnityEngine;

namespace Interact
{
    /// <summary>
    /// Checks the editor menus run before acting: licence, simulation scene, scenario, CAVE set-up.
    /// </summary>
    public static class InteractUtility
    {
        public static bool HasValidLicense()
        {
            var l_service = InteractLicenseManager.Instance.Service;
            return l_service != null && l_service.IsLicenseValid;
        }

        /// <summary>
        /// Checks the licence again before answering.
        /// </summary>
        public static async Task<bool> HasValidLicenseAsync()
        {
            var l_service = InteractLicenseManager.Instance.Service;
            if (l_service == null)
                return false;

            await l_service.CheckLicenseAsync();
            return l_service.IsLicenseValid;
        }

        /// <summary>
        /// A scene is an INTERACT simulation when it holds the physics manager.
        /// </summary>
        public static bool IsSimulation()
        {
            return InteractPhysicsManager.Instance != null;
        }

        /// <summary>
        /// A scenario exists once an assembly scenario has been made in the scene.
        /// </summary>
        public static bool IsScenarioValid()
        {
            return Object.FindFirstObjectByType<XdeAsbScenario>() != null;
        }

        /// <summary>
        /// A CAVE set-up has a "Screens" object under a stereo root and a "HeadNode" object.
        /// </summary>
        public static bool IsValidCaveSimulation()
        {
            GameObject l_screens = GameObject.Find("Screens");
            return l_screens != null && l_screens.transform.parent != null && GameObject.Find("HeadNode") != null;
        }
    }
}
