/*
 * Adds an INTERACT page to the Unity Preferences window. The page reads and writes Preferences and
 * InteractEditorSettings values directly each frame, with no serialized object in between.
 * DrawPreferences lays out four foldout sections: editor behaviour, graphics, cables and measure
 * units. A button that calls Preferences.ResetPreferences follows them. Each control receives the
 * current value, and its returned value is assigned straight back, so an edit takes effect on the
 * frame it is made. The foldout flags are static, so each section keeps its open state for the
 * editor session.
 */
using System;
using System.IO;
using Interact;
using InteractEditor.CustomTools;
using UnityEditor;
using UnityEditor.Overlays;
using UnityEngine;

namespace InteractEditor.UI
{
    internal class PreferencesProvider : SettingsProvider
    {
        private static bool s_showEditor = true;
        private static bool s_showGraphics = true;
        private static bool s_showCables = true;
        private static bool s_showUnits = true;

        /// <summary>
        /// The attribute makes Unity call this factory. User scope puts the page in Preferences
        /// rather than Project Settings.
        /// </summary>
        [SettingsProvider]
        private static SettingsProvider MyNewPrefCode()
        {
            return new PreferencesProvider("Preferences/INTERACT", SettingsScope.User);
        }

        public PreferencesProvider(string p_path, SettingsScope p_scopes) : base(p_path, p_scopes)
        {
        }

        public override void OnGUI(string p_searchContext)
        {
            DrawPreferences();
        }

        private static void DrawPreferences()
        {
            GUIStyle boldFoldoutStyle = new GUIStyle(EditorStyles.foldout) { fontStyle = FontStyle.Bold, fixedWidth = 3f };
            // A 400-pixel label column fits the long toggle captions below. This is the shared
            // editor label width, so it also affects later editor GUI.
            EditorGUIUtility.labelWidth = 400f;

            s_showEditor = EditorGUILayout.Foldout(s_showEditor, "Editor", boldFoldoutStyle);
            if (s_showEditor)
            {
                EditorGUI.indentLevel++;

                Preferences.CustomHierarchyEnabled = EditorGUILayout.Toggle(new GUIContent("Custom hierarchy"), Preferences.CustomHierarchyEnabled);
                Preferences.EnableTutorials = EditorGUILayout.Toggle(new GUIContent("Enabled Tutorials"), Preferences.EnableTutorials);
                Preferences.GuessHingeBestAxis = EditorGUILayout.Toggle(new GUIContent("Guess best hinge joint axis on physicalize"), Preferences.GuessHingeBestAxis);
                Preferences.MeshBasedInertiaComputation = EditorGUILayout.Toggle(new GUIContent("Mesh based inertia computation on physicalization (beta)"), Preferences.MeshBasedInertiaComputation);
                Preferences.LogLicenseInfo = EditorGUILayout.Toggle(new GUIContent("Log license info"), Preferences.LogLicenseInfo);
                // Sets both INTERACT overlays to displayed in every open scene view. If a view
                // lacks either overlay, that overlay is skipped.
                EditorGUILayoutUtils.LabelledButton("SceneView Interact tools overlay", "Show Overlays", "Show Interact floating tools in scene view.", () =>
                {
                    foreach (SceneView sceneView in SceneView.sceneViews)
                    {
                        sceneView.TryGetOverlay("INTERACT/SceneStats", out var sceneControlsOverlay);
                        sceneView.TryGetOverlay("INTERACT/Toolbar", out var toolboxOverlay);
                        if (sceneControlsOverlay != null)
                        {
                            sceneControlsOverlay.displayed = true;
                        }
                        if (toolboxOverlay != null)
                        {
                            toolboxOverlay.displayed = true;
                        }
                    }
                });
                // ResetAllBanners is passed as the action, so it runs only when the button is
                // clicked.
                EditorGUILayoutUtils.LabelledButton("Feedback banners", "Reset All Feedback Banners", "If you've dismissed feedback banners in custom inspectors and want to see them again, click this button to reset.", FeedbackBannerDrawer.ResetAllBanners);

                EditorGUI.indentLevel--;
                GUILayout.Space(10);
            }

            GUILayout.Space(10);

            s_showGraphics = EditorGUILayout.Foldout(s_showGraphics, "Graphics", boldFoldoutStyle);
            if (s_showGraphics)
            {
                EditorGUI.indentLevel++;

                UnityEngine.Object avatarObject;

                // An empty path stands for no avatar, so nothing is loaded and the field shows
                // empty.
                if (InteractEditorSettings.s_avatarPath == "") avatarObject = null;
                else avatarObject = AssetDatabase.LoadAssetAtPath(InteractEditorSettings.s_avatarPath, typeof(UnityEngine.Object));


                UnityEngine.Object newAvatarObject = EditorGUILayout.ObjectField("Default Avatar (glb file)", avatarObject, typeof(UnityEngine.Object), false);
                // The path changes only when the picked asset differs from the one shown, so it is
                // not rewritten on frames with no edit.
                if (newAvatarObject != avatarObject)
                {
                    if (newAvatarObject == null) InteractEditorSettings.s_avatarPath = "";
                    else
                    {
                        string path = AssetDatabase.GetAssetPath(newAvatarObject);
                        // The field accepts any asset, but only a path ending in .glb, compared
                        // case-insensitively, is stored. Picking any other type leaves the
                        // previous path in place.
                        if (Path.GetExtension(path).ToLower() == ".glb")
                        {
                            InteractEditorSettings.s_avatarPath = path;
                        }
                    }
                }

                // The stored value is a bool, so it appears as a two-value popup. True shows as
                // WOMAN, and choosing WOMAN stores true while MAN stores false.
                InteractEditorSettings.IsWomanAvatar = (AvatarGender)EditorGUILayout.EnumPopup(
                    new GUIContent("Avatar Gender", "Gender defines a morphology for the virtual avatar that adapts to the user's morphology. Make sure to use the same gender as the Ready Player Me target avatar."),
                    InteractEditorSettings.IsWomanAvatar ? AvatarGender.WOMAN : AvatarGender.MAN
                ) == AvatarGender.WOMAN;

                Preferences.RenderingMode = (ClusterRendering)EditorGUILayout.EnumPopup(new GUIContent("Cluster rendering mode"), Preferences.RenderingMode);

                EditorGUI.indentLevel--;
                GUILayout.Space(10);
            }

            s_showCables = EditorGUILayout.Foldout(s_showCables, "Cables", boldFoldoutStyle);
            if (s_showCables)
            {
                EditorGUI.indentLevel++;

                Preferences.GenerateStraightCableEnabled = EditorGUILayout.Toggle(new GUIContent("Enable straight cable detection (straight cables are not generated)"), Preferences.GenerateStraightCableEnabled);
                // Delayed fields commit their value only on Enter or when focus leaves the field,
                // not on every keystroke.
                Preferences.SplinePrecisionLevel = EditorGUILayout.DelayedFloatField(new GUIContent("Spline Precision Level (m)", "The maximum distance between geometry medial axis and the spline"), Preferences.SplinePrecisionLevel);
                Preferences.AttachPointMergingTolerance = EditorGUILayout.DelayedFloatField(new GUIContent("Attach Point Merging Tolerance (m)", "The maximum distance to consider 2 attach points as the same"), Preferences.AttachPointMergingTolerance);

                EditorGUI.indentLevel--;
                GUILayout.Space(10);
            }

            s_showUnits = EditorGUILayout.Foldout(s_showUnits, "Interact Measure tools", boldFoldoutStyle);
            if (s_showUnits)
            {
                // The scope raises the indent level and restores it when disposed, which matches
                // the manual increment and decrement used in the other sections.
                using (new EditorGUI.IndentLevelScope())
                {
                    Preferences.MeasureUnit = (MeasureUnit)EditorGUILayout.EnumPopup(new GUIContent("Measurement system of units"), Preferences.MeasureUnit);
                }
                GUILayout.Space(10);
            }

            GUILayout.Space(10);

            if (GUILayout.Button("Reset preferences"))
            {
                Preferences.ResetPreferences();
            }
        }

        /// <summary>
        /// Private enum used only to show the bool IsWomanAvatar as a named popup.
        /// </summary>
        private enum AvatarGender
        {
            WOMAN,
            MAN,
        }
    }
}
