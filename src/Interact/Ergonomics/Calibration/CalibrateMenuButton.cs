/*
 * Wires a UI button to player calibration. Start fills in any unassigned ErgoCalibration or
 * AvatarIK by searching under the nearest PlayerInfo ancestor, then registers the click listener.
 * On click, an ErgoCalibration takes priority and is enabled and run locally; without one, the
 * AvatarIK calibration is sent to the server as an RPC.
 */
using Interact.Immersion.Avatar;
using UnityEngine;
using UnityEngine.UI;
using XdeNetwork;

namespace Interact.Ergonomics.Calibration
{
    public class CalibrateMenuButton : MonoBehaviour
    {
        [SerializeField] private Button m_button;
        [SerializeField] private ErgoCalibration m_ergoCalibration;
        [SerializeField] private AvatarIK m_avatarIk;

        
        private void Start()
        {
            if (m_ergoCalibration == null)
            {
                // Both lookups go through PlayerInfo, so an unassigned field needs a PlayerInfo
                // ancestor; the result can still be null, which Calibrate checks.
                m_ergoCalibration = GetComponentInParent<PlayerInfo>().GetComponentInChildren<ErgoCalibration>();
            }
            if (m_avatarIk == null)
            {
                m_avatarIk = GetComponentInParent<PlayerInfo>().GetComponentInChildren<AvatarIK>();
            }
            
            m_button.onClick.AddListener(Calibrate);
        }

        /// <summary>
        /// Declared async void because a button listener cannot await; nothing waits on
        /// StartCalibration's result.
        /// </summary>
        private async void Calibrate()
        {
            if (m_ergoCalibration)
            {
                // The component is switched on before StartCalibration runs.
                m_ergoCalibration.enabled = true;
                await m_ergoCalibration.StartCalibration();
            }
            else if (m_avatarIk)
            {
                // The RPC is sent through the XdeIdentity on the AvatarIK's own GameObject, with
                // CalibrateAvatar run in server mode.
                XdeIdentity id = m_avatarIk.GetComponent<XdeIdentity>();
                id.CallRPC(m_avatarIk.CalibrateAvatar, XdeRPCMode.Server);
            }
        }
    }
}
