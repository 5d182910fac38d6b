/*
 * Shows a status readout of a Virtuose haptic device in a UI Text: a header of version and device
 * information, then the live buttons, articular position and three kinds of input data. Start
 * hooks PostConfigurationAsync onto the scene's post-configure event. Once that finds the device
 * enabled and connected, it caches the header and sets configured, and from then on Update
 * refreshes the label every updateInterval seconds. Each refresh checks the connection again and
 * yields an empty string if the device is missing or disconnected. Disabling the component clears
 * the label.
 */
using System;
using System.Threading.Tasks;
using System.Text;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using RalmeTor.Core;

namespace RalmeTor.Haptic
{
    [AddComponentMenu("XDE/Manipulation/Xde Virtuose Info Display")]
    public class XdeVirtuoseInfoDisplay : MonoBehaviour
    {
        #region editor properties
        public XdeVirtuose virtuose;
        public Text localGuiText;
        public float updateInterval = 0.5f;
        #endregion

        #region internal fields
        RalmeTor.Core.XdeScene scene;
        bool configured = false;
        string virtuoseInfo = "";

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

            scene.OnScenePostConfigure += PostConfigurationAsync;

            if (virtuose == null)
                virtuose = GetComponent<XdeVirtuose>();

            if (!localGuiText)
            {
                Debug.LogWarning("Xde Virtuose button display needs a UI.Text component!");
                // The post-configure handler stays subscribed, so configured may still be set, but
                // Update returns while the component is disabled.
                enabled = false;
            }
        }

        #endregion

        #region internal updating
        /// <summary>
        /// Update fires this without awaiting it, so the label changes when the reads complete,
        /// which can be frames later.
        /// </summary>
        async void RefreshGui()
        {
            if (localGuiText != null)
                localGuiText.text = await GetVirtuoseInfoAsync();
        }

        void Update()
        {
            if (!enabled || !configured)
                return;

            // timeleft starts at zero, so the first configured frame refreshes at once, and later
            // refreshes come every updateInterval seconds.
            timeleft -= Time.deltaTime;
            if (timeleft <= 0.0)
            {
                timeleft = updateInterval;
                RefreshGui();
            }
        }
        #endregion

        #region gui
        void OnDisable()
        {
            if (localGuiText != null)
                localGuiText.text = "";
        }
        #endregion

        async Task PostConfigurationAsync()
        {
            if (!XdeBehaviour.EnabledInHierarchy(virtuose)
                || !await virtuose.IsConnectedAsync())
                return;
            StringBuilder infos = new StringBuilder();
            // These awaits run in sequence, and the header is built only once; later refreshes
            // reuse virtuoseInfo.
            infos.Append(await virtuose.GetVersionAsync()).Append("\n");
            infos.Append(await virtuose.GetControllerVersionAsync()).Append("\n");
            infos.Append(await virtuose.GetDeviceInfoAsync()).Append("\n");
            infos.Append("\n");
            virtuoseInfo = infos.ToString();
            configured = true;
        }

        async Task<string> GetVirtuoseInfoAsync()
        {
            if (virtuose == null
                || !await virtuose.IsConnectedAsync()
                || !configured)
                return "";

            StringBuilder sb = new StringBuilder();
            sb.Append(virtuoseInfo);
            ReadButtonPort(ref sb);
            ReadAllData(ref sb);
            return sb.ToString();
        }
        void ReadButtonPort(ref StringBuilder sb)
        {
            if (virtuose.buttonMode == xde_types.haptic.button_mode.NONE)
                return;
            sb.Append("Buttons (").Append(virtuose.buttonMode).Append("): ");
            int[] buttons = virtuose.GetButtons();
            // At most 16 button entries are read, and the indices of positive values are listed,
            // so {1,0,1} gives "0, 2, ". The message appears only for a null or empty array.
            int N = buttons == null ? 0 : Mathf.Min(16, buttons.Length);
            if (N == 0)
                sb.Append("No button pressed");
            for (int i = 0; i < N; i++)
            {
                if (buttons[i] > 0)
                    sb.Append(i).Append(", ");
            }
            sb.Append("\n");
        }

        void ReadAllData(ref StringBuilder sb)
        {
            sb.Append("ArticularPosition: ");
            var position = virtuose.GetArticularPosition();
            var N = position == null ? 0 : position.Length;
            // Each block writes its element count in brackets, then the values with three
            // decimals, for example "[2] 0.500, 1.250, "; a null array gives "[0] ".
            sb.Append('[').Append(N).Append("] ");
            for (int i = 0; i < N; i++)
            {
                sb.Append(position[i].ToString("F3")).Append(", ");
            }
            sb.Append("\n");

            double[] values;

            // VIRTUOSE_TRIGGER_ADDITIONAL

            sb.Append(xde_types.haptic.trigger_input.ADDITIONAL_AXIS).Append(": ");
            // Each of the three blocks is headed by the name of a trigger_input value and filled
            // from the matching device read.
            values = virtuose.GetAdditionalData();
            N = values == null ? 0 : values.Length;
            sb.Append('[').Append(N).Append("] ");
            for (int i = 0; i < N; i++)
            {
                sb.Append(values[i].ToString("F3")).Append(", ");
            }
            sb.Append("\n");

            // VIRTUOSE_TRIGGER_ANALOGIC

            sb.Append(xde_types.haptic.trigger_input.ANALOGIC_INPUT).Append(": ");
            values = virtuose.GetAnalogicData();
            N = values == null ? 0 : values.Length;
            sb.Append('[').Append(N).Append("] ");
            for (int i = 0; i < N; i++)
            {
                sb.Append(values[i].ToString("F3")).Append(", ");
            }
            sb.Append("\n");

            // VIRTUOSE_TRIGGER_ADC

            sb.Append(xde_types.haptic.trigger_input.ADC_INPUT).Append(": ");
            values = virtuose.GetADCData();
            N = values == null ? 0 : values.Length;
            sb.Append('[').Append(N).Append("] ");
            for (int i = 0; i < N; i++)
            {
                sb.Append(values[i].ToString("F3")).Append(", ");
            }
            sb.Append("\n");
        }
    }
}
