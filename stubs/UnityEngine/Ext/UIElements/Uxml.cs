// Stand-in for the Unity UI Toolkit package (UnityEngine.UIElements): UXML factories, traits and attribute descriptions, VisualTreeAsset and StyleSheet assets.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    public interface IUxmlAttributes
    {
        bool TryGetAttributeValue(string attributeName, out string value);
    }

    public struct CreationContext
    {
    }

    public class UxmlChildElementDescription
    {
        public UxmlChildElementDescription(Type t)
        {
            if (t == null) throw new ArgumentNullException(nameof(t));
        }
    }

    public abstract class UxmlAttributeDescription
    {
        public string name { get; set; }

        protected bool TryGetValueFromBag(IUxmlAttributes bag, out string value)
        {
            value = null;
            return bag != null && !string.IsNullOrEmpty(name) && bag.TryGetAttributeValue(name, out value);
        }
    }

    public abstract class TypedUxmlAttributeDescription<T> : UxmlAttributeDescription
    {
        public T defaultValue { get; set; }
        public abstract T GetValueFromBag(IUxmlAttributes bag, CreationContext cc);
    }

    public class UxmlStringAttributeDescription : TypedUxmlAttributeDescription<string>
    {
        public UxmlStringAttributeDescription() { defaultValue = string.Empty; }

        public override string GetValueFromBag(IUxmlAttributes bag, CreationContext cc) =>
            TryGetValueFromBag(bag, out string v) ? v : defaultValue;
    }

    public class UxmlIntAttributeDescription : TypedUxmlAttributeDescription<int>
    {
        public override int GetValueFromBag(IUxmlAttributes bag, CreationContext cc) =>
            TryGetValueFromBag(bag, out string v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;
    }

    public class UxmlBoolAttributeDescription : TypedUxmlAttributeDescription<bool>
    {
        public override bool GetValueFromBag(IUxmlAttributes bag, CreationContext cc) =>
            TryGetValueFromBag(bag, out string v) && bool.TryParse(v, out bool b) ? b : defaultValue;
    }

    public abstract class UxmlTraits
    {
        public virtual IEnumerable<UxmlChildElementDescription> uxmlChildElementsDescription
        {
            get { yield break; }
        }

        public virtual void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc) { }
    }

    public class UxmlFactory<TCreatedType, TTraits>
        where TCreatedType : VisualElement, new()
        where TTraits : UxmlTraits, new()
    {
        protected TTraits m_Traits = new TTraits();

        public virtual VisualElement Create(IUxmlAttributes bag, CreationContext cc)
        {
            var ve = new TCreatedType();
            m_Traits.Init(ve, bag, cc);
            return ve;
        }
    }

    public class UxmlFactory<TCreatedType> : UxmlFactory<TCreatedType, VisualElement.UxmlTraits>
        where TCreatedType : VisualElement, new()
    {
    }

    // A UXML layout asset: cloning it builds its elements (types found by their xml namespace and name, made through their
    // UxmlFactory when they have one, else with their name, classes, tooltip, text, label, binding path and value) under the target.
    public class VisualTreeAsset : ScriptableObject
    {
        internal string uxml; // the file's text, set by the asset database

        public void CloneTree(VisualElement target)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));
            if (string.IsNullOrEmpty(uxml)) return;
            foreach (XElement child in XDocument.Parse(uxml).Root.Elements())
                Build(child, target);
        }

        static void Build(XElement xml, VisualElement parent)
        {
            // Style and Template elements are skipped, so a layout's style sheet references and
            // templates have no effect here, unlike Unity, which adds the referenced sheets to the
            // element and lets Instance elements use the templates.
            if (xml.Name.LocalName == "Style" || xml.Name.LocalName == "Template") return;
            string typeName = xml.Name.NamespaceName.Length > 0 ? xml.Name.NamespaceName + "." + xml.Name.LocalName : xml.Name.LocalName;
            Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null)
                ?? throw new InvalidOperationException("UXML: no element type " + typeName);
            var bag = new Bag(xml.Attributes().ToDictionary(a => a.Name.LocalName, a => a.Value));
            Type factory = type.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault(t => t.Name == "UxmlFactory");
            VisualElement element;
            if (factory != null)
                element = (VisualElement)factory.GetMethod("Create").Invoke(Activator.CreateInstance(factory, true), new object[] { bag, new CreationContext() });
            else
            {
                element = (VisualElement)Activator.CreateInstance(type, true);
                new VisualElement.UxmlTraits().Init(element, bag, new CreationContext());
            }
            foreach (string property in new[] { "text", "label" })
                if (bag.TryGetAttributeValue(property, out string value))
                    type.GetProperty(property)?.SetValue(element, value);
            if (element is BindableElement bindable && bag.TryGetAttributeValue("binding-path", out string path)) bindable.bindingPath = path;
            // a number or toggle field's value attribute, its starting value (as UI Builder writes a field's default value)
            if (bag.TryGetAttributeValue("value", out string initial) && type.GetProperty("value") is PropertyInfo valueProperty && valueProperty.PropertyType.IsPrimitive)
                valueProperty.SetValue(element, Convert.ChangeType(initial, valueProperty.PropertyType, CultureInfo.InvariantCulture));
            foreach (XElement child in xml.Elements())
                Build(child, element);
            parent.Add(element);
        }

        sealed class Bag : IUxmlAttributes
        {
            readonly Dictionary<string, string> m_Values;
            public Bag(Dictionary<string, string> values) { m_Values = values; }
            public bool TryGetAttributeValue(string attributeName, out string value) => m_Values.TryGetValue(attributeName, out value);
        }
    }

    // A USS style sheet asset, kept as a named object.
    public class StyleSheet : ScriptableObject
    {
    }
}
