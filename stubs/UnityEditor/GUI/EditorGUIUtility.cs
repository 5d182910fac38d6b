// Stand-in for the Unity editor: EditorGUIUtility (layout sizes, icons as named textures, pinging objects).
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public enum MouseCursor { Arrow = 0, Text = 1, ResizeVertical = 2, ResizeHorizontal = 3, Link = 4, SlideArrow = 5, ResizeUpRight = 6, ResizeUpLeft = 7, MoveArrow = 8, RotateArrow = 9, ScaleArrow = 10, ArrowPlus = 11, ArrowMinus = 12, Pan = 13, Orbit = 14, Zoom = 15, FPS = 16, CustomCursor = 17, SplitResizeUpDown = 18, SplitResizeLeftRight = 19 }

    public class EditorGUIUtility
    {
        static readonly Dictionary<string, Texture2D> s_Icons = new Dictionary<string, Texture2D>();
        static float s_LabelWidth;

        public static float singleLineHeight => 18f;
        public static float standardVerticalSpacing => 2f;
        /// <summary>
        /// Fixed at 400, unlike Unity, where it is the width of the view being drawn, so the
        /// default label width below is always 400 × 0.45 − 40 = 140.
        /// </summary>
        public static float currentViewWidth => 400f;
        /// <summary>
        /// Always false, unlike Unity, where it is true under the dark editor skin.
        /// </summary>
        public static bool isProSkin => false;

        // 0 means the default: 45% of the view, at least 120.
        public static float labelWidth
        {
            get => s_LabelWidth > 0f ? s_LabelWidth : Math.Max(currentViewWidth * 0.45f - 40f, 120f);
            set => s_LabelWidth = value;
        }

        public static float fieldWidth { get; set; } = 50f;

        // A built-in icon: a small named texture (nothing renders).
        public static GUIContent IconContent(string name)
        {
            // Any name gives a blank 16×16 texture, cached per name, where Unity loads the named
            // built-in icon.
            if (!s_Icons.TryGetValue(name, out Texture2D tex) || tex == null)
                s_Icons[name] = tex = new Texture2D(16, 16) { name = name };
            return new GUIContent(tex);
        }

        public static GUIContent IconContent(string name, string text)
        {
            GUIContent c = IconContent(name);
            c.tooltip = text;
            return c;
        }

        public static Object Load(string path) => AssetDatabase.LoadAssetAtPath(path, typeof(Object));

        public static GUIContent ObjectContent(Object obj, Type type) =>
            new GUIContent(obj != null ? obj.name + " (" + type.Name + ")" : "None (" + type.Name + ")", IconContent(type.Name + " Icon").image);

        public static void PingObject(Object obj)
        {
            // Only prints the name, where Unity highlights the object in its window.
            if (obj != null) Console.WriteLine("[Ping] " + obj.name);
        }

        public static void SetIconForObject(Object obj, Texture2D icon) { }
        public static void AddCursorRect(Rect position, MouseCursor mouse) { }
        /// <summary>
        /// Fixed, unlike Unity, which returns the main window's actual rect.
        /// </summary>
        public static Rect GetMainWindowPosition() => new Rect(0f, 0f, 1920f, 1080f);
    }

    public sealed class EditorStyles
    {
        static GUIStyle Named(ref GUIStyle field, string name, FontStyle fontStyle = FontStyle.Normal, bool wordWrap = false) =>
            field ?? (field = new GUIStyle { name = name, fontStyle = fontStyle, wordWrap = wordWrap });

        static GUIStyle s_Label, s_BoldLabel, s_WordWrapped, s_LinkLabel, s_Foldout, s_Popup, s_Radio, s_Mini, s_MiniLeft, s_MiniMid, s_MiniRight;

        public static GUIStyle label => Named(ref s_Label, "ControlLabel");
        public static GUIStyle boldLabel => Named(ref s_BoldLabel, "BoldLabel", FontStyle.Bold);
        public static GUIStyle wordWrappedLabel => Named(ref s_WordWrapped, "WordWrappedLabel", FontStyle.Normal, true);
        public static GUIStyle linkLabel => Named(ref s_LinkLabel, "LinkLabel");
        public static GUIStyle foldout => Named(ref s_Foldout, "Foldout");
        public static GUIStyle popup => Named(ref s_Popup, "MiniPopup");
        public static GUIStyle radioButton => Named(ref s_Radio, "Radio");
        public static GUIStyle miniButton => Named(ref s_Mini, "miniButton");
        public static GUIStyle miniButtonLeft => Named(ref s_MiniLeft, "miniButtonLeft");
        public static GUIStyle miniButtonMid => Named(ref s_MiniMid, "miniButtonMid");
        public static GUIStyle miniButtonRight => Named(ref s_MiniRight, "miniButtonRight");
    }
}
