// Stand-in for the Unity engine IMGUI: GUI, GUIUtility, GUILayoutUtility (controls return the values they are given; buttons the host's presses).
using System.Collections.Generic;
using UnityEngine.Host;

namespace UnityEngine
{
    /// <summary>
    /// Draws nothing on screen. Buttons, labels and boxes pass their text to GuiHost, which records
    /// what was drawn and answers a button with whether the host pressed its label. Positions and
    /// most styles are ignored. A toggle flips only when it is pressed the way a button is, and the
    /// ids restart at 1 on each BeginPass.
    /// </summary>
    public class GUI
    {
        static GUISkin s_Skin;

        // A block opened by its constructor and closed by Dispose (layout groups, change checks...).
        public abstract class Scope : System.IDisposable
        {
            bool m_Disposed;
            protected abstract void CloseScope();
            public void Dispose()
            {
                if (m_Disposed) return;
                m_Disposed = true;
                CloseScope();
            }
        }

        public static bool enabled { get; set; } = true;
        public static bool changed { get; set; }
        public static Color color { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static GUISkin skin { get => s_Skin ?? (s_Skin = ScriptableObject.CreateInstance<GUISkin>()); set => s_Skin = value; }

        public static void SetNextControlName(string name) { }
        /// <summary>
        /// This is always empty here, so no control is ever reported as focused, whereas Unity
        /// gives the focused control's name.
        /// </summary>
        public static string GetNameOfFocusedControl() => string.Empty;

        // An icon button without text is named by its tooltip, else by its image's name (the asset's file name): the content's image, else the style's background.
        internal static bool DoButton(GUIContent content, GUIStyle style = null)
        {
            string text = GUIContent.TextOf(content);
            Texture image = content?.image is Texture shown ? shown : style?.normal.background; // an icon kept in a static field stays an asset across the tests' world resets
            if (text.Length == 0 && string.IsNullOrEmpty(content?.tooltip) && image is Texture) text = image.name;
            return GuiHost.Button(text, content?.tooltip);
        }

        public static bool Button(Rect position, string text) => DoButton(new GUIContent(text));
        public static bool Button(Rect position, GUIContent content) => DoButton(content);
        public static bool Button(Rect position, string text, GUIStyle style) => DoButton(new GUIContent(text), style);
        public static bool Button(Rect position, GUIContent content, GUIStyle style) => DoButton(content, style);

        public static void Label(Rect position, string text) => GuiHost.Label(text);
        public static void Label(Rect position, GUIContent content) => GuiHost.Label(GUIContent.TextOf(content));
        public static void Label(Rect position, string text, GUIStyle style) => GuiHost.Label(text);
        public static void Label(Rect position, GUIContent content, GUIStyle style) => GuiHost.Label(GUIContent.TextOf(content));
        public static void Label(Rect position, Texture image, GUIStyle style) { }

        public static void Box(Rect position, string text) => GuiHost.Label(text);
        public static void Box(Rect position, string text, GUIStyle style) => GuiHost.Label(text);
        public static void Box(Rect position, GUIContent content, GUIStyle style) => GuiHost.Label(GUIContent.TextOf(content));

        public static bool Toggle(Rect position, bool value, GUIContent content, GUIStyle style)
        {
            if (DoButton(content)) return !value;
            return value;
        }

        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }

        public static void BeginGroup(Rect position) { }
        public static void EndGroup() { }

        /// <summary>
        /// This returns the position it was given, while Unity's can return a new one after the
        /// user scrolls the view.
        /// </summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) => scrollPosition;
        public static void EndScrollView() { }
    }

    public class GUIUtility
    {
        static int s_NextControlID = 1;

        public static int hotControl { get; set; }

        public static int GetControlID(FocusType focus) => s_NextControlID++;
        public static int GetControlID(int hint, FocusType focus) => s_NextControlID++;

        // The ids restart with each GUI pass (event), so that a control keeps its id across the events of a view.
        internal static void BeginPass() => s_NextControlID = 1;

        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            Vector3 p = new Vector3(pivotPoint.x, pivotPoint.y, 0f);
            GUI.matrix = Matrix4x4.TRS(p, Quaternion.Euler(0f, 0f, angle), Vector3.one) * Matrix4x4.TRS(-p, Quaternion.identity, Vector3.one) * GUI.matrix;
        }
    }

    public class GUILayoutUtility
    {
        internal static Rect s_LastRect = new Rect(0f, 0f, 100f, 18f);

        public static Rect GetLastRect() => s_LastRect;

        public static Rect GetRect(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            Vector2 size = (style ?? GUI.skin.label).CalcSize(content);
            s_LastRect = new Rect(0f, s_LastRect.yMax, size.x, size.y);
            return s_LastRect;
        }
    }
}
