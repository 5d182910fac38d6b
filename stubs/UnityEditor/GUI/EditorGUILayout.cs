// Stand-in for the Unity editor: EditorGUILayout (controls return the values they are given, or the value the host entered; a
// pressed label picks a popup option or flips a toggle; labels and values are recorded for the host).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Host;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public sealed class EditorGUILayout
    {
        // ---- shared behaviour (also used by EditorGUI) ----
        internal static T DoField<T>(string label, T value)
        {
            GuiHost.Field(label, value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : (object)value);
            return Host.EditorHost.TryEntered(label, out string text) ? Changed((T)Host.EditorHost.FromText(typeof(T), text)) : value;
        }

        internal static bool DoFoldout(bool foldout, string label)
        {
            GuiHost.Label(label);
            // This foldout never closes: the result is foldout or the host's open-all flag, with
            // no flip on click as in Unity.
            return foldout || GuiHost.OpenFoldouts;
        }

        internal static bool DoToggle(string label, bool value)
        {
            GuiHost.Field(label, value);
            // The toggle flips only when the host presses its label, so a toggle with a null or
            // blank label never changes here, unlike in Unity, where the box itself is clicked.
            return !string.IsNullOrWhiteSpace(label) && GuiHost.TryPress(label) ? Changed(!value) : value;
        }

        internal static int DoPopup(string label, int selected, string[] options)
        {
            GuiHost.Field(label, options != null && selected >= 0 && selected < options.Length ? options[selected] : "");
            if (options != null)
                for (int i = 0; i < options.Length; i++)
                    if (!string.IsNullOrWhiteSpace(options[i]) && GuiHost.TryPress(options[i])) return Changed(i);
            return selected;
        }

        internal static Enum DoEnumPopup(string label, Enum selected)
        {
            if (selected == null) return null;
            FieldInfo[] fields = selected.GetType().GetFields(BindingFlags.Public | BindingFlags.Static);
            string[] names = fields.Select(f => f.GetCustomAttribute<InspectorNameAttribute>()?.displayName ?? SerializedAccess.Nicify(f.Name)).ToArray();
            int index = Array.FindIndex(fields, f => Equals(f.GetValue(null), selected));
            int picked = DoPopup(label, index, names);
            return picked != index && picked >= 0 ? (Enum)fields[picked].GetValue(null) : selected;
        }

        static T Changed<T>(T value)
        {
            GUI.changed = true;
            return value;
        }

        // ---- layout ----
        public static Rect BeginHorizontal(params GUILayoutOption[] options) => default;
        /// <summary>
        /// Returns an empty Rect, not the group's rect that Unity gives.
        /// </summary>
        public static Rect BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) => default;
        public static void EndHorizontal() { }
        public static Rect BeginVertical(params GUILayoutOption[] options) => default;
        public static Rect BeginVertical(GUIStyle style, params GUILayoutOption[] options) => default;
        public static void EndVertical() { }
        /// <summary>
        /// Returns the given position unchanged, since no scrolling happens here.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
        public static void Space() { }
        public static void Space(float width) { }
        public static void Separator() { }

        public class HorizontalScope : GUI.Scope
        {
            /// <summary>
            /// Never set, so it stays an empty Rect.
            /// </summary>
            public Rect rect { get; }
            public HorizontalScope(params GUILayoutOption[] options) { }
            public HorizontalScope(GUIStyle style, params GUILayoutOption[] options) { }
            protected override void CloseScope() { }
        }

        // ---- labels ----
        public static void LabelField(string label, params GUILayoutOption[] options) => GuiHost.Label(label);
        public static void LabelField(string label, GUIStyle style, params GUILayoutOption[] options) => GuiHost.Label(label);
        public static void LabelField(GUIContent label, params GUILayoutOption[] options) => GuiHost.Label(GUIContent.TextOf(label));
        public static void LabelField(GUIContent label, GUIStyle style, params GUILayoutOption[] options) => GuiHost.Label(GUIContent.TextOf(label));
        public static void LabelField(string label, string label2, params GUILayoutOption[] options) => GuiHost.Field(label, label2);
        public static void LabelField(string label, string label2, GUIStyle style, params GUILayoutOption[] options) => GuiHost.Field(label, label2);
        public static void LabelField(GUIContent label, GUIContent label2, params GUILayoutOption[] options) => GuiHost.Field(GUIContent.TextOf(label), GUIContent.TextOf(label2));
        public static void LabelField(GUIContent label, GUIContent label2, GUIStyle style, params GUILayoutOption[] options) => GuiHost.Field(GUIContent.TextOf(label), GUIContent.TextOf(label2));

        public static void PrefixLabel(string label) => GuiHost.Label(label);
        public static void PrefixLabel(GUIContent label) => GuiHost.Label(GUIContent.TextOf(label));

        public static void HelpBox(string message, MessageType type) => GuiHost.Label(type + ": " + message);
        public static void HelpBox(string message, MessageType type, bool wide) => GuiHost.Label(type + ": " + message);

        public static bool Foldout(bool foldout, string content) => DoFoldout(foldout, content);
        public static bool Foldout(bool foldout, string content, GUIStyle style) => DoFoldout(foldout, content);
        public static bool Foldout(bool foldout, string content, bool toggleOnLabelClick) => DoFoldout(foldout, content);
        public static bool Foldout(bool foldout, string content, bool toggleOnLabelClick, GUIStyle style) => DoFoldout(foldout, content);
        public static bool Foldout(bool foldout, GUIContent content) => DoFoldout(foldout, GUIContent.TextOf(content));
        public static bool Foldout(bool foldout, GUIContent content, GUIStyle style) => DoFoldout(foldout, GUIContent.TextOf(content));
        public static bool Foldout(bool foldout, GUIContent content, bool toggleOnLabelClick) => DoFoldout(foldout, GUIContent.TextOf(content));
        public static bool Foldout(bool foldout, GUIContent content, bool toggleOnLabelClick, GUIStyle style) => DoFoldout(foldout, GUIContent.TextOf(content));

        // ---- properties ----
        public static bool PropertyField(SerializedProperty property, params GUILayoutOption[] options) => PropertyGUI.Draw(default, property, null, false);
        public static bool PropertyField(SerializedProperty property, GUIContent label, params GUILayoutOption[] options) => PropertyGUI.Draw(default, property, label, false);
        public static bool PropertyField(SerializedProperty property, bool includeChildren, params GUILayoutOption[] options) => PropertyGUI.Draw(default, property, null, includeChildren);
        public static bool PropertyField(SerializedProperty property, GUIContent label, bool includeChildren, params GUILayoutOption[] options) => PropertyGUI.Draw(default, property, label, includeChildren);

        public static void ObjectField(SerializedProperty property, params GUILayoutOption[] options) => PropertyGUI.DrawDefault(property, PropertyGUI.LabelOf(property, null), false);
        public static void ObjectField(SerializedProperty property, GUIContent label, params GUILayoutOption[] options) => PropertyGUI.DrawDefault(property, PropertyGUI.LabelOf(property, label), false);

        /// <summary>
        /// The range is ignored and the property is drawn as its default field, unlike Unity's
        /// slider.
        /// </summary>
        public static void IntSlider(SerializedProperty property, int leftValue, int rightValue, params GUILayoutOption[] options) => PropertyGUI.DrawDefault(property, PropertyGUI.LabelOf(property, null), false);
        public static void IntSlider(SerializedProperty property, int leftValue, int rightValue, GUIContent label, params GUILayoutOption[] options) => PropertyGUI.DrawDefault(property, PropertyGUI.LabelOf(property, label), false);
        public static void Slider(SerializedProperty property, float leftValue, float rightValue, params GUILayoutOption[] options) => PropertyGUI.DrawDefault(property, PropertyGUI.LabelOf(property, null), false);
        public static void Slider(SerializedProperty property, float leftValue, float rightValue, GUIContent label, params GUILayoutOption[] options) => PropertyGUI.DrawDefault(property, PropertyGUI.LabelOf(property, label), false);

        // ---- value fields ----
        public static bool Toggle(bool value, params GUILayoutOption[] options) => DoToggle(null, value);
        public static bool Toggle(string label, bool value, params GUILayoutOption[] options) => DoToggle(label, value);
        public static bool Toggle(GUIContent label, bool value, params GUILayoutOption[] options) => DoToggle(GUIContent.TextOf(label), value);
        public static bool Toggle(string label, bool value, GUIStyle style, params GUILayoutOption[] options) => DoToggle(label, value);
        public static bool Toggle(GUIContent label, bool value, GUIStyle style, params GUILayoutOption[] options) => DoToggle(GUIContent.TextOf(label), value);

        public static int IntField(int value, params GUILayoutOption[] options) => DoField(null, value);
        public static int IntField(string label, int value, params GUILayoutOption[] options) => DoField(label, value);
        public static int IntField(GUIContent label, int value, params GUILayoutOption[] options) => DoField(GUIContent.TextOf(label), value);
        /// <summary>
        /// Returns an entered value at once, while Unity's delayed field only returns it once
        /// editing ends.
        /// </summary>
        public static int DelayedIntField(GUIContent label, int value, params GUILayoutOption[] options) => DoField(GUIContent.TextOf(label), value);

        public static float FloatField(float value, params GUILayoutOption[] options) => DoField(null, value);
        public static float FloatField(string label, float value, params GUILayoutOption[] options) => DoField(label, value);
        public static float FloatField(GUIContent label, float value, params GUILayoutOption[] options) => DoField(GUIContent.TextOf(label), value);
        public static float DelayedFloatField(string label, float value, params GUILayoutOption[] options) => DoField(label, value);
        public static float DelayedFloatField(GUIContent label, float value, params GUILayoutOption[] options) => DoField(GUIContent.TextOf(label), value);

        public static double DoubleField(double value, params GUILayoutOption[] options) => DoField(null, value);
        public static double DoubleField(string label, double value, params GUILayoutOption[] options) => DoField(label, value);
        public static double DoubleField(GUIContent label, double value, params GUILayoutOption[] options) => DoField(GUIContent.TextOf(label), value);

        /// <summary>
        /// The range is ignored, so an entered value outside it is returned as is, while Unity
        /// clamps it to the range.
        /// </summary>
        public static float Slider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) => DoField(null, value);
        public static float Slider(string label, float value, float leftValue, float rightValue, params GUILayoutOption[] options) => DoField(label, value);
        public static int IntSlider(int value, int leftValue, int rightValue, params GUILayoutOption[] options) => DoField(null, value);
        public static int IntSlider(string label, int value, int leftValue, int rightValue, params GUILayoutOption[] options) => DoField(label, value);

        public static string TextField(string text, params GUILayoutOption[] options) => DoField(null, text);
        public static string TextField(string label, string text, params GUILayoutOption[] options) => DoField(label, text);
        public static string TextField(GUIContent label, string text, params GUILayoutOption[] options) => DoField(GUIContent.TextOf(label), text);

        public static Vector2 Vector2Field(string label, Vector2 value, params GUILayoutOption[] options) => DoField(label, value);
        public static Vector2 Vector2Field(GUIContent label, Vector2 value, params GUILayoutOption[] options) => DoField(GUIContent.TextOf(label), value);
        public static Vector3 Vector3Field(string label, Vector3 value, params GUILayoutOption[] options) => DoField(label, value);
        public static Vector3 Vector3Field(GUIContent label, Vector3 value, params GUILayoutOption[] options) => DoField(GUIContent.TextOf(label), value);
        public static Color ColorField(string label, Color value, params GUILayoutOption[] options) => DoField(label, value);

        public static Object ObjectField(Object obj, Type objType, bool allowSceneObjects, params GUILayoutOption[] options) => DoField(null, obj);
        public static Object ObjectField(string label, Object obj, Type objType, bool allowSceneObjects, params GUILayoutOption[] options) => DoField(label, obj);
        public static Object ObjectField(GUIContent label, Object obj, Type objType, bool allowSceneObjects, params GUILayoutOption[] options) => DoField(GUIContent.TextOf(label), obj);

        public static int Popup(int selectedIndex, string[] displayedOptions, params GUILayoutOption[] options) => DoPopup(null, selectedIndex, displayedOptions);
        public static int Popup(int selectedIndex, GUIContent[] displayedOptions, params GUILayoutOption[] options) =>
            DoPopup(null, selectedIndex, displayedOptions.Select(GUIContent.TextOf).ToArray());
        public static int Popup(int selectedIndex, string[] displayedOptions, GUIStyle style, params GUILayoutOption[] options) => DoPopup(null, selectedIndex, displayedOptions);
        public static int Popup(string label, int selectedIndex, string[] displayedOptions, params GUILayoutOption[] options) => DoPopup(label, selectedIndex, displayedOptions);
        public static int Popup(GUIContent label, int selectedIndex, string[] displayedOptions, params GUILayoutOption[] options) => DoPopup(GUIContent.TextOf(label), selectedIndex, displayedOptions);
        public static int Popup(GUIContent label, int selectedIndex, GUIContent[] displayedOptions, params GUILayoutOption[] options) =>
            DoPopup(GUIContent.TextOf(label), selectedIndex, displayedOptions.Select(GUIContent.TextOf).ToArray());

        public static Enum EnumPopup(Enum selected, params GUILayoutOption[] options) => DoEnumPopup(null, selected);
        public static Enum EnumPopup(string label, Enum selected, params GUILayoutOption[] options) => DoEnumPopup(label, selected);
        public static Enum EnumPopup(GUIContent label, Enum selected, params GUILayoutOption[] options) => DoEnumPopup(GUIContent.TextOf(label), selected);
        /// <summary>
        /// checkEnabled and includeObsolete are ignored, so every public value is offered, while
        /// Unity can disable some values and hides obsolete ones unless asked.
        /// </summary>
        public static Enum EnumPopup(GUIContent label, Enum selected, Func<Enum, bool> checkEnabled, bool includeObsolete, params GUILayoutOption[] options) => DoEnumPopup(GUIContent.TextOf(label), selected);

        // A mask field: the pressed option's bit is flipped.
        public static int MaskField(string label, int mask, string[] displayedOptions, params GUILayoutOption[] options)
        {
            GuiHost.Field(label, mask);
            // Only the listed options can be pressed, and pressing option i flips bit i; Unity's
            // menu also offers Nothing and Everything.
            for (int i = 0; i < displayedOptions.Length; i++)
                if (GuiHost.TryPress(displayedOptions[i])) mask = Changed(mask ^ (1 << i));
            return mask;
        }
    }
}
