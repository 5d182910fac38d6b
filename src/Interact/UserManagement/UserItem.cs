using System;
using UnityEngine;
using UnityEngine.UI;

namespace Interact.UserManagement
{
    /// <summary>
    /// One row in the user list: shows a profile's name and raises OnUserSelected when its toggle
    /// is turned on.
    /// </summary>
    public class UserItem : MonoBehaviour
    {
        [SerializeField] private Text m_name = null;

        [SerializeField] private Toggle m_toggle = null;

        private User m_user = null;

        public event EventHandler<User> OnUserSelected;

        public User User
        {
            get => m_user;
            set
            {
                m_user = value;
                m_name.text = m_user.name;
            }
        }

        private void Start()
        {
            m_toggle.onValueChanged.AddListener(SelectUser);
        }

        public void SetGroup(ToggleGroup p_group)
        {
            m_toggle.group = p_group;
            m_toggle.isOn = false;
        }

        private void SelectUser(bool p_value)
        {
            if (p_value)
            {
                OnUserSelected?.Invoke(this, m_user);
            }
        }
    }
}
