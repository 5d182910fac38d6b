/*
 * Defines a wire point reference, made of an attach component plus an index into its point list,
 * and the wire behaviour built on it. At runtime, the component's Read feeds wire_state into
 * UpdateNodes, which copies node positions, force and the break flag, drives the LineRenderer and
 * fires break or restore events on transitions. In edit mode, the gizmo callbacks draw straight
 * segments between the attach points. The async helpers forward slack, enable, rest length and
 * breaking-force changes when a client component exists.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;

namespace RalmeTor.EFlexible
{
    using Component;
    using Core;

    [System.Serializable]
    public class WirePoint
    {
        public XdeWireAttach attach;
        public int pointIdx;
        /// <summary>
        /// A point is valid only when attach is set and pointIdx lies in [0, attachPoints.Length);
        /// with two attach points, indices 0 and 1 pass and 2 fails.
        /// </summary>
        public bool isValid
        {
            get
            {
                if (attach == null)
                    return false;
                if (pointIdx < 0)
                    return false;
                if (pointIdx >= attach.attachPoints.Length)
                    return false;
                return true;
            }
        }
    }

    [AddComponentMenu("XDE/Bodies/Xde Wire")]
    [RequireComponent(typeof(LineRenderer))]
    public class XdeWireInteraction : XdeBehaviour
    {
        /// <summary>
        /// Zenject fills this field before calling the [Inject] method Register, so Register can
        /// use it.
        /// </summary>
        [Inject]
        UCWireInteraction m_component;

        LineRenderer lineRenderer;

        public WirePoint[] points;
        public bool enabledAtStart = true;

        [Header("Graphical Parameters")]
        public Color displayColor = Color.black;
        [Tooltip("Number of segments used to render the wire. Does not impact the physics simulation, but can improve performance if set to a low value.")]
        public int graphicalResolution = 20;

        [Header("Physical Parameters")]
        [Tooltip("Rest length (m)")]
        public double restLength = 1.0;
        [Tooltip("Wire radius (m)")]
        public double wireRadius = 0.0;
        [Tooltip("Axial Stiffness (N)")]
        [HideInInspector]
        public double axialStiffness = 1.0;
        [Tooltip("Minimum Breaking Force (N)")]
        [HideInInspector]
        public double minimumBreakingForce = 0.0;
        [Tooltip("Safe Working Load (N)")]
        [HideInInspector]
        public double safeWorkingLoad = 0.0;
        public double dampingFactor = 0.015;

        [ReadOnly]
        public double force;
        /// <summary>
        /// Remembers the last break state seen, so each event fires on a transition rather than on
        /// every read.
        /// </summary>
        bool broken = false;

        /// <summary>
        /// Reused buffer; it grows to the largest node count seen and never shrinks.
        /// </summary>
        Vector3[] graphicalPositions = new Vector3[0];

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        public void Reset()
        {
            // An editor reset gives two empty slots, the minimum count that
            // ComputeMinimalRestLength and Draw accept.
            points = new WirePoint[2];
        }

        public void Start()
        {
            lineRenderer = GetComponent<LineRenderer>();
            ApplyWirePropertiesToLineRenderer();
        }

        void OnValidate()
        {
            ApplyWirePropertiesToLineRenderer();
        }

        /// <summary>
        /// Called from both Start and OnValidate; OnValidate can run before Start, hence the lazy
        /// lookup. The width is the diameter, so a radius of 0.01 gives 0.02 and the default radius
        /// 0 gives zero width. Setting the shared material's colour affects every renderer using
        /// that material.
        /// </summary>
        void ApplyWirePropertiesToLineRenderer()
        {
            if (lineRenderer == null)
                lineRenderer = GetComponent<LineRenderer>();
            if (lineRenderer == null)
                return;

            float width = (float)wireRadius * 2;
            lineRenderer.startWidth = width;
            lineRenderer.endWidth = width;

            if (lineRenderer.sharedMaterial != null)
                lineRenderer.sharedMaterial.SetColor("_Color", displayColor);
        }

        public xde.client.eflexible.WireInteraction Component
        {
            get { return m_component.ClientComponent; }
        }

        public override RalmeTor.Core.Component.IUnityComponent UnityComponent
        {
            get { return m_component; }
        }

        // Callback upon wire breaking event
        public delegate void BrokenWireListener();
        public event BrokenWireListener onBrokenWire;

        // Callback upon wire restoration event
        public delegate void RestoredWireListener();
        public event RestoredWireListener OnRestoredWire;

        /// <summary>
        /// While not broken, positions and force are copied and drawn; a broken state then sets the
        /// flag and fires onBrokenWire, so the breaking frame is still shown. While broken, nothing
        /// is copied and the last line stays. A non-broken state arriving while flagged first
        /// clears the flag and fires OnRestoredWire, then falls through and draws in the same call.
        /// </summary>
        public void UpdateNodes(ref xde_types.eflexible.wire_state wire_state)
        {
            if (broken && !wire_state.broken)
            {
                broken = false;
                if (OnRestoredWire != null)
                    OnRestoredWire();
            }
            if (!broken)
            {

                var N = wire_state.positions.Count;
                // The buffer grows only when more nodes arrive; with fewer, stale entries remain
                // past N, and UpdateRendering sets positionCount to N before passing the array.
                if (N > graphicalPositions.Length)
                    graphicalPositions = new Vector3[N];
                for (int i = 0; i < N; ++i)
                {
                    Vector3 v = wire_state.positions[i];
                    graphicalPositions[i] = v;
                }
                force = wire_state.force;
                UpdateRendering(N);

                if (wire_state.broken)
                {
                    broken = true;
                    if (onBrokenWire != null)
                        onBrokenWire();
                }
            }
        }

        /// <summary>
        /// Relies on lineRenderer having been fetched by Start or OnValidate.
        /// </summary>
        public void UpdateRendering(int count)
        {
            lineRenderer.positionCount = count;
            lineRenderer.SetPositions(graphicalPositions);
        }

        /// <summary>
        /// error starts true and becomes false at the first invalid point, so the result is true
        /// when no point is invalid, including an empty array. Each invalid point is logged and
        /// listed: a null attach as not set, otherwise as a wrong index.
        /// </summary>
        public bool CheckValidity(out List<string> errors)
        {
            errors = new List<string>();
            bool error = true;
            for (int i = 0; i < points.Length; ++i)
            {
                if(!points[i].isValid)
                {
                    error = false;
                    string errStr;
                    if(points[i].attach == null)
                    {
                        errStr = "XdeWireInteraction '"
                            + gameObject.name
                            + "' : attach point " + i
                            + " is not set";
                    }
                    else
                    {
                        errStr = "XdeWireInteraction '"
                            + gameObject.name
                            + "' : attach point " + i
                            + " has a wrong index";
                    }
                    errors.Add(errStr);
                    Debug.LogError(errStr);
                }
            }
            return error;
        }

        /// <summary>
        /// Sums the straight distances between consecutive valid points: (0,0,0), (3,4,0), (3,4,2)
        /// gives 5 + 2 = 7. A pair is skipped if either end is invalid, so one bad middle point
        /// drops both of its segments. CheckValidity runs only for its error logging; its result is
        /// ignored.
        /// </summary>
        public float ComputeMinimalRestLength()
        {
            if (points == null)
                throw new System.Exception("No attach points");
            if (points.Length < 2)
                throw new System.Exception("Not enough attach points");

            List<string> errors;
            CheckValidity(out errors);

            float res = 0f;
            for (int i = 0; i < points.Length - 1; ++i)
            {
                var p1 = points[i];
                var p2 = points[i + 1];
                if (!p1.isValid || !p2.isValid)
                    continue;
                var c1 = p1.attach.GetAttachPointInWorldSpace(p1.pointIdx);
                var c2 = p2.attach.GetAttachPointInWorldSpace(p2.pointIdx);
                res += Vector3.Distance(c1, c2);
            }
            return res;
        }

        /// <summary>
        /// async void: callers cannot await it or catch its exceptions; InitSlackVariableAsync
        /// returns a Task for that purpose.
        /// </summary>
        public async void InitSlackVariable()
        {
            await InitSlackVariableAsync();
        }

        public async Task InitSlackVariableAsync()
        {
            if (m_component.ClientComponent == null)
                return;
            await m_component.ClientComponent.call_initSlackVariableAsync();
        }

        public async Task SetEnabledAsync(bool enable)
        {
            if (m_component.ClientComponent == null)
                return;
            await m_component.ClientComponent.call_setEnabledAsync(enable);
        }

        public async void SetRestLengthAsync(double value)
        {
            if (m_component.ClientComponent == null)
                return;
            await m_component.ClientComponent.call_setRestLengthAsync(value);
        }

        public async void SetMinimumBreakingForce(double value)
        {
            await SetMinimumBreakingForceAsync(value);
        }

        public async Task SetMinimumBreakingForceAsync(double value)
        {
            if (m_component.ClientComponent == null)
                return;
            await m_component.ClientComponent.call_setMinimumBreakingForceAsync(value);
        }

        /// <summary>
        /// Both gizmo callbacks refresh the edit-mode LineRenderer preview, whether or not the
        /// object is selected.
        /// </summary>
        public void OnDrawGizmos()
        {
            Draw();
        }

        public void OnDrawGizmosSelected()
        {
            Draw();
        }

        /// <summary>
        /// Runs in edit mode only, so the simulated shape is not overwritten while playing. The
        /// preview stops at the first invalid point: with points valid, invalid, valid, only one
        /// position is set.
        /// </summary>
        void Draw()
        {
            if (Application.isPlaying)
                return;

            if (points == null)
                return;
            if (points.Length < 2)
                return;

            if (lineRenderer == null)
                lineRenderer = GetComponent<LineRenderer>();
            if (lineRenderer == null)
                return;

            var positions = new Vector3[points.Length];
            int count = 0;
            for (int i = 0; i < points.Length; ++i)
            {
                if (!points[i].isValid)
                    break;
                positions[count++] = points[i].attach.GetAttachPointInWorldSpace(points[i].pointIdx);
            }

            lineRenderer.positionCount = count;
            lineRenderer.SetPositions(positions);
        }
    }
}
