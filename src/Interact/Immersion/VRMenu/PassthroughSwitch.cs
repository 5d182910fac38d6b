/*
 * Turns a target object on or off each time this component is enabled, depending on whether the
 * current headset is judged to support passthrough. The decision runs in order: a settings veto, a
 * check that OpenXR is active, a fallback flag when the headset name is unavailable, then
 * substring rules on the reported name, where the first match wins. Two helper methods log the
 * enabled OpenXR extensions and the result of an input device lookup, for diagnosis.
 */
using UnityEngine;
using UnityEngine.XR;
using UnityEngine.XR.OpenXR;

namespace Interact.Immersion.VRMenu
{
    public class PassthroughSwitch : MonoBehaviour
    {
        [SerializeField]
        private InteractSettingsProxy m_settings;

        [SerializeField]
        private GameObject m_target;

        [SerializeField]
        private bool m_allowUnknownDevice;

        [SerializeField]
        private bool m_allowQuest;

        protected void OnEnable()
        {
            // The check runs again on every enable, so a settings change takes effect the next
            // time the object is enabled.
            m_target.SetActive(this.SupportsPassthrough());
        }

        private bool SupportsPassthrough()
        {
            // The settings reference is optional; when it is absent, only device detection
            // decides.
            if (m_settings && !m_settings.Settings.AllowPassthrough)
            {
                return false;
            }

            if (!XRDeviceDetector.IsOpenXRActive())
            {
                Debug.LogWarning("Device detection failed, expected OpenXR loader");
                return false;
            }

            string t_headsetName = OpenXrExtensions.OpenXRFeatureSystemInfo.GetHeadsetName();

            if (t_headsetName == null)
            {
                Debug.LogWarning("Device detection failed, you should enable Get System Info feature group");
                // With no name available, the inspector flag decides instead of the name rules.
                return m_allowUnknownDevice;
            }

            // The first three checks match the lower-cased name, but the last two match the name
            // as reported, so case matters for them.
            string t_lowerHeadsetName = t_headsetName.ToLower();

            if (t_lowerHeadsetName.Contains("quest") || t_lowerHeadsetName.Contains("oculus"))
            {
                return m_allowQuest;
            }

            if (t_lowerHeadsetName.Contains("vive_eyes"))
            {
                return true;
            }

            if (t_lowerHeadsetName.Contains("lighthouse"))
            {
                return false;
            }

            if (t_headsetName.Contains("XR-3"))
            {
                return true;
            }

            if (t_headsetName.Contains("Vive OpenXR: Vive SRanipal"))
            {
                return true;
            }

            // Any name that no rule matches counts as unsupported.
            return false;
        }

        private void TestEnabledExtensions()
        {
            // Writes every enabled OpenXR extension to the log as one comma-separated line.
            string[] t_extensions = OpenXRRuntime.GetEnabledExtensions();
            Debug.Log(string.Join(", ", t_extensions));
        }

        private void TestInputDevice(InputDeviceCharacteristics p_characteristics)
        {
            // Logs the manufacturer and name of the device matched by the given characteristics,
            // or that no match was found.
            if (XRDeviceDetector.GetDevice(p_characteristics, out InputDevice t_result))
            {
                Debug.Log($"Device found for {p_characteristics}: manufacturer {t_result.manufacturer} name {t_result.name}");
            }
            else
            {
                Debug.Log($"Device not found for {p_characteristics}");
            }
        }
    }
}
