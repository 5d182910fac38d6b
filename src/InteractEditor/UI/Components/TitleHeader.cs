/*
 * Editor header component whose title text and right-hand button come from the UXML template that
 * the base constructor clones in. The optional "title" UXML attribute is written into that text
 * after construction, once the element lookups have already run.
 */
using UnityEngine.UIElements;

namespace InteractEditor.UI.Components
{
    public class TitleHeader : VisualComponent
    {
        private TextElement m_title;
        private Button m_rightButton;

        protected class UxmlFactory : UxmlFactory<TitleHeader, UxmlTraits> { }

        protected class UxmlTraits : VisualElement.UxmlTraits
        {
            /// <summary>
            /// Declares no allowed child element types for this element in UXML.
            /// </summary>
            public override System.Collections.Generic.IEnumerable<UxmlChildElementDescription> uxmlChildElementsDescription
            {
                get { yield break; }
            }

            private readonly UxmlStringAttributeDescription m_title = new UxmlStringAttributeDescription { name = "title" };

            /// <summary>
            /// Runs after the constructor has bound m_title, so setting Title here writes straight
            /// into the cloned template's text element.
            /// </summary>
            public override void Init(VisualElement p_ve, IUxmlAttributes p_bag, CreationContext p_cc)
            {
                base.Init(p_ve, p_bag, p_cc);
                ((TitleHeader)p_ve).Title = m_title.GetValueFromBag(p_bag, p_cc);
            }
        }

        public TitleHeader()
        {
            SetupElements();
        }

        public string Title
        {
            get { return m_title.text; }
            set { m_title.text = value; }
        }

        public Button RightButton
        {
            get { return m_rightButton; }
        }

        private void SetupElements()
        {
            // The implicit base constructor has already cloned the template into this element, so
            // these queries find the first TextElement and the first Button in it.
            m_title = this.Q<TextElement>();
            m_rightButton = this.Q<Button>();
        }
    }
}
