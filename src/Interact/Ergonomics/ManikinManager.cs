/*
 * Switches a networked player between a full avatar GameObject and an ergonomic manikin made of a
 * body mesh and two optional hand meshes, by setting the avatar's active state and the manikin's
 * mesh visibility. The show and hide methods are marked as RPCs. In play mode, ToggleAvatar,
 * HidePlayer and ShowOnly send them through the XdeIdentity fetched in Awake, while outside play
 * mode ShowOnly calls them directly. Setting DefaultAvatar stores the mode and applies it at once.
 */
using UnityEngine;
using RalmeTor.Human;
using RalmeTor.Hand;
using XdeNetwork;

namespace Interact.Ergonomics
{
    [RequireComponent(typeof(XdeIdentity))]
    public class ManikinManager : MonoBehaviour
    {
        public enum AvatarModes
        {
            [InspectorName("Ergonomic manikin")]
            ERGO = 0,
            [InspectorName("Human avatar")]
            HUMAN = 1
        }

        [SerializeField]
        private GameObject          m_avatar;
        private XdeIdentity         m_xdeIdentity;

        /// <summary>
        /// Avatar choice. By default, player sets an ergonomic manikin
        /// </summary>
        [SerializeField, Tooltip("Default avatar displayed")]
        private AvatarModes         m_defaultAvatar = AvatarModes.ERGO;
        public AvatarModes DefaultAvatar
        {
            get
            {
                return m_defaultAvatar;
            }
            set
            {
                m_defaultAvatar = value;
                // In play mode this sends RPCs, so Awake must already have set m_xdeIdentity
                // before the setter runs.
                ShowOnly(value);
            }
        }

        [SerializeField]
        protected XdeFullBody       m_body;

        [SerializeField]
        private XdeParametricHand   m_leftHand;

        [SerializeField]
        private XdeParametricHand   m_rightHand;

        void Awake()
        {
            m_xdeIdentity = GetComponent<XdeIdentity>();
        }

        [XdeRPC]
        public void ToggleAvatar()
        {
            // Only the avatar's activeSelf is checked, and the manikin is set to the opposite
            // state: an inactive avatar is shown and the manikin hidden, otherwise the reverse.
            if (!m_avatar.activeSelf)
            {
                m_xdeIdentity.CallRPC(ShowAvatar);
                m_xdeIdentity.CallRPC(HideErgo);
            }
            else
            {
                m_xdeIdentity.CallRPC(HideAvatar);
                m_xdeIdentity.CallRPC(ShowErgo);
            }
        }

        [XdeRPC]
        public void HideAvatar()
        {
            m_avatar.SetActive(false);
        }

        [XdeRPC]
        public void ShowAvatar()
        {
            m_avatar.SetActive(true);
        }

        [XdeRPC]
        public void ShowErgo()
        {
            m_body.ShowMesh(true);
            // The hands may be left unassigned, which is why they are null-conditional; the body
            // has no such guard and must be assigned.
            m_leftHand?.ShowMesh(true);
            m_rightHand?.ShowMesh(true);
        }

        [XdeRPC]
        public void HideErgo()
        {
            m_body.ShowMesh(false);
            m_leftHand?.ShowMesh(false);
            m_rightHand?.ShowMesh(false);
        }

        /// <summary>
        /// Hides both representations at once, leaving the player invisible until a later show
        /// call.
        /// </summary>
        public void HidePlayer()
        {
            m_xdeIdentity.CallRPC(HideErgo);
            m_xdeIdentity.CallRPC(HideAvatar);
        }

        public void ShowOnly(AvatarModes p_mode)
        {
            // Outside play mode Awake has not run, so m_xdeIdentity is unset and the methods are
            // called locally instead of through RPCs.
            if (Application.isPlaying)
            {
                switch (p_mode)
                {
                    case AvatarModes.ERGO:
                        m_xdeIdentity.CallRPC(HideAvatar);
                        m_xdeIdentity.CallRPC(ShowErgo);
                        // Morphology is refreshed only when switching to the manikin, and only in
                        // play mode.
                        m_body.UpdateMorphology();
                        break;
                    case AvatarModes.HUMAN:
                        m_xdeIdentity.CallRPC(HideErgo);
                        m_xdeIdentity.CallRPC(ShowAvatar);
                        break;
                }
            }
            else
            {
                switch (p_mode)
                {
                    case AvatarModes.ERGO:
                        HideAvatar();
                        ShowErgo();
                        break;
                    case AvatarModes.HUMAN:
                        HideErgo();
                        ShowAvatar();
                        break;
                }
            }
        }

        [XdeRPC]
        public void ShowOnlyRPC()
        {
            // The RPC takes no argument, so each receiver applies its own stored DefaultAvatar
            // value.
            ShowOnly(DefaultAvatar);
        }
    }
}
