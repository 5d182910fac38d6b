// Stand-in for Unity's XR modules and packages (UnityEngine.XR, UnityEngine.XR.Management, UnityEngine.XR.OpenXR): no headset
// is present until the host connects one (UnityEngine.Host.HostXr); the OpenXR loader initializes only with a headset.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.XR
{
    /// <summary>
    /// Connected devices are kept in a static list filled by HostConnect, and each InputDevice
    /// holds only an id that every property read looks up again in that list. The manager settings
    /// make the first loader, in list order, whose Initialize succeeds the active one. The OpenXR
    /// loader succeeds only when a head-mounted device is in that list.
    /// </summary>
    [Flags]
    public enum InputDeviceCharacteristics : uint
    {
        None = 0,
        HeadMounted = 1 << 0,
        Camera = 1 << 1,
        HeldInHand = 1 << 2,
        HandTracking = 1 << 3,
        EyeTracking = 1 << 4,
        TrackedDevice = 1 << 5,
        Controller = 1 << 6,
        TrackingReference = 1 << 7,
        Left = 1 << 8,
        Right = 1 << 9,
        Simulated6DOF = 1 << 10
    }

    [Flags]
    public enum InputTrackingState : uint
    {
        None = 0,
        Position = 1 << 0,
        Rotation = 1 << 1,
        Velocity = 1 << 2,
        AngularVelocity = 1 << 3,
        Acceleration = 1 << 4,
        AngularAcceleration = 1 << 5,
        All = (1 << 6) - 1
    }

    public struct InputDevice : IEquatable<InputDevice>
    {
        readonly ulong m_DeviceId;

        internal InputDevice(ulong deviceId) { m_DeviceId = deviceId; }

        InputDevices.Record Record => InputDevices.Find(m_DeviceId);

        public bool isValid => Record != null;
        public string name => Record?.name;
        public string manufacturer => Record?.manufacturer;
        public InputDeviceCharacteristics characteristics => Record?.characteristics ?? InputDeviceCharacteristics.None;

        public bool Equals(InputDevice other) => m_DeviceId == other.m_DeviceId;
        public override bool Equals(object obj) => obj is InputDevice d && Equals(d);
        public override int GetHashCode() => m_DeviceId.GetHashCode();
        public static bool operator ==(InputDevice a, InputDevice b) => a.Equals(b);
        public static bool operator !=(InputDevice a, InputDevice b) => !a.Equals(b);
    }

    public static class InputDevices
    {
        internal sealed class Record
        {
            public ulong id;
            public string name;
            public string manufacturer;
            public InputDeviceCharacteristics characteristics;
        }

        static readonly List<Record> s_Devices = new List<Record>();
        static ulong s_NextId = 1;

        internal static Record Find(ulong id) => s_Devices.FirstOrDefault(r => r.id == id);

        // Devices having every one of the given characteristics.
        public static void GetDevicesWithCharacteristics(InputDeviceCharacteristics desiredCharacteristics, List<InputDevice> inputDevices)
        {
            if (inputDevices == null) throw new ArgumentNullException(nameof(inputDevices));
            inputDevices.Clear();
            inputDevices.AddRange(s_Devices.Where(r => (r.characteristics & desiredCharacteristics) == desiredCharacteristics).Select(r => new InputDevice(r.id)));
        }

        /// <summary>Stand-in only (not a Unity API): connects a device, as a runtime reporting a headset or controller would.</summary>
        public static InputDevice HostConnect(string name, string manufacturer, InputDeviceCharacteristics characteristics)
        {
            var record = new Record { id = s_NextId++, name = name, manufacturer = manufacturer, characteristics = characteristics };
            s_Devices.Add(record);
            return new InputDevice(record.id);
        }

        /// <summary>Stand-in only (not a Unity API): disconnects a device.</summary>
        public static void HostDisconnect(InputDevice device)
        {
            s_Devices.RemoveAll(r => new InputDevice(r.id) == device);
        }
    }
}

namespace UnityEngine.XR.Management
{
    public abstract class XRLoader : ScriptableObject
    {
        public virtual bool Initialize() => true;
        public virtual bool Start() => true;
        public virtual bool Stop() => true;
        public virtual bool Deinitialize() => true;
    }

    public abstract class XRLoaderHelper : XRLoader { }

    public sealed class XRManagerSettings : ScriptableObject
    {
        [SerializeField] List<XRLoader> m_Loaders = new List<XRLoader>();

        public bool isInitializationComplete { get; private set; }
        public XRLoader activeLoader { get; private set; }
        public IReadOnlyList<XRLoader> activeLoaders => m_Loaders;

        public bool TryAddLoader(XRLoader loader, int index = -1)
        {
            if (loader == null || m_Loaders.Contains(loader)) return false;
            if (index < 0 || index >= m_Loaders.Count) m_Loaders.Add(loader);
            else m_Loaders.Insert(index, loader);
            return true;
        }

        // The first loader that initializes becomes the active one.
        public void InitializeLoaderSync()
        {
            if (activeLoader != null)
            {
                Debug.LogWarning("XR Management has already initialized an active loader in this scene. Please make sure to stop all subsystems and deinitialize the active loader before initializing a new one.");
                return;
            }
            foreach (XRLoader loader in m_Loaders)
            {
                if (loader != null && loader.Initialize())
                {
                    activeLoader = loader;
                    break;
                }
            }
            if (activeLoader == null) Debug.LogWarning("No XR Loader could be initialized.");
            isInitializationComplete = true;
        }

        public void StartSubsystems() => activeLoader?.Start();
        public void StopSubsystems() => activeLoader?.Stop();

        public void DeinitializeLoader()
        {
            if (activeLoader != null)
            {
                activeLoader.Deinitialize();
                activeLoader = null;
            }
            isInitializationComplete = false;
        }
    }

    public class XRGeneralSettings : ScriptableObject
    {
        static XRGeneralSettings s_RuntimeSettingsInstance;

        [SerializeField] XRManagerSettings m_LoaderManagerInstance;
        /// <summary>
        /// This flag is only stored in this stub and nothing initializes the manager at startup,
        /// unlike XR Management, which initializes the loaders on load when it is set.
        /// </summary>
        [SerializeField] bool m_InitManagerOnStart = true;

        public static XRGeneralSettings Instance => s_RuntimeSettingsInstance;

        public XRManagerSettings Manager
        {
            get => m_LoaderManagerInstance;
            set => m_LoaderManagerInstance = value;
        }

        public bool InitManagerOnStart
        {
            get => m_InitManagerOnStart;
            set => m_InitManagerOnStart = value;
        }

        // The settings asset that is loaded becomes the runtime instance.
        void Awake() => s_RuntimeSettingsInstance = this;
    }
}

namespace UnityEngine.XR.OpenXR
{
    using System.Collections.Generic;
    using UnityEngine.XR.Management;

    public class OpenXRLoaderBase : XRLoaderHelper
    {
        bool m_Initialized;

        // The runtime initializes with a headset connected (the host's `xr connect`), and fails without one.
        public override bool Initialize()
        {
            var headsets = new List<InputDevice>();
            InputDevices.GetDevicesWithCharacteristics(InputDeviceCharacteristics.HeadMounted, headsets);
            return m_Initialized = headsets.Count > 0;
        }
        public override bool Start() => m_Initialized;
        public override bool Stop() => m_Initialized;
        public override bool Deinitialize()
        {
            m_Initialized = false;
            return true;
        }
    }

    public class OpenXRLoader : OpenXRLoaderBase { }

    public static class OpenXRRuntime
    {
        /// <summary>
        /// This always gives an empty array in this stub, whereas OpenXR gives the extensions that
        /// the running runtime enabled.
        /// </summary>
        public static string[] GetEnabledExtensions() => Array.Empty<string>();
    }
}
