/*
 * Starts OpenXR at scene start when the scene holds exactly one PlayerInfo whose display device is
 * HMD, and stops it when this component is destroyed. StartOpenXr waits for XR management
 * settings, initializes the loader and subsystems, then registers the player with Passthrough and
 * enables AR mode if the player is configured for it.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.XR.Management;

namespace Interact
{
    public class StartXr : MonoBehaviour
    {
        private async void Start()
        {
            var players = FindObjectsByType<PlayerInfo>(FindObjectsSortMode.None);
            if (players.Length == 1)
            {
                if (players[0].DisplayDevice == DisplayDevice.HMD)
                {
                    await StartOpenXr(players[0]);
                }
            }
        }

        private void OnDestroy()
        {
            StopOpenXr();
        }

        public async Task StartOpenXr(PlayerInfo p_playerInfo)
        {
            // Polls every 100 ms until XR settings and their manager exist; there is no timeout.
            while (XRGeneralSettings.Instance == null || XRGeneralSettings.Instance.Manager == null)
                await Task.Delay(100);

            // An already initialized manager skips setup and also skips passthrough registration.
            if (XRGeneralSettings.Instance.Manager.isInitializationComplete)
                return;
            XRGeneralSettings.Instance.Manager.InitializeLoaderSync();
            XRGeneralSettings.Instance.Manager.StartSubsystems();

            if (p_playerInfo.DisplayDevice == DisplayDevice.HMD)
            {
                // This setter throws if a player is already registered.
                Passthrough.PlayerInfo = p_playerInfo;
                if (p_playerInfo.XRPassthrough)
                    Passthrough.Enable();
            }
        }
        public void StopOpenXr()
        {
            // Stops only a manager that exists and finished initialization; subsystems stop before
            // the loader is deinitialized.
            if (XRGeneralSettings.Instance?.Manager == null || !XRGeneralSettings.Instance.Manager.isInitializationComplete)
                return;


            XRGeneralSettings.Instance.Manager.StopSubsystems();
            XRGeneralSettings.Instance.Manager.DeinitializeLoader();
        }
    }
}
