// Stand-in for the XR Plug-in Management package's settings page (Project Settings > XR Plug-in Management): opened, it
// makes the project's XR settings when it has none (Assets/XR/XRGeneralSettings.asset: the general settings and their
// loader manager, XR started with the player), then shows them: whether XR starts with the player and the loaders.
using System.Linq;
using UnityEngine;
using UnityEngine.XR.Management;

namespace UnityEditor.XR.Management
{
    static class XRSettingsManager
    {
        [SettingsProvider]
        static SettingsProvider Create() => new SettingsProvider("Project/XR Plug-in Management", SettingsScope.Project) { guiHandler = Draw };

        static void Draw(string searchContext)
        {
            string path = AssetDatabase.GUIDToAssetPath(AssetDatabase.FindAssets("t:XRGeneralSettings").FirstOrDefault());
            XRGeneralSettings settings = AssetDatabase.LoadAssetAtPath<XRGeneralSettings>(path);
            if (settings == null)
            {
                if (!AssetDatabase.IsValidFolder("Assets/XR")) AssetDatabase.CreateFolder("Assets", "XR");
                settings = ScriptableObject.CreateInstance<XRGeneralSettings>();
                AssetDatabase.CreateAsset(settings, "Assets/XR/XRGeneralSettings.asset");
                settings.Manager = ScriptableObject.CreateInstance<XRManagerSettings>();
                settings.Manager.name = "Standalone Providers";
                AssetDatabase.AddObjectToAsset(settings.Manager, settings);
            }
            EditorGUILayout.LabelField("Initialize XR on Startup", settings.InitManagerOnStart.ToString());
            EditorGUILayout.LabelField("Plug-in Providers", string.Join(", ", settings.Manager.activeLoaders.Where(l => l != null).Select(l => l.name)));
        }
    }
}
