// Stand-in for the Unity editor: editor UI Toolkit fields (ObjectField holding an object, PropertyField showing a serialized property).
using System;
using UnityEngine.UIElements;

namespace UnityEditor.UIElements
{
    public class ObjectField : BaseField<UnityEngine.Object>
    {
        public Type objectType { get; set; } = typeof(UnityEngine.Object);
        public bool allowSceneObjects { get; set; } = true;

        public ObjectField() : this(null) { }
        public ObjectField(string label) : base(label) { AddToClassList("unity-object-field"); }

        // A value of another type stands for nothing, as the field refuses it.
        public override void SetValueWithoutNotify(UnityEngine.Object newValue) =>
            base.SetValueWithoutNotify(newValue != null && objectType != null && !objectType.IsInstanceOfType(newValue) ? null : newValue);
    }

    public class PropertyField : VisualElement
    {
        internal readonly SerializedProperty m_Property;

        public string label { get; set; }
        public string bindingPath { get; set; }

        public PropertyField() { }
        public PropertyField(SerializedProperty property) : this(property, null) { }

        public PropertyField(SerializedProperty property, string label)
        {
            m_Property = property;
            this.label = label;
            bindingPath = property?.propertyPath;
        }
    }
}
