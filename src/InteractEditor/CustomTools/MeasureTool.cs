using UnityEditor;
using UnityEditor.EditorTools;
using UnityEditor.SceneManagement;
using UnityEngine.SceneManagement;
using UnityEngine;

namespace InteractEditor.CustomTools
{
    /// <summary>
    /// Generic EditorTool code for MeasureTools (Caliper and Ruler).
    /// </summary>
    public abstract class MeasureTool : EditorTool
    {
        private const string k_iconFolder = "Assets/INTERACT/00_CORE/Content/ToolIcons/Measure/";

        /// <summary>
        /// Toolbar icon content.
        /// </summary>
        private GUIContent m_toolbarIcon;

        /// <summary>
        /// Name (without extension) of the tool icon. Must be located in <see cref="k_iconFolder"/>.
        /// </summary>
        internal abstract string IconName { get; }

        /// <summary>
        /// Text displayed in the toolbar hover.
        /// </summary>
        internal abstract string Tooltip { get; }

        /// <summary>
        /// Implemented by the child class. Removes all existing measures of the tool for the current scene.
        /// </summary>
        protected abstract void ResetMeasures();

        /// <summary>
        /// Overrides EditorTool.toolbarIcon.
        /// </summary>
        public override GUIContent toolbarIcon
        {
            get
            {
                // The icon is built again if its texture was unloaded, which can happen after a
                // domain reload.
                if (m_toolbarIcon == null || m_toolbarIcon.image == null)
                {
                    m_toolbarIcon = new GUIContent
                    {
                        image = LoadIcon(IconName),
                        tooltip = Tooltip
                    };
                }

                return m_toolbarIcon;
            }
        }

        /// <summary>
        /// Attempts to load a tool icon from <see cref="k_iconFolder"/>
        /// </summary>
        internal static Texture2D LoadIcon(string p_iconName)
        {
            // The path is k_iconFolder + IconName + ".png", so IconName must not contain an
            // extension.
            return EditorGUIUtility.IconContent(k_iconFolder + p_iconName + ".png").image as Texture2D;
        }

        /// <summary>
        /// Overrides EditorTool.OnActivated.
        /// </summary>
        public override void OnActivated()
        {
            EditorSceneManager.newSceneCreated += OnNewSceneCreated;
        }

        /// <summary>
        /// Overrides EditorTool.OnWillBeDeactivated.
        /// </summary>
        public override void OnWillBeDeactivated()
        {
            EditorSceneManager.newSceneCreated -= OnNewSceneCreated;
            ResetMeasures();
        }

        /// <summary>
        /// Called by Unity when a new scene was created.
        /// </summary>
        private void OnNewSceneCreated(Scene p_scene, NewSceneSetup p_setup, NewSceneMode p_mode)
        {
            ResetMeasures();
        }
    }
}
