/*
 * Wires a button to request an avatar height calibration. If no AvatarIK is assigned, Start finds
 * one under the PlayerInfo that contains this menu.
 */
using Interact.Immersion.Avatar;
using UnityEngine;
using UnityEngine.UI;
using XdeNetwork;

namespace Interact.Immersion.VRMenu
{
    public class CalibrateHeightMenuButton : MonoBehaviour
    {
        [SerializeField] private Button m_button;
        [SerializeField] private AvatarIK m_avatarIk;
        
        private void Start()
        {
            if (m_avatarIk == null)
            {
                // Requires a PlayerInfo among this object's ancestors; the first AvatarIK below it
                // is used.
                m_avatarIk = GetComponentInParent<PlayerInfo>().GetComponentInChildren<AvatarIK>();   
            }
            
            m_button.onClick.AddListener(CalibrateHeight);
        }

        private void CalibrateHeight()
        {
            // Calibration is sent as an RPC through the avatar's XdeIdentity with
            // XdeRPCMode.All, not called locally.
            m_avatarIk.GetComponent<XdeIdentity>().CallRPC(m_avatarIk.CalibrateAvatar, XdeRPCMode.All);
        }
    }
}
