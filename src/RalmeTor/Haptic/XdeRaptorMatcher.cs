/*
 * Runs configured callbacks when the static XdeDevice.ButtonChanged event reports a Raptor button
 * change from the chosen device. deviceIndex stays -1 until the index is fetched asynchronously,
 * and events whose deviceId doesn't match it are ignored. Update re-reads the index while it is -1
 * and resets it once the device or its UnityComponent disappears.
 */
using UnityEngine;
using xde.unity.math;
using RalmeTor.Core;
namespace RalmeTor.Haptic
{
    [AddComponentMenu("XDE/UI/Xde Raptor Matcher")]
    public class XdeRaptorMatcher : MonoBehaviour
    {
        [System.Serializable] public class XdeRaptorCallback : XdeDevice.XdeDeviceCallback { }

        public XdeRaptor device;
        [SerializeField] public XdeRaptorCallback[] callbacks = new XdeRaptorCallback[0];
        private int deviceIndex = -1;

        private void OnEnable()
        {
            XdeDevice.ButtonChanged += ButtonChanged;
        }

        private void OnDisable()
        {
            XdeDevice.ButtonChanged -= ButtonChanged;
        }

        private async void ReadIndex() => deviceIndex = device ? await device.GetDeviceIndexAsync() : -1;

        private void Update()
        {
            if (deviceIndex == -1)
            {
                ReadIndex();
                return;
            }
            if (!device || device.UnityComponent == null)
                deviceIndex = -1;
        }

        /// <summary>
        /// A callback fires only when both its buttonCode and its eventCode match, so several
        /// entries can share one button for different states.
        /// </summary>
        private void ButtonChanged(XdeDevice.DeviceType type, int deviceId, int button, XdeDevice.ButtonState state)
        {
            if (!device || type != XdeDevice.DeviceType.RAPTOR || deviceId != deviceIndex)
                return;
            foreach (var c in callbacks)
                if (c.buttonCode == button && c.eventCode == state)
                    c.caller.Call();
        }
    }
}
