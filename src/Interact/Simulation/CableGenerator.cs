using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Splines;
using Unity.Mathematics;
using RalmeTor.Assembly;
using RalmeTor.Core;
using RalmeTor.Core.Collision;
using XdeGeometry;
using Spline = UnityEngine.Splines.Spline;

namespace Interact.Simulation
{
    /// <summary>
    /// The purpose of this component is to generate a physically simualted Cable ressembling a 3D model or a spline.
    /// </summary>
    [SelectionBase]
    [ExecuteInEditMode]
    [Icon("Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/cable_generator16.png")]
    public partial class CableGenerator : MonoBehaviour
    {
        /// <summary>
        /// The cable corresponding to the 3D mesh used for cable generation
        /// </summary>
        private MeshFilter m_cableMesh;
        /// <summary>
        /// The spline corresponding to the cable generated from a 3D mesh or rephysicalized from 3D mesh
        /// </summary>
        [HideInInspector] [SerializeField] 
        private GameObject m_spline;

        [SerializeField] private Cable m_cable;

        /// <summary>
        /// Gets/Sets Cable associated to this generator
        /// </summary>
        public Cable Cable { get => m_cable; set => m_cable = value; }

        /// <summary>
        /// Progress object used to monitor progress on the cable Generation
        /// </summary>
        private Progress<float> m_progress;

        /// <summary>
        /// Used to cancel a running computation
        /// </summary>
        public CancellationTokenSource m_cancellationSource;
        /// <summary>
        /// Indication used to abort any cable generation
        /// </summary>
        private bool m_cancellationRequested = false;

        /// <summary>
        /// Gets/Sets CollisionRule used for this cable 
        /// </summary>
        public XdeCollisionRule CollisionRule {get;set;}

        /// <summary>
        /// Gets/Sets XdeCollisionMaterial used for this cable 
        /// </summary>
        public XdeContactMaterial ContactMaterial { get; set; }

        /// <summary>
        /// Vertices of the mesh associated to the cable (if provided)
        /// </summary>
        private Vector3[] m_vertices;
        /// <summary>
        /// Triangles of the mesh associated to the cable (if provided)
        /// </summary>
        private int[] m_triangles;

        /// <summary>
        /// Gets/Sets nodePerMeter, used to adjust cable discretization
        /// </summary>
        public int NodesPerMeter
        {
            get => m_nodesPerMeter;
            set
            {
                if (value > 0)
                {
                    m_nodesPerMeter = value;

                }
            }
        }

        /// <summary>
        /// Sets precision level for Spline fitting
        /// </summary>
        public float SplinePrecisionLevel { get; set; }

        /// <summary>
        /// Max number of nodes allowed per meter, used to adjust cable discretization
        /// </summary>
        [SerializeField, Delayed]
        private int m_nodesPerMeter;

        public BeamMaterial m_beamMaterial;
        public Material m_cableMaterial;
        public CableGenerationMode m_generationMode = CableGenerationMode.FROM_3D_MODEL;

        /// <summary>
        /// Subscribes while enabled so edits to the curve rebuild the cable and keep its attach
        /// points.
        /// </summary>
        private void OnEnable()
        {
            InteractTools.RegisterToSplineModification(UpdateCableFromSpline);
        }

        private void OnDisable()
        {
            InteractTools.UnregisterToSplineModification(UpdateCableFromSpline);
        }

        /// <summary>
        /// Sets mandatory parameters to compute cable following mode
        /// </summary>
        /// <param name="p_generationMode"> Mode that defines how the cable will be generated</param>
        /// <param name="p_cable"> Parameters that defines a CircularBeam's and the CableGenerator's cable properties</param>
        /// <param name="p_cableMaterial"> Material attributed to CircularBeam</param>
        /// <param name="p_cancellationRequested"> Used to cancel cable generation in progress</param>
        /// <param name="p_rephysicalize"> Defines wether cable generation will use an existent or not</param>
        public void InitCableGenerator(CableGenerationMode p_generationMode,
            Cable p_cable,
            BeamMaterial p_beamMaterial,
            Material p_cableMaterial,
            bool p_cancellationRequested, bool p_rephysicalize = false)
        {
            m_generationMode = p_generationMode;
            m_cable = p_cable;
            m_beamMaterial = p_beamMaterial;
            m_cableMaterial = p_cableMaterial;
            // Rephysicalizing keeps the existing mesh and spline references. A fresh generation
            // clears both so that stale ones are not reused.
            if(!p_rephysicalize)
            {
                m_cableMesh = null;
                m_spline = null;
            }
            m_cancellationRequested = p_cancellationRequested;
        }
        /// <summary>
        /// Generates a cable if the 3D model provided succesfully generates beam computation, or generates a spline in case lines topology.
        /// </summary>
        /// <param name="p_verbose"> Used to enable warning and log display when function terminates</param>
        /// <returns> 0 if generation went well -1 if abort was requested </returns>
        public int GenerateCableFrom3DModel(bool p_verbose = true)
        {
            // PrepareComputation must run first to set m_cableMesh.
            var l_mesh = m_cableMesh.sharedMesh;
            var l_hasLinesTopology = CableUtils.IsLinesTopology(l_mesh);

            // An empty medial-axis result is only a failure for a triangle mesh. Line topology
            // goes on to build a spline straight from its vertices.
            if (m_cable.ComputedCables == null || m_cable.ComputedCables.Count == 0)
            {
                if(!l_hasLinesTopology)
                {
                    InteractTools.ClearProgressBar();

                    if (p_verbose)
                    { 
                        Debug.LogWarning($"[Cable generation] Could not generate cable from this 3D object : {gameObject.name}", gameObject);
                    }

                    SplineContainer goSplineContainer;
                    if(TryGetComponent(out goSplineContainer))
                    {
                        // Failure clean-up removes the spline container, the generated assets, and
                        // this component. Nothing on this instance may be used after -1 is
                        // returned.
                        DestroyImmediate(goSplineContainer);
                    }

                    InteractTools.DeleteAsset("GeneratedCableMaterials", $"{m_cableMaterial.name}.mat");
                    InteractTools.DeleteAsset("GeneratedCableMaterials", $"{m_beamMaterial.name}.asset");
                    DestroyImmediate(this);
                    return -1;
                }
            }
            var positions = new List<float3>();
            Spline spline;

            if (l_hasLinesTopology)
            {
                spline = new Spline();
                // Each distinct vertex becomes a knot in vertex order. Repeated positions are
                // skipped so there are no zero-length segments.
                foreach (var pos in l_mesh.vertices)
                {
                    var knot = new BezierKnot(pos);
                    if (spline.Contains(knot) == false)
                    {
                        spline.Add(knot);
                    }
                }
                
            }
            else
            {
                Hide3DModel();

                // Each computed cable briefly overwrites m_cable.CircularBeam. Only the last
                // beam's reference positions feed the spline fit, and that temporary beam is then
                // destroyed.
                XdeCircularBeam l_lastBeam = null;
                foreach (var cable in m_cable.ComputedCables) 
                {
                    CreateCircularBeam(cable);
                    SetCableProperties();
                    if (l_lastBeam != null)
                    {
                        DestroyImmediate(l_lastBeam.gameObject);
                    }
                    l_lastBeam = m_cable.CircularBeam;
                }

                foreach (var pos in m_cable.CircularBeam.referencePositions)
                {
                    // Positions are made local to this object so the fitted spline sits in the
                    // container's space.
                    var localPosition = transform.InverseTransformPoint(pos);

                    positions.Add(new float3(localPosition.x, localPosition.y, localPosition.z));
                }

                DestroyImmediate(m_cable.CircularBeam.gameObject);
                SplineUtility.FitSplineToPoints(positions, SplinePrecisionLevel, false, out spline);
            }

            // Assumes a SplineContainer is already on this object. Only the container removed in
            // the failure branch above is destroyed here.
            var splineContainer = gameObject.GetComponent<SplineContainer>();

            if (spline.Count > 0)
            {
                SplineUtility.AddSpline(splineContainer, spline);
                return GenerateCableFromSpline(gameObject);
            }
            else
            {
                DestroyImmediate(splineContainer);
                // The 3D model is shown again so the object is not left invisible after a failed
                // fit.
                GetComponent<MeshRenderer>().enabled = true;

                Debug.LogWarning($"[Cable generation] {gameObject.name}: Could not fit a spline to cable points. Please decrease spline precision level");
                return -1;
            }
        }

      

        /// <summary>
        /// Initializes a XdeGeometry.BeamDescription to point towards computed Spline's position.
        /// </summary>
        private void InitializeBeamDescriptionFromSpline()
        {
            m_cable.ComputedCables.Clear();

            BeamDescription[] l_locations = new BeamDescription[1];

            float l_length = GetCableLength();
            // The node count follows length times density, truncated, with a minimum of 2. For
            // example, 1.5 m at 10 nodes per meter gives 15 nodes, and 0.1 m at 10 gives 2.
            int l_numberOfNodes = m_cable.NumberOfNodes = Mathf.Max((int)(l_length * m_nodesPerMeter), 2); 
            l_locations[0].positions = new Vector3[l_numberOfNodes];

            SplineContainer spline = GetComponent<SplineContainer>();

            if (spline != null)
            {
                for (int i = 0; i < l_numberOfNodes; i++)
                {
                    // Nodes are spread evenly in the spline's normalized parameter from 0 to 1
                    // inclusive, so the first and last nodes land exactly on the spline ends.
                    var pos = spline.EvaluatePosition((i * 1f / (l_numberOfNodes - 1)));

                    l_locations[0].positions[i] = (Vector3)pos;
                }
            }

            // Positions always has at least 2 entries here, so the description is always added,
            // even with zeros when no SplineContainer exists.
            if(l_locations[0].positions.Length != 0)
            {
                m_cable.ComputedCables.AddRange(l_locations);
            }
        }

        /// <summary>
        /// Regenerate XDE's cables rigidbodies on spline change
        /// </summary>
        /// <param name="p_dataPoints"></param>
        public void UpdateCableFromSpline(Spline p_dataPoints)
        {
            // Only acts when the edited spline belongs to this cable, either the stored m_spline
            // or the container on this object. Edits to other splines are ignored.
            if (m_spline == null || m_spline.GetComponent<SplineContainer>() == null || m_spline.GetComponent<SplineContainer>().Spline != p_dataPoints)
            {
                // when on a runtime spline, verify that the spline has changed places to re-calculate values
                if (GetComponent<SplineContainer>() == null || GetComponent<SplineContainer>().Spline != p_dataPoints)
                {
                    return;
                }
            }


            // The old count is captured before InitializeBeamDescriptionFromSpline changes
            // NumberOfNodes. It is needed to remap attach point indices.
            int previousNbNodes = m_cable.NumberOfNodes;
            InitializeBeamDescriptionFromSpline();
            foreach (var cable in m_cable.ComputedCables)
            {
                UpdateCircularBeamFromSpline(cable);
            }

            RecomputeAttachPointsIndex(previousNbNodes);
        }

        /// <summary>
        /// Assigns the spline and generates all corresponding cables and elements
        /// </summary>
        /// <param name="p_spline"> Spline, in case cable is generated from a 3D model it is used to store reference positions</param>
        /// <param name="p_verbose"> Used to enable warning and log display when function terminates</param>
        /// <returns> 0 at the end of function </returns>
        public int GenerateCableFromSpline(GameObject p_spline, bool p_verbose = true)
        {
            m_spline = p_spline;

            InitializeBeamDescriptionFromSpline();
            foreach (var computedCable in m_cable.ComputedCables)
            {
                CreateCircularBeam(computedCable);
                SetCableProperties();

                // Two extremity objects per cable, attached to the first and last node, carry the
                // cable's end attach points.
                GameObject startCableExtremity = new GameObject();
                InteractTools.RegisterCreatedObjectUndo(startCableExtremity, "Cable generation");
                GameObject endCableExtremity = new GameObject();
                InteractTools.RegisterCreatedObjectUndo(endCableExtremity, "Cable generation");
                PhysicalizeExtremity(startCableExtremity);
                PhysicalizeExtremity(endCableExtremity);

                CreateAttachGameObject(startCableExtremity, 0);
                CreateAttachGameObject(endCableExtremity, computedCable.positions.Length - 1);

                SetCableAttachPoints(startCableExtremity, endCableExtremity);
            }

            if (p_verbose)
            {
                Debug.Log($"[Cable generation] Cable successfully generated for {gameObject.name}", gameObject);
            }

            InteractTools.ClearProgressBar();

            return 0;
        }

        /// <summary>
        /// Prepares necessary values used to compute a cable from a mesh
        /// </summary>
        /// <param name="p_mesh">Mesh from which to generate cable / Medial Axes </param>
        public void PrepareComputation(MeshFilter p_mesh)
        {
            m_cableMesh = p_mesh;

            m_progress = new Progress<float>(InteractTools.DisplayProgressBar);

            // Line-topology meshes skip vertex extraction because they turn directly into a spline
            // and never go through medial-axis computation.
            if (m_cableMesh.sharedMesh != null && !CableUtils.IsLinesTopology(m_cableMesh.sharedMesh))
            {
                var mesh = m_cableMesh.sharedMesh;
                m_vertices = mesh.vertices;
                m_triangles = mesh.triangles;

                //transform vertices position to World Space to have same world space and cables
                var transform = m_cableMesh.transform;
                for (int i = 0; i < m_vertices.Length; i++)
                {
                    m_vertices[i] = transform.TransformPoint(m_vertices[i]);
                }
            }
        }

        /// <summary>
        /// Updates CircularBeam's reference configuration from Spline's position
        /// </summary>
        /// <param name="p_bd"> new CircularBeam Reference configuration</param>
        private void UpdateCircularBeamFromSpline(BeamDescription p_bd)
        {
            if (p_bd.radius > 0)
            {
                m_cable.Radius = p_bd.radius;
            }

            if (m_cable.CircularBeam == null)
            {
                m_cable.CircularBeam = GetComponentInChildren<XdeCircularBeam>();
                if (m_cable.CircularBeam == null)
                {
                    return;
                }
            }

            float l_length = GetCableLength();
            // The count is recomputed from the current spline length so the density stays the same
            // after the curve is edited.
            m_cable.NumberOfNodes = Mathf.Max((int)(l_length * m_nodesPerMeter), 2);
            m_cable.CircularBeam.referencePositions = p_bd.positions;
            m_cable.GenerateNodes();

        }

        /// <summary>
        /// Computes cable generation from a mesh on a runtime Thread
        /// </summary>
        /// <returns> 0 at the end of computation</returns>
        public async Task<int> ComputeCablesAsync()
        {
            // m_cancellationSource must be created before this call. m_cancellationRequested is
            // the value passed to InitCableGenerator.
            CancellationToken l_token = m_cancellationSource.Token;
            IProgress<float> l_progress = m_progress;
            if (m_cancellationRequested)
            {
                AbortComputation();
                Debug.LogWarning("Aborting. Cable generation cancelled.");
                return 0;
            }

            await Task.Run(() =>
            {
                if (m_progress != null) l_progress.Report(0.1f);

                if (l_token.IsCancellationRequested)
                {
                    return;
                }

                // Runs on a worker thread, so only ComputeThreadSafe and plain data are used here,
                // not the Unity API. A null result leaves ComputedCables empty.
                m_cable.ComputedCables.Clear();
                var computedCables = MedialAxes.ComputeThreadSafe(m_vertices, m_triangles, false);

                if (computedCables != null)
                {
                    m_cable.ComputedCables.AddRange(computedCables);
                }
            });

            return 0;
        }

        /// <summary>
        /// Re-regenerate Cable from the 3D model, used for python scripting
        /// </summary>
        /// <param name="p_nodePerMeter">The number of nodes per meter</param>
        /// <param name="p_newRadius"> the new radius</param>
        public void Rephysicalize(int p_nodePerMeter, double p_newRadius)
        {
            m_nodesPerMeter = p_nodePerMeter;
            // NodesPerMeter is bypassed, so zero or negative values are not rejected here. The
            // radius is applied after the rebuild so the recomputed description does not override
            // it.
            UpdateCableFromSpline(GetComponent<SplineContainer>().Spline);
            Cable.Radius = p_newRadius;
        }

        /// <summary>
        /// Creates XdeCircularBeam physical representation from computer Cable geometry
        /// </summary>
        private void CreateCircularBeam(BeamDescription p_bd = default)
        {
            var gameObject = new GameObject("Cable");
            gameObject.AddComponent<XdeAsbPart>();
            gameObject.transform.position = transform.position;
            // The radius is read before the beam is assigned to m_cable, so it comes from the
            // previous beam or from m_radius.
            double radius = m_cable.Radius;

            InteractTools.RegisterCreatedObjectUndo(gameObject, "Cable generation");

            var beam = gameObject.AddComponent<XdeCircularBeam>();
            beam.beamMaterial = m_beamMaterial;
            beam.displayAttachPoints = false;

            if (CollisionRule && CollisionRule.groups != null && CollisionRule.groups.Count > 0)
            {
                beam.collisionGroups.Clear();
                // Only the first group of the collision rule is applied to the beam.
                beam.collisionGroups.Add(CollisionRule.groups[0]);

            }
            beam.contactMaterial = ContactMaterial;

            beam.displayNodes = true;
            gameObject.AddComponent<XdeBeamMeshRenderer>();

            m_cable.CircularBeam = beam;

            var l_length = GetCableLength();
            m_cable.NumberOfNodes = Mathf.Max((int)(l_length * m_nodesPerMeter), 2);

            m_cable.CircularBeam.configurationType = xde_types.core.beam_configuration.NonOriented;
            m_cable.CircularBeam.referencePositions = p_bd.positions;

            switch (m_generationMode)
            {
                case CableGenerationMode.FROM_3D_MODEL:
                    // Line-topology meshes keep the user's radius. Medial-axis results carry their
                    // own fitted radius per cable.
                    if (CableUtils.IsLinesTopology(m_cableMesh.sharedMesh))
                    {
                        m_cable.CircularBeam.beamMaterial.composition[0].radius = radius;
                    }
                    else
                    {
                        m_cable.Radius = p_bd.radius;
                    }
                    break;
                case CableGenerationMode.FROM_SPLINE:
                    m_cable.CircularBeam.beamMaterial.composition[0].radius = radius;
                    break;
            }

            m_cable.CircularBeam.transform.SetParent(transform);
            if (m_generationMode == CableGenerationMode.FROM_3D_MODEL || m_generationMode == CableGenerationMode.FROM_SPLINE)
            {
                //generates cable's nodes showing the cable shape
                m_cable.GenerateNodes();
            }

            m_cable.CircularBeam.circlesColor.a = 0.1f;
            m_cable.CircularBeam.showGizmos = false;
        }

        /// <summary>
        /// Gets cable length if linked to a spline, otherwise takes X Axis beam center
        /// </summary>
        /// <returns> Cable length in float</returns>
        private float GetSplineLength()
        {
            var spline = new Spline();

            foreach (var knot in GetComponent<SplineContainer>().Spline)
            {
                // Knots are moved to world space so the length matches world units and the
                // nodes-per-meter density.
                var pos = (float3)transform.TransformPoint(knot.Position);
                var modifiedKnot = knot;
                modifiedKnot.Position = pos;

                spline.Add(modifiedKnot);
            }

            return spline.GetLength();
        }

        /// <summary>
        /// Retrieves cable length, if linked to a spline, otherwise retrieves Beam length from BeamDescription
        /// </summary>
        /// <returns></returns>
        public float GetCableLength()
        {
            var spline = GetComponent<SplineContainer>();
            float l_length = 0;
            if (spline != null && spline.Spline != null)
            {
                l_length = GetSplineLength();
            }
            else //use beam distance between attach pts
            {
                // Without a spline, a beam must already exist or this throws.
                l_length = m_cable.CircularBeam.BeamLength;
            }

            return l_length;
        }

        /// <summary>
        /// Apply material properties to CircularBeam and cable's material.
        /// </summary>
        private void SetCableProperties()
        {
            var mat = m_cable.CircularBeam.beamMaterial;
            mat.composition[0].young = m_cable.Material.m_young;
            mat.composition[0].poissonRatio = m_cable.Material.m_poissonRatio;
            mat.composition[0].density = m_cable.Material.m_density;
            mat.radius = m_cable.Radius;

            m_cable.CircularBeam.GetComponent<MeshRenderer>().material = m_cableMaterial;
            // The beam material is saved as an asset, so the values persist and are shared by
            // anything using that asset.
            InteractTools.SaveAsset(mat);
        }

        /// <summary>
        /// Configures a GameObject as a cable attach extremity bound to the given node
        /// </summary>
        private void CreateAttachGameObject(GameObject p_attachPoint, int p_nodeId)
        {
            InteractTools.RegisterCreatedObjectUndo(p_attachPoint, "Cable generation");

            p_attachPoint.name = (p_nodeId == 0) ? "CableStartAttach" : "CableEndAttach";
            p_attachPoint.transform.parent = m_cable.CircularBeam.transform;
            p_attachPoint.transform.position = m_cable.CircularBeam.referencePositions[p_nodeId];
            var attach = p_attachPoint.GetComponent<XdeCircularBeamAttach>();
            if (attach == null)
                attach = p_attachPoint.AddComponent<XdeCircularBeamAttach>();

            // Both extremities attach to their own object. The attach body is whatever
            // XdeRigidBody PhysicalizeExtremity put there.
            attach.mode = xde_types.core.beam_attach_mode.BEAM_ATTACH_BY_INDEX;
            attach.nodeId = p_nodeId;
            attach.body = p_attachPoint.GetComponent<XdeRigidBody>();
        }

        /// <summary>
        /// Sets XdeCircularBeam attach points to the two extremities created
        /// </summary>
        private void SetCableAttachPoints(GameObject p_startExtremity, GameObject p_endExtremity)
        {
            List<XdeCircularBeamAttach> attachPoints = new List<XdeCircularBeamAttach>();
            attachPoints.Add(p_startExtremity.GetComponent<XdeCircularBeamAttach>());
            attachPoints.Add(p_endExtremity.GetComponent<XdeCircularBeamAttach>());

            m_cable.CircularBeam.attachPoints = attachPoints.ToArray();

            InteractTools.RegisterObjectUndo(m_cable.CircularBeam, "Cable attach");
        }

        /// <summary>
        /// Hide 3D model and its collider
        /// </summary>
        private void Hide3DModel()
        {
            foreach (var meshRenderer in GetComponentsInChildren<MeshRenderer>())
            {
                meshRenderer.enabled = false;
            }
            foreach (var meshCollider in GetComponentsInChildren<MeshCollider>())
            {
                meshCollider.enabled = false;
            }
        }

        /// <summary>
        /// Aborts cable generation computation
        /// </summary>
        private void AbortComputation()
        {
            InteractTools.ClearProgressBar();
            m_cancellationSource.Cancel();
        }
        
        /// <summary>
        /// Recomputes attach points indices to keep the same position on the cable as before
        /// </summary>
        /// <param name="p_previousNbNodes">Previous cable node numbers</param>
        private void RecomputeAttachPointsIndex(int p_previousNbNodes)
        {
            Debug.Assert(p_previousNbNodes > 1);
            if (m_cable.CircularBeam == null)
            {
                return;
            }

            XdeCircularBeamAttach[] attachPoints = m_cable.CircularBeam.attachPoints;

            if (attachPoints == null || attachPoints.Length == 0)
            {
                return;
            }

            int[] nodeIds = new int[attachPoints.Length];
            for (int i = 0; i < attachPoints.Length; i++)
            {
                nodeIds[i] = attachPoints[i].nodeId;
            }

            for (int i = 0; i < attachPoints.Length; i++)
            {
                // End attaches stay on the last node and start attaches stay on node 0. The ends
                // check runs first so a two-node cable keeps its end on the end.
                if (nodeIds[i] == p_previousNbNodes - 1)
                {
                    attachPoints[i].nodeId = m_cable.NumberOfNodes - 1;
                }
                else if (nodeIds[i] == 0)
                {
                    attachPoints[i].nodeId = 0;
                }
                else
                {
                    // Inner attaches keep their relative position. For example, node 5 of 11 on a
                    // cable that now has 21 nodes becomes round(20 × 5 / 10) = 10.
                    int nodeId = Mathf.RoundToInt(
                        ((m_cable.NumberOfNodes - 1) * nodeIds[i]) / (float)(p_previousNbNodes - 1));
                    nodeId = Mathf.Clamp(nodeId, 0, m_cable.NumberOfNodes - 1);
                    attachPoints[i].nodeId = nodeId;
                }
            }
        }

        /// <summary>
        /// Returns the cable's length in string format for inspector display
        /// </summary>
        /// <param name="p_formatProvider"> Format used to display length string </param>
        /// <returns> Length of the cable in string format, use the provided format </returns>
        public string GetCableLengthString(string p_formatProvider = "F3")
        {
            var l_length = "--";

            var spline = GetComponent<SplineContainer>();
            if (Cable != null
                && Cable.CircularBeam != null
                && spline != null && spline.Spline != null)
            {
                l_length = GetCableLength().ToString(p_formatProvider);
            }

            return l_length;
        }
    }

}
