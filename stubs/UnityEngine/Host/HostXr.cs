// Stand-in only (not a Unity API): the host's XR headset and its two controllers, as an OpenXR runtime reports them.
// Connected, they are UnityEngine.XR.InputDevices and Input System devices (XRHMD, XRController with the LeftHand/RightHand
// usage), and the project's XR settings (XR Plug-in Management with the OpenXR loader) are loaded; their poses and
// controls are set here, and actions bound to them take the values on the next frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.XR;
using UnityEngine.XR;
using UnityEngine.XR.Management;
using UnityEngine.XR.OpenXR;
using XRInputDevice = UnityEngine.XR.InputDevice;

namespace UnityEngine.Host
{
    public static class HostXr
    {
        static readonly Dictionary<string, (XRInputDevice xr, TrackedDevice device)> s_Devices = new Dictionary<string, (XRInputDevice, TrackedDevice)>();

        public static IEnumerable<string> Devices => s_Devices.Keys;

        /// Connects a headset of that name and a left and a right controller ("head", "left", "right"), tracked at the origin.
        public static void Connect(string headsetName)
        {
            Disconnect();
            Add("head", headsetName, InputDeviceCharacteristics.HeadMounted | InputDeviceCharacteristics.TrackedDevice, InputSystem.InputSystem.AddDevice<XRHMD>(headsetName), null);
            const InputDeviceCharacteristics controller = InputDeviceCharacteristics.HeldInHand | InputDeviceCharacteristics.TrackedDevice | InputDeviceCharacteristics.Controller;
            Add("left", headsetName + " Left Controller", controller | InputDeviceCharacteristics.Left, InputSystem.InputSystem.AddDevice<XRController>(headsetName + " Left Controller"), InputSystem.CommonUsages.LeftHand);
            Add("right", headsetName + " Right Controller", controller | InputDeviceCharacteristics.Right, InputSystem.InputSystem.AddDevice<XRController>(headsetName + " Right Controller"), InputSystem.CommonUsages.RightHand);
            if (XRGeneralSettings.Instance == null)
            {
                // the project's XR settings, as InteractEditor's OpenXR settings installer leaves them: the OpenXR loader, not started at player start
                var settings = ScriptableObject.CreateInstance<XRGeneralSettings>();
                settings.Manager = ScriptableObject.CreateInstance<XRManagerSettings>();
                settings.Manager.TryAddLoader(ScriptableObject.CreateInstance<OpenXRLoader>());
                settings.InitManagerOnStart = false;
            }
        }

        static void Add(string key, string name, InputDeviceCharacteristics characteristics, TrackedDevice device, string usage)
        {
            if (usage != null) InputSystem.InputSystem.SetDeviceUsage(device, usage);
            HostInput.Set(device.isTracked, 1f);
            HostInput.Set(device.trackingState, (int)(InputTrackingState.Position | InputTrackingState.Rotation));
            HostInput.Set(device.deviceRotation, Quaternion.identity);
            if (device is XRHMD hmd) HostInput.Set(hmd.centerEyeRotation, Quaternion.identity);
            s_Devices[key] = (InputDevices.HostConnect(name, "Host", characteristics), device);
        }

        public static void Disconnect()
        {
            foreach ((XRInputDevice xr, TrackedDevice device) in s_Devices.Values)
            {
                InputDevices.HostDisconnect(xr);
                InputSystem.InputSystem.RemoveDevice(device);
            }
            s_Devices.Clear();
        }

        static TrackedDevice Device(string key) => s_Devices.TryGetValue(key, out var d) ? d.device
            : throw new ArgumentException("no XR device " + key + (s_Devices.Count == 0 ? " (none connected)" : " (devices: " + string.Join(", ", s_Devices.Keys) + ")"));

        /// Places a device (its pose in the tracking space).
        public static void SetPose(string key, Vector3 position, Quaternion rotation)
        {
            TrackedDevice device = Device(key);
            HostInput.Set(device.devicePosition, position);
            HostInput.Set(device.deviceRotation, rotation);
            if (device is XRHMD hmd)
            {
                HostInput.Set(hmd.centerEyePosition, position);
                HostInput.Set(hmd.centerEyeRotation, rotation);
            }
        }

        /// Moves a control: a button or axis by a number (1 pressed, 0 released), the thumbstick by "x,y". The trigger and the
        /// grip press their buttons past half travel, as the hardware does.
        public static void SetControl(string key, string controlName, string value)
        {
            InputControl control = Device(key).FindControl(controlName) ?? throw new ArgumentException(key + " has no control " + controlName);
            float[] numbers = value.Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            switch (control)
            {
                case AxisControl axis:
                    HostInput.Set(axis, numbers[0]);
                    if (Device(key).FindControl(controlName + "Pressed") is ButtonControl pressed) HostInput.Set(pressed, numbers[0] >= 0.5f ? 1f : 0f);
                    break;
                case Vector2Control stick:
                    HostInput.Set(stick, new Vector2(numbers[0], numbers.Length > 1 ? numbers[1] : 0f));
                    break;
                case IntegerControl integer:
                    HostInput.Set(integer, (int)numbers[0]);
                    break;
                default:
                    throw new ArgumentException(controlName + " is not a button, axis or stick");
            }
        }
    }
}
