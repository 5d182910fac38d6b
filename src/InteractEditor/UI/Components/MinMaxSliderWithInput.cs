using JetBrains.Annotations;
using UnityEngine.UIElements;

namespace InteractEditor.UI.Components
{
    /// <summary>
    /// Component that brings a min-max slider and two text fields, alongside a label to describe what that would be for.
    /// </summary>
    public sealed class MinMaxSliderWithInput : VisualComponent
    {
        #region Protected classes
        // ReSharper disable once ClassNeverInstantiated.Local
        /// <summary>
        /// UI Factory.
        /// </summary>
        [UsedImplicitly]
        private class UxmlFactory : UxmlFactory<MinMaxSliderWithInput>
        {
            /// <inheritdoc />
            public override VisualElement Create(IUxmlAttributes p_bag, CreationContext p_cc)
            {
                // The UXML bag goes to the base class so that the name and label attributes can be
                // read in the constructor.
                return new MinMaxSliderWithInput(p_bag);
            }
        }
        #endregion
        
        #region Members
        /// <summary>
        /// These fields refer to children named minValue, maxValue, slider and label; any child
        /// that is missing leaves its field null.
        /// </summary>
        private IntegerField m_minValue;
        private IntegerField m_maxValue;
        private MinMaxSlider m_slider;
        private Label m_label;
        #endregion

        #region Accessors
        public IntegerField MinValue => m_minValue;

        public IntegerField MaxValue => m_maxValue;

        public MinMaxSlider Slider => m_slider;

        public Label Label => m_label;
        #endregion

        #region Constructor
        /// <summary>
        /// Public constructor.
        /// </summary>
        public MinMaxSliderWithInput()
        {
            //Setup elements.
            SetupElements();
        }

        /// <summary>
        /// Private constructor. The engine uses it on instanciating UI documents.
        /// </summary>
        /// <param name="p_attributes">Defined attributes on XML file.</param>
        private MinMaxSliderWithInput(IUxmlAttributes p_attributes)
            : base(p_attributes)
        {
            //Setup elements.
            SetupElements();

            //This to be able to set up min and max value via application or script.
            name = GetAttributeValue("name");

            // The label is applied only when the attribute is present; without it, the child label
            // keeps its own text.
            if(p_attributes.TryGetAttributeValue("label", out string l_label))
                m_label.text = l_label;
        }
        #endregion

        #region Functions
        /// <summary>
        /// Sets up callbacks and default values for content elements.
        /// </summary>
        private void SetupElements()
        {
            // Querying finds the child elements by name; nothing is created here.
            m_minValue = this.Query<IntegerField>("minValue");
            m_maxValue = this.Query<IntegerField>("maxValue");
            m_slider = this.Query<MinMaxSlider>("slider");
            m_label = this.Query<Label>("label");
        }
        #endregion
    }
}
