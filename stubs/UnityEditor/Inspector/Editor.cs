// Stand-in for the Unity editor: Editor (custom inspectors: targets, serializedObject, the default inspector, finding the editor of a type).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    /// <summary>
    /// Builds inspectors: CreateEditor picks the [CustomEditor] type that EditorTypeFor finds for
    /// the first target (else Editor itself), and the default inspector draws the visible
    /// properties of a serializedObject built on first use from all targets.
    /// </summary>
    public class Editor : ScriptableObject
    {
        Object[] m_Targets = new Object[0];
        SerializedObject m_SerializedObject;

        public static event Action<Editor> finishedDefaultHeaderGUI;

        public Object target
        {
            get => m_Targets.Length > 0 ? m_Targets[0] : null;
            set { m_Targets = new[] { value }; m_SerializedObject = null; }
        }

        public Object[] targets => m_Targets.ToArray();

        public SerializedObject serializedObject =>
            m_SerializedObject ?? (m_SerializedObject = m_Targets.Length > 0 && m_Targets.All(t => t != null) ? new SerializedObject(m_Targets) : null);

        public virtual void OnInspectorGUI() => DrawDefaultInspector();
        public virtual VisualElement CreateInspectorGUI() => null;
        /// <summary>
        /// Does nothing in this stub, unlike Unity, where it redraws the inspectors showing this
        /// editor.
        /// </summary>
        public void Repaint() { }

        // The header: the target's name, then whatever finishedDefaultHeaderGUI adds.
        public void DrawHeader()
        {
            GuiHost.Label(target != null ? target.name + " (" + target.GetType().Name + ")" : "");
            finishedDefaultHeaderGUI?.Invoke(this);
        }

        public bool DrawDefaultInspector() => DrawProperties(serializedObject, new string[0]);

        protected static void DrawPropertiesExcluding(SerializedObject obj, params string[] propertyToExclude) => DrawProperties(obj, propertyToExclude);

        static bool DrawProperties(SerializedObject obj, string[] excluded)
        {
            if (obj == null) return false;
            EditorGUI.BeginChangeCheck();
            foreach (SerializedProperty p in PropertyGUI.VisibleChildren(obj.GetIterator()))
                if (!excluded.Contains(p.name)) PropertyGUI.Draw(default, p, null, true);
            obj.ApplyModifiedProperties();
            return EditorGUI.EndChangeCheck();
        }

        // ---- creating editors ----
        // The [CustomEditor] type for an inspected type: the exact one, else one for a base type marked editorForChildClasses.
        internal static Type EditorTypeFor(Type inspected)
        {
            var editors = new List<(Type inspected, bool children, Type editor)>();
            foreach (Type t in EditorReflection.AllTypes())
            {
                if (!typeof(Editor).IsAssignableFrom(t) || t.IsAbstract) continue;
                foreach (CustomEditor a in t.GetCustomAttributes(typeof(CustomEditor), false))
                    if (a.m_InspectedType != null) editors.Add((a.m_InspectedType, a.m_EditorForChildClasses, t));
            }
            foreach (var e in editors) if (e.inspected == inspected) return e.editor;
            for (Type b = inspected.BaseType; b != null; b = b.BaseType)
                foreach (var e in editors) if (e.inspected == b && e.children) return e.editor;
            return null;
        }

        public static Editor CreateEditor(Object targetObject) => CreateEditor(new[] { targetObject }, null);
        public static Editor CreateEditor(Object targetObject, Type editorType) => CreateEditor(new[] { targetObject }, editorType);
        public static Editor CreateEditor(Object[] targetObjects) => CreateEditor(targetObjects, null);

        public static Editor CreateEditor(Object[] targetObjects, Type editorType)
        {
            if (targetObjects == null || targetObjects.Length == 0 || targetObjects[0] == null) return null;
            Type t = editorType ?? EditorTypeFor(targetObjects[0].GetType()) ?? typeof(Editor);
            var editor = (Editor)Cloner.Create(t);
            editor.m_Targets = targetObjects.ToArray();
            RunCreationMessages(editor);
            return editor;
        }
    }
}
