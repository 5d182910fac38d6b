/*
 * Saves the given ScriptableObject as an asset at the given path unless an asset search for the
 * given name already finds a match. It makes sure Assets/Resources exists first, then selects the
 * object in the Project window.
 */
using UnityEditor;
using UnityEngine;

namespace XdeEditor.Core
{
    public class MakeAllSettings
    {
        public static void CreateGenericAsset(ScriptableObject xsm_settings, string name, string path)
        {
            if (!AssetDatabase.IsValidFolder("Assets/Resources"))
            {
                AssetDatabase.CreateFolder("Assets", "Resources");
            }
            if (AssetDatabase.FindAssets(name).Length == 0)
            {
                AssetDatabase.CreateAsset(xsm_settings, path);
                AssetDatabase.SaveAssets();
            }
            EditorUtility.FocusProjectWindow();
            Selection.activeObject = xsm_settings;
        }
    }
}
