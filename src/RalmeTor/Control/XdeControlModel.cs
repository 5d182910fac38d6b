/*
 * Holds the rigid bodies found under rootBody and a lookup from the names those bodies report.
 * UpdateBodies must fill Bodies before UpdateModelBodyNamesAsync names them; the latter also runs
 * on simulation start. When enabled in the hierarchy, the behaviour registers with an injected
 * component. It can also build a separate component for editor resolution.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;

using xde.unity.math;
using xde.control;
using RalmeTor.Core;
using RalmeTor.Control.Component;

namespace RalmeTor.Control
{
    /// <summary>
    /// An XDE behaviour that handle Xde control models
    /// </summary>
    [AddComponentMenu("XDE/Control/Control Model")]
    public class XdeControlModel : XdeBehaviour, IXdeEditorBehaviour
    {
        [Inject]
        UCControlModel m_component;
        /// <summary>
        /// Created only by GetComponentForResolve and kept apart from the injected component.
        /// </summary>
        private UCControlModel m_component_for_resolve;

        public bool useGravity = true;

        [HideInInspector]
        [SerializeField]
        private List<XdeRigidBody> bodies = new List<XdeRigidBody>();
        /// <summary>
        /// Rebuilt with bodyNameToRB by UpdateModelBodyNamesAsync in the order of Bodies. Unity
        /// does not serialize the dictionary, so it stays empty until that method runs again.
        /// </summary>
        [HideInInspector]
        public List<string> bodyNames = new List<string>();
        /// <summary>
        /// Maps the bodies unique name to the body
        /// </summary>
        [HideInInspector]
        public Dictionary<string, XdeRigidBody> bodyNameToRB = new Dictionary<string, XdeRigidBody>();

        public XdeRigidBody rootBody;

        public override RalmeTor.Core.Component.IUnityComponent UnityComponent { get { return m_component; } }

        internal UCControlModel Component { get { return m_component; } }
        internal UCControlModel ComponentForResolve { get { return m_component_for_resolve; } }
        public RalmeTor.Core.Component.IUnityEditorComponent GetComponentForResolve()
        {
            m_component_for_resolve = new UCControlModel();
            m_component_for_resolve.RegisterBehaviour(this);

            return m_component_for_resolve;
        }

        /// <summary>
        /// Reads from the component made by GetComponentForResolve, so that call must come first.
        /// </summary>
        public xde.client.IClientComponent GetClientComponentForResolve()
        {
            return m_component_for_resolve.ClientComponent;
        }

        [Inject]
        void Register()
        {
            // A behaviour disabled in the hierarchy is never registered with its component.
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
        }

        /// <summary>
        /// Gets the rigid bodies of the model
        /// </summary>
        public List<XdeRigidBody> Bodies
        {
            get { return bodies; }
        }

        /// <summary>
        /// Recomputes the bodies
        /// </summary>
        public void UpdateBodies()
        {
            // Cleared first so repeated calls do not accumulate bodies; without a rootBody the
            // list stays empty.
            bodies.Clear();
            if (rootBody != null)
            {
                // Waited on, so the list is complete when this method returns.
                XdeRigidBody.GetAllSubRigidBodiesAsync(rootBody, bodies).GetAwaiter().GetResult();
            }
        }

        public async Task OnSimulationStarted()
        {
            await UpdateModelBodyNamesAsync();
        }

        public async void UpdateModelBodyNames()
        {
            await UpdateModelBodyNamesAsync();
        }

        public async Task UpdateModelBodyNamesAsync()
        {
            // Both collections are cleared together so index i of bodyNames matches Bodies[i].
            bodyNames.Clear();
            bodyNameToRB.Clear();

            for (int i = 0; i < Bodies.Count; i++)
            {
                // Names are fetched one body at a time, each awaited before the next.
                string bodyName = await Bodies[i].Body.GetRBName();
                bodyNames.Add(bodyName);
                // Two bodies reporting the same name make Add throw, leaving both collections
                // partly filled.
                bodyNameToRB.Add(bodyName, Bodies[i]);
            }
        }

        public async void UpdateConfiguration()
        {
            // Fire-and-forget wrapper; callers that need completion should await
            // UpdateConfigurationAsync instead.
            await UpdateConfigurationAsync();
        }

        public async Task UpdateConfigurationAsync()
        {
            // When no component was injected, the call does nothing.
            if (m_component != null) {
                await m_component.UpdateConfiguration();
            }
        }
    }
}
