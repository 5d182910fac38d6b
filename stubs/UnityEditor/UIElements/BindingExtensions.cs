// Stand-in for the Unity editor: binding UI Toolkit elements to a SerializedObject (text elements show their bindingPath property; refreshed each editor tick).
using System;
using System.Collections.Generic;
using UnityEngine.UIElements;

namespace UnityEditor.UIElements
{
    public static class BindingExtensions
    {
        static readonly List<(WeakReference<VisualElement> element, SerializedObject obj)> s_Bound = new List<(WeakReference<VisualElement>, SerializedObject)>();

        public static void Bind(this VisualElement element, SerializedObject obj)
        {
            if (element == null) throw new NullReferenceException("Bind: the element is null");
            s_Bound.Add((new WeakReference<VisualElement>(element), obj));
            Refresh(element, obj);
        }

        static void Refresh(VisualElement element, SerializedObject obj)
        {
            if (element is TextElement text && element is BindableElement b && !string.IsNullOrEmpty(b.bindingPath))
            {
                SerializedProperty p = obj.FindProperty(b.bindingPath);
                if (p != null) text.text = PropertyGUI.ValueText(p);
            }
            foreach (VisualElement child in element.hierarchy.Children()) Refresh(child, obj);
        }

        // The editor polls bound objects: elements show the current values.
        internal static void RefreshAll()
        {
            s_Bound.RemoveAll(x => !x.element.TryGetTarget(out VisualElement e) || x.obj.targetObject == null);
            foreach (var (weak, obj) in s_Bound.ToArray())
                if (weak.TryGetTarget(out VisualElement e)) Refresh(e, obj);
        }
    }
}
