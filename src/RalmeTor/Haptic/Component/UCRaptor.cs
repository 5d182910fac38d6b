/*
 * Drives a Raptor haptic device through its async client component m_icc. Create copies the
 * connection settings and Configure copies the control settings, gains and optional conductor link
 * to the client. Read runs each cycle and pulls buttons, alarms, force, trigger, automaton and
 * power state and joint angles. It turns button and alarm changes into behaviour events by diffing
 * against the values kept from the previous cycle. Write pushes the observation frame. Destroy
 * resets the cached index, the previous-cycle state and the connection flag, so a later run starts
 * fresh.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using xde;
using xde.client;
using xde.client.haptic;
using xde.unity;
using xde.unity.core;
using xde.unity.math;
using xde_types;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using RalmeTor.Core.Exceptions;
using RalmeTor.Haptic.Component;
using RalmeTor.Utils;

namespace RalmeTor.Haptic.Component
{
    /// <summary>
    /// Asynchronous component of the XdeRaptor object
    /// </summary>
    internal class UCRaptor : UnityComponent<RaptorCartesian, XdeRaptor>, IDeviceComponent
    {
        public long GetDeviceId()
        {
            // Returns -1 unless a manager exists and the simulation is active; otherwise the id
            // comes from the client component.
            if (this.m_manager == null || this.m_manager.SimulationState != SIMULATION_STATE.ACTIVE) return -1;
            return this.m_icc.getId();
        }

        #region ICComponent

        public override void Create()
        {
            // base.Create runs first, and the connection parameters are then copied from the
            // behaviour onto m_icc; the timestep is taken from the scene.
            base.Create();

            this.m_icc.p_timestep = (XdeScene.Instance.timeStep);
            this.m_icc.p_use_ethernet = (this.m_behaviour.connection == XdeRaptor.CONNECTION.ETHERNET);
            this.m_icc.p_ethernet_address = (this.m_behaviour.address);
            this.m_icc.p_ethercat_card = (this.m_behaviour.ethercatCard);
            this.m_icc.p_ethercat_slot = (this.m_behaviour.ethercatSlot);
            this.m_icc.p_ethercat_offset = (this.m_behaviour.ethercatOffset);
            this.m_icc.p_param = (this.m_behaviour.param);

            this.isConnected = false;
        }

        public override void Configure()
        {
            // The Unity instance id is appended to the name, so two objects with the same name
            // still get distinct client names.
            this.m_icc.p_name = (this.m_behaviour.name + "_virt_" + this.m_behaviour.GetInstanceID());
            // The base frame has zero translation; only its rotation is set, built from the
            // behaviour's Euler angles in degrees.
            this.m_icc.p_baseframe = (new Displacementd(new Vector3d(), Quaterniond.CastAndNormalize(Quaternion.Euler(this.m_behaviour.baseFrame))));
            this.m_icc.p_tcp_offset = (Displacementd.CastAndNormalize(this.m_behaviour.tcpOffset));
            this.m_icc.p_button_mode = (this.m_behaviour.buttonMode);
            this.m_icc.p_kr = (this.m_behaviour.kr);
            this.m_icc.p_kt = (this.m_behaviour.kt);
            this.m_icc.p_br = (this.m_behaviour.br);
            this.m_icc.p_bt = (this.m_behaviour.bt);
            this.m_icc.p_connect_at_start = (this.m_behaviour.connectAtStart);
            this.m_icc.p_speed_factor = (this.m_behaviour.speedFactor);

            UCRaptor conductor = null;
            // A conductor is used only if it is enabled in the hierarchy and is not this same
            // behaviour; in every other case master is cleared to null.
            if (XdeBehaviour.EnabledInHierarchy(this.m_behaviour.conductor) && this.m_behaviour.conductor != this.m_behaviour)
            {
                conductor = this.m_behaviour.conductor.UnityComponent as UCRaptor;
            }

            this.m_icc.master = (conductor == null ? null : conductor.ClientComponent);
        }

        // This method removes all references to the component and destroys bindings with server.
        public override void Destroy()
        {
            // Clearing the cached index makes GetVirtuoseIndex query the server again; fresh
            // previous-state containers make the first read after a restart seed from scratch
            // instead of diffing against stale values.
            this.virtuoseIndex = -1;
            this.previousAlarms = new List<int>();
            this.previousButtons = new vector_int();
            this.isConnected = false;

            base.Destroy();
        }

        public async Task<int> GetVirtuoseIndex()
        {
            // The index is queried once and cached; while the simulation is inactive, or the
            // client or manager is missing, -1 is returned without caching anything.
            if (this.virtuoseIndex == -1 && this.m_icc != null && this.m_manager != null && this.m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
                this.virtuoseIndex = await this.m_icc.call_get_indexAsync();

            return this.virtuoseIndex;
        }

        public async Task<bool> IsConnected()
        {
            // Once true, the flag stays true and no more server calls are made until Destroy
            // resets it; a false result is re-queried on every call.
            if (!isConnected)
                isConnected = (this.m_icc != null && await this.m_icc.call_is_connectedAsync());

            return isConnected;
        }

        public override void Read()
        {
            if (m_icc == null)
                return;

            // Button and alarm events are raised only when the read filled in data; a null data
            // list skips the diff for that cycle.
            m_icc.read_buttons(ref this.buttons);
            if (this.buttons.data != null)
                UpdateButtons(ref this.buttons);

            m_icc.read_alarms(ref this.alarms);
            if (this.alarms.data != null)
                SendAlarms(ref this.alarms);

            m_icc.read_force(ref this.m_behaviour.force);

            m_behaviour.forceNorm = m_behaviour.force.force.magnitude;
            m_behaviour.torqueNorm = m_behaviour.force.torque.magnitude;

            m_icc.read_trigger(ref this.trigger);

            int automaton = 0;
            m_icc.read_automaton(ref automaton);
            // The automaton and power codes are read as integers and cast straight to the
            // behaviour's enums.
            m_behaviour.automaton = (XdeRaptor.AutomatonStatus)automaton;

            int power = 0;
            m_icc.read_power(ref power);
            m_behaviour.power = (XdeRaptor.PowerStatus)power;

            m_icc.read_q_articular(ref this.articularData);
            // Joint angles arrive in radians and are converted in place to degrees, so
            // GetArticularPosition returns degrees.
            for (int i = 0; i < this.articularData.data.Count; i++)
            {
                this.articularData.data[i] = this.articularData.data[i] * Mathf.Rad2Deg;
            }
        }

        public override void Write()
        {
            // The observation frame is written from its world transform, and only when one is
            // assigned.
            if (this.m_icc != null && this.m_behaviour.observationFrame != null) this.m_icc.write_observation_frame(Displacementd.FromTransformWorld(this.m_behaviour.observationFrame), false);
        }
        #endregion

        #region Private Methods
        private int virtuoseIndex = -1;
        private xde_types.vector_int buttons = new xde_types.vector_int();
        private xde_types.vector_int previousButtons = new xde_types.vector_int();
        private xde_types.vector_int alarms = new xde_types.vector_int();
        private xde_types.vector_double articularData = new xde_types.vector_double();
        private List<int> previousAlarms = new List<int>();
        private bool isConnected = false;


        private double trigger = 0;

        private void UpdateButtons(ref xde_types.vector_int buttons)
        {
            // On the first call with data, previousButtons is only seeded with the current values
            // and no events are raised, so buttons held at startup do not fire PRESSED.
            if (buttons.data == null || buttons.data.Capacity == 0) return;

            if (this.previousButtons.data == null)
            {
                if (buttons.data.Capacity > 0)
                {
                    this.previousButtons.data = new XSMList<int>(buttons.data.Capacity);
                    for (int i = 0; i < buttons.data.Count; i++)
                    {
                        this.previousButtons.data.Add(buttons.data[i]);
                    }
                }
                return;
            }

            // At most the first 20 buttons are compared. A value going from <= 0 to > 0 raises
            // PRESSED, and going from non-zero to 0 raises RELEASED; each case updates the stored
            // previous value so the edge fires once.
            int buttonsSize = Mathf.Min(20, buttons.data.Count);
            for (int i = 0; i < buttonsSize; i++)
            {
                if (buttons.data[i] > 0 && previousButtons.data[i] <= 0)
                {
                    this.previousButtons.data[i] = this.buttons.data[i];
                    this.m_behaviour.OnButtonChanged(XdeDevice.DeviceType.RAPTOR, this.virtuoseIndex, i, XdeDevice.ButtonState.PRESSED);
                }
                if (this.buttons.data[i] == 0 && this.previousButtons.data[i] != 0)
                {
                    this.previousButtons.data[i] = this.buttons.data[i];
                    this.m_behaviour.OnButtonChanged(XdeDevice.DeviceType.RAPTOR, this.virtuoseIndex, i, XdeDevice.ButtonState.RELEASED);
                }
            }
        }


        /*
         *  Test the content of the sent alarms_ list, and if a change is detected,raise an event.
         */

        private void SendAlarms(ref xde_types.vector_int alarms_)
        {
            // reference is the same list as previousAlarms, so each Remove below changes what the
            // next Contains sees. Example: previous {3,5}, current {5,7}: 5 is found and removed,
            // 7 is raised as active, the remaining 3 is raised as cleared, and previous becomes
            // {5,7}.
            List<int> reference = this.previousAlarms;

            foreach (int active in alarms_.data)
            {
                if (!this.previousAlarms.Contains(active))
                    this.m_behaviour.OnAlarmRaised(XdeDevice.DeviceType.RAPTOR, this.virtuoseIndex, active, true);
                else
                {
                    reference.Remove(active);
                }
            }

            foreach (int stopping in reference)
                this.m_behaviour.OnAlarmRaised(XdeDevice.DeviceType.RAPTOR, this.virtuoseIndex, stopping, false);

            this.previousAlarms.Clear();
            foreach (int active in alarms_.data) this.previousAlarms.Add(active);
        }
        #endregion
        #region Public methods
        // read alarms

        public bool UpdateAlarms(ref vector_int alarms_)
        {
            // Reads the alarms afresh instead of reusing the value from Read; alarms_ is replaced
            // only when the read produced data.
            if (this.m_icc == null) return false;

            this.m_icc.read_alarms(ref this.alarms);
            if (this.alarms.data != null)
            {
                alarms_ = alarms;
                return true;
            }

            return false;
        }

        public void GetButtons(ref vector_int buttons)
        {
            buttons = this.buttons;
        }

        public int[] GetButtons()
        {
            // An empty array is returned when no buttons have been read yet, so callers never get
            // null.
            if ((this.buttons == null) || (this.buttons.data == null)) return new int[0];

            return this.buttons.data.ToArray();
        }



        public async Task<String> GetVersion()
        {
            return await this.m_icc.call_get_versionAsync();
        }

        public async Task<String> GetControllerVersion()
        {
            return await this.m_icc.call_get_controller_versionAsync();
        }

        public async Task<String> GetDeviceInfo()
        {
            return await this.m_icc.call_get_device_infoAsync();
        }

        public async Task SetGains(double kt, double kr, double bt, double br)
        {
            if (this.m_icc == null) return;

            await this.m_icc.call_set_gainsAsync(kt, kr, bt, br);
        }

        public async Task<vector_double> GetGains()
        {
            // Without a client component an empty gains vector is returned instead of calling the
            // server.
            if (this.m_icc == null) return new vector_double() { data = new XSMList<double>() };
            return await this.m_icc.call_get_gainsAsync();
        }

        /// <summary>
        /// The list is kept between calls and rebuilt only when the joint count changes; each call
        /// still returns a new array copied from it, in degrees.
        /// </summary>
        private List<double> articularDataList;
        public double[] GetArticularPosition()
        {
            if (this.articularData != null && this.articularData.data != null)
            {
                int n = this.articularData.data.Count;
                if (this.articularDataList == null || this.articularDataList.Count != n)
                {
                    this.articularDataList = new List<double>(n);
                    for (int i = 0; i < n; ++i)
                    {
                        this.articularDataList.Add(this.articularData.data[i]);
                    }
                }
                else
                {
                    for (int i = 0; i < n; ++i)
                    {
                        this.articularDataList[i] = this.articularData.data[i];
                    }
                }
                return articularDataList.ToArray();
            }
            else return new double[0];
        }


        /// <summary>
        /// Returns the trigger value stored by the last Read; 0 before any read.
        /// </summary>
        public double GetTrigger()
        {
            return this.trigger;
        }
        #endregion
    } // end class UCRaptor
} // end namespace
