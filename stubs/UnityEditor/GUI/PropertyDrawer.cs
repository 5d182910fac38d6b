// Stand-in for the Unity editor: PropertyDrawer and how the inspector draws a property (custom drawers first, then the default field).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.UIElements;

namespace UnityEditor
{
    public abstract class PropertyDrawer
    {
        internal FieldInfo m_FieldInfo;
        internal PropertyAttribute m_Attribute;

        public FieldInfo fieldInfo => m_FieldInfo;
        public PropertyAttribute attribute => m_Attribute;

        /// <summary>
        /// Unlike Unity, whose base OnGUI only shows a placeholder label, this stub draws the
        /// property's default field, children included, and ignores the position.
        /// </summary>
        public virtual void OnGUI(Rect position, SerializedProperty property, GUIContent label) => PropertyGUI.DrawDefault(property, label, true);
        /// <summary>
        /// Unlike Unity, whose base returns one line's height, this stub returns the default
        /// height, which adds the children's lines when the property is expanded.
        /// </summary>
        public virtual float GetPropertyHeight(SerializedProperty property, GUIContent label) => PropertyGUI.DefaultHeight(property, true);
        public virtual VisualElement CreatePropertyGUI(SerializedProperty property) => null;
    }

    // Draws properties as the inspector does: with the [CustomPropertyDrawer] of the field's attribute or type, else as a plain field.
    internal static class PropertyGUI
    {
        static List<(Type target, bool children, Type drawer)> s_Drawers;
        static IEnumerable<Type> s_DrawersFrom;
        static readonly HashSet<string> s_Drawing = new HashSet<string>();

        static List<(Type target, bool children, Type drawer)> Drawers
        {
            get
            {
                IEnumerable<Type> types = EditorReflection.AllTypes();
                if (s_Drawers != null && ReferenceEquals(types, s_DrawersFrom)) return s_Drawers;
                s_DrawersFrom = types;
                s_Drawers = new List<(Type, bool, Type)>();
                foreach (Type t in types)
                {
                    if (!typeof(PropertyDrawer).IsAssignableFrom(t) || t.IsAbstract) continue;
                    foreach (CustomPropertyDrawer a in t.GetCustomAttributes(typeof(CustomPropertyDrawer), false))
                        if (a.m_Type != null) s_Drawers.Add((a.m_Type, a.m_UseForChildren, t));
                }
                return s_Drawers;
            }
        }

        static Type DrawerFor(Type target)
        {
            foreach (var d in Drawers) if (d.target == target) return d.drawer;
            for (Type b = target?.BaseType; b != null; b = b.BaseType)
                foreach (var d in Drawers) if (d.target == b && d.children) return d.drawer;
            return null;
        }

        // The drawer of a property: its field's attribute drawer, else its type's drawer (an array's elements, not the array).
        internal static PropertyDrawer GetDrawer(SerializedProperty property)
        {
            if (property == null || property.propertyPath == "m_Script") return null;
            FieldInfo field = property.Field;
            bool isWholeArray = property.isArray;
            if (field != null && !isWholeArray)
                foreach (PropertyAttribute a in field.GetCustomAttributes(typeof(PropertyAttribute), true).Cast<PropertyAttribute>())
                {
                    Type dt = DrawerFor(a.GetType());
                    if (dt != null) return Create(dt, field, a);
                }
            if (isWholeArray) return null;
            Type drawer = DrawerFor(property.ValueType);
            return drawer != null ? Create(drawer, field, null) : null;
        }

        static PropertyDrawer Create(Type t, FieldInfo f, PropertyAttribute a)
        {
            var d = (PropertyDrawer)Activator.CreateInstance(t, true);
            d.m_FieldInfo = f;
            d.m_Attribute = a;
            return d;
        }

        internal static GUIContent LabelOf(SerializedProperty property, GUIContent label) =>
            label ?? new GUIContent(property.displayName, property.tooltip);

        // Draws the property; true when it has children and is shown expanded.
        internal static bool Draw(Rect position, SerializedProperty property, GUIContent label, bool includeChildren)
        {
            if (property == null) throw new ArgumentNullException(nameof(property), "The property is null");
            label = LabelOf(property, label);
            string key = property.serializedObject.targetObject.GetInstanceID() + ":" + property.propertyPath;
            PropertyDrawer drawer = s_Drawing.Contains(key) ? null : GetDrawer(property);
            if (drawer != null)
            {
                s_Drawing.Add(key);
                try
                {
                    float h = drawer.GetPropertyHeight(property.Copy(), label);
                    drawer.OnGUI(new Rect(position.x, position.y, position.width, h), property.Copy(), label);
                }
                finally { s_Drawing.Remove(key); }
                return false;
            }
            return DrawDefault(property, label, includeChildren);
        }

        /// <summary>
        /// Nothing is laid out or rendered, unlike Unity, which draws a control in a rect: each
        /// field is recorded as label and value text, and a value the host entered for that label
        /// is written into the property.
        /// </summary>
        internal static bool DrawDefault(SerializedProperty property, GUIContent label, bool includeChildren)
        {
            bool hasChildren = property.isArray || property.propertyType == SerializedPropertyType.Generic;
            if (!hasChildren)
            {
                GuiHost.Field(GUIContent.TextOf(label), ValueText(property));
                if (Host.EditorHost.TryEntered(GUIContent.TextOf(label), out string text))
                {
                    Host.EditorHost.SetFromText(property, text);
                    GUI.changed = true;
                }
                return false;
            }
            GuiHost.Label(GUIContent.TextOf(label));
            bool expanded = property.isExpanded || GuiHost.OpenFoldouts;
            if (!expanded || !includeChildren) return expanded;
            EditorGUI.indentLevel++;
            try
            {
                foreach (SerializedProperty child in VisibleChildren(property)) Draw(default, child, null, true);
            }
            finally { EditorGUI.indentLevel--; }
            return expanded;
        }

        internal static IEnumerable<SerializedProperty> VisibleChildren(SerializedProperty property)
        {
            SerializedProperty it = property.Copy();
            string prefix = property.propertyPath.Length == 0 ? "" : property.propertyPath + ".";
            if (!it.NextVisible(true)) yield break;
            while (it.propertyPath.StartsWith(prefix, StringComparison.Ordinal))
            {
                yield return it.Copy();
                if (!it.NextVisible(false)) yield break;
            }
        }

        internal static string ValueText(SerializedProperty p)
        {
            if (p.propertyPath == "m_Script") return p.serializedObject.targetObject.GetType().Name;
            switch (p.propertyType)
            {
                case SerializedPropertyType.ObjectReference:
                    UnityEngine.Object o = p.objectReferenceValue;
                    return o != null ? o.name : "None";
                case SerializedPropertyType.Enum:
                    int i = p.enumValueIndex;
                    string[] names = p.enumDisplayNames;
                    return i >= 0 && i < names.Length ? names[i] : p.intValue.ToString();
                case SerializedPropertyType.Float:
                    return p.doubleValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
                default:
                    return Convert.ToString(p.Value, System.Globalization.CultureInfo.InvariantCulture) ?? "";
            }
        }

        // Height as the inspector computes it: one line, plus the children's lines when expanded.
        // A drawer that asks the height of its own property gets the default height, as when it draws it.
        internal static float Height(SerializedProperty property, GUIContent label, bool includeChildren)
        {
            string key = "height:" + property.serializedObject.targetObject.GetInstanceID() + ":" + property.propertyPath;
            PropertyDrawer drawer = s_Drawing.Contains(key) ? null : GetDrawer(property);
            if (drawer == null) return DefaultHeight(property, includeChildren);
            s_Drawing.Add(key);
            try { return drawer.GetPropertyHeight(property.Copy(), LabelOf(property, label)); }
            finally { s_Drawing.Remove(key); }
        }

        internal static float DefaultHeight(SerializedProperty property, bool includeChildren)
        {
            float h = EditorGUIUtility.singleLineHeight;
            bool hasChildren = property.isArray || property.propertyType == SerializedPropertyType.Generic;
            if (hasChildren && includeChildren && property.isExpanded)
                foreach (SerializedProperty child in VisibleChildren(property))
                    h += EditorGUIUtility.standardVerticalSpacing + Height(child, null, true);
            return h;
        }

        internal static void Reset() => s_Drawing.Clear();
    }
}
