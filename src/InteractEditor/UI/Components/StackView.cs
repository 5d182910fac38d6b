using System.Collections.Generic;
using System.Linq;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace InteractEditor.UI.Components
{
    /// <summary>
    /// Basic builder managing collections of controls, which can be toggled.
    /// It is the same as the view class but not in one single direction.
    /// </summary>
    public class StackView : View
    {
        #region Protected classes
        /// <summary>
        /// UI Factory.
        /// </summary>
        protected class UxmlFactory : UxmlFactory<StackView, UxmlTraits> {}
        /// <summary>
        /// UI traits.
        /// </summary>
        protected class UxmlTraits : View.UxmlTraits
        {
            /// <summary>
            /// The current attribute sets the page shown when a refresh finds nothing selected.
            /// </summary>
            private readonly UxmlIntAttributeDescription m_current = new UxmlIntAttributeDescription { name = "current" };
            /// <inheritdoc />
            public override IEnumerable<UxmlChildElementDescription> uxmlChildElementsDescription
            {
                // No UXML children are declared, so pages are added in code.
                get { yield break; }
            }

            /// <inheritdoc />
            public override void Init(VisualElement p_ve, IUxmlAttributes p_bag, CreationContext p_cc)
            {
                base.Init(p_ve, p_bag, p_cc);

                ((StackView)p_ve).Initial = m_current.GetValueFromBag(p_bag, p_cc);
            }
        }
        #endregion

        #region Members
        /// <summary> Index of the currently selected item. Default to -1 if none and is forbidden. </summary>
        private int m_current;
        #endregion

        #region Constructor
        /// <summary>
        /// Public constructor.
        /// </summary>
        public StackView()
        {
            //Setup elements.
            SetupElements();
        }
        #endregion

        #region Accessors
        /// <summary>
        /// Fallback page index that Refresh uses when no page is selected; SetupElements sets it to
        /// 0 and UXML can override it.
        /// </summary>
        private int Initial
        {
            get;
            set;
        }

        /// <summary> Index of the currently selected item. Default to -1 if none and is forbidden. </summary>
        public int Current
        {
            // -1 means no page is visible.
            get => m_current;
            set
            {
                // Hide the currently selected element.
                if (m_current != -1)
                    ShowPage(m_current, false);

                // Set the new index and show it.
                m_current = value;
                // An index at or past the child count hides everything and resets to -1; a
                // negative value other than -1 is not caught and throws in ShowPage.
                if(m_current < childCount)
                    ShowPage(m_current, true);
                else
                    // Reset variable to floating value.
                    m_current = -1;
            }
        }
        #endregion

        #region Functions
        /// <summary>
        /// Refreshes this page (force an update).
        /// </summary>
        public void Refresh()
        {
            // The index is saved because HideAll resets m_current to -1.
            int l_current = m_current;
            
            // Hiding every child first clears pages added since the last selection, which would
            // otherwise keep their own display setting.
            HideAll();
            
            // With no page selected this falls back to Initial; for example, with three pages and
            // Initial at 1, the second page is shown.
            Current = l_current == -1 ? Initial : l_current;
        }

        /// <summary>
        /// Hides all the controls.
        /// </summary>
        private void HideAll()
        {
            // Reset before hiding so that the Current setter does not try to hide a page again.
            m_current = -1;
            foreach (VisualElement l_item in Children())
                l_item.style.display = DisplayStyle.None;
        }

        /// <summary>
        /// Sets up callbacks and default values for content elements.
        /// </summary>
        protected void SetupElements()
        {
            // Called from the constructor before any children exist, so only the state is reset
            // here.
            Initial = 0;
            HideAll();
        }

        /// <summary>
        /// Toggles the visibility of a specific control.
        /// </summary>
        /// <param name="p_index">Index of the control.</param>
        /// <param name="p_show">Should the control be visible.</param>
        private void ShowPage(int p_index, bool p_show)
        {
            // p_index is a position in the current child order, so adding, removing or moving
            // children changes which page an index refers to.
            Children().ToArray()[p_index].style.display = p_show ? DisplayStyle.Flex : DisplayStyle.None;
        }
        #endregion
    }
}
