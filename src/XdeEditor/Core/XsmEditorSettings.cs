/*
 * Project-wide editor preferences stored as one ScriptableObject asset under Assets/Resources and
 * shown as the Xsm page in Project Settings. The static EditorSettings property loads the asset,
 * creating it on first use, and caches it; other editor code reads fields such as
 * copyServersInBuild through it. GUIHandler draws the fields through a SerializedObject over that
 * cached instance and writes edits back to the asset. The provider class registers GUIHandler with
 * the settings window.
 */
using UnityEngine;
using UnityEditor;
using System.Collections.Generic;

namespace XdeEditor.Core
{
    public class XsmEditorSettings : ScriptableObject
    {
        /// <summary>
        /// Fixed location of the asset; GetOrCreateSettings creates the Resources folder when it is
        /// missing.
        /// </summary>
        public const string m_path = "Assets/Resources/XsmEditorSettings.asset";

        public bool useCollisionDropDown = true;
        public bool useAdvancedCollisionMode = false;
        public bool showJointChildBodies = false;
        public bool alwaysDisplayJointFeatures = true;
        public bool displayReductionOnTop = false;
        public bool copyServersInBuild = false;
        public double cycleTolerance = 1E-8;
        public bool diplaySpecificSolverTolerances = false;

        /// <summary>
        /// Cached instance. Unity's null check also treats a destroyed or unloaded asset as null,
        /// so the property then loads it again.
        /// </summary>
        static XsmEditorSettings m_XsmEditorSettings;
        internal static XsmEditorSettings GetOrCreateSettings()
        {
            // Returns the existing asset or, when none is at m_path, a new one saved there with
            // the field defaults.
            var settings = AssetDatabase.LoadAssetAtPath<XsmEditorSettings>(m_path);
            if (settings == null)
            {
                if (!AssetDatabase.IsValidFolder("Assets/Resources"))
                {
                    AssetDatabase.CreateFolder("Assets", "Resources");
                }
                settings = ScriptableObject.CreateInstance<XsmEditorSettings>();
                AssetDatabase.CreateAsset(settings, m_path);
                AssetDatabase.SaveAssets();
            }
            return settings;
        }

        internal static SerializedObject GetSerializedSettings()
        {
            // EditorSettings here is this class's static property, not UnityEditor.EditorSettings,
            // so the serialized object wraps the cached settings asset.
            return new SerializedObject(EditorSettings);
        }

        public static XsmEditorSettings EditorSettings
        {
            get
            {
                if(m_XsmEditorSettings == null)
                    m_XsmEditorSettings = GetOrCreateSettings();
                return m_XsmEditorSettings;
            }
        }

        public static void GUIHandler(string serachContext)
        {
            // A fresh SerializedObject is built on every draw, so it reflects the current asset
            // values.
            var so = XsmEditorSettings.GetSerializedSettings();

            float oldLabelWidth = EditorGUIUtility.labelWidth;
            // The label width is widened so the long labels fit, and restored at the end so other
            // settings pages keep their width.
            EditorGUIUtility.labelWidth = 200;

            EditorGUILayout.LabelField("Editor settings");

            // FindProperty matches field names exactly, so renaming a field means changing its
            // string here too.
            EditorGUILayout.PropertyField(so.FindProperty("useCollisionDropDown"), new GUIContent("Collision Dropdowns",
                "Don't display an object field for groups and material but a dropdown of used objects instead"));
            EditorGUILayout.PropertyField(so.FindProperty("useAdvancedCollisionMode"), new GUIContent("Display Advanced Collisions",
                "Advanced mode displays more option for collision and contact rules"));
            EditorGUILayout.PropertyField(so.FindProperty("diplaySpecificSolverTolerances"), new GUIContent("Display Advanced Solver Tolerance",
                "Let user select specific error tolerances for various inclusion types"));
            EditorGUILayout.PropertyField(so.FindProperty("showJointChildBodies"), new GUIContent("Display Joint Child Body",
                "Will display the child body of joints in all situations"));
            EditorGUILayout.PropertyField(so.FindProperty("alwaysDisplayJointFeatures"), new GUIContent("Always Display Joint Features",
                "Display features even when the reduction mode is not compatible with them"));
            EditorGUILayout.PropertyField(so.FindProperty("displayReductionOnTop"), new GUIContent("Display Constraint Mode on Top",
                "Display reduction mode of joint before other joint type specific fields"));
            EditorGUILayout.PropertyField(so.FindProperty("cycleTolerance"), new GUIContent("Cycle Tolerance Threshold",
                "Alignment error beyond this value will trigger warning displays in joint inspectors"));
            EditorGUILayout.PropertyField(so.FindProperty("copyServersInBuild"), new GUIContent("Copy Servers in Build",
                "After building the app, copy servers from the assets to the build Plugins folder"));

            // Writes the edited values back to the asset, with undo support.
            so.ApplyModifiedProperties();

            EditorGUIUtility.labelWidth = oldLabelWidth;
        }
    }

    static class XsmEditorSettingsIMGUIProvider
    {
        [SettingsProvider]
        public static SettingsProvider CreateXsmEditorSettingsProvider()
        {
            // The Project/ prefix places the page under Project Settings, and the keywords let the
            // settings search find and highlight it.
            var provider = new SettingsProvider("Project/XsmEditorSettingsIMGUISettings", SettingsScope.Project)
            {
                label = "Xsm",
                guiHandler = XsmEditorSettings.GUIHandler,
                // Populate the search keywords to enable smart search filtering and label highlighting:
                keywords = new HashSet<string>(new[] { "Advanced Collision" })
            };

            return provider;
        }
    }
}
