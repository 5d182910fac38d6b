/*
 * Prepares the project for OpenXR in the editor. It waits for an XR general settings asset to
 * exist, turns off manager initialization on start, and makes sure an OpenXR loader asset is
 * registered. It then imports a bundled settings package in place of any existing OpenXR package
 * settings. The import finishes asynchronously, so completion is reported through a static flag
 * that the import callback sets and callers read.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEditor;
using UnityEditor.XR.Management;
using UnityEngine;
using UnityEngine.XR.Management;
using UnityEngine.XR.OpenXR;

namespace InteractEditor
{
    public static class OpenXrSettingsInstaller
    {
        #region Private Constants
        
        private const string OPEN_XR_SETTINGS_PATH = "INTERACT/00_CORE/Drivers/OpenXR/OpenXR_Settings.unitypackage";
        /// <summary>
        /// Set only by the import callback. InstallSettings never clears it, so a caller starting a
        /// second install must reset it through ImportIsEnded first.
        /// </summary>
        private static bool m_importEnded = false;
        
        #endregion
        
        #region Public Properties
        
        public static bool ImportIsEnded
        {
            get => m_importEnded;
            set => m_importEnded = value;
        }
        
        #endregion
        #region Public Methods
        
        public static async Task InstallSettings()
        {
            // The package path is relative to the Assets folder, so both this check and the later
            // import build the absolute path from Application.dataPath.
            if (!File.Exists(Application.dataPath + "/" + OPEN_XR_SETTINGS_PATH))
            {
                Debug.LogError($"Could not find OpenXR settings package at {Application.dataPath}/{OPEN_XR_SETTINGS_PATH}. Is Interact installed correctly?");
                return;
            }
            
            var l_window = SettingsService.OpenProjectSettings("Project/XR Plug-in Management");
            
            string l_settingsAssetGuid = null;
                
            // Polls every 250 ms while the XR Plug-in Management settings page stays open, and
            // leaves the loop only once an XRGeneralSettings asset can be found.
            while (string.IsNullOrEmpty(l_settingsAssetGuid))
            {
                await Task.Delay(250);
                l_settingsAssetGuid = AssetDatabase.FindAssets("t:XRGeneralSettings").FirstOrDefault();
            }

            l_window.Close();
            AssetDatabase.Refresh();
            
            XRGeneralSettings l_settings = AssetDatabase.LoadAssetAtPath<XRGeneralSettings>(AssetDatabase.GUIDToAssetPath(l_settingsAssetGuid));
            l_settings.InitManagerOnStart = false;
            
            string l_guid = AssetDatabase.FindAssets("t:OpenXRLoader").FirstOrDefault();
            OpenXRLoader l_loader;
            // Reuses the first OpenXRLoader asset found in the project; otherwise it creates one
            // at Assets/XR/Loaders/OpenXRLoader.asset, making the Loaders folder if needed.
            if (l_guid != null)
            {
                l_loader = AssetDatabase.LoadAssetAtPath<OpenXRLoader>(AssetDatabase.GUIDToAssetPath(l_guid));
            }
            else
            {
                const string l_loaderPath = "Assets/XR/Loaders";
                if (!AssetDatabase.IsValidFolder(l_loaderPath))
                {
                    AssetDatabase.CreateFolder("Assets/XR", "Loaders");
                }

                const string l_assetPath = l_loaderPath + "/OpenXRLoader.asset";
                AssetDatabase.CreateAsset(ScriptableObject.CreateInstance<OpenXRLoader>(), l_assetPath);

                l_loader = AssetDatabase.LoadAssetAtPath<OpenXRLoader>(l_assetPath);
            }

            l_settings.Manager.TryAddLoader(l_loader);
                
            EditorUtility.SetDirty(l_settings);
            AssetDatabase.SaveAssetIfDirty(l_settings);

            string l_existingSettings = AssetDatabase.FindAssets("t:OpenXRPackageSettings").FirstOrDefault();

            if (!string.IsNullOrEmpty(l_existingSettings))
            {
                // The current OpenXR package settings asset is deleted, so the copy from the
                // imported package is the one left in the project.
                AssetDatabase.DeleteAsset(AssetDatabase.GUIDToAssetPath(l_existingSettings));
            }
                
            // The handler is attached before the non-interactive import starts so its completion
            // event is not missed, and it detaches itself on its first call.
            AssetDatabase.onImportPackageItemsCompleted += OnSettingsPackageImported;
            AssetDatabase.ImportPackage(Application.dataPath + "/" + OPEN_XR_SETTINGS_PATH, false);
        }
        
        #endregion
        #region Private Methods
        
        private static void OnSettingsPackageImported(string[] p_assets)
        {
            AssetDatabase.onImportPackageItemsCompleted -= OnSettingsPackageImported;
            AssetDatabase.Refresh();
            SettingsService.OpenProjectSettings("Project/XR Plug-in Management");
            Debug.Log("[INTERACT] OpenXR Settings installed");
            
            m_importEnded = true;
        }

        /// <summary>
        /// Reads the runtime XRGeneralSettings instance rather than searching assets, and reports
        /// true only when its manager exists and at least one active loader is an OpenXRLoader.
        /// </summary>
        internal static bool IsSettingsInstalled()
        {
            // We use UnityEngine.XR.Management.XRGeneralSettings to check if the settings are installed
            if (XRGeneralSettings.Instance?.Manager == null)
                return false;

            // Check if we find an OpenXRLoader in the active loaders
            if (!XRGeneralSettings.Instance.Manager.activeLoaders.Any(p_loader => p_loader is OpenXRLoader))
                return false;
                
            return true;
        }
        
        #endregion
    }
}
