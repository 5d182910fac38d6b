using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace InteractEditor.UI.Components
{
    /// <summary>
    /// Help button (a standard button that is part of a parent board, so it won't necessarily have the correct styling).
    /// </summary>
    public class HelpButton : VisualComponent
    {
        /// <summary>
        /// UI Factory.
        /// </summary>
        protected class UxmlFactory : UxmlFactory<HelpButton, UxmlTraits> { }
        
        /// <summary>
        /// UI traits.
        /// </summary>
        protected class UxmlTraits : VisualElement.UxmlTraits
        {
            /// <summary>
            /// The href attribute is read from UXML and copied into Href in Init.
            /// </summary>
            private readonly UxmlStringAttributeDescription m_href = new UxmlStringAttributeDescription { name = "href" };

            /// <inheritdoc />
            public override IEnumerable<UxmlChildElementDescription> uxmlChildElementsDescription
            {
                // No UXML children are allowed.
                get { yield break; }
            }

            /// <inheritdoc />
            public override void Init(VisualElement p_ve, IUxmlAttributes p_bag, CreationContext p_cc)
            {
                // Href is assigned after the base Init, once the element has been created through
                // the parameterless constructor.
                base.Init(p_ve, p_bag, p_cc);
                ((HelpButton)p_ve).Href = m_href.GetValueFromBag(p_bag, p_cc);
            }
        }
        
        /// <summary>
        /// Text used when the queried button has none.
        /// </summary>
        private const string BUTTONS_DEFAULT_NAME = "Help";

        /// <summary>
        /// Parameterless constructor.
        /// </summary>
        public HelpButton()
        {
            // The button is looked up among existing children; a freshly constructed HelpButton
            // has none, so Button is null and the calls in SetupElements throw.
            SetupElements();
        }

        /// <summary>
        /// URL to open when pressed.
        /// </summary>
        public string Href { get; set; }
        
        /// <summary>
        /// Self button query.
        /// </summary>
        public Button Button { get; private set; }

        /// <summary>
        /// Sets up callbacks and default values for content elements.
        /// </summary>
        private void SetupElements()
        {
            Button = this.Q<Button>("helpButton");
            // Only a null text gets the default; an empty string is left as it is.
            Button.text ??= BUTTONS_DEFAULT_NAME;
            // The dark-skin help icon is picked for the Pro skin and the light one otherwise.
            Button.style.backgroundImage = EditorGUIUtility.isProSkin ? 
                EditorGUIUtility.Load("d__Help") as Texture2D : 
                EditorGUIUtility.Load("_Help") as Texture2D;
            // Href is read when the button is clicked, not when the handler is registered, so
            // setting it later from UXML still takes effect; an empty Href does nothing.
            Button.clicked += () => { if(!string.IsNullOrEmpty(Href)) Application.OpenURL(Href); };
        }

        /// <summary>
        /// Adds click event function to a specific button.
        /// </summary>
        /// <param name="p_button">Button for which the event needs to be set up for.</param>
        /// <param name="p_action">Action to be invoked.</param>
        public void AddOnClickActionTo(Button p_button, System.Action p_action)
        {
            //Validations.
            if( p_button is null || p_action is null)
                return;
            
            // The action is added to the given button, which does not have to be this component's
            // own button.
            p_button.clickable.clicked += p_action;
        }
    }
}
