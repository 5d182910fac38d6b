/*
 * Connects a Unity-side Virtuose behaviour to its haptic client component (m_icc). Create and
 * Configure copy the behaviour's settings into the client. Read pulls buttons, alarms, force,
 * positions, power and joint data each cycle, and Write pushes the observation frame back. Button
 * and alarm readings are compared with snapshots from the previous Read, so the behaviour is told
 * only about changes. Vectors filled by Read are kept in fields and reused, and the getters copy
 * out whatever the last Read left.
 */
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core;
using xde.unity.math;
using RalmeTor.Core.Component;
using RalmeTor.Haptic;
using static RalmeTor.Haptic.XdeRaptor;

namespace RalmeTor.Haptic.Component
{
    internal class UCVirtuose : UnityComponent<xde.client.haptic.VirtuoseCartesian, XdeVirtuose>, IDeviceComponent
    {
        /// <summary>
        /// Gives -1 whenever the manager is missing or the simulation is not active, so callers get
        /// an id only while the remote component exists.
        /// </summary>
        public long GetDeviceId()
        {
            if (m_manager == null || m_manager.SimulationState != SIMULATION_STATE.ACTIVE)
            {
                return -1;
            }

            return m_icc.getId();
        }

        /// <summary>
        /// Cached device index, where -1 means not yet fetched. Only GetVirtuoseIndex fills it, and
        /// it is the index passed with every button and alarm event, so events carry -1 until that
        /// method has succeeded.
        /// </summary>
        private int virtuoseIndex = -1;

        // Cache les arrays vector_int/vector_double entre cycles pour éviter les allocations
        // par frame dans read() (buttons, alarms, state, articularData, additionalData, etc.)
        private xde_types.vector_int buttons = new xde_types.vector_int();
        /// <summary>
        /// Button values as of the last reported change; its data stays null until the first
        /// UpdateButtons call takes a snapshot.
        /// </summary>
        private xde_types.vector_int previousButtons = new xde_types.vector_int();

        private xde_types.vector_int alarms = new xde_types.vector_int();
        private xde_types.pair_Displacementd_Twistd state = new xde_types.pair_Displacementd_Twistd();
        private xde_types.vector_double articularData = new xde_types.vector_double();
        private xde_types.vector_double additionalData = new xde_types.vector_double();
        private xde_types.vector_double analogicData = new xde_types.vector_double();
        private xde_types.vector_double adcData = new xde_types.vector_double();

        /// <summary>
        /// Alarm codes seen in the previous Read, used by SendAlarms to tell newly raised alarms
        /// from cleared ones.
        /// </summary>
        private List<int> previousAlarms = new List<int>();

        /// <summary>
        /// Once a connection query returns true it is not asked again until Destroy clears it.
        /// </summary>
        private bool isConnected = false;

        /// <summary>
        /// Reused buffer for joint angles in degrees, reallocated by GetArticularPosition only when
        /// the joint count changes.
        /// </summary>
        private List<double> articularDataList = null;



        public override void Create()
        {
            base.Create();
            m_icc.p_timestep = XdeScene.Instance.timeStep;
            m_icc.p_address = m_behaviour.address;
            isConnected = false;
        }

        public override void Configure()
        {
            m_icc.p_name = m_behaviour.name + "_virt_" + m_behaviour.GetInstanceID();
            // Only the rotation of the base frame is used, and the translation stays at the
            // default vector; baseFrame is read as Euler angles in degrees, as Quaternion.Euler
            // expects.
            m_icc.p_baseframe = new Displacementd(new Vector3d(), Quaterniond.CastAndNormalize(Quaternion.Euler(m_behaviour.baseFrame)));
            m_icc.p_button_mode = m_behaviour.buttonMode;
            m_icc.p_kr = m_behaviour.kr;
            m_icc.p_kt = m_behaviour.kt;
            m_icc.p_br = m_behaviour.br;
            m_icc.p_bt = m_behaviour.bt;
            m_icc.p_wait_for_feedback = m_behaviour.waitForFeedback;
            m_icc.p_force_factor = m_behaviour.forceFactor;
            m_icc.p_speed_factor = m_behaviour.speedFactor;
            m_icc.p_speed_control_translation_active = m_behaviour.speedControlTranslationActive;
            m_icc.p_speed_control_rotation_active = m_behaviour.speedControlRotationActive;
            // Converts degrees to radians: 90 gives 2π/360 × 90 ≈ 1.571.
            m_icc.p_speed_control_angle = (2 * Mathf.PI / 360) * m_behaviour.speedControlAngle;
            m_icc.p_speed_control_factor = m_behaviour.speedControlFactor;
            m_icc.p_speed_control_radius = m_behaviour.speedControlRadius;

            // A virtuose follows the conductor's client component only when the conductor is
            // enabled and is another behaviour; a conductor pointing at itself, or a disabled one,
            // leaves master null. The cast expects the conductor's Unity component to be a
            // UCVirtuose.
            m_icc.master = (m_behaviour.conductor.EnabledInHierarchy() && m_behaviour.conductor != m_behaviour) ? (m_behaviour.conductor.UnityComponent as UCVirtuose).ClientComponent : null;        //La conductrice renvoit elle-même
        }

        public override void Destroy()
        {
            // Resets the cached index, snapshots and connection flag so a later Create starts
            // fresh: the index is queried again, the next button read only takes a snapshot, and
            // all current alarms are reported as new.
            virtuoseIndex = -1;
            previousAlarms = new List<int>();
            previousButtons = new xde_types.vector_int();
            isConnected = false;
            base.Destroy();
        }

        /// <summary>
        /// Asks the device only while the index is unknown and the simulation is active; after one
        /// successful answer the cached value is returned without another remote call.
        /// </summary>
        public async Task<int> GetVirtuoseIndex()
        {
            if (virtuoseIndex == -1)
            {
                if (m_icc != null && m_manager != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
                {
                    virtuoseIndex = await m_icc.call_get_indexAsync();
                }
            }

            return virtuoseIndex;
        }

        public async Task<bool> IsConnected()
        {
            if (!isConnected)
            {
                isConnected = m_icc != null && await m_icc.call_is_connectedAsync();
            }

            return isConnected;
        }

        /// <summary>
        /// Pushes the behaviour's current speed-control settings to the client, converting the
        /// angle from degrees to radians as Configure does; the radius comes before the angle in
        /// this call.
        /// </summary>
        public async Task ConfigureSpeedControl()
        {
            if (m_icc == null)
            {
                return;
            }
            await m_icc.call_set_speed_controlAsync(m_behaviour.speedControlTranslationActive,
                m_behaviour.speedControlRotationActive, m_behaviour.speedControlRadius,
                (2 * Mathf.PI / 360) * m_behaviour.speedControlAngle, m_behaviour.speedControlFactor);
        }

        public async Task SetForceFactor(double forceFactor)
        {
            if (m_icc == null)
            {
                return;
            }
            await m_icc.call_set_force_factorAsync(forceFactor);
        }

        public async Task SetSpeedFactor(double speedFactor)
        {
            if (m_icc == null)
            {
                return;
            }
            await m_icc.call_set_speed_factorAsync(speedFactor);
        }

        public override void Read()
        {
            if (m_icc == null)
            {
                return;
            }

            // A read that leaves data null skips edge detection and keeps the previous snapshot.
            m_icc.read_buttons(ref buttons);
            if (buttons.data != null)
            {
                UpdateButtons(ref buttons);
            }

            m_icc.read_alarms(ref alarms);
            if (alarms.data != null)
            {
                SendAlarms(ref alarms);
            }

            m_icc.read_force(ref m_behaviour.force);
            // Example: a force of (3, 4, 0) gives forceNorm 5.
            m_behaviour.forceNorm = m_behaviour.force.force.magnitude;
            m_behaviour.torqueNorm = m_behaviour.force.torque.magnitude;

            // One local displacement serves both the sphere and physical position reads; each
            // result is stored in the behaviour before the next read reuses the local.
            Displacementd displacement = Displacementd.identity;
            m_icc.read_sphere_position(ref displacement);
            m_behaviour.speedSphereCenter = Displacementd.CastAndNormalize(displacement);

            // read_state() : position virtuelle + vitesse (pair<Displacementd, Twistd>)
            m_icc.read_state(ref state);
            // Only the displacement half of the state is used; the twist is ignored.
            m_behaviour.virtuosePosition = Displacementd.CastAndNormalize(state.first);

            m_icc.read_physical_position(ref displacement);
            m_behaviour.physicalPosition = Displacementd.CastAndNormalize(displacement);

            int powerInt = 0;  // lue via read_power()
            m_icc.read_power(ref powerInt);
            // The raw integer from the device is cast directly to PowerStatus.
            m_behaviour.power = (PowerStatus)powerInt;

            // These vectors are only stored here; the getters at the end of the class copy them
            // out on request.
            m_icc.read_q_articular(ref articularData);
            m_icc.read_q_additional(ref additionalData);
            m_icc.read_q_analogic(ref analogicData);
            m_icc.read_q_adc(ref adcData);
        }

        public override void Write()
        {
            // The observation frame's world pose is sent on every Write while one is assigned.
            if (m_icc != null && m_behaviour.observationFrame != null)
            {
                m_icc.write_observation_frame(Displacementd.FromTransformWorld(m_behaviour.observationFrame), false);
            }
        }

        void UpdateButtons(ref xde_types.vector_int buttons)
        {
            if (buttons.data == null || buttons.data.Capacity == 0)
            {
                return;
            }

            // First reading: store it as the baseline and return without events, so buttons
            // already held at start are not reported as pressed.
            if (previousButtons.data == null)
            {
                if (buttons.data.Capacity > 0)
                {
                    previousButtons.data = new ALMEDORList<int>(buttons.data.Capacity);
                    for (int i = 0; i < buttons.data.Count; i++)
                    {
                        previousButtons.data.Add(buttons.data[i]);
                    }
                }
                return;
            }
            else
            {
                // At most 16 buttons are compared. A press is a value above zero after zero or
                // less; a release is exactly zero after any nonzero value. Example: stored 0 and
                // read 1 gives PRESSED and stores 1, then read 0 gives RELEASED and stores 0. The
                // snapshot changes only on these edges.
                int nbButtons = Mathf.Min(16, buttons.data.Count);
                for (int i = 0; i < nbButtons; i++)
                {
                    if (buttons.data[i] > 0 && previousButtons.data[i] <= 0)
                    {
                        previousButtons.data[i] = buttons.data[i];
                        m_behaviour.OnButtonChanged(XdeDevice.DeviceType.VIRTUOSE, virtuoseIndex, i, XdeDevice.ButtonState.PRESSED);
                    }

                    if (buttons.data[i] == 0 && previousButtons.data[i] != 0)
                    {
                        previousButtons.data[i] = buttons.data[i];
                        m_behaviour.OnButtonChanged(XdeDevice.DeviceType.VIRTUOSE, virtuoseIndex, i, XdeDevice.ButtonState.RELEASED);
                    }
                }
            }
        }

        void SendAlarms(ref xde_types.vector_int alarms_)
        {
            // prevAlarms is the same list object as previousAlarms, so removals below also change
            // what Contains sees.
            List<int> prevAlarms = previousAlarms;

            // Example: previous {3, 5}, current {5, 7}. 7 is not in the list, so it is raised; 5
            // is found and removed; 3 remains and is reported cleared below; the list then becomes
            // {5, 7}.
            foreach (int val in alarms_.data)
            {
                if (!previousAlarms.Contains(val))
                {
                    m_behaviour.OnAlarmRaised(XdeDevice.DeviceType.VIRTUOSE, virtuoseIndex, val, true);
                }
                else
                {
                    prevAlarms.Remove(val);
                }
            }

            foreach (int val in prevAlarms)
            {
                m_behaviour.OnAlarmRaised(XdeDevice.DeviceType.VIRTUOSE, virtuoseIndex, val, false);
            }

            previousAlarms.Clear();
            foreach (int val in alarms_.data)
            {
                previousAlarms.Add(val);
            }
        }

        /// <summary>
        /// Reads alarms without diffing or events, so previousAlarms is not updated; the caller's
        /// argument is replaced by the cached alarms field only when data came back.
        /// </summary>
        public bool UpdateAlarms(ref xde_types.vector_int alarms_)
        {
            if (m_icc == null)
            {
                return false;
            }

            m_icc.read_alarms(ref alarms);

            if (alarms.data != null)
            {
                alarms_ = alarms;
                return true;
            }
            else
            {
                return false;
            }
        }

        public void GetButtons(ref xde_types.vector_int buttons)
        {
            buttons = this.buttons;
        }

        /// <summary>
        /// Buttons from the last Read as a new array, or an empty one if none were read.
        /// </summary>
        public int[] GetButtons()
        {
            if (buttons == null || buttons.data == null)
            {
                return new int[0];
            }
            return buttons.data.ToArray();
        }

        public async Task<string> GetVersion()
        {
            return await m_icc.call_get_versionAsync();
        }

        public async Task<string> GetControllerVersion()
        {
            return await m_icc.call_get_controller_versionAsync();
        }

        public async Task<string> GetDeviceInfo()
        {
            return await m_icc.call_get_device_infoAsync();
        }

        public async Task SetGains(double kt, double kr, double bt, double br)
        {
            if (m_icc == null)
            {
                return;
            }
            await m_icc.call_set_gainsAsync(kt, kr, bt, br);
        }

        public async Task<xde_types.vector_double> GetGains()
        {
            // Without a client component an empty gain vector is returned instead of null.
            return m_icc != null
                ? await m_icc.call_get_gainsAsync()
                : new xde_types.vector_double { data = new ALMEDORList<double>() };
        }

        public async Task<int> GetNBAxes()
        {
            return m_icc != null ? await m_icc.call_get_nb_axesAsync() : 0;
        }

        public async Task ForceShiftButton(bool value)
        {
            if (m_icc != null)
            {
                await m_icc.call_force_shift_buttonAsync(value);
            }
        }

        public async Task<int> GetIndexingMode()
        {
            return m_icc != null ? await m_icc.call_get_indexing_modeAsync() : -1;
        }

        public async Task SetIndexingMode(int value)
        {
            if (m_icc != null)
            {
                await m_icc.call_set_indexing_modeAsync(value);
            }
        }

        /// <summary>
        /// Converts the last Read's joint values from radians to degrees, so π/2 gives 90. The
        /// buffer is rebuilt only when the joint count differs and is otherwise overwritten in
        /// place; a new array is returned either way.
        /// </summary>
        public double[] GetArticularPosition()
        {
            if (articularData != null && articularData.data != null)
            {
                int count = articularData.data.Count;
                if (articularDataList == null || articularDataList.Count != count)
                {
                    // Allocation ou realloc uniquement si la taille a changé
                    articularDataList = new List<double>(count);
                    for (int i = 0; i < count; i++)
                    {
                        articularDataList.Add(articularData.data[i] * Mathf.Rad2Deg);
                    }
                }
                else
                {
                    for (int i = 0; i < count; i++)
                    {
                        articularDataList[i] = articularData.data[i] * Mathf.Rad2Deg;
                    }
                }
                return articularDataList.ToArray();
            }

            return new double[0];
        }

        /// <summary>
        /// This getter and the two below copy raw values from the last Read without unit
        /// conversion, giving an empty array when nothing was read.
        /// </summary>
        public double[] GetAdditionalData()
        {
            if (additionalData == null || additionalData.data == null)
            {
                return new double[0];
            }

            return additionalData.data.ToArray();
        }

        public double[] GetAnalogicData()
        {
            if (analogicData == null || analogicData.data == null)
            {
                return new double[0];
            }

            return analogicData.data.ToArray();
        }

        public double[] GetADCData()
        {
            if (adcData == null || adcData.data == null)
            {
                return new double[0];
            }

            return adcData.data.ToArray();
        }
    }
}
