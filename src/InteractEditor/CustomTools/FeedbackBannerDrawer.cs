/*
 * Draws a dismissible, green-tinted message banner with an icon, a survey link and a close button
 * inside an IMGUI layout. Each banner id maps to an EditorPrefs flag: closing the banner sets it,
 * and a banner whose flag is set draws nothing. Every key is also appended to a
 * semicolon-separated list, so ResetAllBanners can delete all the flags and make the banners
 * reappear.
 */
using System;
using UnityEditor;
using UnityEngine;

namespace InteractEditor.CustomTools
{
    /// <summary>
    /// Draws a feedback banner on top of the tool views.
    /// </summary>
    internal static class FeedbackBannerDrawer
    {
        private const string BANNER_LIST_KEY = "FeedbackBannerIDs";

        /// <summary>
        /// Draws the feedback banner.
        /// </summary>
        public static void Draw(string p_id, string p_message, string p_url, string p_iconName = "console.infoicon")
        {
            string l_prefsKey = "FeedbackBannerClosed_" + p_id;
            // The key is registered before the closed check, so dismissed banners stay in the list
            // that ResetAllBanners walks.
            RegisterBannerKey(l_prefsKey);

            // Returning before any Begin call keeps the layout groups balanced.
            if (EditorPrefs.GetBool(l_prefsKey, false))
                return;

            EditorGUILayout.Space(10);

            Rect rect = EditorGUILayout.BeginVertical();
            EditorGUI.DrawRect(rect, new Color(0.2f, 0.95f, 0.2f, 0.25f));

            EditorGUILayout.Space(5);
            EditorGUILayout.BeginHorizontal();

            if (!string.IsNullOrEmpty(p_iconName))
            {
                GUIContent iconContent = EditorGUIUtility.IconContent(p_iconName);
                GUILayout.Label(iconContent, GUILayout.Width(20), GUILayout.Height(20));
            }

            EditorGUILayout.BeginVertical();
            GUILayout.Label(p_message, EditorStyles.wordWrappedLabel);

            GUIStyle linkStyle = new GUIStyle(EditorStyles.linkLabel);
            if (GUILayout.Button("Take Survey", linkStyle))
            {
                Application.OpenURL(p_url);
            }
            EditorGUILayout.EndVertical();

            GUILayout.FlexibleSpace();

            GUIStyle closeStyle = new GUIStyle(GUI.skin.button)
            {
                fixedWidth = 20,
                fixedHeight = 20
            };
            if (GUILayout.Button(new GUIContent("✕", "Do not show again"), closeStyle))
            {
                // The banner still finishes this pass and disappears from the next one.
                EditorPrefs.SetBool(l_prefsKey, true);
            }

            EditorGUILayout.EndHorizontal();
            EditorGUILayout.Space(5);

            EditorGUILayout.EndVertical();
            EditorGUILayout.Space(10);
        }

        private static void RegisterBannerKey(string p_key)
        {
            string l_keys = EditorPrefs.GetString(BANNER_LIST_KEY, "");
            // Each key is stored once, followed by ';'.
            if (!l_keys.Contains(p_key + ";"))
            {
                l_keys += p_key + ";";
                EditorPrefs.SetString(BANNER_LIST_KEY, l_keys);
            }
        }

        public static void ResetAllBanners()
        {
            string l_keys = EditorPrefs.GetString(BANNER_LIST_KEY, "");
            // The trailing ';' leaves an empty last entry, which the whitespace check skips.
            // Deleting a flag makes GetBool fall back to false, so the banner shows again.
            string[] l_keyArray = l_keys.Split(';', StringSplitOptions.None);

            foreach (string l_key in l_keyArray)
            {
                if (!string.IsNullOrWhiteSpace(l_key))
                {
                    EditorPrefs.DeleteKey(l_key);
                }
            }
        }
    }
}
