/*
 * Provides one process-wide access point to a license service and reports the license state when
 * running inside the editor. The first read of Instance runs the constructor once: it skips all
 * setup in an asset import worker, otherwise creates the service unless one was already supplied
 * through SetService, then checks and logs the license in the editor or only initialises it in a
 * player. Check, release, cleanup and reload calls go through LicenseServiceManager.Instance,
 * while the admin flag and validity details are read from the stored service.
 */
using System;
using System.Threading.Tasks;
using LicenseManager.Core;
using UnityEngine;

namespace Interact.LicenseManager
{
    //based on an lazy singleton pattern
    class InteractLicenseManager
    {
        /// <summary>
        /// Static, so a service set with SetService before the first Instance access is kept by the
        /// constructor instead of a new one being created.
        /// </summary>
        private static ILicenseService m_interactLicenseService;

        /// <summary>
        /// Lazy defers construction until Instance is first read and, in its default mode, builds
        /// it only once even under concurrent access.
        /// </summary>
        private static readonly Lazy<InteractLicenseManager> LAZY = new Lazy<InteractLicenseManager>(()=> new InteractLicenseManager());
        
        public static InteractLicenseManager Instance => LAZY.Value;

        public ILicenseService Service => m_interactLicenseService;
        public bool IsLicenseManagedByAdmin { get; private set; }
        
        /// <summary>
        /// constructor, inject the license service
        /// </summary>
        public InteractLicenseManager()
        {
            // If run from in batch, e.g. asset import worker, dont create license service
            if (UnityEngine.Application.isBatchMode)
            {
                string[] args = System.Environment.GetCommandLineArgs();
                // Stops one short of the end so args[i + 1] is always in range; the flag must be
                // followed by a worker name to match.
                for (int i = 0; i < args.Length - 1; i++)
                {
                    // Returning here leaves the service unset unless SetService already supplied
                    // one, so Service can be null in this process.
                    if (args[i] == "-name" && args[i + 1].StartsWith("AssetImportWorker"))                   
                        return;
                }
            }

            if (m_interactLicenseService == null)
            {
                m_interactLicenseService = new LicenseService(new LicenseInteract());
            }

            if (UnityEngine.Application.isEditor)
            {
                // The admin-only setting is read before the check, so the flag is set even when
                // the check fails.
                this.IsLicenseManagedByAdmin = Service.GetXMLConfiguration().adminOnly;

                if (!Service.CheckLicense())
                {
                    Debug.LogError("Failed to check License. Error code: " + Service.ErrorCode);
                }

                LogLicenseInfo();

            }
            else
            {
                m_interactLicenseService.Init(LicenseType.Undefined, null);
            }
        }

        /// <summary>
        /// check the license
        /// </summary>
        /// <returns></returns>
        public async Task<bool> CheckLicenseAsync()
        {
            var result = await LicenseServiceManager.Instance.CheckLicensesAsync();
            return result;
        }

        /// <summary>
        /// release the ELM
        /// </summary>
        /// <returns></returns>
        public bool DisposeLicense()
        {
            return LicenseServiceManager.Instance.ReleaseLicenses();
        }

        /// <summary>
        /// dispose the object
        /// </summary>
        public void CleanLicenseBeforeQuit()
        {
            LicenseServiceManager.Instance.DestroyManager(true);
        }

        /// <summary>
        /// reload the config
        /// </summary>
        public async Task ReloadConfigAndRefresh()
        {
            // Releases before re-initialising so licenses are taken again with the fresh
            // configuration, after which the admin flag is re-read from it.
            LicenseServiceManager.Instance.ReleaseLicenses();
            LicenseServiceManager.Instance.InitLicenses();
            var lite = Service.GetXMLConfiguration();
            this.IsLicenseManagedByAdmin = lite.adminOnly;
            await Service.CheckLicenseAsync();
        }

        /// <summary>
        /// set the license service
        /// </summary>
        /// <param name="p_service"></param>
        public static void SetService(ILicenseService p_service)
        {
            m_interactLicenseService = p_service;
        }
        
        /// <summary>
        /// give information to the user
        /// </summary>
        private void LogLicenseInfo()
        {
            if (Service.IsLicenseValid)
            {
                int remainingDays = Service.LicenseDefinition.GetValidityTime().RemainingDays;
                // Example: 29 remaining days gives the expiry warning, 30 gives the activated
                // message instead.
                if (remainingDays < 30)
                {
                    Debug.LogWarning($"[INTERACT] Your license will expire in {remainingDays} days. Open license manager " +
                                     $"to get more information about your license.");
                }
                else
                {
                    
                    // Stays empty for license types other than the three named below.
                    var licType = "";
                    if (Service.LicenseType == LicenseType.Floating)
                        licType = "Floating";
                    else if(Service.LicenseType == LicenseType.NodelockOnline)
                        licType = "Node-locked online";
                    else if (Service.LicenseType == LicenseType.NodelockOffline)
                        licType = "Node-locked offline";
                    
                    Debug.Log($"<color=green>License activated and valid ({licType})</color>");
                }
            }
            else
            {
                Debug.LogError("[INTERACT] No license activated. Please open license manager to activate one.");
            }
        }
    }
}
