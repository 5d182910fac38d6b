/*
 * Shows the alarm list of a Virtuose haptic device in a UI Text and logs it as an error. Start
 * hooks TestConnectionAsync onto the scene's post-configure event. Only when that finds the device
 * enabled and connected is configured set, and only then does Update refresh every updateInterval
 * seconds. Each refresh checks the connection again and writes one line per alarm, or clears the
 * label when there are none.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using RalmeTor.Core;
using xde_types.haptic;

namespace RalmeTor.Haptic
{
    [AddComponentMenu("XDE/Manipulation/Xde Virtuose Error Display")]
    public class XdeVirtuoseErrorDisplay : MonoBehaviour
    {
        #region editor properties
        public XdeVirtuose virtuose;
        public Text localGuiText;
        public float updateInterval = 0.5f;
        #endregion

        #region internal fields
        RalmeTor.Core.XdeScene scene;
        bool configured = false;

        float timeleft;
        #endregion

        #region monobehaviour callbacks
        void Reset()
        {
            scene = Core.XdeScene.Instance;

            virtuose = GetComponent<XdeVirtuose>();
            localGuiText = GetComponent<Text>();
        }


        void Start()
        {
            if (scene == null)
                scene = Core.XdeScene.Instance;

            // scene must be set by this point; Reset fills it in the editor, and the line above
            // covers the case where it was not set.
            scene.OnScenePostConfigure += TestConnectionAsync;

            if (virtuose == null)
                virtuose = GetComponent<XdeVirtuose>();
        }

        async Task TestConnectionAsync()
        {
            if (!XdeBehaviour.EnabledInHierarchy(virtuose)
                || !await virtuose.IsConnectedAsync())
                return;
            
            // Once set, configured stays true, so a later disconnection only makes refreshes
            // return an empty string.
            configured = true;
        }

        #endregion

        #region internal updating
        async Task<string> GetVirtuoseInfoAsync()
        {
            if (virtuose == null
                || !await virtuose.IsConnectedAsync()
                || !configured)
                return "";

            StringBuilder sb = new StringBuilder();

            // alarms
            xde_types.vector_int alarms = new xde_types.vector_int();
            var haptic = virtuose.UnityComponent as RalmeTor.Haptic.Component.UCVirtuose;
            if (haptic.UpdateAlarms(ref alarms))
            {
                int alarmNb = alarms.data.Count;
                for (int i = 0; i < alarmNb; i++)
                {
                    // Each line holds the device address, two spaces, the raw alarm code, a space
                    // and its message.
                    sb.Append(virtuose.address)
                        .Append("  ")
                        .Append(alarms.data[i])
                        .Append(" ")
                        .Append(XdeVirtuose.GetAlarmMessage(alarms.data[i]))
                        .Append("\n");
                }
            }
            return sb.ToString();
        }

        void OnDisable()
        {
            if (localGuiText != null)
                localGuiText.text = "";
        }

        async void RefreshGui()
        {
            string infos = await GetVirtuoseInfoAsync();


            if (localGuiText != null)
                localGuiText.text = infos;

            // While alarms persist, the same text is logged again at every refresh.
            if(!string.IsNullOrEmpty(infos))
                Debug.LogError(infos);
        }

        void Update()
        {
            if (configured)
            {
                timeleft -= Time.deltaTime;
                if (timeleft <= 0.0)
                {
                    timeleft = updateInterval;
                    RefreshGui();
                }
            }
        }
        #endregion
    }
}
