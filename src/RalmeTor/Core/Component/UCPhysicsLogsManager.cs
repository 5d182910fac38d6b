/*
 * Configure copies the behaviour's enabled flag and rebuilds the list of components to log from
 * the selected behaviours that are enabled in the hierarchy. GetLabels returns the CSV column
 * names as an array.
 */
using System.Threading.Tasks;
using UnityEngine;
using xde.client;
using xde.client.core;
using RalmeTor.Core.Monitoring;

namespace RalmeTor.Core.Component
{
    using XdePhysics.core;
    using System;
    using xde.unity.math;

    internal class UCPhysicsLogsManager : UnityComponent<global::xde.client.core.PhysicsLogManager, XdePhysicsLogsManager>
    {        
        public override void Configure()
        {
            m_icc.p_enabled = this.m_behaviour.enabled;

            // Clearing first means a second Configure call does not add duplicate entries.
            m_icc.selected_components.Clear();
            foreach (var bh in m_behaviour.selectedBehaviours)
            {
                // Selected behaviours that are disabled in the hierarchy are left out of logging.
                if (XdeBehaviour.EnabledInHierarchy(bh))
                {
                    var uc = bh.UnityComponent;
                    m_icc.selected_components.Add(uc.ICComponent);
                }
            }            
        }

        public async Task<string[]> GetLabels()
        {            
            return (await m_icc.call_csv_namesAsync()).data.ToArray();            
        }
    }
}
