/*
 * Shows a status readout of a Raptor haptic device in a UI Text: a fixed header of version and
 * device information, then the live buttons, articular position and trigger value. Nothing is
 * shown until StartAsync, run from an inspector button in play mode, finds the device connected,
 * caches the header and sets configured. After that, Update refreshes the label every
 * updateInterval seconds through RefreshGui and GetDeviceInfoAsync. GetDeviceInfoAsync returns an
 * empty string whenever the device is missing or disconnected. Disabling the component clears the
 * label.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using RalmeTor.Core;

namespace RalmeTor.Haptic
{
    [AddComponentMenu("XDE/Manipulation/Xde Raptor Info Display")]
    public class XdeRaptorInfoDisplay : MonoBehaviour
    {
        #region editor properties
        [FormerlySerializedAs("virtuose")]
        public XdeRaptor device;
        public Text localGuiText;
        public float updateInterval = 0.5f;
        #endregion

        #region internal fields
        RalmeTor.Core.XdeScene scene;
        bool configured = false;
        string deviceInfo = "";
        float timeleft;
        #endregion

        #region monobehaviour callbacks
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

            // Without a Text there is nowhere to write, so the component turns itself off and
            // Update returns early.
            if (!localGuiText)
            {
                Debug.LogWarning("Xde Raptor button display needs a UI.Text component!");
                enabled = false;
            }
        }

        #endregion

        #region internal updating
        /// <summary>
        /// Update calls this without awaiting, so the label is set when the connection check and
        /// the reads finish, which can be frames later.
        /// </summary>
        async void RefreshGui()
        {
            if(localGuiText!=null)
                localGuiText.text = await GetDeviceInfoAsync();
        }

        void Update()
        {
            // configured becomes true only inside StartAsync.
            if (!enabled || !configured)
                return;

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

        #region interface
        [InspectorButton(nameof(StartAsync), BUTTON_CONDITION.PLAY_MODE)]
        public bool _start;
        /// <summary>
        /// The header is built once here; later refreshes reuse deviceInfo and only append live
        /// data.
        /// </summary>
        public async Task StartAsync()
        {
            if (!XdeBehaviour.EnabledInHierarchy(device))
                return;

            if (!await device.IsConnectedAsync())
                return;
            StringBuilder infos = new StringBuilder();
            infos.Append(await device.GetVersionAsync()).Append("\n");
            infos.Append(await device.GetControllerVersionAsync()).Append("\n");
            infos.Append(await device.GetDeviceInfoAsync()).Append("\n");
            infos.Append("\n");
            deviceInfo = infos.ToString();
            configured = true;
        }

        async Task<string> GetDeviceInfoAsync()
        {
            if (device == null
                || !await device.IsConnectedAsync()
                || !configured)
                return "";

            StringBuilder sb = new StringBuilder();
            sb.Append(deviceInfo);
            ReadButtonPort(ref sb);
            ReadAllData(ref sb);
            return sb.ToString();
        }
        void ReadButtonPort(ref StringBuilder sb)
        {
            if (device.buttonMode == xde_types.haptic.button_mode.NONE)
                return;
            sb.Append("Buttons (").Append(device.buttonMode).Append("): ");
            int[] buttons = device.GetButtons();
            // At most 20 button entries are read, and the indices of positive values are listed,
            // so values {0,1,0,1} give "1, 3, ". The message is written only for a null or empty
            // array.
            int N = buttons == null ? 0 : Mathf.Min(20, buttons.Length);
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
            var position = device.GetArticularPosition();
            var N = position == null ? 0 : position.Length;
            // The element count is written in brackets before the values, each with three
            // decimals, for example "[2] 0.125, 1.000, ".
            sb.Append('[').Append(N).Append("] ");
            for (int i = 0; i < N; i++)
            {
                sb.Append(position[i].ToString("F3")).Append(", ");
            }
            sb.Append("\n");

            double value;

            sb.Append("Trigger: ");
            value = device.GetTrigger();
            sb.Append(value.ToString("F3"));
            sb.Append("\n");
        }
        #endregion
    }
}
