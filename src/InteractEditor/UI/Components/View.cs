/*
 * Shows or hides a template-built panel by switching its display style. The "show" UXML attribute
 * picks the starting state, and ReplaceBy lets one view hand visibility to another.
 */
using UnityEngine.UIElements;

namespace InteractEditor.UI.Components
{
    public class View : VisualComponent
    {
        protected class UxmlFactory : UxmlFactory<View, UxmlTraits> { }

        public class UxmlTraits : VisualElement.UxmlTraits
        {
            public override System.Collections.Generic.IEnumerable<UxmlChildElementDescription> uxmlChildElementsDescription
            {
                get { yield break; }
            }

            /// <summary>
            /// Read through GetValueFromBag in Init, so the attribute decides whether the view
            /// starts out shown.
            /// </summary>
            private UxmlBoolAttributeDescription m_show = new UxmlBoolAttributeDescription { name = "show" };

            public override void Init(VisualElement p_ve, IUxmlAttributes p_bag, CreationContext p_cc)
            {
                base.Init(p_ve, p_bag, p_cc);
                ((View)p_ve).Show(m_show.GetValueFromBag(p_bag, p_cc));
            }
        }

        public void Show(bool p_show)
        {
            // None removes the element from layout as well as from sight, and Flex puts it back.
            this.style.display = p_show ? DisplayStyle.Flex : DisplayStyle.None;
        }

        public void ReplaceBy(View p_newView)
        {
            // Hiding first means that ReplaceBy(this) ends with the view still shown.
            Show(false);
            p_newView.Show(true);
        }
    }
}
