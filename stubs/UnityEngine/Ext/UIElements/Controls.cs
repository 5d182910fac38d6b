// Stand-in for the Unity UI Toolkit package (UnityEngine.UIElements): controls with their values; value changes fire ChangeEvent, buttons fire clicked.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public class TextElement : BindableElement
    {
        public static readonly string ussClassName = "unity-text-element";

        public TextElement() { AddToClassList(ussClassName); }

        public virtual string text { get; set; } = string.Empty;
    }

    public class Label : TextElement
    {
        public new static readonly string ussClassName = "unity-label";

        public Label() : this(string.Empty) { }
        public Label(string text)
        {
            AddToClassList(ussClassName);
            this.text = text;
        }
    }

    public class Clickable
    {
        /// <summary>
        /// Unlike Unity, where Clickable is a manipulator driven by pointer events, this stub class
        /// handles no events, so clicked runs only through SimulateClick.
        /// </summary>
        public Clickable(Action handler) { if (handler != null) clicked += handler; }

        public event Action clicked;

        // What a click on the owning element does.
        internal void SimulateClick() => clicked?.Invoke();
    }

    public class Button : TextElement
    {
        public new static readonly string ussClassName = "unity-button";
        Clickable m_Clickable;

        public Button() : this(null) { }

        public Button(Action clickEvent)
        {
            AddToClassList(ussClassName);
            focusable = true;
            clickable = new Clickable(clickEvent);
        }

        public Clickable clickable
        {
            get => m_Clickable;
            set => m_Clickable = value;
        }

        public event Action clicked
        {
            add
            {
                if (m_Clickable == null) m_Clickable = new Clickable(value);
                else m_Clickable.clicked += value;
            }
            remove
            {
                if (m_Clickable != null) m_Clickable.clicked -= value;
            }
        }
    }

    public class Image : VisualElement
    {
        public static readonly string ussClassName = "unity-image";

        public Image() { AddToClassList(ussClassName); }

        public Texture image { get; set; }
    }

    public enum HelpBoxMessageType { None = 0, Info = 1, Warning = 2, Error = 3 }

    public class HelpBox : VisualElement
    {
        public static readonly string ussClassName = "unity-help-box";

        public HelpBox() : this(string.Empty, HelpBoxMessageType.None) { }

        public HelpBox(string text, HelpBoxMessageType messageType)
        {
            AddToClassList(ussClassName);
            this.text = text;
            this.messageType = messageType;
        }

        public string text { get; set; }
        public HelpBoxMessageType messageType { get; set; }
    }

    // ---- fields ----
    public interface INotifyValueChanged<T>
    {
        T value { get; set; }
        void SetValueWithoutNotify(T newValue);
    }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (control is CallbackEventHandler handler)
            {
                handler.RegisterCallback(callback);
                return true;
            }
            return false;
        }
    }

    public abstract class BaseField<TValueType> : BindableElement, INotifyValueChanged<TValueType>
    {
        public static readonly string ussClassName = "unity-base-field";
        public static readonly string labelUssClassName = ussClassName + "__label";
        public static readonly string inputUssClassName = ussClassName + "__input";

        TValueType m_Value;

        protected BaseField(string label) : this(label, null) { }

        protected BaseField(string label, VisualElement visualInput)
        {
            AddToClassList(ussClassName);
            focusable = true;
            this.label = label;
            if (visualInput != null)
            {
                visualInput.AddToClassList(inputUssClassName);
                hierarchy.Add(visualInput);
            }
        }

        /// <summary>
        /// Unity creates and updates a Label child for this text; this stub only stores the string,
        /// so no label element appears in the hierarchy.
        /// </summary>
        public string label { get; set; }

        protected TValueType rawValue
        {
            get => m_Value;
            set => m_Value = value;
        }

        public virtual TValueType value
        {
            get => m_Value;
            set
            {
                if (EqualityComparer<TValueType>.Default.Equals(m_Value, value)) return;
                TValueType previous = m_Value;
                SetValueWithoutNotify(value);
                if (EqualityComparer<TValueType>.Default.Equals(previous, m_Value)) return;
                // Unity sends the ChangeEvent only while the field is attached to a panel; this
                // stub sends it even for detached fields, and skips it when SetValueWithoutNotify
                // leaves the stored value unchanged.
                using (ChangeEvent<TValueType> evt = ChangeEvent<TValueType>.GetPooled(previous, m_Value)) SendEvent(evt);
            }
        }

        public virtual void SetValueWithoutNotify(TValueType newValue) => m_Value = newValue;
    }

    public class TextField : BaseField<string>
    {
        public new static readonly string ussClassName = "unity-text-field";

        public TextField() : this(null) { }

        public TextField(string label) : base(label)
        {
            AddToClassList(ussClassName);
            SetValueWithoutNotify(string.Empty);
        }

        public string text
        {
            get => value;
            set => this.value = value;
        }

        public override void SetValueWithoutNotify(string newValue) => base.SetValueWithoutNotify(newValue ?? string.Empty);
    }

    public class IntegerField : BaseField<int>
    {
        public IntegerField() : this(null) { }
        public IntegerField(string label) : base(label) { AddToClassList("unity-integer-field"); }
    }

    public class FloatField : BaseField<float>
    {
        public FloatField() : this(null) { }
        public FloatField(string label) : base(label) { AddToClassList("unity-float-field"); }
    }

    public class DoubleField : BaseField<double>
    {
        public DoubleField() : this(null) { }
        public DoubleField(string label) : base(label) { AddToClassList("unity-double-field"); }
    }

    public class Toggle : BaseField<bool>
    {
        public new static readonly string ussClassName = "unity-toggle";

        public Toggle() : this(null) { }
        public Toggle(string label) : base(label) { AddToClassList(ussClassName); }

        /// <summary>
        /// Unity's Toggle shows this text through a Label it creates; here it is only stored.
        /// </summary>
        public string text { get; set; }
    }

    public class EnumField : BaseField<Enum>
    {
        public EnumField() : this(null, null) { }
        public EnumField(Enum defaultValue) : this(null, defaultValue) { }

        public EnumField(string label, Enum defaultValue = null) : base(label)
        {
            AddToClassList("unity-enum-field");
            if (defaultValue != null) Init(defaultValue);
        }

        public void Init(Enum defaultValue)
        {
            if (defaultValue == null) throw new ArgumentNullException(nameof(defaultValue));
            SetValueWithoutNotify(defaultValue);
        }
    }

    public abstract class BasePopupField<TValueType, TValueChoice> : BaseField<TValueType>
    {
        internal List<TValueChoice> m_Choices;

        protected BasePopupField(string label) : base(label) { m_Choices = new List<TValueChoice>(); }

        public virtual List<TValueChoice> choices
        {
            get => m_Choices;
            set => m_Choices = value ?? throw new ArgumentNullException(nameof(value));
        }
    }

    public class PopupField<T> : BasePopupField<T, T>
    {
        public new static readonly string ussClassName = "unity-popup-field";

        public PopupField() : this(null) { }
        public PopupField(string label = null) : base(label) { AddToClassList(ussClassName); }

        public PopupField(List<T> choices, int defaultIndex, Func<T, string> formatSelectedValueCallback = null, Func<T, string> formatListItemCallback = null)
            : this(null, choices, defaultIndex, formatSelectedValueCallback, formatListItemCallback) { }

        public PopupField(string label, List<T> choices, int defaultIndex, Func<T, string> formatSelectedValueCallback = null, Func<T, string> formatListItemCallback = null)
            : this(label)
        {
            this.choices = choices;
            if (defaultIndex >= m_Choices.Count) throw new ArgumentException($"Default Index {defaultIndex} is beyond the scope of possible value");
            index = defaultIndex;
        }

        public override T value
        {
            get => base.value;
            set
            {
                if (value != null && !m_Choices.Contains(value)) throw new ArgumentException($"Value {value} is not present in the list of possible values");
                base.value = value;
            }
        }

        public virtual int index
        {
            get => m_Choices.IndexOf(value);
            set
            {
                if (value >= 0 && value < m_Choices.Count) this.value = m_Choices[value];
                else this.value = default;
            }
        }
    }

    public class DropdownField : BasePopupField<string, string>
    {
        public new static readonly string ussClassName = "unity-base-dropdown-field";

        public DropdownField() : this(null) { }
        public DropdownField(string label) : base(label) { AddToClassList(ussClassName); }

        public DropdownField(string label, List<string> choices, string defaultValue, Func<string, string> formatSelectedValueCallback = null, Func<string, string> formatListItemCallback = null)
            : this(label)
        {
            this.choices = choices;
            SetValueWithoutNotify(defaultValue);
        }

        public virtual int index
        {
            get => m_Choices.IndexOf(value);
            set
            {
                if (value >= 0 && value < m_Choices.Count) this.value = m_Choices[value];
                else this.value = null;
            }
        }
    }

    public abstract class BaseSlider<TValueType> : BaseField<TValueType> where TValueType : IComparable<TValueType>
    {
        TValueType m_LowValue;
        TValueType m_HighValue;

        protected BaseSlider(string label, TValueType start, TValueType end) : base(label)
        {
            m_LowValue = start;
            m_HighValue = end;
        }

        public TValueType lowValue
        {
            get => m_LowValue;
            set
            {
                if (EqualityComparer<TValueType>.Default.Equals(m_LowValue, value)) return;
                m_LowValue = value;
                this.value = rawValue;
            }
        }

        public TValueType highValue
        {
            get => m_HighValue;
            set
            {
                if (EqualityComparer<TValueType>.Default.Equals(m_HighValue, value)) return;
                m_HighValue = value;
                this.value = rawValue;
            }
        }

        public override TValueType value
        {
            get => base.value;
            set => base.value = Clamp(value);
        }

        public override void SetValueWithoutNotify(TValueType newValue) => base.SetValueWithoutNotify(Clamp(newValue));

        // Clamps into the range whichever way round its ends are.
        TValueType Clamp(TValueType v)
        {
            TValueType lo = m_LowValue, hi = m_HighValue;
            if (lo.CompareTo(hi) > 0) (lo, hi) = (hi, lo);
            if (v.CompareTo(lo) < 0) return lo;
            if (v.CompareTo(hi) > 0) return hi;
            return v;
        }
    }

    public class SliderInt : BaseSlider<int>
    {
        public SliderInt() : this(null, 0, 10) { }
        public SliderInt(int start, int end) : this(null, start, end) { }
        public SliderInt(string label, int start = 0, int end = 10) : base(label, start, end) { AddToClassList("unity-slider-int"); }
    }

    public class MinMaxSlider : BaseField<Vector2>
    {
        public MinMaxSlider() : this(null, 0f, 10f, float.MinValue, float.MaxValue) { }

        public MinMaxSlider(string label, float minValue = 0f, float maxValue = 10f, float minLimit = float.MinValue, float maxLimit = float.MaxValue) : base(label)
        {
            AddToClassList("unity-min-max-slider");
            lowLimit = minLimit;
            highLimit = maxLimit;
            SetValueWithoutNotify(new Vector2(minValue, maxValue));
        }

        /// <summary>
        /// Unity's limit setters re-clamp the current value; these auto-properties do not, so the
        /// value is re-clamped only on the next SetValueWithoutNotify or value assignment.
        /// </summary>
        public float lowLimit { get; set; }
        public float highLimit { get; set; }

        public override void SetValueWithoutNotify(Vector2 newValue)
        {
            float lo = Mathf.Clamp(newValue.x, lowLimit, highLimit);
            float hi = Mathf.Clamp(newValue.y, lo, highLimit);
            base.SetValueWithoutNotify(new Vector2(lo, hi));
        }
    }

    // ---- list view ----
    public enum SelectionType { None = 0, Single = 1, Multiple = 2 }

    public class ListView : BindableElement
    {
        public static readonly string ussClassName = "unity-list-view";

        public ListView() { AddToClassList(ussClassName); }

        public IList itemsSource { get; set; }
        public Func<VisualElement> makeItem { get; set; }
        public Action<VisualElement, int> bindItem { get; set; }
        public SelectionType selectionType { get; set; } = SelectionType.Single;
        public float fixedItemHeight { get; set; } = 22f;

        // Makes one element per item of the source and binds it.
        public void RefreshItems()
        {
            // Unity's ListView keeps its items inside a ScrollView and creates only enough
            // elements for the visible rows, rebinding them as it scrolls; this stub clears its
            // own hierarchy and builds one element per source item, skipping any null from
            // makeItem.
            hierarchy.Clear();
            if (itemsSource == null || makeItem == null) return;
            for (int i = 0; i < itemsSource.Count; i++)
            {
                VisualElement item = makeItem();
                if (item == null) continue;
                hierarchy.Add(item);
                bindItem?.Invoke(item, i);
            }
        }
    }
}
