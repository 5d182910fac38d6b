using UnityEngine;

namespace Interact.Immersion.VRMenu
{
    /// <summary>
    /// The VR menu as the tools that act on it see it: CloseMenu closes the menu, and
    /// ForcePointerInactive takes the menu pointers out of the event system (a laser grab sets it
    /// while it holds the hand) and puts them back when cleared.
    /// </summary>
    public class MenuController : MonoBehaviour
    {
        [SerializeField] private MenuManager m_menuManager;
        [SerializeField] private PointerRaycaster[] m_pointers = new PointerRaycaster[0];

        private bool m_forcePointerInactive;

        public bool ForcePointerInactive
        {
            get => m_forcePointerInactive;
            set
            {
                m_forcePointerInactive = value;
                foreach (PointerRaycaster t_pointer in m_pointers)
                {
                    if (t_pointer)
                    {
                        t_pointer.InRaycasterManager = !value;
                    }
                }
            }
        }

        public void CloseMenu()
        {
            if (!m_menuManager)
            {
                m_menuManager = GetComponentInChildren<MenuManager>(true);
            }
            m_menuManager.CloseMenu();
        }
    }
}
