/*
 * Wraps a Virtuose haptic device as a Unity component, routing its operations through an injected
 * UCVirtuose that Zenject supplies with a ClientConfig before Register hands this behaviour over.
 * When that object is absent, getters return -1, UNKNOWN, an empty string, an empty array, zero or
 * null. Setters store the new value in the serialized field, mostly before forwarding, so
 * inspector settings persist offline. Update pushes a write each frame on the primary client, and
 * editor gizmos draw the speed-control sphere and the current force from the read-only status
 * displacements.
 */
using System;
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
using vector_double = xde_types.vector_double;
using vector_int = xde_types.vector_int;
using XdeNetwork;
using static RalmeTor.Core.XdeBehaviour;
using xde.client.haptic;
using vect3 = UnityEngine.Vector3;
using Vector3 = UnityEngine.Vector3;


namespace RalmeTor.Haptic
{
    [AddComponentMenu("XDE/Manipulation/Xde Haptic Device - Virtuose")]
    public class XdeVirtuose : XdeDevice
    {
        public enum Button
        {
            Button0, Button1, Button2, Button3, Button4, Button5, Button6, Button7, Button8, Button9, Button10, Button11,
            Button12, Button13, Button14, Button15
        }

        /// <summary>
        /// Values are explicit and skip 5, so a raw int from the device is cast directly. UNKNOWN
        /// is the local "not read yet" state, and SetIndexingModeAsync refuses it.
        /// </summary>
        public enum VIRT_INDEXING_MODE
        {
            UNKNOWN = -1,
            INDEXING_ALL = 0,
            INDEXING_TRANS = 1,
            INDEXING_NONE = 2,
            INDEXING_ALL_FORCE_FEEDBACK_INHIBITION = 3,
            INDEXING_TRANS_FORCE_FEEDBACK_INHIBITION = 4,
            INDEXING_ROT_FORCE_FEEDBACK_INHIBITION = 6,
            INDEXING_ROT = 7
        }

        /// <summary>
        /// Null until Zenject injects it; every device call is guarded by a check on it.
        /// </summary>
        [Inject] UCVirtuose m_virt;
        [Inject] ClientConfig m_config;

        [FormerlySerializedAs("master"), Tooltip("In multi-virtuoses setups, it may be required to specify the virtuose that will define the scheduling.")][HideInInspector] public XdeVirtuose conductor;

        [SerializeField, HideInInspector] public string address = "127.0.0.1:9012";
        [SerializeField, HideInInspector] public Vector3 baseFrame = new Vector3(270, 90, 0);

        /// <summary>
        /// Same four gains as on XdeRaptor; SetGainsAsync overwrites them, and GetGainsAsync fills
        /// them in the order kt, kr, bt, br.
        /// </summary>
        [HideInInspector, SerializeField, Min(0)] public double kt = 1500;
        [HideInInspector, SerializeField, Min(0)] public double kr = 20;
        [HideInInspector, SerializeField, Min(0)] public double bt = 3;
        [HideInInspector, SerializeField, Min(0)] public double br = 0.25;

        /// <summary>
        /// Draw renders the speed sphere and position marker only when the translation flag is set;
        /// the rotation flag alone passes Draw's outer test but adds nothing there.
        /// </summary>
        [SerializeField, HideInInspector] public bool speedControlTranslationActive = false;
        [SerializeField, HideInInspector] public bool speedControlRotationActive = false;

        public Transform observationFrame;

        [Tooltip("Activate if you are sure that the simulation fits in the given timestep")]
        public bool waitForFeedback = false;

        [Header("Configuration")]
        public double forceFactor = 1.0;
        public double speedFactor = 1.0;
        /// <summary>
        /// Draw uses this both as the wire-sphere radius and as the inside/outside threshold for
        /// the position marker.
        /// </summary>
        [SerializeField, HideInInspector, Min(0)] public double speedControlRadius = 0.2;
        [SerializeField, HideInInspector, Min(0)] public double speedControlAngle = 30;
        [SerializeField, HideInInspector] public double speedControlFactor = 1.0;

        public button_mode buttonMode = button_mode.DEFAULT;
        /// <summary>
        /// Stays UNKNOWN until RefreshIndexingMode, or a SetIndexingModeAsync that reaches the
        /// device, assigns it.
        /// </summary>
        public VIRT_INDEXING_MODE indexingMode = VIRT_INDEXING_MODE.UNKNOWN;

        [Header("Status"), ReadOnly] public XdeRaptor.PowerStatus power;
        [ReadOnly] public Wrench force;
        [ReadOnly] public float forceNorm;
        [ReadOnly] public float torqueNorm;
        /// <summary>
        /// Chooses which gizmo callback draws, so the gizmo appears either always or only when
        /// selected, and never twice.
        /// </summary>
        [HideInInspector, SerializeField] public bool alwaysDrawGizmos = false;

        /// <summary>
        /// Draw reads the positions of the first two; speedSphereCenter also anchors the force
        /// line.
        /// </summary>
        [ReadOnly] public Displacement speedSphereCenter = Displacement.identity;
        [ReadOnly] public Displacement virtuosePosition = Displacement.identity;
        [ReadOnly] public Displacement physicalPosition = Displacement.identity;

        [Inject]
        private void Register()
        {
            if(EnabledInHierarchy(this))
                m_virt.RegisterBehaviour(this);
        }

        /// <summary>
        /// Null when UCVirtuose or its client component is missing.
        /// </summary>
        public VirtuoseCartesian Component => m_virt?.ClientComponent;

        public override IUnityComponent UnityComponent => m_virt;

        public override long DeviceId => m_virt?.ClientComponent != null ? m_virt.GetDeviceId() : -1;

        /// <summary>
        /// Static and separate from XdeRaptor.AlarmRaised, so a listener for both device kinds must
        /// subscribe to each class's event.
        /// </summary>
        public delegate void AlarmHandler(DeviceType type, int deviceId, int errorCode, bool raised);
        public static event AlarmHandler AlarmRaised;
        public virtual void OnAlarmRaised(DeviceType type, int deviceId, int errorCode, bool raised) => AlarmRaised?.Invoke(type, deviceId, errorCode, raised);
        public async Task<int> GetDeviceIndexAsync() => m_virt == null || m_virt.ClientComponent == null ? -1 : await m_virt.GetVirtuoseIndex();
        public async Task<bool> IsConnectedAsync() => m_virt != null && m_virt.ClientComponent != null && await m_virt.IsConnected();
        public async void ConfigureSpeedControl() => await ConfigureSpeedControlAsync();
        public async Task ConfigureSpeedControlAsync()
        {
            if(m_virt != null)
                await m_virt.ConfigureSpeedControl();
        }

        public async void SetForceFactor(double forceFactor) => await SetForceFactorAsync(forceFactor);

        /// <summary>
        /// The factor is stored even without UCVirtuose, so the field shows the requested value
        /// whether or not a device received it.
        /// </summary>
        public async Task SetForceFactorAsync(double forceFactor)
        {
            this.forceFactor = forceFactor;
            if(m_virt != null) 
                await m_virt.SetForceFactor(forceFactor);
        }

        public async void SetSpeedFactor(double speedFactor) => await SetSpeedFactorAsync(speedFactor);

        public async Task SetSpeedFactorAsync(double speedFactor)
        {
            this.speedFactor = speedFactor;
            if (m_virt != null)
                await m_virt.SetSpeedFactor(speedFactor);
        }

        private void Reset()
        {
            observationFrame = Camera.main?.transform;
        }

        /// <summary>
        /// Same gating as on XdeRaptor: it writes only when this is the primary client and an
        /// observation frame is set.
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
        /// Unlike XdeRaptor's version, this ref overload is still callable; without UCVirtuose the
        /// caller's vector is left as it was.
        /// </summary>
        public void GetButtons(ref vector_int buttons) {
            if(m_virt != null)
                m_virt.GetButtons(ref buttons);
        }
        public int[] GetButtons() => m_virt == null ? new int[0] : m_virt.GetButtons();
        public async void SetGains(double kt, double kr, double bt, double br) => await SetGainsAsync(kt, kr, bt, br);

        public async Task SetGainsAsync(double kt, double kr, double bt, double br)
        {
            this.kt = kt;
            this.kr = kr;
            this.bt = bt;
            this.br = br;
            if (m_virt != null)
                await m_virt.SetGains(kt, kr, bt, br);
        }

        public async void GetGains() => await GetGainsAsync();

        /// <summary>
        /// Copies the first four entries of the reply in the order kt, kr, bt, br.
        /// </summary>
        public async Task GetGainsAsync()
        {
            if (m_virt == null)
                return;
            var gains = await m_virt.GetGains();
            kt = gains.data[0];
            kr = gains.data[1];
            bt = gains.data[2];
            br = gains.data[3];
        }

        /// <summary>
        /// Fire-and-forget helper that logs the axis count, which is 0 when UCVirtuose is absent.
        /// </summary>
        public async void GetNBAxes()
        {
            var n = await GetNBAxesAsync();
            Debug.Log("GetNBAxes " + n);
        }

        public async Task<int> GetNBAxesAsync() => m_virt == null ? 0 : await m_virt.GetNBAxes();

        /// <summary>
        /// These array getters return null rather than an empty array when UCVirtuose is absent, so
        /// unlike GetButtons callers must null-check.
        /// </summary>
        public double[] GetArticularPosition() => m_virt == null ? null : m_virt.GetArticularPosition();

        public double[] GetAdditionalData() => m_virt == null ? null : m_virt.GetAdditionalData();
        public double[] GetAnalogicData() => m_virt == null ? null : m_virt.GetAnalogicData();
        public double[] GetADCData() => m_virt == null ? null : m_virt.GetADCData();
        public async void ForceShiftButton(bool value) => await ForceShiftButtonAsync(value);

        public async Task ForceShiftButtonAsync(bool value)
        {
            if (m_virt != null)
                await m_virt.ForceShiftButton(value);
        }

        /// <summary>
        /// Stores whatever the device reports; the cast is unchecked, so an int such as 5 becomes
        /// an unnamed VIRT_INDEXING_MODE.
        /// </summary>
        public async void RefreshIndexingMode() => indexingMode = await GetIndexingModeAsync();
        public async Task<VIRT_INDEXING_MODE> GetIndexingModeAsync() => m_virt == null ? VIRT_INDEXING_MODE.UNKNOWN : (VIRT_INDEXING_MODE) await m_virt.GetIndexingMode();

        public async void SetIndexingMode(VIRT_INDEXING_MODE value) => await SetIndexingModeAsync(value);

        /// <summary>
        /// Rejects UNKNOWN and any unnamed value such as (VIRT_INDEXING_MODE)5 with a logged error.
        /// indexingMode changes only after the device call completes and only when UCVirtuose
        /// exists, so offline the field keeps its old value.
        /// </summary>
        public async Task SetIndexingModeAsync(VIRT_INDEXING_MODE value)
        {
            if (value == VIRT_INDEXING_MODE.UNKNOWN || !Enum.IsDefined(typeof(VIRT_INDEXING_MODE), value))
            {
                Debug.LogError("Invalid value");
                return;
            }
            if (m_virt != null)
            {
                await m_virt.SetIndexingMode((int)value);
                indexingMode = value;
            }
        }

        /// <summary>
        /// Flat lookup covering 0-4, 7, 100-113 and 200-207. Any other code, including 5 and 6,
        /// returns an empty string instead of XdeRaptor's "Unknown error", and no function-code
        /// decoding is done.
        /// </summary>
        public static string GetAlarmMessage(int value)
        {
            switch (value)
            {
                case 0: return "VIRT_ALARM_OVERHEAT";
                case 1: return "VIRT_ALARM_SATURATE";
                case 2: return "VIRT_ALARM_CALLBACK_OVERRUN";
                case 3: return "VIRT_ALARM_ERROR_POSITION";
                case 4: return "VIRT_ALARM_LOW_BATTERY";
                case 7: return "Safety stop (emergency stop pressed)";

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

                case 200: return "VIRT_BREAKDOWN_MOTOR_1";
                case 201: return "VIRT_BREAKDOWN_MOTOR_2";
                case 202: return "VIRT_BREAKDOWN_MOTOR_3";
                case 203: return "VIRT_BREAKDOWN_MOTOR_4";
                case 204: return "VIRT_BREAKDOWN_MOTOR_5";
                case 205: return "VIRT_BREAKDOWN_MOTOR_6";
                case 206: return "VIRT_BREAKDOWN_MOTOR_7";
                case 207: return "VIRT_BREAKDOWN_MOTOR_8";
                default: return "";
            }
        }

        /// <summary>
        /// OnDrawGizmos runs whether or not the object is selected, so it draws here only in always
        /// mode; OnDrawGizmosSelected covers the other mode.
        /// </summary>
        public void OnDrawGizmos()
        {
            if(alwaysDrawGizmos)
                Draw();
        }

        public void OnDrawGizmosSelected()
        {
            if(!alwaysDrawGizmos)
                Draw();
        }

        /// <summary>
        /// Saves Gizmos.color and restores it at the end, so later gizmo code keeps its own colour.
        /// </summary>
        private void Draw()
        {
            var tmp = Gizmos.color;
            vect3 center = speedSphereCenter.position;

            if (speedControlTranslationActive || speedControlRotationActive)
            {
                vect3 position = virtuosePosition.position;
                if (speedControlTranslationActive)
                {
                    Gizmos.color = Color.yellow;
                    Gizmos.DrawWireSphere(center, (float)speedControlRadius);
                    // The marker is red once the virtuose position lies farther than
                    // speedControlRadius from the sphere center, and green within it.
                    Gizmos.color = (center - position).magnitude > speedControlRadius ? Color.red : Color.green;
                    // Marker radius is a tenth of the control radius, capped at 0.05: a radius of
                    // 0.2 gives 0.02, and a radius of 1 gives 0.05.
                    Gizmos.DrawSphere(virtuosePosition.position, Math.Min(0.05f, (float)speedControlRadius / 10));
                }
            }

            Gizmos.color = Color.cyan;
            // The force vector is added unscaled to the sphere center, so the line's length equals
            // the force magnitude in world units.
            Gizmos.DrawLine(center, center + force.force);
            Gizmos.color = tmp;
        }
    }
}
