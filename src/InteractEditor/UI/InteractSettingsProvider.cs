/*
 * Adds an INTERACT page to Project Settings that edits the InteractEditorSettings asset.
 * OnActivate loads that asset, creating it and its folder when absent, and wraps it in a
 * SerializedObject. OnGUI then refreshes that object each frame, draws the avatar outfit color and
 * logo fields with import and reset buttons, and writes edits back. Changed fields are applied
 * before SetAvatarOutfit runs, so it sees the new values. OnGUI relies on OnActivate having run
 * first, because both fields it uses are set only there.
 */
using System.Collections.Generic;
using System.IO;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.Rendering;

namespace InteractEditor.UI
{
    public class InteractSettingsProvider : SettingsProvider
    {
        /// <summary>
        /// FindProperty looks up these serialized field names, so they must match the fields on
        /// InteractEditorSettings or FindProperty returns null.
        /// </summary>
        private const string m_defaultAvatarOutfitColorPropertyPath = "m_defaultAvatarOutfitColor";
        private const string m_defaultAvatarOutfitLogoPropertyPath = "m_defaultAvatarOutfitLogo";
        /// <summary>
        /// This is static, so every instance of this page shares the foldout's open state for the
        /// editor session.
        /// </summary>
        private static bool s_showAvatarSkinSettings = true;

        internal static string interactEditorSettingsPath = "Assets/INTERACT_DATA/Settings/InteractEditorSettings.asset";
        /// <summary>
        /// Project-relative path of the run-time InteractSettings asset that CAVE players are linked to.
        /// </summary>
        internal static string interactSettingsPath = "Assets/INTERACT_DATA/Settings/InteractSettings.asset";

        private SerializedObject m_interactSettingsSo;
        private InteractEditorSettings m_interactSettings;

        public InteractSettingsProvider(string path, SettingsScope scopes, IEnumerable<string> keywords = null) : base(path, scopes, keywords)
        {
        }

        public override void OnActivate(string searchContext, VisualElement rootElement)
        {
            m_interactSettings = AssetDatabase.LoadAssetAtPath<InteractEditorSettings>(interactEditorSettingsPath);

            if (m_interactSettings == null)
            {
                m_interactSettings = ScriptableObject.CreateInstance<InteractEditorSettings>();
                // AssetDatabase.CreateAsset needs the target folder to exist. The relative path
                // resolves against the editor's working directory, which is the project folder.
                Directory.CreateDirectory(Directory.GetParent(interactEditorSettingsPath).FullName);

                // If the asset doesn't exist, create it.
                AssetDatabase.CreateAsset(m_interactSettings, interactEditorSettingsPath);
            }

            m_interactSettingsSo = new SerializedObject(m_interactSettings);
        }


        public override void OnGUI(string searchContext)
        {
            EditorGUILayout.Space(10);
            GUIStyle boldFoldoutStyle = new GUIStyle(EditorStyles.foldout) { margin = new RectOffset(2, 10, 0, 0), fontStyle = FontStyle.Bold };

            // Refreshes the serialized copy from the asset, so changes made directly on it, such
            // as by ImportLogo or the reset button, appear in the fields.
            m_interactSettingsSo.Update();

            s_showAvatarSkinSettings = EditorGUILayout.Foldout(s_showAvatarSkinSettings, "Avatar customization", true, boldFoldoutStyle);
            if (s_showAvatarSkinSettings)
            {
                EditorGUI.indentLevel++;

                // Sizes the label column to the longest label here plus 50 pixels. This sets the
                // shared editor label width, not one local to this page.
                EditorGUIUtility.labelWidth = GUI.skin.label.CalcSize(new GUIContent("Default avatars outfit color")).x + 50;
                // The change check spans the color and logo fields and both buttons. When it
                // reports a change, pending edits are applied and SetAvatarOutfit is called.
                EditorGUI.BeginChangeCheck();
                EditorGUILayout.PropertyField(m_interactSettingsSo.FindProperty(m_defaultAvatarOutfitColorPropertyPath), new GUIContent("Default avatars outfit color", ""));
                
                EditorGUILayout.BeginHorizontal();
                EditorGUILayout.PropertyField(m_interactSettingsSo.FindProperty(m_defaultAvatarOutfitLogoPropertyPath), new GUIContent("Default avatars outfit logo", ""));
                if (GUILayout.Button("Import Avatar Outfit Logo", GUILayout.ExpandWidth(false)))
                {
                    // Opens a file dialog at the project's Assets folder, filtered to png, jpg and
                    // jpeg. A cancelled dialog returns an empty string, which the next check
                    // skips.
                    var filePath = EditorUtility.OpenFilePanelWithFilters("Import logo", Application.dataPath,
                                                    new string[] { "Image files", "png, jpg, jpeg" });

                    if (!string.IsNullOrEmpty(filePath))
                    {
                        m_interactSettings.ImportLogo(filePath);
                    }
                }
                EditorGUILayout.EndHorizontal();

                if (GUILayout.Button("Reset Avatars outfit colors & logos", GUILayout.ExpandWidth(false)))
                {
                    // Resets the asset directly rather than through the serialized copy, then
                    // marks it dirty so the change is saved.
                    m_interactSettings.ResetPlayersAndPuppetOutfits();
                    EditorUtility.SetDirty(m_interactSettings);
                    m_interactSettingsSo.ApplyModifiedProperties();
                }

                if (EditorGUI.EndChangeCheck())
                {
                    m_interactSettingsSo.ApplyModifiedProperties();
                    m_interactSettings.SetAvatarOutfit();
                }

                EditorGUI.indentLevel--;

                // Writes any remaining pending edits on every frame while the section is open.
                m_interactSettingsSo.ApplyModifiedProperties();
            }
        }

        // Register the SettingsProvider
        [SettingsProvider]
        public static SettingsProvider CreateProvider()
        {
            // Project scope puts this page in the Project Settings window under INTERACT.
            return new InteractSettingsProvider("Project/INTERACT", SettingsScope.Project);
        }
    }

}
