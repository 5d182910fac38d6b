/*
 * Shows the alarm list of a Raptor haptic device in a UI Text and logs it as an error. While the
 * scene simulation is active, Update counts down a timer, and every updateInterval seconds
 * RefreshGui asks GetVirtuoseInfo to build the text from the alarms of the device's unity
 * component. An empty text clears the label and logs nothing.
 */
using System.Text;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using xde_types.haptic;

namespace RalmeTor.Haptic
{
    [AddComponentMenu("XDE/Manipulation/Xde Raptor Error Display")]
    public class XdeRaptorErrorDisplay : MonoBehaviour
    {
        #region editor properties
        /// <summary>
        /// Lets data saved under the field name virtuose load into this field.
        /// </summary>
        [FormerlySerializedAs("virtuose")]
        public XdeRaptor device;
        public Text localGuiText;
        public float updateInterval = 0.5f;
        #endregion

        #region internal fields
        RalmeTor.Core.XdeScene scene;
        float timeleft;
        #endregion

        #region monobehaviour callbacks
        /// <summary>
        /// Unity calls Reset in the editor when the component is added or reset, so the references
        /// are filled from the same GameObject.
        /// </summary>
        void Reset()
        {
            scene = Core.XdeScene.Instance;
            device = GetComponent<XdeRaptor>();
            localGuiText = GetComponent<Text>();
        }
        void Start()
        {
            if (scene == null)
                scene = Core.XdeScene.Instance;

            if (device == null)
                device = GetComponent<XdeRaptor>();
        }

        #endregion

        #region internal updating
        string GetVirtuoseInfo()
        {
            if (!Core.XdeBehaviour.EnabledInHierarchy(device))
                return "";

            StringBuilder sb = new StringBuilder();

            // alarms
            xde_types.vector_int alarms = new xde_types.vector_int();
            var haptic = device.UnityComponent as RalmeTor.Haptic.Component.UCRaptor;
            // The text is built only when UpdateAlarms reports success; otherwise the result stays
            // empty.
            if (haptic.UpdateAlarms(ref alarms))
            {
                int alarmNb = alarms.data.Count;
                if (alarmNb > 0)
                {
                    sb.Append(device.address)
                        .Append("\n");
                    for (int i = 0; i < alarmNb; i++)
                    {
                        var value = alarms.data[i];
                        // Codes of 300 or more are shown by their last two digits, so 305 shows as
                        // 5 and 42 stays 42; the message lookup still uses the full code.
                        var identifier = value >= 300 ? value % 100 : value;
                        sb.Append(identifier)
                            .Append(":")
                            .Append(XdeRaptor.GetAlarmMessage(value))
                            .Append("\n");
                    }
                }
            }
            return sb.ToString();
        }

        void OnDisable()
        {
            if (localGuiText != null)
                localGuiText.text = "";
        }

        void RefreshGui()
        {
            string infos = GetVirtuoseInfo();

            if (localGuiText != null)
                localGuiText.text = infos;

            if (!string.IsNullOrEmpty(infos))
                Debug.LogError(infos);
        }

        void Update()
        {
            if (scene.SimulationState != Core.SIMULATION_STATE.ACTIVE)
                return;

            // timeleft starts at zero, so the first active frame refreshes at once. With
            // updateInterval 0.5 and frames of 0.2 s, later refreshes then come on every third
            // frame (0.3, 0.1, -0.1).
            timeleft -= Time.deltaTime;
            if (timeleft <= 0.0)
            {
                timeleft = updateInterval;
                RefreshGui();
            }
        }
        #endregion
    }
}
