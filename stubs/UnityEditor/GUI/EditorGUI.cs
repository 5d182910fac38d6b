// Stand-in for the Unity editor: EditorGUI (rect-based controls return the values they are given; labels are recorded for the host).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Host;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public enum MessageType { None = 0, Info = 1, Warning = 2, Error = 3 }

    public sealed class EditorGUI
    {
        static readonly Stack<bool> s_ChangeStack = new Stack<bool>();
        static readonly Stack<bool> s_DisabledStack = new Stack<bool>();

        public static int indentLevel { get; set; }
        public static bool showMixedValue { get; set; }

        // ---- change checks and disabled groups ----
        public static void BeginChangeCheck()
        {
            s_ChangeStack.Push(GUI.changed);
            GUI.changed = false;
        }

        public static bool EndChangeCheck()
        {
            bool changed = GUI.changed;
            GUI.changed = (s_ChangeStack.Count > 0 && s_ChangeStack.Pop()) || changed;
            return changed;
        }

        public class ChangeCheckScope : GUI.Scope
        {
            bool m_Changed, m_Ended;
            // The first read of changed ends the check and keeps its result; closing ends it if not read.
            public bool changed { get { CloseScope(); return m_Changed; } }
            public ChangeCheckScope() { BeginChangeCheck(); }
            protected override void CloseScope() { if (!m_Ended) { m_Ended = true; m_Changed = EndChangeCheck(); } }
        }

        public class IndentLevelScope : GUI.Scope
        {
            readonly int m_Increment;
            public IndentLevelScope() : this(1) { }
            public IndentLevelScope(int increment) { m_Increment = increment; indentLevel += increment; }
            protected override void CloseScope() => indentLevel -= m_Increment;
        }

        public static void BeginDisabledGroup(bool disabled)
        {
            s_DisabledStack.Push(GUI.enabled);
            GUI.enabled &= !disabled;
        }

        public static void EndDisabledGroup()
        {
            if (s_DisabledStack.Count > 0) GUI.enabled = s_DisabledStack.Pop();
        }

        /// <summary>
        /// Returns the label as given and sets nothing, while Unity's BeginProperty also sets
        /// showMixedValue from the property and marks prefab overrides.
        /// </summary>
        public static GUIContent BeginProperty(Rect totalPosition, GUIContent label, SerializedProperty property) => label;
        public static void EndProperty() { }

        // ---- drawing ----
        public static void DrawRect(Rect rect, Color color) { }

        /// <summary>
        /// Draws no box and only records the type's name and the message as one label, such as
        /// "Warning: text".
        /// </summary>
        public static void HelpBox(Rect position, string message, MessageType type) => GuiHost.Label(type + ": " + message);

        public static void LabelField(Rect position, string label) => GuiHost.Label(label);
        public static void LabelField(Rect position, GUIContent label) => GuiHost.Label(Shown(label));
        public static void LabelField(Rect position, string label, string label2) => GuiHost.Field(label, label2);
        public static void LabelField(Rect position, GUIContent label, GUIContent label2) => GuiHost.Field(GUIContent.TextOf(label), GUIContent.TextOf(label2));
        public static void LabelField(Rect position, GUIContent label, GUIStyle style) => GuiHost.Label(Shown(label));
        public static void LabelField(Rect position, string label, GUIStyle style) => GuiHost.Label(label);

        // A label showing only an image (an icon) is recorded by its image's name (its asset's file name).
        static string Shown(GUIContent label) => GUIContent.TextOf(label).Length == 0 && label?.image != null ? "icon " + label.image.name : GUIContent.TextOf(label);

        public static Rect PrefixLabel(Rect totalPosition, GUIContent label)
        {
            GuiHost.Label(GUIContent.TextOf(label));
            return new Rect(totalPosition.x + EditorGUIUtility.labelWidth, totalPosition.y, Math.Max(0f, totalPosition.width - EditorGUIUtility.labelWidth), totalPosition.height);
        }

        public static Rect PrefixLabel(Rect totalPosition, int id, GUIContent label) => PrefixLabel(totalPosition, label);

        /// <summary>
        /// This foldout never closes: it returns true when foldout is true or the host opens all
        /// foldouts, while in Unity a click flips it.
        /// </summary>
        public static bool Foldout(Rect position, bool foldout, string content) => EditorGUILayout.DoFoldout(foldout, content);
        public static bool Foldout(Rect position, bool foldout, GUIContent content) => EditorGUILayout.DoFoldout(foldout, GUIContent.TextOf(content));
        public static bool Foldout(Rect position, bool foldout, GUIContent content, bool toggleOnLabelClick) => EditorGUILayout.DoFoldout(foldout, GUIContent.TextOf(content));

        // ---- fields ----
        public static bool PropertyField(Rect position, SerializedProperty property) => PropertyGUI.Draw(position, property, null, false);
        public static bool PropertyField(Rect position, SerializedProperty property, bool includeChildren) => PropertyGUI.Draw(position, property, null, includeChildren);
        public static bool PropertyField(Rect position, SerializedProperty property, GUIContent label) => PropertyGUI.Draw(position, property, label, false);
        public static bool PropertyField(Rect position, SerializedProperty property, GUIContent label, bool includeChildren) => PropertyGUI.Draw(position, property, label, includeChildren);

        public static float GetPropertyHeight(SerializedProperty property) => PropertyGUI.Height(property, null, true);
        public static float GetPropertyHeight(SerializedProperty property, bool includeChildren) => PropertyGUI.Height(property, null, includeChildren);
        public static float GetPropertyHeight(SerializedProperty property, GUIContent label, bool includeChildren) => PropertyGUI.Height(property, label, includeChildren);

        public static Enum EnumPopup(Rect position, Enum selected) => EditorGUILayout.DoEnumPopup(null, selected);
        public static Enum EnumPopup(Rect position, string label, Enum selected) => EditorGUILayout.DoEnumPopup(label, selected);
        public static Enum EnumPopup(Rect position, GUIContent label, Enum selected) => EditorGUILayout.DoEnumPopup(GUIContent.TextOf(label), selected);

        public static int Popup(Rect position, int selectedIndex, string[] displayedOptions) => EditorGUILayout.DoPopup(null, selectedIndex, displayedOptions);
        public static int Popup(Rect position, int selectedIndex, string[] displayedOptions, GUIStyle style) => EditorGUILayout.DoPopup(null, selectedIndex, displayedOptions);
        public static int Popup(Rect position, string label, int selectedIndex, string[] displayedOptions) => EditorGUILayout.DoPopup(label, selectedIndex, displayedOptions);
        public static int Popup(Rect position, GUIContent label, int selectedIndex, GUIContent[] displayedOptions) =>
            EditorGUILayout.DoPopup(GUIContent.TextOf(label), selectedIndex, displayedOptions.Select(GUIContent.TextOf).ToArray());

        public static Vector3 Vector3Field(Rect position, string label, Vector3 value) => EditorGUILayout.DoField(label, value);
        public static Vector3 Vector3Field(Rect position, GUIContent label, Vector3 value) => EditorGUILayout.DoField(GUIContent.TextOf(label), value);

        /// <summary>
        /// objType and allowSceneObjects are ignored, so nothing limits what the host enters, while
        /// Unity only lets a matching object be picked.
        /// </summary>
        public static Object ObjectField(Rect position, Object obj, Type objType, bool allowSceneObjects) => EditorGUILayout.DoField(null, obj);
        public static Object ObjectField(Rect position, string label, Object obj, Type objType, bool allowSceneObjects) => EditorGUILayout.DoField(label, obj);
        public static Object ObjectField(Rect position, GUIContent label, Object obj, Type objType, bool allowSceneObjects) => EditorGUILayout.DoField(GUIContent.TextOf(label), obj);
        public static void ObjectField(Rect position, SerializedProperty property) => PropertyGUI.DrawDefault(property, PropertyGUI.LabelOf(property, null), false);
        public static void ObjectField(Rect position, SerializedProperty property, GUIContent label) => PropertyGUI.DrawDefault(property, PropertyGUI.LabelOf(property, label), false);
        /// <summary>
        /// objType is ignored here, while Unity only accepts objects of that type.
        /// </summary>
        public static void ObjectField(Rect position, SerializedProperty property, Type objType, GUIContent label) => PropertyGUI.DrawDefault(property, PropertyGUI.LabelOf(property, label), false);
    }
}
