/*
 * Static XR queries: whether the active XR Management loader is OpenXR, and a lookup of the first
 * valid input device that has given characteristics.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;
using UnityEngine.XR.Management;

namespace Interact.Immersion
{
    public static class XRDeviceDetector
    {
        public static bool IsOpenXRActive()
        {
            XRLoader l_activeLoader = GetActiveLoader();
            return l_activeLoader != null && DetermineRuntimeKind(l_activeLoader) == XRRuntimeKind.OPEN_XR;
        }
        
        private static XRLoader GetActiveLoader()
        {
            // The null-conditional covers XR settings that have not been created; no manager or no
            // active loader yields null, so IsOpenXRActive returns false.
            XRManagerSettings l_manager = XRGeneralSettings.Instance?.Manager;
            return l_manager != null ? l_manager.activeLoader : null;
        }
        
        private static XRRuntimeKind DetermineRuntimeKind(XRLoader p_loader)
        {
            if (p_loader == null) return XRRuntimeKind.NONE;
            
            string l_typeName = p_loader.GetType().FullName ?? string.Empty;
            string l_typeShortName = p_loader.GetType().Name ?? string.Empty;
            // The loader is matched by type name, and a short-name match alone is enough, so a
            // class with that name in any namespace also counts as OpenXR.
            if (l_typeName == "UnityEngine.XR.OpenXR.OpenXRLoader" || l_typeShortName == "OpenXRLoader") return XRRuntimeKind.OPEN_XR;
            
            return XRRuntimeKind.OTHER;
        }

        public static bool GetDevice(InputDeviceCharacteristics p_characteristics, out InputDevice p_device)
        {
            List<InputDevice> l_devices = new List<InputDevice>();
            InputDevices.GetDevicesWithCharacteristics(p_characteristics, l_devices);

            // Returns the first valid match in the order the input system lists devices; with
            // none, p_device is default and the result is false.
            foreach (InputDevice l_device in l_devices)
            {
                if (l_device.isValid)
                {
                    p_device = l_device;
                    return true;
                }
            }
            p_device = default;
            return false;
        }
    }
}
