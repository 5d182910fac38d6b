/*
 * Runs once per editor launch when scripts load, but not in asset-import worker processes. It sets
 * up the shared license service manager with a plugin folder under the project's Assets path,
 * registers one license service and hands the same object to InteractLicenseManager, then
 * initializes licenses. If the license is invalid and the user picks the first dialog button, the
 * license window opens on a later editor update through a callback that removes itself.
 */
using UnityEngine;
using UnityEditor;
using LicenseManager.Core;
using Interact.LicenseManager;

namespace InteractEditor.LicenseManager
{
    public static class EditorLicenseManager
    {
        /// <summary>
        /// SessionState key: the flag survives script reloads within one editor session and is
        /// cleared when the editor quits, so the check runs once per launch.
        /// </summary>
        private const string INIT_DONE = "m_initDone";
        
        [InitializeOnLoadMethod]
        private static void CheckLicenseOnStart()
        {
            // We do not check the license if we run in batch mode and executing the AssetImportWorker script
            if(Application.isBatchMode)
            {
                var args = System.Environment.GetCommandLineArgs();
                // The bound is Length - 1 so args[i + 1] stays in range; a worker returns here
                // before the session flag is ever set.
                for (int i = 0; i < args.Length - 1; ++i)
                    if (args[i] == "-name" && args[i + 1].StartsWith("AssetImportWorker"))
                        return;
            }

            // We only want to check the license once before each editor startup and not after each import/program unfreeze/etc.
            if(SessionState.GetBool(INIT_DONE, false))
                return;
            
            var licenseManager = LicenseServiceManager.Instance;
            licenseManager.InitializeManager();
            licenseManager.SetLicensePluginsPath($"{Application.dataPath}/INTERACT/00_CORE/Scripts/License/license-manager-core/Dependencies");
            
            var licenseService = new LicenseService(new LicenseInteract());
            InteractLicenseManager.SetService(licenseService);
            licenseManager.RegisterLicense(licenseService);
            licenseManager.InitLicenses();

            // DisplayDialog returns true only for the first button; with a valid license the &&
            // short-circuits and no dialog is shown.
            if ((!InteractLicenseManager.Instance.Service.IsLicenseValid) && EditorUtility.DisplayDialog("No INTERACT license", 
                "You do not have a valid license. You won't be able to use INTERACT. Please open the License Manager and activate your license.",
                "Open License Manager", "I understand"))
            {
                EditorApplication.update += OpenLicenseManagerWhenUnityOpens;
            }
            
            // Set even when the license is invalid, so the dialog is not shown again this session.
            SessionState.SetBool(INIT_DONE, true);
        }

        private static void OpenLicenseManagerWhenUnityOpens()
        {
            // Unsubscribes before opening so the window opens once, not on every update tick.
            EditorApplication.update -= OpenLicenseManagerWhenUnityOpens;
            LicenseManagerWindow.OpenEmbeddedLicenseManager();
        }
    }
}
