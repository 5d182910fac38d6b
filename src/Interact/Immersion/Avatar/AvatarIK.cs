using UnityEngine;
using XdeNetwork;

namespace Interact.Immersion.Avatar
{
    /// <summary>
    /// The player's avatar driven by the tracked head and hands. CalibrateAvatar scales the skin
    /// so that the avatar's head is at the height of the tracked head; the hand hint values
    /// (0 to 1) are the weights with which the avatar's hands follow the tracked hands.
    /// </summary>
    public class AvatarIK : MonoBehaviour
    {
        /// <summary>
        /// The avatar's armature (the "Armature" child of the avatar).
        /// </summary>
        public Transform m_avatarSkin;

        [Tooltip("Tracked head (the headset camera)")]
        [SerializeField] private Transform m_head;

        [Tooltip("Head bone of the skin; found under the skin by its path when unset")]
        [SerializeField] private Transform m_avatarHead;

        [Range(0, 1)] public float m_leftHandHintValue;
        [Range(0, 1)] public float m_rightHandHintValue;

        [SerializeField] private bool m_isWoman;

        public bool IsWoman => m_isWoman;

        /// <summary>
        /// Records whether the skin is a woman's or a man's avatar.
        /// </summary>
        public void GenderCalibration(bool p_isWoman)
        {
            m_isWoman = p_isWoman;
        }

        /// <summary>
        /// Scales the skin uniformly so the avatar's head bone, measured from this object's
        /// height (the player's floor), is as high as the tracked head. Nothing happens without
        /// a skin, a tracked head or a head bone above the floor.
        /// </summary>
        [XdeRPC]
        public void CalibrateAvatar()
        {
            if (!m_avatarSkin || !m_head)
            {
                return;
            }

            if (!m_avatarHead)
            {
                m_avatarHead = m_avatarSkin.Find("Hips/Spine/Spine1/Spine2/Neck/Head");
            }
            if (!m_avatarHead)
            {
                return;
            }

            float t_floor = transform.position.y;
            float t_avatarHeight = m_avatarHead.position.y - t_floor;
            float t_userHeight = m_head.position.y - t_floor;
            if (t_avatarHeight <= 0 || t_userHeight <= 0)
            {
                return;
            }

            m_avatarSkin.localScale *= t_userHeight / t_avatarHeight;
        }
    }
}
