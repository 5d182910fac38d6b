// Stand-in for the Unity engine IMGUI: GUILayout and GUILayoutOption (controls return the values they are given; buttons the host's presses).
using System;
using UnityEngine.Host;

namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
        internal enum Type { fixedWidth, fixedHeight, minWidth, maxWidth, minHeight, maxHeight, stretchWidth, stretchHeight }
        internal readonly Type type;
        internal readonly object value;
        internal GUILayoutOption(Type type, object value) { this.type = type; this.value = value; }
    }

    public class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption(GUILayoutOption.Type.fixedWidth, width);
        public static GUILayoutOption Height(float height) => new GUILayoutOption(GUILayoutOption.Type.fixedHeight, height);
        public static GUILayoutOption MinWidth(float minWidth) => new GUILayoutOption(GUILayoutOption.Type.minWidth, minWidth);
        public static GUILayoutOption MaxWidth(float maxWidth) => new GUILayoutOption(GUILayoutOption.Type.maxWidth, maxWidth);
        public static GUILayoutOption MinHeight(float minHeight) => new GUILayoutOption(GUILayoutOption.Type.minHeight, minHeight);
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption(GUILayoutOption.Type.stretchWidth, expand ? 1 : 0);
        public static GUILayoutOption ExpandHeight(bool expand) => new GUILayoutOption(GUILayoutOption.Type.stretchHeight, expand ? 1 : 0);

        /// <summary>
        /// This stub ignores every layout option passed here and below, unlike Unity, which sizes
        /// controls by them.
        /// </summary>
        public static bool Button(string text, params GUILayoutOption[] options) => GUI.DoButton(new GUIContent(text));
        public static bool Button(GUIContent content, params GUILayoutOption[] options) => GUI.DoButton(content);
        public static bool Button(Texture image, params GUILayoutOption[] options) => GUI.DoButton(new GUIContent(image));
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.DoButton(new GUIContent(text), style);
        public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => GUI.DoButton(content, style);
        public static bool Button(Texture image, GUIStyle style, params GUILayoutOption[] options) => GUI.DoButton(new GUIContent(image));

        public static void Label(string text, params GUILayoutOption[] options) => GuiHost.Label(text);
        public static void Label(GUIContent content, params GUILayoutOption[] options) => GuiHost.Label(GUIContent.TextOf(content));
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => GuiHost.Label(text);
        public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => GuiHost.Label(GUIContent.TextOf(content));

        public static void Box(string text, GUIStyle style, params GUILayoutOption[] options) => GuiHost.Label(text);

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            GuiHost.Field(text, value);
            return GuiHost.TryPress(text) ? !value : value;
        }

        /// <summary>
        /// The text comes back unchanged in this stub; Unity returns the edited text.
        /// </summary>
        public static string TextField(string text, params GUILayoutOption[] options) { GuiHost.Field(null, text); return text; }
        public static string TextArea(string text, params GUILayoutOption[] options) { GuiHost.Field(null, text); return text; }
        /// <summary>
        /// Returns the value as given, with its bounds ignored; Unity returns the value the user
        /// drags to.
        /// </summary>
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) => value;

        // A toolbar returns the index of the pressed label, else the selected one.
        public static int Toolbar(int selected, string[] texts, params GUILayoutOption[] options)
        {
            int result = selected;
            for (int i = 0; i < texts.Length; i++)
                if (GUI.DoButton(new GUIContent(texts[i]))) result = i;
            return result;
        }

        /// <summary>
        /// These have empty bodies here; in Unity they add space and open or close layout groups.
        /// </summary>
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }

        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
    }
}
