using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UIElements;

namespace InteractEditor.UI.Components
{
    /// <summary>
    /// Generic component that renders a footer menu with buttons.
    /// </summary>
    public sealed class ButtonsFooter : VisualComponent
    {
        #region Protected classes
        // ReSharper disable once ClassNeverInstantiated.Local
        /// <summary>
        /// UI Factory.
        /// </summary>
        [UsedImplicitly]
        private class UxmlFactory : UxmlFactory<ButtonsFooter>
        {
            /// <inheritdoc />
            public override VisualElement Create(IUxmlAttributes p_bag, CreationContext p_cc)
            {
                // The UXML bag goes to the base class, which makes the attributes read in
                // SetupElements available.
                return new ButtonsFooter(p_bag);
            }
        }
        #endregion
        
        #region Constants
        /// <summary>
        /// Attribute names the UXML must use: buttonsCount sets how many buttons are built,
        /// buttonName0, buttonName1 and so on name them, and focus is the index to focus.
        /// </summary>
        private const string BUTTONS_COUNT_ATTRIBUTE = "buttonsCount";
        private const string BUTTONS_NAME_PATTERN = "buttonName{i}";
        private const string BUTTONS_FOCUS_ATTRIBUTE = "focus";
        private const string BUTTONS_DEFAULT_NAME = "Default";
        #endregion

        #region Delegates
        public delegate void OnPressEnterEventHandler(int p_buttonIndex);
        #endregion

        /// <summary>
        /// Indexes of the buttons of a create/cancel footer (buttonName0, buttonName1).
        /// </summary>
        public enum ButtonType { CREATE = 0, CANCEL = 1 }
        
        #region Events
        /// <summary>
        /// On press enter event.
        /// </summary>
        public event OnPressEnterEventHandler onPressEnter;
        #endregion
        
        #region Members
        /// <summary>
        /// All available buttons.
        /// </summary>
        private readonly List<Button> m_buttons = new List<Button>();

        /// <summary>
        /// Currently focused button.
        /// </summary>
        private Button m_focusedButton;
        #endregion

        #region Constructor
        /// <summary>
        /// Public constructor.
        /// </summary>
        public ButtonsFooter()
        {
            //Setup elements.
            SetupElements();
        }

        /// <summary>
        /// Private constructor. The engine uses it on instanciating UI documents.
        /// </summary>
        /// <param name="p_attributes">Defined attributes on XML file.</param>
        private ButtonsFooter(IUxmlAttributes p_attributes)
            : base(p_attributes)
        {
            //Setup elements.
            SetupElements();
        }
        #endregion

        #region Functions
        /// <summary>
        /// Sets up callbacks and default values for content elements.
        /// </summary>
        private void SetupElements()
        {
            // A missing count builds no buttons; a value that is not an integer makes int.Parse
            // throw during construction.
            int buttonsCount = int.Parse(GetAttributeValue(BUTTONS_COUNT_ATTRIBUTE) ?? "0");

            // Buttons are added in index order, so index c matches buttonName{c},
            // GetButtonAtIndex(c) and the index given to onPressEnter.
            for (int c = 0; c < buttonsCount; c++)
            {
                //Getting button name attribute.
                string buttonName = GetButtonNameAttribute(c);
                
                //Creating button.
                Button button = new Button{text = buttonName ?? BUTTONS_DEFAULT_NAME, focusable = true};

                SetupButtonFocusEvents(button, c);
                
                m_buttons.Add(button);
                Add(button);
            }
            
            // Runs after all buttons exist so that the focus index can refer to any of them.
            FocusButton();
        }

        /// <summary>
        /// Focus the button that has been selected in the UI Builder.
        /// </summary>
        private void FocusButton()
        {
            //Getting focus button from UI Builder.
            if(!string.IsNullOrEmpty(GetAttributeValue(BUTTONS_FOCUS_ATTRIBUTE)) &&
               int.TryParse(GetAttributeValue(BUTTONS_FOCUS_ATTRIBUTE), out int l_focusIndex))
                schedule.Execute(_ => m_buttons[l_focusIndex].Focus());
        }

        /// <summary>
        /// Sets up button focus and enter events.
        /// </summary>
        /// <param name="p_button">Button that must be configured.</param>
        /// <param name="p_buttonIndex">Button index.</param>
        private void SetupButtonFocusEvents(Button p_button, int p_buttonIndex)
        {
            //Setup button focus events.
            p_button.RegisterCallback<FocusEvent>(p_event => m_focusedButton = (Button)p_event.target);

            //Setup enter action.
            p_button.RegisterCallback<KeyUpEvent>(p_event =>
            {
                // Return and keypad Enter are treated the same; stopping propagation keeps a
                // parent window from handling the same key a second time.
                if(p_event.keyCode is KeyCode.Return or KeyCode.KeypadEnter)
                {
                    onPressEnter?.Invoke(p_buttonIndex);
                    
                    p_event.StopImmediatePropagation();
                }
            });
        }

        /// <summary>
        /// Adds click event function to a specific button.
        /// </summary>
        /// <param name="button">Button for which the event needs to be set up for.</param>
        /// <param name="onClick">Action to be invoked.</param>
        public void AddOnClickActionTo(Button button, Action onClick)
        {
            //Validations.
            if(button is null || onClick is null)
                return;
            
            // Actions stack up: each call adds another handler and none are removed.
            button.clickable.clicked += onClick;
        }

        /// <summary>
        /// Returns buttons by index.
        /// </summary>
        /// <param name="index">Button index.</param>
        /// <returns>The respective button or null.</returns>
        public Button GetButtonAtIndex(int index)
        {
            // Negative indexes are not caught here and throw.
            return index >= m_buttons.Count ? null : m_buttons[index];
        }

        /// <summary>
        /// Gets the value of the buttonName<P_INDEX> attribute, or null if it's not defined on UI Builder.
        /// </summary>
        /// <param name="p_index">Button index.</param>
        /// <returns>Button name.</returns>
        private string GetButtonNameAttribute(int p_index)
        {
            // Negative indexes return null, which the caller shows as the default name.
            if(p_index < 0)
                return null;
            
            //The attribute name that must be used.
            var attributeName = BUTTONS_NAME_PATTERN.Replace("{i}", p_index.ToString());
            
            return GetAttributeValue(attributeName);
        }
        #endregion
    }
}
