// Stand-in for the Unity UI Toolkit package (UnityEngine.UIElements): UXML factories, traits and attribute descriptions, VisualTreeAsset and StyleSheet assets.
using System;
using System.Collections.Generic;
using System.Globalization;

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

    // A UXML layout asset. Its file is not parsed: cloning it adds nothing to the target.
    public class VisualTreeAsset : ScriptableObject
    {
        public void CloneTree(VisualElement target)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));
        }
    }

    // A USS style sheet asset, kept as a named object.
    public class StyleSheet : ScriptableObject
    {
    }
}
