/*
 * Wraps a Raptor haptic device as a Unity component, forwarding its operations to an injected
 * UCRaptor that Zenject supplies with a ClientConfig; the injection-time Register call then hands
 * this behaviour to that UCRaptor. Accessors check UCRaptor, and for some calls its
 * ClientComponent too. When these are missing, the accessors return -1, an empty string, an empty
 * array, null or zero, or do nothing, so the component still works with no connection.
 * SetGainsAsync writes the serialized fields before forwarding, and each Task method has an async
 * void twin for fire-and-forget callers. GetAlarmMessage turns numeric alarm codes into readable
 * text.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Serialization;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using RalmeTor.Haptic.Component;
using Zenject;
using xde_types.haptic;
using Wrench = xde.unity.math.Wrench;
using Displacement = xde.unity.math.Displacement;
using Displacementd = xde.unity.math.Displacementd;
using vector_double = xde_types.vector_double;
using XdeNetwork;
using Vector3 = UnityEngine.Vector3;
using vector_int = xde_types.vector_int;

namespace RalmeTor.Haptic
{
    [AddComponentMenu("XDE/Manipulation/Xde Haptic Device - Raptor")]
    public class XdeRaptor : XdeDevice
    {
        /// <summary>
        /// Zenject injects this; until then it is null, which is why nearly every member checks it
        /// first.
        /// </summary>
        [Inject] UCRaptor m_virt;
        /// <summary>
        /// Only isPrimary is read here, and Update uses it to decide whether this instance sends
        /// writes.
        /// </summary>
        [Inject] ClientConfig m_config;

        /// <summary>
        /// FormerlySerializedAs keeps data saved under the older field name loading into this
        /// field; nothing in this class reads it.
        /// </summary>
        [FormerlySerializedAs("master"), HideInInspector] public XdeRaptor conductor;

        [SerializeField] [HideInInspector] public CONNECTION connection = CONNECTION.ETHERNET;
        [Tooltip("IP address of the device (for ethernet connection only)")] [HideInInspector] public string address = "127.0.0.1";
        [Tooltip("CIFX card number (Linux only) (for ethercat connection only)")] [HideInInspector] public int ethercatCard = 0;
        [Tooltip("CIFX card slot setting (for ethercat connection only)")] [HideInInspector] public int ethercatSlot = 1;
        [Tooltip("Offset on the bus (for ethercat connection only)")] [HideInInspector, SerializeField] public int ethercatOffset = 0;
        [HideInInspector] public string param = "c:/path/to/file.param";
        [HideInInspector] public bool connectAtStart = true;
        [SerializeField, HideInInspector] public Vector3 baseFrame = new Vector3(270, 90, 0);

        /// <summary>
        /// These four gains are overwritten by SetGainsAsync, and by GetGainsAsync in the order kt,
        /// kr, bt, br; Min(0) limits inspector entry to non-negative values.
        /// </summary>
        [HideInInspector, SerializeField, Min(0)] public double kt = 1500;
        [HideInInspector, SerializeField, Min(0)] public double kr = 20;
        [HideInInspector, SerializeField, Min(0)] public double bt = 3;
        [HideInInspector, SerializeField, Min(0)] public double br = 0.25;

        public Transform observationFrame;
        public Displacement tcpOffset;

        [Header("Configuration")]
        public double speedFactor = 1.0;

        public button_mode buttonMode = button_mode.DEFAULT;

        [Header("Status"), ReadOnly] public PowerStatus power;
        [ReadOnly] public AutomatonStatus automaton;
        [ReadOnly] public Wrench force;
        [ReadOnly] public float forceNorm;
        [ReadOnly] public float torqueNorm;

        /// <summary>
        /// Zenject runs this once the fields are filled. An instance that is disabled in the
        /// hierarchy at that moment is not registered with UCRaptor.
        /// </summary>
        [Inject]
        private void Register()
        {
            if(EnabledInHierarchy(this))
                m_virt.RegisterBehaviour(this);
        }

        public override IUnityComponent UnityComponent => m_virt;
        /// <summary>
        /// Returns -1 while there is no client component, the same sentinel that
        /// GetDeviceIndexAsync uses.
        /// </summary>
        public override long DeviceId => m_virt?.ClientComponent != null ? m_virt.GetDeviceId() : -1;

        public enum PowerStatus
        {
            NOPOWER,
            INHIBITED,
            DISINHIBITED,
            EMERGENCY_STOP,
            DEACTIVATED_UNTIL_POWER_BUTTON_RESET
        }

        public enum AutomatonStatus
        {
            NONE,
            CALIBRATION,
            IDLE,
            WAIT_POWER,
            INACTIVE,
            HOMING,
            ACTIVE,
            ERROR,
            BREAKDOWN
        }
        public enum Button
        {
            POWERBUTTON,
            DEADMANSWITCH,
            CLUTCH,
            TRIGGERLOCK,
            NEXT,
            ROTPLUS,
            ROTMINUS,
            STOP,
            WAIT,
            ELBOWPLUS,
            ELBOWMINUS,
            PRECISIONPLUS,
            PRECISIONMINUS,
            LEFT,
            RIGHT,
            FORCEHIGH,
            FORCELOW,
            FORCEMEDIUM,
            EXTSIGNAL1,
            EXTSIGNAL2
        }

        public enum CONNECTION
        {
            ETHERNET,
            ETHERCAT
        }

        /// <summary>
        /// Numbering starts at 3 and each later member adds one, so GetAlarmMessage can cast the
        /// hundreds part of a code straight to a member: 4 is Init, 12 is GetTriggerValue, 25 is
        /// SetCartesianSpeed. Inserting or reordering members changes the names printed for
        /// existing codes.
        /// </summary>
        private enum RAPTOR_FUNCTIONS
        {
            DefineSpecificFields = 3,
            Init,
            GetCalibrationStatus,
            ReadState,
            ActivateForceFeedback,
            DeactivateForceFeedback,
            StartCartesianPositionMode,
            StartJointPositionMode,
            Close,
            GetTriggerValue,
            GetPowerStatus,
            GetOperatorButton,
            ChangeCartesianGains,
            ForceCartesianPose,
            ChangeMovementScale,
            GetMaxCartesianGains,
            SendSetpoints,
            GetCartesianPose,
            GetCartesianSpeed,
            GetCartesianForce,
            GetJointAngles,
            SetCartesianPose,
            SetCartesianSpeed
        }

        /// <summary>
        /// The event is static, so a single subscription hears alarms raised through OnAlarmRaised
        /// on any Raptor instance; handlers tell instances apart by deviceId.
        /// </summary>
        public delegate void AlarmHandler(DeviceType type, int deviceId, int errorCode, bool raised);
        public static event AlarmHandler AlarmRaised;
        /// <summary>
        /// Virtual so a subclass can intercept it; the null-conditional invoke makes raising with
        /// no subscribers a no-op.
        /// </summary>
        public virtual void OnAlarmRaised(DeviceType type, int deviceId, int errorCode, bool raised) => AlarmRaised?.Invoke(type, deviceId, errorCode, raised);
        /// <summary>
        /// -1 means there is no client component yet; XdeRaptorMatcher keeps polling this until it
        /// gets another value.
        /// </summary>
        public async Task<int> GetDeviceIndexAsync() => m_virt == null || m_virt.ClientComponent == null ? -1 : await m_virt.GetVirtuoseIndex();
        public async Task<bool> IsConnectedAsync() => m_virt != null && m_virt.ClientComponent != null && await m_virt.IsConnected();
        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor; it defaults
        /// observationFrame to the main camera, which Update requires.
        /// </summary>
        private void Reset()
        {
            observationFrame = Camera.main?.transform;
        }

        /// <summary>
        /// Sends only on the primary client and only once an observation frame is set; otherwise
        /// the device gets no per-frame write.
        /// </summary>
        private void Update()
        {
            if (m_virt != null && m_config.isPrimary && observationFrame != null)
                m_virt.Write();
        }

        public async Task<string> GetVersionAsync() => m_virt == null ? "" : await m_virt.GetVersion();
        public async Task<string> GetControllerVersionAsync() => m_virt == null ? "" : await m_virt.GetControllerVersion();
        public async Task<string> GetDeviceInfoAsync() => m_virt == null ? "" : await m_virt.GetDeviceInfo();
        /// <summary>
        /// Obsolete with error set to true, so any call to this overload fails to compile and only
        /// the int[] version is usable.
        /// </summary>
        [Obsolete("Use int[] GetButtons() instead", true)]
        public void GetButtons(ref vector_int buttons)
        {
            if(m_virt != null)
                m_virt.GetButtons(ref buttons);
        }
        /// <summary>
        /// Returns a fresh empty array instead of null when unbound, so callers can iterate without
        /// a check.
        /// </summary>
        public int[] GetButtons() => m_virt == null ? new int[0] : m_virt.GetButtons();
        /// <summary>
        /// Because this is async void, callers cannot await it, and any exception surfaces on
        /// Unity's synchronization context; use SetGainsAsync when ordering matters.
        /// </summary>
        public async void SetGains(double kt, double kr, double bt, double br) => await SetGainsAsync(kt, kr, bt, br);

        /// <summary>
        /// The fields are written before the null check. Offline, the inspector therefore shows the
        /// requested gains; online, they are kept even if the device call then fails.
        /// </summary>
        public async Task SetGainsAsync(double kt, double kr, double bt, double br)
        {
            this.kt = kt;
            this.kr = kr;
            this.bt = bt;
            this.br = br;
            if(m_virt != null)
                await m_virt.SetGains(kt, kr, bt, br);
        }

        public async void GetGains() => await GetGainsAsync();

        /// <summary>
        /// The fields change only when the reply holds exactly four values; a three-element reply
        /// leaves all four old gains in place.
        /// </summary>
        public async Task GetGainsAsync()
        {
            if(m_virt == null)
                return;
            var gains = await m_virt.GetGains();
            if(gains == null || gains.data == null || gains.data.Count != 4)
                return;
            kt = gains.data[0];
            kr = gains.data[1];
            bt = gains.data[2];
            br = gains.data[3];
        }

        public double[] GetArticularPosition() => m_virt == null ? null : m_virt.GetArticularPosition();
        public double GetTrigger() => m_virt == null ? 0 : m_virt.GetTrigger();

        /// <summary>
        /// Discards the returned value; the refreshed offset is read back from tcpOffset.
        /// </summary>
        public async void RefreshTCPOffset() => await GetTCPOffsetAsync();

        /// <summary>
        /// Without a client component this returns the cached tcpOffset. Otherwise it fetches the
        /// device offset, passes it through Displacementd.CastAndNormalize, caches the result and
        /// returns it.
        /// </summary>
        public async Task<Displacement> GetTCPOffsetAsync()
        {
            if (m_virt == null || m_virt.ClientComponent == null)
                return tcpOffset;
            var offset = await m_virt.ClientComponent.call_get_tcp_offsetAsync();
            tcpOffset = Displacementd.CastAndNormalize(offset);
            return tcpOffset;
        }

        /// <summary>
        /// Offline, the offset is only cached and reported as success. Online, the cache is updated
        /// only when the device returns true, so a false result keeps the old offset.
        /// </summary>
        public async Task<bool> SetTCPOffsetAsync(Displacement offset)
        {
            if (m_virt == null || m_virt.ClientComponent == null)
            {
                tcpOffset = offset;
                return true;
            }
            var success = await m_virt.ClientComponent.call_set_tcp_offsetAsync(Displacementd.CastAndNormalize(offset));
            if (success)
                tcpOffset = offset;
            return success;
        }

        /// <summary>
        /// The start call's result is read as: negative means failure (logged as an error),
        /// positive means already connected (warning), zero means success with no log. With no
        /// client component it returns silently.
        /// </summary>
        public async Task ConnectAsync()
        {
            if (m_virt == null || m_virt.ClientComponent == null)
                return;
            var res = await m_virt.ClientComponent.call_startAsync();
            if (res < 0)
                Debug.LogError(name + " Fail to connect to the virtuose", this);
            else if (res > 0)
                Debug.LogWarning(name + " is already connected", this);
        }

        /// <summary>
        /// The stop call's result uses the same convention as ConnectAsync.
        /// </summary>
        public async Task DisconnectAsync()
        {
            if (m_virt == null || m_virt.ClientComponent == null)
                return;
            var res = await m_virt.ClientComponent.call_stopAsync();
            if (res < 0)
                Debug.LogError(name + " Fail to disconnect from the virtuose", this);
            else if (res > 0)
                Debug.LogWarning(name + " is already disconnected", this);
        }

        /// <summary>
        /// A code's hundreds part is the API function and its remainder the base alarm. Values
        /// below 300 come from fixed tables, and 499 and 599 have their own text. Any other value
        /// is rebuilt from its remainder plus the function name; for example, 1207 gives alarmCode
        /// 7 and function 12, producing "Safety stop (emergency stop pressed) during
        /// GetTriggerValue".
        /// </summary>
        public static string GetAlarmMessage(int value)
        {
            var alarmCode = value % 100;
            // value / 100 is already integer division truncating toward zero, so FloorToInt
            // receives a whole number.
            var apiFunctionCode = Mathf.FloorToInt(value / 100);
            if (apiFunctionCode == 0)
            {
                switch (value)
                {
                    case 0: return "No error";
                    case 1: return "[FATAL] NOT_CONNECTED";
                    case 2: return "[FATAL] WATCHDOG";
                    case 3: return "[FATAL] MEMORY ALLOCATION";
                    case 4: return "[FATAL] Hardware Breakdown";
                    case 5: return "Safety stop (dead man released)";
                    case 6: return "Safety stop (power button depressed)";
                    case 7: return "Safety stop (emergency stop pressed)";
                    default: return "Unknown error";
                }
            }
            if (apiFunctionCode == 1)
            {
                switch (value)
                {
                    case 100: return "VIRT_BOUND_LEFT_AXE_1";
                    case 101: return "VIRT_BOUND_RIGHT_AXE_1";
                    case 102: return "VIRT_BOUND_SUP_AXE_2";
                    case 103: return "VIRT_BOUND_INF_AXE_2";
                    case 104: return "VIRT_BOUND_SUP_AXE_3";
                    case 105: return "VIRT_BOUND_INF_AXE_3";
                    case 106: return "VIRT_BOUND_LEFT_AXE_4";
                    case 107: return "VIRT_BOUND_RIGHT_AXE_4";
                    case 108: return "VIRT_BOUND_SUP_AXE_5";
                    case 109: return "VIRT_BOUND_INF_AXE_5";
                    case 110: return "VIRT_BOUND_LEFT_AXE_6";
                    case 111: return "VIRT_BOUND_RIGHT_AXE_6";
                    case 112: return "VIRT_BOUND_INF_AXE_2_3";
                    case 113: return "VIRT_BOUND_SUP_AXE_2_3";
                    default: return "Unknown error";
                }
            }
            if (apiFunctionCode == 2)
            {
                switch (value)
                {
                    case 200: return "VIRT_BREAKDOWN_MOTOR_1";
                    case 201: return "VIRT_BREAKDOWN_MOTOR_2";
                    case 202: return "VIRT_BREAKDOWN_MOTOR_3";
                    case 203: return "VIRT_BREAKDOWN_MOTOR_4";
                    case 204: return "VIRT_BREAKDOWN_MOTOR_5";
                    case 205: return "VIRT_BREAKDOWN_MOTOR_6";
                    case 206: return "VIRT_BREAKDOWN_MOTOR_7";
                    case 207: return "VIRT_BREAKDOWN_MOTOR_8";
                    default: return "Unknown error";
                }
            }

            // These are tested before the generic path; otherwise 499 would become "Unknown error
            // during Init" and 599 "Unknown error during GetCalibrationStatus".
            if (value == 499) return "Init method failed (unknown error)";
            if (value == 599) return "Device not calibrated";

            StringBuilder sb = new StringBuilder();
            // For non-negative input the recursive call gets 0..99, so it resolves in the first
            // table; 300 gives "No error during DefineSpecificFields". A function number with no
            // enum member prints as digits, so 3105 gives "Safety stop (dead man released) during
            // 31".
            return sb.Append(GetAlarmMessage(alarmCode)).Append(" during " + (RAPTOR_FUNCTIONS)apiFunctionCode).ToString();
        }
    }
}
