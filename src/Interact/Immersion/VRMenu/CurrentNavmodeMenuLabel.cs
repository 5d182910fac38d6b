/*
 * Button label that shows the active navigation mode of a NavigationController and cycles that
 * mode when clicked. It stays subscribed to OnNavigationChanged while enabled, so the text
 * refreshes whenever the mode changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Interact.Immersion.VRMenu
{
    public class CurrentNavmodeMenuLabel: MonoBehaviour
    {
        [SerializeField]
        private Text m_text;
        [SerializeField]
        private Navigation.NavigationController m_navigationController;

        /// <summary>
        /// Start runs after the first OnEnable, so the serialized controller may already be
        /// subscribed; swapping unsubscribes it first to avoid stale or duplicate handlers.
        /// </summary>
        private void Start()
        {
            // Replaces the serialized reference with the one found under the parent player. It
            // is kept if none is found.
            var found = GetComponentInParent<PlayerInfo>()?.GetComponentInChildren<Navigation.NavigationController>();
            if (found && found != m_navigationController)
            {
                if (m_navigationController)
                {
                    m_navigationController.OnNavigationChanged -= UpdateText;
                }
                m_navigationController = found;
                m_navigationController.OnNavigationChanged += UpdateText;
            }
            // The lambda reads the field when clicked, so it uses whichever controller Start
            // settled on.
            GetComponent<Button>().onClick.AddListener(() => m_navigationController.CycleNavigation());
            UpdateText();
        }

        /// <summary>
        /// Subscribes on every enable and OnDisable removes the handler again, keeping at most one
        /// subscription per enabled period.
        /// </summary>
        private void OnEnable()
        {
            if (m_navigationController)
            {
                m_navigationController.OnNavigationChanged += UpdateText;
            }
            UpdateText();
        }

        private void OnDisable()
        {
            if (m_navigationController)
            {
                m_navigationController.OnNavigationChanged -= UpdateText;
            }
        }

        private void UpdateText()
        {
            if (m_navigationController != null)
            {
                m_text.text = "NAVIGATION MODE: " + m_navigationController.ActiveNavigationStrategy.ToUpper();
            }
        }
    }
}
