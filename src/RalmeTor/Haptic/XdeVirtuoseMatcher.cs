/*
 * Runs inspector-configured callbacks when a chosen Virtuose device reports a matching button
 * event. While no device index is known, Update starts an async index read each frame. Once an
 * index is set, it is reset to -1 if the device or its component disappears, which triggers a
 * fresh read. ButtonChanged is subscribed only while the object is enabled.
 */
using RalmeTor.Core;
using RalmeTor.Core.Component;
using System;
using UnityEngine;

namespace RalmeTor.Haptic
{
    [AddComponentMenu("XDE/UI/Xde Virtuose Matcher")]
    public class XdeVirtuoseMatcher : MonoBehaviour
    {
        #region public
        [Serializable]
        public class XdeVirtuoseCallback : XdeDevice.XdeDeviceCallback
        {

        }
        #endregion

        #region unity-serializable
        [SerializeField]
        public XdeVirtuoseCallback[] callbacks = new XdeVirtuoseCallback[] { };
        #endregion

        #region inspector
        public XdeVirtuose device;
        #endregion

        #region private

        private int deviceIndex = -1;
        #endregion

        private void OnEnable()
        {
            XdeDevice.ButtonChanged += ButtonChanged;
        }

        private void OnDisable()
        {
            XdeDevice.ButtonChanged -= ButtonChanged;
        }

        async void ReadIndex()
        {
            // With no device assigned, the index stays -1 and no events match.
            if (device != null) deviceIndex = await device.GetDeviceIndexAsync();
            else deviceIndex = -1;
        }

        void Update()
        {
            if (deviceIndex == -1)
            {
                ReadIndex();
                return;
            }

            // Resetting to -1 makes the next Update read the index again, for example after the
            // device is reassigned.
            if (device == null || device.Component == null) deviceIndex = -1;
        }

        private void ButtonChanged(XdeDevice.DeviceType type, int deviceId, int button, XdeDevice.ButtonState state)
        {
            // Only virtuose events from the matched device index pass; while the index is -1 no
            // event matches, since events carry the device's own index.
            if (device == null || type != XdeDevice.DeviceType.VIRTUOSE || deviceId != deviceIndex) return;

            // Entries are checked in array order, and all matching callbacks run for a single
            // event.
            for (int i = 0; i < callbacks.Length; ++i)
            {
                var callback = callbacks[i];
                if (button == callback.buttonCode && state == callback.eventCode) callback.caller.Call();
            }
        }
    }
}
