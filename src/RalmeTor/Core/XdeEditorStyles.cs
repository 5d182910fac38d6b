/*
 * Provides GUI styles for editor text and buttons that signal errors, warnings, information and
 * helper actions. Each getter builds a new GUIStyle on every access, so callers can change the
 * result without affecting anyone else. The warning, info and helper colours depend on
 * EditorGUIUtility.isProSkin, picking one tone for the dark skin and another for the light skin.
 * The two button styles copy the current skin's button and take their text colour from ErrorStyle
 * or WarningStyle.
 */
using UnityEngine;


using UnityEditor;

using xde.unity.math;
using xde_types.core;


namespace RalmeTor.Core
{
    // style and other global utility things
    public class XdeEditorStyles
    {
        public static GUIStyle ErrorStyle
        {
            get
            {
                // Red bold text, used the same way on both skins.
                var s = new GUIStyleState();
                s.textColor = Color.red;
                return new GUIStyle
                    {
                        normal = s,
                        fontStyle = FontStyle.Bold
                    };
            }
        }

        public static GUIStyle WarningStyle
        {
            get
            {
                var st = new GUIStyle();
                // Yellow on the dark Pro skin and a darker olive on the light skin. HelperButton
                // below repeats the same two colours.
                if (EditorGUIUtility.isProSkin)
                {
                    st.normal.textColor = Color.yellow;

                }
                else
                {
                    st.normal.textColor = new Color(0.6f, 0.54f, 0.016f);

                }
                return st;
            }
        }

        public static GUIStyle InfoStyle
        {
            get
            {
                var st = new GUIStyle();
                if (EditorGUIUtility.isProSkin)
                {
                    st.normal.textColor = new Color(0.8f, 0.8f, 0.8f);

                }
                else
                {
                    st.normal.textColor = new Color(0.3f, 0.3f, 0.3f);

                }
                // Italic grey: light grey on the dark skin, dark grey on the light skin.
                st.fontStyle = FontStyle.Italic;
                return st;
            }
        }

        public static GUIStyle ButtonErrorStyle
        {
            get
            {
                // Reads GUI.skin, which Unity only allows inside GUI code such as OnGUI, so this
                // and the other button styles must be requested there.
                return new GUIStyle(GUI.skin.button)
                {
                    normal = { textColor = XdeEditorStyles.ErrorStyle.normal.textColor }
                };
            }
        }

        public static GUIStyle ButtonWarningStyle
        {
            get
            {
                return new GUIStyle(GUI.skin.button)
                {
                    normal = { textColor = XdeEditorStyles.WarningStyle.normal.textColor }
                };
            }
        }

        /// <summary>
        /// Starts from the skin's button and sets the same colours as WarningStyle, but without
        /// reading WarningStyle.
        /// </summary>
        public static GUIStyle HelperButton
        {
            get
            {
                var st = new GUIStyle(GUI.skin.button);
                if (EditorGUIUtility.isProSkin)
                {
                    st.normal.textColor = Color.yellow;

                }
                else
                {
                    st.normal.textColor = new Color(0.6f, 0.54f, 0.016f);

                }
                return st;
            }
        }
    }

}
