/*
 * Behaviour for a stretcher on a wire, holding the force-law, break and radius settings that its
 * injected component sends. Each Read passes a stretcher state to UpdateNodes, which draws the
 * nodes with a LineRenderer whose width follows the simulated radius.
 */
using UnityEngine;
using Zenject;

namespace RalmeTor.EFlexible
{
    using Component;
    using Core;

    [AddComponentMenu("XDE/Bodies/Xde Wire Interaction Stretcher")]
    [RequireComponent(typeof(LineRenderer))]
    public class XdeWireInteractionStretcher : XdeBehaviour
    {
        [Inject] UCWireInteractionStretcher m_component;

        LineRenderer lineRenderer;

        public XdeWireInteraction wire;
        public double restLength;
        public double axialForceLawLinearParam = 1.0;
        public double axialForceLawQuadraticParam = 1.0;
        public double elongationAtBreak;
        public double radiusAtRest;
        public double radiusAtBreak;
        [ReadOnly]
        public double radius;

        Vector3[] graphicalPositions = new Vector3[0];

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        /// <summary>
        /// An editor reset picks the nearest wire on this object or a parent.
        /// </summary>
        public void Reset()
        {
            wire = GetComponentInParent<XdeWireInteraction>();
        }

        public void Start()
        {
            // lineRenderer is fetched only here, so UpdateRendering needs Start to have run first.
            lineRenderer = GetComponent<LineRenderer>();
        }

        public xde.client.eflexible.WireInteractionStretcher Component
        {
            get { return m_component.ClientComponent; }
        }

        public override RalmeTor.Core.Component.IUnityComponent UnityComponent
        {
            get { return m_component; }
        }

        public void UpdateNodes(ref xde_types.eflexible.stretcher_state stretcher_state)
        {
            var N = stretcher_state.positions.Count;
            // Same reuse as the wire: the buffer grows to the largest node count, and
            // positionCount limits drawing to N.
            if (N > graphicalPositions.Length)
                graphicalPositions = new Vector3[N];
            for (int i = 0; i < N; ++i)
            {
                Vector3 v = stretcher_state.positions[i];
                graphicalPositions[i] = v;
            }
            radius = stretcher_state.radius;
            UpdateRendering(N);
        }

        public void UpdateRendering(int count)
        {
            lineRenderer.positionCount = count;
            lineRenderer.SetPositions(graphicalPositions);
            // The width is the radius itself, not doubled as the wire does; a radius of 0.01 gives
            // a width of 0.01.
            lineRenderer.startWidth = (float)radius;
            lineRenderer.endWidth = (float)radius;
        }
    }
}
