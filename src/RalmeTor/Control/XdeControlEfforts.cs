/*
 * Keeps per-body effort lists and a list of external wrenches for a control model, and writes them
 * through an injected UCControlEfforts component. After injection the behaviour registers itself
 * with that component, but only when enabled in the hierarchy. Start and simulation start rebuild
 * the body map from the model. LateUpdate writes only on a primary client. External wrenches are
 * edited by index, and removing one makes the component refresh its wrench bodies.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using xde.unity.math;

namespace RalmeTor.Control {
    [@AddComponentMenu("XDE/Control/Control Efforts")]
    public class XdeControlEfforts : XdeBehaviour {
        /// <summary>
        /// When this is null or not primary, LateUpdate writes nothing.
        /// </summary>
        [Inject] private XdeNetwork.ClientConfig m_config;
        [Inject] private Component.UCControlEfforts m_component;

        public XdeControlModel model;
        [HideInInspector] public xde_types.vector_pair_string_vector_double efforts = new xde_types.vector_pair_string_vector_double();
        /// <summary>
        /// Rebuilt by RefreshBodyEfforts, which gives each model body a new empty list.
        /// </summary>
        public Dictionary<XdeRigidBody, XSMList<double>> bodyEfforts = new Dictionary<XdeRigidBody, XSMList<double>>();

        [HideInInspector] public List<XdeControlWrench> extWrench = new List<XdeControlWrench>();

        public override IUnityComponent UnityComponent { get { return m_component; } }

        internal Component.UCControlEfforts Component { get { return m_component; } }

        [Inject]
        private void Register() {
            if (EnabledInHierarchy(this)) {
                m_component.RegisterBehaviour(this);
            }
        }

        public async Task OnSimulationStarted() {
            RefreshBodyEfforts();
            // Completes synchronously; it only makes the method awaitable.
            await Task.FromResult(0);            
        }

        public void Reset() {
            model = GetComponent<XdeControlModel>();
        }

        void Start() {
            efforts.data = new XSMList<xde_types.pair_string_vector_double>();
            RefreshBodyEfforts();
        }

        public void RefreshBodyEfforts() {
            // Cleared first because Dictionary.Add throws on a key left from an earlier call, and
            // on a body listed twice.
            bodyEfforts.Clear();
            // Needs model set, as Reset does from the same GameObject; a null model throws here.
            model.UpdateBodies();
            for (int b = 0; b < model.Bodies.Count; b++) {
                XdeRigidBody body = model.Bodies[b];
                bodyEfforts.Add(body, new XSMList<double>());
            }
        }

        void LateUpdate() {
            if (m_config != null && m_config.isPrimary && m_component != null) {
                m_component.Write();
            }
        }

        public void SetWext(int extWrenchId, xde.unity.math.Wrench wrench) {
            // Out-of-range ids are ignored silently.
            if (extWrenchId >= 0 && extWrenchId < extWrench.Count) {
                extWrench[extWrenchId].wrench = wrench;
            }
        }

        public void SetHext(int extWrenchId, Displacement frame) {
            if (extWrenchId < 0 || extWrenchId >= extWrench.Count) { return; }
            // The first call lazily creates a "Control Frame" child under the body; with neither
            // frame nor body, nothing is set.
            if (extWrench[extWrenchId].frame == null) {
                if (extWrench[extWrenchId].body == null) { return; }
                GameObject go = new GameObject("Control Frame");
                go.transform.parent = extWrench[extWrenchId].body.transform;
                extWrench[extWrenchId].frame = go.transform;
            }
            // Writes the displacement into the frame's world pose.
            frame.ToTransformWorld(extWrench[extWrenchId].frame);
        }

        /// <summary>
        /// Async void wrapper for callers that cannot await, so the caller never sees its
        /// exceptions.
        /// </summary>
        public async void RemoveExtWrenchBody(int extWrenchId) {
            await RemoveExtWrenchBodyAsync(extWrenchId);
        }
        public async Task RemoveExtWrenchBodyAsync(int extWrenchId) {
            if (extWrenchId < 0 || extWrenchId >= extWrench.Count) {
                return;
            }
            // Later ids shift down by one: removing id 1 of three makes the old id 2 become id 1.
            extWrench.RemoveAt(extWrenchId);
            await UpdateExtWrenchBodiesAsync();
        }

        public async void UpdateExtWrenchBodies() {
            await UpdateExtWrenchBodiesAsync();
        }

        public async Task UpdateExtWrenchBodiesAsync() {
            if (m_component != null) {
                await m_component.UpdateExtWrenchBodiesAsync();
            }
        }

        [System.Serializable]
        public class XdeControlWrench {
            public XdeRigidBody body;    // Body the wrench is applied to
            public xde.unity.math.Wrench  wrench;    // Wrench value
            public Transform frame; // Frame of the wrench

            public XdeControlWrench(RalmeTor.Core.XdeRigidBody b, xde.unity.math.Wrench w, Transform f) {
                body = b;
                wrench = w;
                frame = f;
            }
        } 
    }
}
