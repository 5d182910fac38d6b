/*
 * Builds a tube mesh along a beam from a sequence of world displacements (position plus rotation).
 * Each SetPositions overload converts the displacements into this object's local frame and fills
 * m_points through AddPosition, optionally inserting Catmull-Rom interpolated points and dropping
 * hidden end nodes by counting original node indices. UpdateMesh then has BuildGeometry place a
 * ring of NB_EDGES vertices around each point, rebuilding triangle indices only when the point
 * count changed. In curvature mode each ring is colored from its osculating radius, and events
 * fire when the cable crosses the minimum bend radius. InitRendering must run first, from OnEnable
 * or from SetPositions outside play mode; until then SetPositions does nothing.
 */
using System;
using System.Collections.Generic;
using Interact;
using Interact.Simulation;
using Interact.Utilities;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Rendering;
using xde.unity.math;
using xde_types.core;
using Debug = UnityEngine.Debug;

namespace RalmeTor.Core {
    [AddComponentMenu("XDE/Rendering/Xde Beam Mesh Renderer")]
    [ExecuteInEditMode]
    public class XdeBeamMeshRenderer : XdeRendering.XdeFlexibleRenderer {
        

        /// <summary>
        /// Fetched in InitRendering; its beam material supplies the radius copied by InitRadius.
        /// </summary>
        private XdeCircularBeam m_circularBeam = null;
        private MeshFilter m_meshFilter = null;

        /// <summary>
        /// Overwritten from the beam material by InitRadius at initialization; Radius returns it
        /// only while m_radiusOverride is 0 or less.
        /// </summary>
        [SerializeField]
        [ReadOnly]
        private float m_radius = 0.1f; //allows us to have a customized radius, without modifying the value in XdeCircularBeam neither XdeBeam

        public XdeCircularBeam CircularBeam => m_circularBeam;

        /// <summary>
        /// Through SetPositions(beam_positions), a value above 0 makes SubDivise insert this many
        /// interpolated points between each pair of kept points; the Displacement[] overload
        /// inserts one fewer, and only when the value is above 1.
        /// </summary>
        [SerializeField]
        [Tooltip("number of spline steps that are included in a segment to smooth it")]
        private int m_subDivisions = 0;

        /// <summary>
        /// Tangent length is segment length times this factor: a 0.5 m segment with factor 2 gets
        /// tangents of length 1.0 along each end's local X axis.
        /// </summary>
        [Tooltip("each tangent is computed by multiplying this with the distance between points")]
        [SerializeField]
        private float m_tangentFactor = 2.0f;

        [SerializeField]
        [Tooltip("if > 0 will use this radius instead of one provided by a beam")]
        private float m_radiusOverride = 0.0f;

        /// <summary>
        /// Read only by SetPositions(beam_positions), which copies them into m_ignored and
        /// m_ignoredLast, treating negatives as 0.
        /// </summary>
        public int ignoredStartNodes = 0;
        public int ignoredEndNodes = 0;

        /// <summary>
        /// Vertices per ring, and the stride of m_cableVertexColors: ring i owns entries i*8
        /// through i*8+7.
        /// </summary>
        public const int NB_EDGES = 8;

        public enum Rendering
        {
            [InspectorName("Raw material")] RAW_MATERIAL = 0,
            [InspectorName("Curvature")] CURVATURE = 1,
            [InspectorName("Strain")] STRAIN = 2
        };

        /// <summary>
        /// Enable or disable the dynamic color of the cable according to local curvatures
        /// </summary>
        [Header("Rendering mode")]
        [SerializeField]
        [Tooltip("Enable or disable the dynamic color of the cable according to local curvatures")]
        private Rendering m_renderingMode = Rendering.RAW_MATERIAL;

        /// <summary>
        /// Last mode applied to the renderer. UpdateRenderingMode does nothing while the requested
        /// mode equals it, so starting at RAW_MATERIAL means an initial RAW_MATERIAL never
        /// reassigns the material.
        /// </summary>
        private Rendering m_lastRenderingMode = Rendering.RAW_MATERIAL;

        public delegate void OnLowerThanMinimumBendRadius(XdeBeamMeshRenderer p_sender);

        public delegate void OnGreaterThanMinimumBendRadius(XdeBeamMeshRenderer p_sender);

        /// <summary>
        /// Setting always calls UpdateRenderingMode, which swaps the renderer's material only when
        /// the mode differs from the last one applied.
        /// </summary>
        public Rendering RenderingMode {
            get => m_renderingMode;
            set {
                m_renderingMode = value;
                UpdateRenderingMode();
            }
        }

        /// <summary>
        /// Smallest allowed radius the cable is allowed to be bent around (In meters)
        /// </summary>
        [Min(0)]
        [Tooltip("Smallest allowed radius the cable is allowed to be bent around (In meters)")]
        public float m_minimumBendRadius;

        public Color32 m_lowerThanMinimumBendRadiusColor = Color.red;
        public Color32 m_greaterThanMinimumBendRadiusColor = Color.green;

        /// <summary>
        /// Curvature state from the previous ComputeCurvatureAndColors call; the bend radius events
        /// fire only when this flips, not on every update.
        /// </summary>
        public bool m_cableHasValidCurvature = true;

        /// <summary>
        /// Material restored in RAW_MATERIAL mode, captured from the renderer's shared material by
        /// UpdateDefaultMaterial.
        /// </summary>
        [SerializeField]
        private Material m_cableDefaultMaterial = null;

        /// <summary>
        /// One color per vertex, in rings of NB_EDGES. BuildGeometry reallocates it when the point
        /// count changes, and in STRAIN mode uploads it as it is without computing it.
        /// </summary>
        public Color32[] m_cableVertexColors;

        [Header("Strain Rendering")]
        public Color32 m_minStrainColor = Color.green;
        public Color32 m_maxStrainColor = Color.red;
        

        public event OnLowerThanMinimumBendRadius onLowerThanMinimumBendRadius;
        public event OnGreaterThanMinimumBendRadius onGreaterThanMinimumBendRadius;

        /******************* CURVATURE RENDERER v5 *******************/


        static Material s_curvatureMaterial = null;


        /// <summary>
        /// Hold vertex position and directions of a beam
        /// </summary>
        public struct BeamPoint
        {
            /// <summary>
            /// Local-space position of the node that the ring is centered on.
            /// </summary>
            public Vector3 pos;
            /// <summary>
            /// coY and coZ are the node rotation applied to the Y and Z axes; BuildGeometry uses
            /// them to span the ring plane.
            /// </summary>
            public Vector3 coY;
            public Vector3 coZ;

            public Quaternion q;

            public BeamPoint(BeamPoint bp)
            {
                pos = bp.pos;
                coY = bp.coY;
                coZ = bp.coZ;
                q = bp.q;
            }
        }

        /// <summary>
        /// Example: an override of 0.02 returns 0.02 regardless of m_radius, and an override of 0
        /// returns m_radius. The setter writes only m_radius, so its effect stays hidden while an
        /// override is positive.
        /// </summary>
        public override float Radius {
            get => (m_radiusOverride > 0.0f) ? m_radiusOverride : m_radius;
            set { m_radius = value; }
        }

        /// <summary>
        /// Replaced rather than cleared by SubDivise and InitRendering, so a list reference taken
        /// from Points can go stale.
        /// </summary>
        List<BeamPoint> m_points = new List<BeamPoint>();
        public List<BeamPoint> Points => m_points;

        /// <summary>
        /// Local axes: X, pointing left, orients spline tangents, and Y and Z become the ring axes
        /// through BeamPoint.coY and coZ.
        /// </summary>
        Vector3 X = Vector3.left;
        Vector3 Y = Vector3.up;
        Vector3 Z = Vector3.forward;

        /// <summary>
        /// Scratch buffers reused by BuildGeometry, so each rebuild clears them instead of
        /// allocating new lists.
        /// </summary>
        List<Vector3> m_positions = new List<Vector3>();
        List<Vector3> m_normals = new List<Vector3>();

        /// <summary>
        /// Runs at play start before the first scene loads, so a curvature material left in the
        /// static from an earlier session is destroyed and then recreated on demand.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatics()
        {
            if (s_curvatureMaterial != null) {
                // Destroy is deferred and only allowed while playing; outside play mode
                // DestroyImmediate is required.
                if (Application.isPlaying) {
                    Destroy(s_curvatureMaterial);
                }
                else {
                    DestroyImmediate(s_curvatureMaterial);
                }

                s_curvatureMaterial = null;
            }
        }

        /// <summary>
        /// Created on first access from the particles lit shader and shared by every renderer of
        /// this type.
        /// </summary>
        static Material CurvatureMaterial {
            get {
                if(s_curvatureMaterial == null) 
                    s_curvatureMaterial = new Material(RenderPipelineUtility.FindParticlesLitShader());

                return s_curvatureMaterial;
            }
        }
        #region init 

        void InitRadius() {
            if (m_circularBeam != null && m_circularBeam.beamMaterial != null) {
                m_radius = m_circularBeam.beamMaterial.Radius;
            }
        }

        private bool m_initDone = false;
        /// <summary>
        /// Runs once. It needs a MeshFilter on the object and gives it a fresh mesh with 32-bit
        /// indices, so rings can exceed 65535 vertices. It forces a full rebuild on the next
        /// UpdateMesh and applies the current rendering mode through OnValidate.
        /// </summary>
        void InitRendering()
        {
            if (m_initDone)
                return;

            m_circularBeam = GetComponent<XdeCircularBeam>(); 
            if (m_meshFilter == null && GetComponent<MeshFilter>() != null) 
                m_meshFilter = GetComponent<MeshFilter>();
            

            m_meshFilter.sharedMesh = new Mesh { indexFormat = IndexFormat.UInt32 };

            m_initDone = true;

            m_points = new List<BeamPoint>();

            //Set radius
            InitRadius();

            m_sizeChanged = true;

            ClampBendRadius();

            OnValidate();
        }
        #endregion

        /// <summary>
        /// Captures the default material only when none is serialized, so an assigned one is kept.
        /// </summary>
        void OnEnable()
        {
            InitRendering();
            if(m_cableDefaultMaterial == null) {
                UpdateDefaultMaterial();
            }

        }

        // Update is called every frame, if the MonoBehaviour is enabled.
        public void LateUpdate()
        {

        }


        /// <summary>
        /// Each displacement counts as one original node and is kept unless m_ignored or
        /// m_ignoredLast hides it. These are not reset here, so the values last set by
        /// SetPositions(beam_positions) apply. With m_subDivisions above 1, m_subDivisions-1
        /// uncounted interpolated points precede each node. Fewer than 2 displacements leave
        /// m_points empty and the previous mesh untouched.
        /// </summary>
        public override void SetPositions(Displacement[] disp)
        {
            if (!Application.isPlaying)
                InitRendering();

            if (!m_initDone) {
                return;
            }

            m_points.Clear();
            m_theoricalIndex = 0;
            m_theoricalMax = disp.Length;            

            if (disp.Length < 2)
                return;

            // Inverse of this transform's world pose, so points are stored in local space and the
            // mesh follows the object.
            Displacement worldToLocal = Displacement.FromTransformWorld(transform).inverse;

            Displacement prev = worldToLocal * disp[0];

            for (int j = 0; j < disp.Length; j++) {
                Displacement curr = worldToLocal * disp[j];
                AddPositionSpline(curr, prev);

                prev = curr;
            }

            // A changed point count marks the mesh for clearing and index rebuild; an equal count
            // keeps the existing triangles.
            if (m_lastLength != m_points.Count) {
                m_sizeChanged = true;
                m_lastLength = m_points.Count;
            }

            UpdateMesh();
        }

        /// <summary>
        /// Only stores the counts; they take effect from the next SetPositions(beam_positions)
        /// call.
        /// </summary>
        public override void SetHiddenNodes(int p_numHiddenStart, int p_numHiddenEnd) {

            ignoredStartNodes = p_numHiddenStart;
            ignoredEndNodes = p_numHiddenEnd;
        }

        /// <summary>
        /// Rebuilds the points from positions that may be compressed, keeping each node at its
        /// original index so hidden start and end nodes can be dropped. It then optionally
        /// subdivides the kept points and updates the mesh.
        /// </summary>
        public override void SetPositions(beam_positions p_pos)
        {
            if (!Application.isPlaying)
                InitRendering();

            if (!m_initDone) {
                return;
            }

            m_points.Clear();
            m_theoricalIndex = 0;
            m_theoricalMax = 0;

            m_ignored = ignoredStartNodes > 0 ? ignoredStartNodes : 0;
            m_ignoredLast = ignoredEndNodes > 0 ? ignoredEndNodes : 0;

            

            bool applySpline = m_subDivisions > 0;

            // Compressed data lists the kept positions plus, for each gap, how many nodes were
            // dropped: 3 positions with skipped [2, 1] stand for 1 + 3 + 2 = 6 original nodes.
            if (p_pos.compressed) {
                m_theoricalMax = 1;
                for (int j = 0; j < p_pos.skipped.Count; j++) {
                    m_theoricalMax += 1 + p_pos.skipped[j];
                }
            }
            else {
                m_theoricalMax = p_pos.positions.Count;
            }

            int numPositions = p_pos.positions.Count;

            if (numPositions < 2)
                return;

            Displacement worldToLocal = Displacement.FromTransformWorld(transform).inverse;

            // Interpolation needs exactly one skipped count per gap; otherwise positions are taken
            // as they are, each counting as one node.
            if (p_pos.compressed && (p_pos.skipped.Count == numPositions -1)) {

                Displacement prev = worldToLocal * p_pos.positions[0].displacement;

                AddPosition(prev.position, prev.rotation, true);

                for (int j = 1; j < numPositions; j++) {
                    Displacement curr = worldToLocal * p_pos.positions[j].displacement;

                    // Example: skipped 2 adds points at u = 1/3 and 2/3, then the endpoint,
                    // advancing the node index by 3 so later nodes keep their original numbers.
                    int skipped = p_pos.skipped[j -1];
                    // Skipped nodes are rebuilt by the spline, and countSteps true keeps them in
                    // the hidden node indexing.
                    AddPositionSpline(curr, prev, skipped, true);

                    prev = curr;
                }
            }
            else {
               
                foreach(xde_types.NormalizedDisplacement disp in p_pos.positions) {
                    Displacement curr = worldToLocal * disp.displacement;

                    AddPosition(curr.position, curr.rotation, true);
                }

            }

            // Runs on the already filtered points, and the points it adds are not counted, so
            // hidden nodes stay hidden.
            if (applySpline)
                SubDivise();

            if (m_lastLength != m_points.Count) {
                m_sizeChanged = true;
                m_lastLength = m_points.Count;
            }

            UpdateMesh();
        }

        /// <summary>
        /// For a non-raw mode, the current shared material is captured before it is replaced, so
        /// switching back to RAW_MATERIAL restores it.
        /// </summary>
        void UpdateRenderingMode()
        {
            if (m_renderingMode == m_lastRenderingMode)
                return;

            m_lastRenderingMode = m_renderingMode;

            Renderer rd = GetComponent<Renderer>();

            if(m_renderingMode != Rendering.RAW_MATERIAL)
                UpdateDefaultMaterial();

            switch (m_renderingMode) {
                case Rendering.RAW_MATERIAL:
                    rd.material = m_cableDefaultMaterial;
                    break;
                case Rendering.CURVATURE:
                    rd.material = CurvatureMaterial;
                    break;
                case Rendering.STRAIN:
                    rd.material = CurvatureMaterial; //same Material as CurvatureMaterial, we just changed the colorizing algorithm
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(m_renderingMode), m_renderingMode, null);
            }
        }

        /// <summary>
        /// Keeps the previous default when the renderer already shows the curvature material or its
        /// shader, so the curvature material is never stored as the default. Reading
        /// CurvatureMaterial here creates it if needed.
        /// </summary>
        void UpdateDefaultMaterial()
        {
            Renderer rd = GetComponent<Renderer>();
            
            if (rd.sharedMaterial != null && 
                rd.sharedMaterial != CurvatureMaterial &&
                rd.sharedMaterial.shader != CurvatureMaterial.shader) { //only take shared because cloning materials would allocate memory for nothing (see XdeContactRenderer)
                m_cableDefaultMaterial = rd.sharedMaterial;
            }
           
        }

        /// <summary>
        /// Cable endpoints get an infinite osculating radius, and infinity &lt;= infinity is true,
        /// so an infinite minimum would flag every cable; it is reset to 0 instead.
        /// </summary>
        void ClampBendRadius()
        {
            if(float.IsPositiveInfinity(m_minimumBendRadius)) {
                m_minimumBendRadius = 0;
            }
        }

#region tools
        /// <summary>
        /// Reassigning the property runs its setter, so editing the mode in the Inspector swaps the
        /// material.
        /// </summary>
        void OnValidate()
        {
            RenderingMode = m_renderingMode;
            ClampBendRadius();
        }

        /// <summary>
        /// Resamples m_points: the first point is copied, then for each pair m_subDivisions
        /// interpolated points and the next original point are appended. Example: 5 points with
        /// m_subDivisions 2 become 5 + 4*2 = 13. Needs at least one point.
        /// </summary>
        void SubDivise()
        {
            List<BeamPoint> nativePoints = m_points;
            // count*(m_subDivisions+1) is an upper bound on the resampled size, so the list never
            // has to grow.
            m_points = new List<BeamPoint>(nativePoints.Count * (m_subDivisions + 1));
          

            Displacement prev = new Displacement(nativePoints[0].pos, nativePoints[0].q);

            AddPosition(prev.position, prev.rotation, false);

            for (int j = 1; j < nativePoints.Count; j++) {

                Displacement curr = new Displacement(nativePoints[j].pos, nativePoints[j].q);
                AddPositionSpline(curr, prev, m_subDivisions, false);
                prev = curr;
                
            }



        }

        /// <summary>
        /// step count is the number of end to end step,
        /// which means that a step of 0 will cost one vertex
        /// a step of 1 will cost two vertex
        /// a step of 2 will cost three vertex etc..
        /// end to end segments are then function of the number of steps + 1.
        /// The number of vertex is the number of end to end segment + the number
        /// of steps.
        /// 
        /// when simulation is done according to the number of steps,
        /// countSteps should be true so not to introduce new sampling.
        /// </summary>
        void AddPositionSpline(Displacement p_d, Displacement p_o, int steps, bool countSteps = false)
        {
            // Adds steps interior points at u = i/(steps+1), so steps 2 gives u = 1/3 and 2/3. No
            // interior point is made when steps is 0 or m_theoricalMax is 0.
            Vector3 d = p_d.position;
            Vector3 o = p_o.position;

            Quaternion qd = p_d.rotation;
            Quaternion qo = p_o.rotation;

            if (steps > 0 && m_theoricalMax > 0) {

                int totalSteps = steps + 1;

                //Compute tangents
                float segmentDistance = (d - o).magnitude;

                // Tangents run along each end's local X axis, negated at the origin, scaled by
                // segment length times m_tangentFactor.
                Vector3 oTan = segmentDistance * m_tangentFactor * -(qo * X);
                Vector3 dTan = segmentDistance * m_tangentFactor * (qd * X);

                float invSteps = 1.0f / totalSteps;
                for (int i = 1; i < totalSteps; i++) {
                    float l = i * invSteps;
                    Vector3 displacedPosition = Interpolate(o, d, oTan, dTan, l);
                    // Rotations blend linearly by the same parameter, so ring orientation follows
                    // the curve.
                    Quaternion displacedRotation = Quaternion.Lerp(qo, qd, l);
                    AddPosition(displacedPosition, displacedRotation, countSteps);
                }
            }

            AddPosition(d, qd, countSteps);
        }

        /// <summary>
        /// Used by the Displacement[] overload: m_subDivisions-1 uncounted points at u =
        /// i/m_subDivisions, then the counted endpoint. Example: m_subDivisions 4 gives u = 0.25,
        /// 0.5 and 0.75.
        /// </summary>
        void AddPositionSpline(Displacement p_d, Displacement p_o)
        {
            Vector3 d = p_d.position;
            Quaternion qd = p_d.rotation;

            //Check for eventual splines
            if (m_subDivisions > 1 && m_theoricalMax > 0) {
                Vector3 o = p_o.position;

                //Compute tangents
                float segmentDistance = (d - o).magnitude;

                Quaternion qo = p_o.rotation;
                Vector3 oTan = segmentDistance * m_tangentFactor * -(qo * X);
                Vector3 dTan = segmentDistance * m_tangentFactor * (qd * X);

                float invSteps = 1.0f / m_subDivisions;
                for (int i = 1; i < m_subDivisions; i++) {
                    float l = i * invSteps;
                    Vector3 displacedPosition = Interpolate(o, d, oTan, dTan, l);
                    Quaternion displacedRotation = Quaternion.Lerp(qo, qd, l);
                    AddPosition(displacedPosition, displacedRotation, false);
                }
            }

            AddPosition(d, qd, true);
        }

        /// <summary>
        /// Index of the next original node and the total number of original nodes; both are reset
        /// by each SetPositions.
        /// </summary>
        int m_theoricalIndex;
        int m_theoricalMax;

        /// <summary>
        /// Counts of original nodes hidden at the start and at the end of the beam.
        /// </summary>
        int m_ignored;
        int m_ignoredLast;

        /// <summary>
        /// here are informations for this flavor of the variable : the "count step".
        /// the step concept is passed along, so the call that add the position don't know
        /// about the position of the point, just an order. With that then valid info
        /// for the shape and valid info that really represent the curve.
        /// </summary>
        /// <param name="p"></param>
        /// <param name="q"></param>
        /// <param name="countStep"></param>
        void AddPosition(Vector3 p, Quaternion q, bool countStep = true)
        {
            // Uncounted points bypass the filter. Counted ones are kept when m_ignored <= index <
            // m_theoricalMax - m_ignoredLast: with max 10, 2 hidden at the start and 1 at the end,
            // indices 2 to 8 are kept.
            if (!countStep || (m_theoricalIndex >= m_ignored && m_theoricalIndex < m_theoricalMax-m_ignoredLast)) {
                BeamPoint point;

                point.pos = p;
                point.coY = q * Y;
                point.coZ = q * Z;
                point.q = q;

                m_points.Add(point);
            }

            if (countStep)
                m_theoricalIndex++;
        }

        /// <summary>
        /// Returns nPoints unit-circle points at angles 2πi/nPoints, plus a copy of the first at
        /// the end; for 8 points the step is 45 degrees.
        /// </summary>
        static Vector2[] GenerateCircle(int nPoints)
        {
            Vector2[] circle = new Vector2[nPoints + 1];

            float invNPoints = 1.0f / nPoints;
            for (int i = 0; i < nPoints; i++) {
                float angle = 2.0f * Mathf.PI * i * invNPoints;
                Vector2 p = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
                circle[i] = p;
            }

            circle[nPoints] = circle[0];

            return circle;
        }

        private int m_lastLength; //Length of points the last time this component computed shape

#endregion
#region curvature
        /// <summary>
        /// Precondition: p_verticesColors holds NB_EDGES entries per point, and at least two points
        /// exist, because the end rings copy their neighbors' colors.
        /// </summary>
        public void ComputeCurvatureAndColors(List<BeamPoint> p_points, ref Color32[] p_verticesColors)
        {
            Debug.Assert(p_verticesColors.Length == p_points.Count * NB_EDGES);
            Color32 lastValidColor = new Color32();
            bool lowerThanMinimum = false;

            for (int i = 0; i < p_points.Count; i++) {
                float currentOsculatingRadius;
                // Endpoints lack a neighbor on one side, so they get an infinite radius and never
                // count as too bent.
                if (i != 0 && i != p_points.Count - 1)
                    currentOsculatingRadius = BendingRadius.CalculateOsculatingCircleRadius(p_points, i, out _);
                else
                    currentOsculatingRadius = float.PositiveInfinity;

                lastValidColor = BendingRadius.ConvertOsculatingRadiusToColor(currentOsculatingRadius, m_minimumBendRadius,
                    m_greaterThanMinimumBendRadiusColor, m_lowerThanMinimumBendRadiusColor);

                ColorVertexWithNodeColor(i, ref p_verticesColors, lastValidColor);

                // Any point at or below the minimum bend radius marks the whole cable as too bent.
                if (currentOsculatingRadius <= m_minimumBendRadius && !lowerThanMinimum)
                    lowerThanMinimum = true;
            }

            // Events fire only on a change of state: one onLowerThanMinimumBendRadius when the
            // cable becomes too bent, and one onGreaterThanMinimumBendRadius when it recovers.
            if (lowerThanMinimum) {
                if (m_cableHasValidCurvature) {
                    onLowerThanMinimumBendRadius?.Invoke(this);
                    m_cableHasValidCurvature = false;
                }
            }
            else if (!m_cableHasValidCurvature) {
                onGreaterThanMinimumBendRadius?.Invoke(this);
                m_cableHasValidCurvature = true;
            }

            //Either 0 or N-2
            ColorVertexWithNodeColor(0, ref p_verticesColors, p_verticesColors[NB_EDGES]);
            ColorVertexWithNodeColor(p_points.Count - 1, ref p_verticesColors,
                p_verticesColors[(p_points.Count - 2) * NB_EDGES]);
        }

        /// <summary>
        /// Writes one color to the NB_EDGES consecutive vertices of ring p_i.
        /// </summary>
        public static void ColorVertexWithNodeColor(int p_i, ref Color32[] p_colors, Color32 p_currentNodeColor)
        {
            for (int j = 0; j < NB_EDGES; j++)
                p_colors[p_i * NB_EDGES + j] = p_currentNodeColor;
        }

        #endregion

        /// <summary>
        /// Point i gets a ring of NB_EDGES vertices at pos + radius*(cos a * coY + sin a * coZ),
        /// with the unit offset as its normal. With p_computeIndices, each pair of adjacent rings
        /// is joined by NB_EDGES quads of two triangles, 6*NB_EDGES indices per gap: 3 points give
        /// 2*48 = 96 indices.
        /// </summary>
        void BuildGeometry(Mesh p_mesh, bool p_computeIndices)
        {
            int count = m_points.Count;
            int N = NB_EDGES;
            int len = count * N;

            m_positions.Clear();
            m_normals.Clear();

            if (m_normals.Capacity < len)
                m_normals.Capacity = len;
            if (m_positions.Capacity < len)
                m_positions.Capacity = len;

            //Radius can be modify at runtime by one DemoBeamCatenary.
            float radius = Radius;

            Vector2[] circle = GenerateCircle(N);
            for (int i = 0; i < m_points.Count; i++) {
                BeamPoint point = m_points[i];
                Vector3 Y = point.coY;
                Vector3 Z = point.coZ;

                for (int j = 0; j < N; j++) {
                    Vector3 d = circle[j].x * Y + circle[j].y * Z;
                    Vector3 p = point.pos + radius * d;
                    m_positions.Add(p);
                    m_normals.Add(d);
                }
            }

            p_mesh.SetVertices(m_positions);
            p_mesh.SetNormals(m_normals);
            p_mesh.normals = m_normals.ToArray();

            if (p_computeIndices) {
                int[] indices = new int[(count - 1) * 6 * N];

                int index = 0;
                // Quad j joins vertices j and j+1 of ring i with vertices j+1 and j of ring i+1.
                for (int i = 0; i < count - 1; i++) {
                    int off = i * N;
                    for (int j = 0; j < N - 1; j++) {
                        indices[index++] = off + j;
                        indices[index++] = off + j + 1;
                        indices[index++] = off + j + N + 1;

                        indices[index++] = off + j;
                        indices[index++] = off + j + N + 1;
                        indices[index++] = off + j + N;
                    }

                    // The closing quad wraps from the ring's last vertex back to vertex 0, so no
                    // seam vertex is duplicated.
                    indices[index++] = off + N - 1;
                    indices[index++] = off;
                    indices[index++] = off + N;

                    indices[index++] = off + N - 1;
                    indices[index++] = off + N;
                    indices[index++] = off + N + N - 1;
                }

                p_mesh.SetIndices(indices, MeshTopology.Triangles, 0);
            }

            //Stopgap to apply curvature colorization without modifying a lot
            if (m_renderingMode == Rendering.CURVATURE || m_renderingMode == Rendering.STRAIN) {
                // Reallocated only when the point count changes, so the array is reused across
                // updates.
                if (m_cableVertexColors == null || m_cableVertexColors.Length != m_points.Count * NB_EDGES)
                    m_cableVertexColors = new Color32[m_points.Count * NB_EDGES];

                if(m_renderingMode == Rendering.CURVATURE)
                    ComputeCurvatureAndColors(m_points, ref m_cableVertexColors);

                p_mesh.colors32 = m_cableVertexColors;
            }
        }

        bool m_sizeChanged = false;

        /// <summary>
        /// Writes the current points into the MeshFilter's shared mesh; indices are rebuilt only
        /// when m_sizeChanged is set.
        /// </summary>
        void UpdateMesh()
        {
            Mesh mesh = m_meshFilter.sharedMesh;
            // A missing mesh is recreated with 32-bit indices and forces a full rebuild.
            if (mesh == null) {
                mesh = new Mesh();
                mesh.indexFormat = IndexFormat.UInt32;
                m_meshFilter.sharedMesh = mesh;
                
                m_sizeChanged = true;
            }

            // Clearing first drops the old triangles, so setting a different vertex count leaves
            // no index pointing past the new vertices.
            if (m_sizeChanged)
                mesh.Clear();

            BuildGeometry(mesh, m_sizeChanged);

            // Bounds are recomputed on every update because the vertices move even when the
            // topology is kept.
            mesh.RecalculateBounds();
            m_sizeChanged = false;
        }

        /// <summary>
        /// Catmull-Rom segment from A to B with phantom neighbors Pa = A - Ta and Pb = B - Tb; u =
        /// 0 returns A and u = 1 returns B.
        /// </summary>
        internal static Vector3 Interpolate(Vector3 A, Vector3 B, Vector3 Ta, Vector3 Tb, float u)
        {
            Vector3 Pa = -Ta + A;
            Vector3 Pb = -Tb + B;
            return ((-Pa + 3 * A - 3 * B + Pb) * (u * u * u) + (2 * Pa - 5 * A + 4 * B - Pb) * (u * u) + (-Pa + B) * u +
                    2 * A) / 2;
        }
    }
}
