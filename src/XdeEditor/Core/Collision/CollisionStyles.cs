/*
 * Builds one shared set of editor GUI styles for the collision group editors: bold red and yellow
 * labels for errors, contacts and interferences, mini-button styles for a matrix, and icon-backed
 * label styles for group and material buttons. Static initializers create each style from a base
 * style. The static constructor then sets colors, font weights and textures before any member is
 * first read, so callers always get the finished styles.
 */
using UnityEditor;
using UnityEngine;

namespace XdeEditor.Core.Collision
{
    /// <summary>
    /// Store GUI styles available for collision group editors.
    /// </summary>
    public static class CollisionStyles
    {
        #region Styles
        public static readonly GUIStyle ErrorStyle = new GUIStyle("label");

        /// <summary>
        /// This is a layout option, not a style: passed to a GUILayout call, it fixes the control's
        /// width at 32 pixels.
        /// </summary>
        public static readonly GUILayoutOption MiniButton = GUILayout.Width(32.0f);
        public static readonly GUIStyle ContactStyle = new GUIStyle("label");
        public static readonly GUIStyle InterferenceStyle = new GUIStyle("label");
        public static readonly GUIStyle TitleStyle = new GUIStyle("label");
        public static readonly GUIStyle MatrixButtonStyle = new GUIStyle(EditorStyles.miniButton);
        /// <summary>
        /// Starts identical to MatrixButtonStyle, and only its normal background is replaced below,
        /// so the selected look differs from the plain one by texture alone.
        /// </summary>
        public static readonly GUIStyle MatrixSelectedButtonStyle = new GUIStyle(EditorStyles.miniButton);
        public static readonly GUIStyle GroupButtonStyle = new GUIStyle(GUI.skin.label);
        public static readonly GUIStyle MaterialButtonStyle = new GUIStyle(GUI.skin.label);
        #endregion // Styles

        static CollisionStyles()
        {
            ErrorStyle.normal.textColor = Color.red;
            ContactStyle.normal.textColor = Color.red;
            ContactStyle.fontStyle = FontStyle.Bold;
            InterferenceStyle.normal.textColor = Color.yellow;
            InterferenceStyle.fontStyle = FontStyle.Bold;
            TitleStyle.fontStyle = FontStyle.Bold;
            // Resources.Load searches Resources folders by asset name; with "as Texture2D", an
            // asset that is missing or of another type leaves this background null.
            MatrixSelectedButtonStyle.normal.background = Resources.Load("button_contact") as Texture2D;

            var normalGroupIcon = Resources.Load("GroupIconB", typeof(Texture2D)) as Texture2D;
            var hoverGroupIcon = Resources.Load("GroupIconH", typeof(Texture2D)) as Texture2D;
            GroupButtonStyle.normal.background = normalGroupIcon;
            // The same texture also goes into scaledBackgrounds, so the icon is supplied for
            // scaled (high-DPI) drawing as well as for the normal background.
            GroupButtonStyle.normal.scaledBackgrounds = new Texture2D[] {normalGroupIcon};
            // The active state reuses the normal icon, so a pressed button looks idle and only
            // hover swaps to the second texture.
            GroupButtonStyle.active.background = normalGroupIcon;
            GroupButtonStyle.hover.background = hoverGroupIcon;
            GroupButtonStyle.hover.scaledBackgrounds = new Texture2D[] {hoverGroupIcon};

            var normalMaterialIcon = Resources.Load("MaterialIconB", typeof(Texture2D)) as Texture2D;
            var hoverMaterialIcon = Resources.Load("MaterialIconH", typeof(Texture2D)) as Texture2D;
            MaterialButtonStyle.normal.background = normalMaterialIcon;
            MaterialButtonStyle.normal.scaledBackgrounds = new Texture2D[] {normalMaterialIcon};
            MaterialButtonStyle.active.background = normalMaterialIcon;
            MaterialButtonStyle.hover.background = hoverMaterialIcon;
            MaterialButtonStyle.hover.scaledBackgrounds = new Texture2D[] { hoverMaterialIcon };
        }

    }
}
