/*
 * Collects per-step values from the injected component and can stream them, one row per advance of
 * physical time, into a semicolon-separated file. Incoming names are split into timers (names
 * containing "::") and other data. InitData must build its tables before UpdateValues runs, and
 * UpdateValues expects values in the same order and count as those names. Update starts the name
 * fetch once the component has a client, then calls SaveFrame every frame. StartSaving writes a
 * header whose column order matches the rows SaveFrame writes. StopSaving runs when the scene
 * manager raises SimulationEnded or when the behaviour is destroyed.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Zenject;
using RalmeTor.Core.Component;

using UnityEngine;
using System.Collections.Generic;

namespace RalmeTor.Core.Monitoring
{
    /// <summary>
    /// A monitor that fetches the performances of various steps in the GVM
    /// </summary>
    [AddComponentMenu("XDE/Monitoring/Xde Detailed Performances Monitor")]
    public class XdeDetailedPerformancesMonitor : XdeBehaviour
    {
        [Inject] private UCDetailedPerformancesMonitor m_component;
        /// <summary>
        /// Used only to subscribe and unsubscribe the end-of-simulation handler, so recording stops
        /// when the simulation ends.
        /// </summary>
        [Inject] private XsmSceneManager manager;

        /// <summary>
        /// the filename to save timers in
        /// </summary>
        public string filename = "DetailedPerf.csv";
        /// <summary>
        /// the time of the simulation
        /// </summary>
        public XdePhysicalTimeMonitor time;

        /// <summary>
        /// a table that keeps track of the names that are timers in the incoming data
        /// </summary>
        private bool[] isTimerTable;

        /// <summary>
        /// the display order of the timer
        /// </summary>
        [HideInInspector]
        public Order displayOrder;

        public enum Order
        {
            Alphabetical,
            Time,
        }
        /// <summary>
        /// the not-timer data
        /// </summary>
        [HideInInspector]
        public List<TimerData> otherData;
        /// <summary>
        /// the timer data in alphabetical order
        /// </summary>
        [HideInInspector]
        public List<TimerData> timers;

        /// <summary>
        /// the timers in time order for display
        /// </summary>
        [HideInInspector]
        public List<TimerData> sortedTimers = new List<TimerData>();
        /// <summary>
        /// the order for receiving time
        /// </summary>
        private SortedList<float, TimerData> sortedData;

        /// <summary>
        /// saving timers
        /// </summary>
        private TextWriter tw;
        /// <summary>
        /// True only between a StartSaving that opened the file and the next StopSaving; it guards
        /// both methods against double calls.
        /// </summary>
        private bool saving;
        /// <summary>
        /// Physical time of the last row written (or of StartSaving), so a frame is written only
        /// when time has moved past it.
        /// </summary>
        private double prevTime;
        [Inject]
        private void Register()
        {
            // Registration with the component depends on the hierarchy being enabled, but the
            // SimulationEnded subscription is made either way and is removed in OnDestroy.
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
            if (manager != null)
            {
                manager.SimulationEnded += OnSimulationEndedHandler;
            }
        }


        public override IUnityComponent UnityComponent
        {
            get { return m_component; }
        }

        void Reset()
        {
            // Picks up a time monitor from the scene when the component is reset in the editor;
            // StartSaving refuses to run without one.
            time = UnityEngine.Object.FindAnyObjectByType<XdePhysicalTimeMonitor>();
            if (!time)
                Debug.LogError("Need an XdePhysicalTimeMonitor in the scene");
        }

        Task OnSimulationEndedHandler()
        {
            StopSaving();
            // Stopping is synchronous, so an already completed task is handed back to the event.
            return Task.FromResult(0);
        }

        void OnDestroy()
        {
            if (saving)
                StopSaving();
            if (manager != null)
            {
                manager.SimulationEnded -= OnSimulationEndedHandler;
            }
        }
        /// <summary>
        /// if saving is in progress
        /// </summary>
        public bool Saving
        {
            get { return saving; }
        }

        /// <summary>
        /// Start saving data to the file
        /// </summary>
        public void StartSaving()
        {
            if (saving)
                return;
            if (!time)
            {
                Debug.LogError("physical time monitor not set.");
                return;
            }
            Debug.Log("Start Saving");
            try
            {
                // Opens or overwrites the file at filename. The header is "time (s);", then each
                // otherData name, then each timer name, each followed by ";"; for example names
                // "frame" and "Solver::step" give "time (s);frame;Solver::step;". If the names are
                // not fetched yet, the lists are null, the exception is logged and saving stays
                // false.
                tw = new StreamWriter(filename);
                StringBuilder sb = new StringBuilder();
                sb.Append("time (s);");
                int l = otherData.Count;
                for (int i = 0; i < l; ++i)
                {
                    sb.Append(otherData[i].name).Append(";");
                }
                l = timers.Count;
                for (int i = 0; i < l; ++i)
                {
                    sb.Append(timers[i].name).Append(";");
                }
                tw.WriteLine(sb);
                // Starts from the current time, so the first data row is the first later frame
                // whose time has advanced.
                prevTime = time.PhysicalTime;
                saving = true;
            }
            catch (Exception exc)
            {
                Debug.LogError(exc.Message);
            }
        }
        /// <summary>
        /// stop saving data
        /// </summary>
        public void StopSaving()
        {
            if (!saving)
                return;
            Debug.Log("Stop Saving");
            if (tw != null)
            {
                tw.Close();
                tw = null;
            }
            saving = false;
        }
        /// <summary>
        /// save a new frame
        /// </summary>
        private void SaveFrame()
        {
            // Skips the frame when no names have been fetched yet; an empty timer list still
            // writes rows.
            if (this.timers == null)
                return;
            if (!saving)
                return;
            double currTime = time.PhysicalTime;

            // Rows are written only when time strictly increases; a paused simulation or a time
            // that went backwards writes nothing until it passes prevTime.
            if (currTime > prevTime)
            {
                StringBuilder sb = new StringBuilder();
                // Columns follow the header order: time, every otherData value, then every timer
                // value, each followed by ";".
                sb.Append(currTime).Append(";");
                int l = otherData.Count;
                for (int i = 0; i < l; ++i)
                {
                    sb.Append(otherData[i].value).Append(";");
                }
                l = timers.Count;
                for (int i = 0; i < l; ++i)
                {
                    sb.Append(timers[i].value).Append(";");
                }
                tw.WriteLine(sb);
                prevTime = currTime;
            }
        }
        public bool Ready
        {
            // Also true when the fetch task has faulted, since IsCompleted covers any finished
            // state.
            get { return fetchNames != null && fetchNames.IsCompleted; }
        }
        /// <summary>
        /// the task to fetch names 
        /// </summary>
        private Task fetchNames = null;
        public void Update()
        {
            // The fetch is requested at most once, on the first frame where the component and its
            // client exist.
            if (fetchNames == null && m_component != null && m_component.ClientComponent != null)
            {
                fetchNames = m_component.getNames();
            }
            // Called every frame; it does nothing until names are known and saving has started.
            SaveFrame();
        }
        /// <summary>
        /// Initialize monitoring related data
        /// </summary>
        public void InitData(XSMList<string> names)
        {

            otherData = new List<TimerData>();
            timers = new List<TimerData>();
            // One flag per incoming name position. UpdateValues walks the values with these flags
            // to route each value to the right list.
            isTimerTable = new bool[names.Count];
            sortedData = new SortedList<float, TimerData>(names.Count, new DuplicateInvertKeyComparer<float>());

            for (int i = 0; i < names.Count; ++i)
            {
                TimerData td = new TimerData();
                td.name = names[i];
                // A name such as "Solver::step" becomes a timer and gets Init; a name without
                // "::", such as "frame", goes to otherData.
                if (td.name.Contains("::"))
                {
                    isTimerTable[i] = true;
                    td.Init();
                    timers.Add(td);
                }
                else
                {
                    isTimerTable[i] = false;
                    otherData.Add(td);
                }
            }

        }
        public void UpdateValues(XSMList<float> values)
        {
            // Cleared so that sortedTimers reflects only the values of this call.
            sortedData.Clear();
            int ndifferent = 0;
            int ndata = 0;

            // ndata and ndifferent are running indexes into timers and otherData. With flags
            // [false, true, true], values[0] goes to otherData[0], values[1] to timers[0] and
            // values[2] to timers[1].
            for (int i = 0; i < values.Count; i++)
            {
                if (isTimerTable[i])
                {
                    TimerData td = timers[ndata];
                    ++ndata;
                    td.value = values[i];
                    td.UpdateAvg();
                    // Keyed on the smoothed value after UpdateAvg, not on the raw sample, so the
                    // display order follows the averages.
                    sortedData.Add(td.avgValue, td);
                }
                else
                {
                    TimerData td = otherData[ndifferent];
                    ++ndifferent;
                    td.value = values[i];
                }
            }
            // The same list is refilled in the order held by sortedData rather than reallocated.
            sortedTimers.Clear();
            foreach (TimerData pair in sortedData.Values)
            {
                sortedTimers.Add(pair);
            }
        }
    }

}
