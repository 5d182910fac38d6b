using Interact.Immersion;
using UnityEngine.XR;

namespace OpenXrExtensions
{
    /// <summary>
    /// The "Get System Info" feature: the name of the headset as the OpenXR runtime reports it
    /// (the head-mounted device's name).
    /// </summary>
    public static class OpenXRFeatureSystemInfo
    {
        /// <summary>
        /// Null when no headset is reported.
        /// </summary>
        public static string GetHeadsetName()
        {
            return XRDeviceDetector.GetDevice(InputDeviceCharacteristics.HeadMounted, out InputDevice t_headset) ? t_headset.name : null;
        }
    }
}
