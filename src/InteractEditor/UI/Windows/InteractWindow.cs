/*
 * Base class for Interact editor windows. OpenPopup opens a window of the given type, sets its
 * position, shows it and then runs the Init hook. SetupGui creates the italic text-area and label
 * styles once and then calls the LoadData hook; each subclass provides OnGUI.
 */
using UnityEditor;
using UnityEngine;

namespace InteractEditor.UI.Windows
{
    /// <summary>
    /// Common behaviour for Interact editor windows.
    /// </summary>
    public abstract class InteractWindow : EditorWindow
    {
        protected static Texture2D m_background;

        virtual protected GUIStyle ItalicStyle { get; set; }
        virtual protected GUIStyle LabelItalicStyle { get; set; }

        /// <summary>
        /// Open a popup window and initialize it.
        /// </summary>
        public static void OpenPopup(System.Type p_windowType, Rect p_windowPosition, string p_windowName)
        {
            // The cast throws if p_windowType is not an InteractWindow type.
            InteractWindow t_window = (InteractWindow)GetWindow(p_windowType, true, p_windowName);
            t_window.position = p_windowPosition;
            t_window.Show();
            t_window.Init();
        }

        protected virtual void Init() { }

        protected virtual void SetupGui()
        {
            SetItalicStyle();
            SetLabelItalicStyle();

            LoadData();
        }

        virtual protected void LoadData() { }

        /// <summary>
        /// The style is built once from GUI.skin, so SetupGui needs GUI.skin to be available, as it
        /// is inside OnGUI.
        /// </summary>
        virtual protected void SetItalicStyle()
        {
            if (ItalicStyle == null)
            {
                ItalicStyle = new GUIStyle(GUI.skin.textArea)
                {
                    fontStyle = FontStyle.Italic
                };
            }
        }

        virtual protected void SetLabelItalicStyle()
        {
            if (LabelItalicStyle == null)
            {
                LabelItalicStyle = new GUIStyle(GUI.skin.label)
                {
                    fontStyle = FontStyle.Italic
                };
            }
        }

        // Called by editor
        abstract protected void OnGUI();
    }
}
