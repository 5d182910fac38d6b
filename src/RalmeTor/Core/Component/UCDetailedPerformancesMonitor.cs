/*
 * Reads per-timer performance values from the client monitor on every Read and hands them to the
 * behaviour once the timer names have arrived.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using xde.client;
using RalmeTor.Core.Monitoring;
using xde_types;

namespace RalmeTor.Core.Component
{
    class UCDetailedPerformancesMonitor : UnityComponent<xde.client.core.DetailedPerformancesMonitor, XdeDetailedPerformancesMonitor>
    {
        vector_float values = new vector_float();

        vector_string timer_names;

        Task<vector_string> fetch_names_task;

        public override void Configure()
        {
        }

        public override void Read()
        {
            m_icc.read_timer(ref values);

            // The name fetch starts once and is polled on later Reads. InitData runs on the Read
            // that finds the fetch completed, and values are pushed only on Reads after that.
            // Result does not block, because IsCompleted was checked first.
            if (fetch_names_task == null)
            {
                fetch_names_task = m_icc.call_timer_namesAsync();
            }
            else if (timer_names == null && fetch_names_task.IsCompleted)
            {
                timer_names = fetch_names_task.Result;
                m_behaviour.InitData(timer_names.data);
            }
            else if (timer_names != null)
            {
                m_behaviour.UpdateValues(values.data);
            }
        }

        public async Task getNames()
        {
            if(m_icc != null)
            {
                timer_names = await m_icc.call_timer_namesAsync();
            }
        }
    }
}
