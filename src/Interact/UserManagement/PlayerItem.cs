/*
 * Shows one player as a selectable list entry: assigning PlayerInfo fills in the name, a device
 * label and up to three icons, and turning the entry's toggle on raises OnUserSelected with that
 * player. The owner places the toggle into a shared group through SetGroup, so entries in one
 * group switch each other off.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Interact.UserManagement
{
    public class PlayerItem : MonoBehaviour
    { // ========================================================================================
        #region INTERFACE ============================================================================
        [SerializeField] private Text m_name = null;

        [SerializeField] private Text m_playerType = null;

        [SerializeField] private Toggle m_toggle = null;

        /// <summary>
        /// Prefab cloned once per icon; m_options is the parent that receives the clones.
        /// </summary>
        [SerializeField] private GameObject m_option = null;

        [SerializeField] private GameObject m_options = null;

        [SerializeField] private Sprite m_hmdIcon = null;

        [SerializeField] private Sprite m_desktopIcon = null;

        [SerializeField] private Sprite m_caveIcon = null;

        [SerializeField] private Sprite m_handTrackingIcon = null;

        [SerializeField] private Sprite m_bodyTrackingIcon = null;

        private PlayerInfo m_playerInfo = null;

        public event EventHandler<PlayerInfo> OnUserSelected;

        /// <summary>
        /// Setting it rebuilds the display at once; RefreshInfo reads its members, so a null value
        /// throws.
        /// </summary>
        public PlayerInfo PlayerInfo
        {
            set
            {
                m_playerInfo = value;
                RefreshInfo();
            }
            get => m_playerInfo;
        }
        #endregion Interface =========================================================================

        #region MONO =================================================================================
        void Start()
        {
            // The listener is added in Start, so a toggle change before Start raises no event.
            m_toggle.onValueChanged.AddListener(SelectUser);
        }
        #endregion Mono ==============================================================================

        #region PROCESS ==============================================================================
        public void SetGroup(ToggleGroup p_group)
        {
            m_toggle.group = p_group;
            // Forces the entry off so joining a group never leaves it pre-selected.
            m_toggle.isOn = false;
        }

        private void SelectUser(bool p_value)
        {
            // Only the switch to on raises the event; turning off, including when another toggle
            // in the group takes over, is ignored.
            if (p_value)
            {
                OnUserSelected?.Invoke(this, m_playerInfo);
            }
        }

        private void RefreshInfo()
        {
            // Falls back to the GameObject name when the player has no label component.
            m_name.text = m_playerInfo.PlayerLabel != null ? m_playerInfo.PlayerLabel.Text
                                                           : m_playerInfo.gameObject.name;

            m_playerType.text = m_playerInfo.DisplayDevice switch
            {
                DisplayDevice.HMD => "VR",
                DisplayDevice.CAVE => "Cave",
                DisplayDevice.DESKTOP => "Desktop",
                _ => "Unknown Device"
            };

            // Each icon call is independent: e.g. a desktop player with hand tracking and no body
            // suit gets two icons, desktop and hand. Icons are added under m_options on every
            // refresh.
            InstantiateOption(GetSprite(m_playerInfo.DisplayDevice));
            InstantiateOption(GetSprite(m_playerInfo.HandTracking));
            InstantiateOption(GetSprite(m_playerInfo.BodyTracking));
        }

        private void InstantiateOption(Sprite p_icon)
        {
            // A null sprite from an unmatched enum value means no icon is created.
            if (p_icon != null)
            {
                var optionInstance = Instantiate(m_option, m_options.transform);
                var image = optionInstance.GetComponent<Image>();
                image.sprite = p_icon;
            }
        }

        private Sprite GetSprite(DisplayDevice p_device)
        {
            return p_device switch
            {
                DisplayDevice.HMD => m_hmdIcon,
                DisplayDevice.DESKTOP => m_desktopIcon,
                DisplayDevice.CAVE => m_caveIcon,
                _ => null
            };
        }

        private Sprite GetSprite(HandTracking p_hand)
        {
            return p_hand switch
            {
                HandTracking.HAND => m_handTrackingIcon,
                _ => null
            };
        }

        private Sprite GetSprite(BodyTracking p_body)
        {
            return p_body switch
            {
                BodyTracking.LSSUIT => m_bodyTrackingIcon,
                _ => null
            };
        }
        #endregion Process ===========================================================================
    }
}
