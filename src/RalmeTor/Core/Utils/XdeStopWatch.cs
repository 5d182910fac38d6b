using System.Diagnostics;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace RalmeTor.Core.Utils {
    /// <summary>
    /// Accumulates time over Start/Stop pairs; Log prints the mean per Stop and then resets.
    /// </summary>
    public class XdeStopWatch {

        private Stopwatch m_watch;
        private string m_name; // For logging only
        private int m_count;

        public XdeStopWatch(XdeStopWatchManager m, string name) {
            m_name = name;
            m_watch = new Stopwatch();
            m_watch.Stop();

            m.RegisterWatch(this);
        }

        public void Start() { m_watch.Start(); }
        /// <summary>
        /// Each Stop counts as one sample, even without a preceding Start.
        /// </summary>
        public void Stop() { m_count += 1; m_watch.Stop(); }

        public void Log() {
            if (m_count > 0) {
                UnityEngine.Debug.Log(" Xde Stopwatch '"+m_name+ "' : avg time=" + (m_watch.ElapsedMilliseconds / (1.0 * m_count)).ToString() + "ms");
            }
            m_count = 0;
            m_watch.Reset();
        }
    }

    /** Stop watches manager.
     * This class prints on the console (using Debug) every 200 frame the average time spent in Watches.
     * Zenject does not support watches in frozen state (i.e no physics, no tick). Therefore, it will also
     * log time spent during a frozen state.
     */
    public class XdeStopWatchManager : ITickable {
        private List<XdeStopWatch> m_watches;
        private int frameCount;

        public int frameInterval = 200;
        public bool logEnabled;

        public XdeStopWatchManager() { 
            m_watches = new List<XdeStopWatch>();
            frameCount = 0;
            logEnabled = false;
        }

        public void RegisterWatch(XdeStopWatch w) { m_watches.Add(w); }

        /// Called by Zenject
        public void Tick() {
            frameCount += 1;
            // frameInterval must not be zero, or the modulo throws when logging is enabled.
            if (logEnabled && frameCount%frameInterval == 0) {
                foreach (XdeStopWatch w in m_watches) {
                    w.Log();
                }
            }
        }
    }
}
