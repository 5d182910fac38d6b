/*
 * Feeds server timing data to a monitoring behaviour. Read copies the timer pairs on every call,
 * plus end-of-frame statistics when the client has them. Destroy resets every shown metric and
 * stops latency monitoring, and Echo performs a client round trip.
 */
using System.Threading.Tasks;
using UnityEngine;
using xde.client;
using xde.client.core;
using RalmeTor.Core.Monitoring;

namespace RalmeTor.Core.Component
{
    internal class UCPerformancesTimerMonitor : UnityComponent<global::xde.client.core.PerformancesTimerMonitor, XdePerformancesTimerMonitor>
    {
        /// <summary>
        /// Both buffers are reused across Read calls and filled by reference.
        /// </summary>
        private xde_types.vector_pair_ref_double timer = new xde_types.vector_pair_ref_double();
        private xde_types.frame_stats stats = new xde_types.frame_stats();

        public override void Configure()
        {
        }

        public override void Destroy()
        {
            base.Destroy();

            m_behaviour.IntegrationStatus = xde_types.integration_status.ERROR;
            m_behaviour.TimeStep = 0;
            m_behaviour.MinimalTimeStep = 0;
            m_behaviour.CD = 0;
            m_behaviour.NumSubSteps = 0;
            m_behaviour.Solver = 0;
            m_behaviour.Contacts = 0;
            m_behaviour.SpaceDim = 0;
            m_behaviour.XsmSubscribe = 0;
            m_behaviour.XsmIntegrate = 0;
            m_behaviour.XsmPublish = 0;
            m_behaviour.XsmWaitTime = 0;
            m_behaviour.XsmFrameSize = 0;
            m_behaviour.XsmClientMpbs = 0;
            m_behaviour.XsmRuntimeOperationCount = 0;

            // The minimum latency is reset to a large value rather than 0, unlike the other
            // fields.
            m_behaviour.minLatency = 1e9;
            m_behaviour.avgLatency = 0;
            m_behaviour.maxLatency = 0;
            m_behaviour.deviation = 0;
            m_behaviour.StopLatencyMonitoring();
        }

        public override void Read()
        {
            m_icc.read_timer(ref timer);
            m_behaviour.SetTimes(timer);
            // When GetFrameStats returns false, the behaviour keeps its previous end-of-frame
            // data.
            if(m_manager.Client.GetFrameStats(ref stats)) { m_behaviour.SetEndframeData(stats); }            
        }

        public async Task<int> Echo()
        {            
            return await m_icc.call_echoAsync();            
        }
    }
}
