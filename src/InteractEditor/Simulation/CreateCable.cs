/*
 * Editor entry points that turn either a spline or a 3D mesh into a simulated cable by adding and
 * setting up a CableGenerator on the object. Both paths name the undo group and add the generator
 * through Undo if it is missing. They move it and the SplineContainer to the top of the component
 * list, then call InitCableGenerator, which creates a BeamMaterial asset and a render material and
 * hands them to the generator. The spline path generates at once; the mesh path may first compute
 * beams asynchronously and rejects results that are too short or straight. Rephysicalization
 * reuses the generator's existing materials instead of making new assets.
 */
using Interact.Simulation;
using Unity.Mathematics;
using UnityEditor;
using UnityEngine;
using UnityEngine.Splines;
using RalmeTor.Core;
using XdeRendering;
using BeamMaterial = RalmeTor.Core.BeamMaterial;
using Material = UnityEngine.Material;
using System;
using System.IO;
using System.Linq;
using Debug = UnityEngine.Debug;
using Vector3 = UnityEngine.Vector3;
using System.Threading.Tasks;
using System.Threading;

// ReSharper disable once CheckNamespace 
namespace InteractEditor.Simulation
{
    /// <summary>
    ///     Entry point for editor routines creating cables from 3d model or from spline.
    /// </summary>
    public static class CreateCable
    {
        private const string UNDO_GROUP_NAME = "Create Cable";
        private const string UNDO_GROUP_NAME_REPHYSCALIZE = "Rephysicalize Cable";

        private const string MATERIAL_PATH = "Assets/INTERACT_DATA/GeneratedCableMaterials/Standard Triplanar with Cut.mat";

        private const string CABLE_PREFAB_FOLDER = "Assets/INTERACT_DATA/GeneratedCableMaterials";

        /// <summary>
        /// Set by every GenerateBeamMaterial call to the hash used in the last beam material
        /// asset's file name.
        /// </summary>
        private static string m_latestGeneratedMaterialHashString;

        public const int HIGH_NODE_COUNT_WARNING_THRESHOLD = 1000; 

        /// <summary>
        /// Shared switch read by IsComputedBeamsValid; when false, computed beams are accepted
        /// without the node-count and straightness checks.
        /// </summary>
        public static bool m_enableStraightCableDetection = true;

        public static float m_splinePrecisionLevel = 0.0001f;

        /// <summary>
        /// Read only in InitCableGenerator and passed to the generator at setup time, so a later
        /// change does not reach a generator that is already initialized.
        /// </summary>
        private static bool m_cancellationRequested = false;

        public static bool CancellationRequested { get => m_cancellationRequested; set => m_cancellationRequested = value; }

        public static bool CheckAndWarnHighNodeCount(GameObject[] p_gameObjects, int p_nodesPerMeter)
        {
            foreach (GameObject go in p_gameObjects)
            {
                var splineContainer = go.GetComponent<SplineContainer>();
                if (splineContainer != null && splineContainer.Spline != null)
                {
                    // A copy of the spline with knot positions in world space makes the measured
                    // length include the object's scale; knot rotations and tangents are copied
                    // unchanged.
                    var worldSpline = new UnityEngine.Splines.Spline();
                    foreach (var knot in splineContainer.Spline)
                    {
                        var worldPos = go.transform.TransformPoint(knot.Position);
                        var worldKnot = knot;
                        worldKnot.Position = worldPos;
                        worldSpline.Add(worldKnot);
                    }
                    // Estimate is length times density, truncated, with at least two nodes; for
                    // example 12.5 m at 100 nodes per meter gives 1250, which is above 1000 and
                    // opens the dialog.
                    int estimatedCount = Mathf.Max((int)(worldSpline.GetLength() * p_nodesPerMeter), 2);
                    if (estimatedCount > HIGH_NODE_COUNT_WARNING_THRESHOLD)
                    {
                        string warningMessage = $"You are about to create {estimatedCount} nodes. This might impact performance.\n";
                        // Returns on the first object over the threshold, so later objects are not
                        // measured; the result is true for "Proceed anyway" and false for
                        // "Cancel".
                        return EditorUtility.DisplayDialog("High node count warning",
                                            warningMessage,
                                            "Proceed anyway", "Cancel");
                    }
                }
            }
            // Reached when no object has a spline over the threshold, including when none has a
            // SplineContainer.
            return true;
        }

        public static void CreateCableFromSpline(GameObject p_gameObject, Interact.Simulation.Cable p_cable, int p_nodePerMeter)
        {
            CableGenerator generator = InitCableFromSpline(p_gameObject, p_cable, p_nodePerMeter);
            if (generator == null)
            {
                return;
            }
            // This should happen if a spline is generated with Space script (Spline => Add straight line)
            if (p_gameObject.GetComponent<SplineContainer>().Splines
                            .Any((p_spline) => p_spline.Count < 2))
            {
                throw new NullReferenceException(
                    $"[Cable generation] {p_gameObject} contains spline with less than 2 knots");
            }

            //Generate the cable from the spline
            generator.GenerateCableFromSpline(p_gameObject, true);
        }

        /// <summary>
        /// Returns null without touching anything if the object has no SplineContainer; otherwise
        /// every component change is made under the "Create Cable" undo group.
        /// </summary>
        private static CableGenerator InitCableFromSpline(GameObject p_gameObject, Interact.Simulation.Cable p_cable, int p_nodePerMeter)
        {
            SplineContainer splineContainer = p_gameObject.GetComponent<SplineContainer>();
            if (splineContainer == null)
            {
                Debug.LogWarning($"[Cable generation] No valid selection for cable {p_gameObject}", p_gameObject);
                return null;
            }

            SetUndoGroupName();

            //Get the cable component and create it if there is not one already
            var scriptCableGenerator = p_gameObject.GetComponent<CableGenerator>();
            if (!scriptCableGenerator)
            {
                scriptCableGenerator = Undo.AddComponent<CableGenerator>(p_gameObject);
            }

            //Move the spline and the cable script component to the top of all the others components
            // so they can have some properties to find before components are added
            InteractEditorUtility.MoveComponentToTop(splineContainer);
            InteractEditorUtility.MoveComponentToTop(scriptCableGenerator);

            //Set the cable properties
            scriptCableGenerator.ContactMaterial = p_cable.ContactMaterial;

            InitCableGenerator(scriptCableGenerator, CableGenerationMode.FROM_SPLINE, p_cable);

            // A fresh cancellation source and the node density are set after InitCableGenerator,
            // so neither is replaced by that setup.
            scriptCableGenerator.m_cancellationSource = new CancellationTokenSource();
            scriptCableGenerator.NodesPerMeter = p_nodePerMeter;

            return scriptCableGenerator;
        }

        /// <summary>
        /// Needs a CableGenerator that already has a circular beam and beam material, since all
        /// three are recorded for undo before InitCableGenerator and Rephysicalize change them.
        /// </summary>
        public static void RephysicalizeCable(GameObject p_model, CableGenerationMode p_mode, Interact.Simulation.Cable p_cable,
            int p_nodePerMeter, double p_newRadius)
        {
            SetUndoGroupName(true);

            CableGenerator scriptCableGenerator = p_model.GetComponent<CableGenerator>();
            Undo.RecordObject(scriptCableGenerator, UNDO_GROUP_NAME_REPHYSCALIZE);
            Undo.RecordObject(scriptCableGenerator.Cable.CircularBeam, UNDO_GROUP_NAME_REPHYSCALIZE);
            Undo.RecordObject(scriptCableGenerator.Cable.CircularBeam.beamMaterial, UNDO_GROUP_NAME_REPHYSCALIZE);
            InitCableGenerator(scriptCableGenerator, p_mode, p_cable, true);
            scriptCableGenerator.Rephysicalize(p_nodePerMeter, p_newRadius);
        }

        public static CableGenerator InitCreateCableFrom3DModel(GameObject p_model, Interact.Simulation.Cable p_cable, int p_nodePerMeter)
        {
            
            // The mesh may sit on the object itself or on a child; without one the model is logged
            // and left unchanged.
            MeshFilter meshFilter = GetCableMesh(p_model);
            if (meshFilter == null)
            {
                Debug.LogWarning($"No valid selection for cable {p_model}", p_model);
                return null;
            }

            SetUndoGroupName();
            
            var scriptCableGenerator = p_model.GetComponent<CableGenerator>();
            if (!scriptCableGenerator)
            {
                scriptCableGenerator = Undo.AddComponent<CableGenerator>(p_model);
            }

            scriptCableGenerator.ContactMaterial = p_cable.ContactMaterial;

            InitCableGenerator(scriptCableGenerator, CableGenerationMode.FROM_3D_MODEL, p_cable);

            // The generator gets the mesh before the spline is set up, so the computation is
            // prepared from the mesh rather than from a spline.
            scriptCableGenerator.PrepareComputation(meshFilter);

            scriptCableGenerator.m_cancellationSource = new System.Threading.CancellationTokenSource();

            var spline = p_model.GetComponent<SplineContainer>();
            if (spline==null)
            {
                // Adding a SplineContainer also creates a default spline, which is removed so the
                // container starts empty for the splines made from the mesh.
                spline=Undo.AddComponent<SplineContainer>(p_model);
                // must remove the new spline created by UnityEngine.Splines.SplineUtility.PostComponentSetup()
                SplineUtility.RemoveSplineAt(spline, 0);
            }
            //Move the spline and the cable script component to the top of all the others components
            // so they can have some properties to find before components are added
            InteractEditorUtility.MoveComponentToTop(spline);
            InteractEditorUtility.MoveComponentToTop(scriptCableGenerator);

            scriptCableGenerator.NodesPerMeter = p_nodePerMeter;

            return scriptCableGenerator;
        }
        /// <summary>
        /// InitCreateCableFrom3DModel + CableGenerator.GenerateCableFrom3DModel
        /// handling of straight cable detection
        /// returns -1 when no valid mesh is found
        /// </summary>
        public static async Task<int> CreateCableFrom3DModelAsync(GameObject p_model, Interact.Simulation.Cable p_cable, int p_nodePerMeter)
        {
            CableGenerator l_generator = CreateCable.InitCreateCableFrom3DModel(p_model, p_cable, p_nodePerMeter);
            if (l_generator == null)
            {
                return -1;
            }
            // Line-topology meshes skip both the asynchronous beam computation and the validity
            // checks and go straight to generation.
            var l_mesh = GetCableMesh(p_model).sharedMesh;
            if (!CableUtils.IsLinesTopology(l_mesh))
            {
                await l_generator.ComputeCablesAsync();
                // A rejected result has already lost its generator inside IsComputedBeamsValid;
                // removing the spline container as well undoes the setup, and 1 tells the caller
                // generation was aborted.
                if(!IsComputedBeamsValid(l_generator,p_model)){
                    if (p_model.TryGetComponent(out SplineContainer splineContainer))
                    {
                        Undo.DestroyObjectImmediate(splineContainer);
                    }
                    return 1;

                }
            }
            return l_generator.GenerateCableFrom3DModel(true);

        }
        public static bool IsComputedBeamsValid(CableGenerator p_cableGenerator,GameObject p_cable)
        {
            // The node-count check comes first because IsGeneratedCableStraight reads the first
            // two positions of each cable; any failing cable destroys the generator through Undo.
            if (m_enableStraightCableDetection)
            {
                if (IsCableLessThan3Nodes(p_cable, p_cableGenerator.Cable.ComputedCables))
                {
                    Undo.DestroyObjectImmediate(p_cableGenerator);
                    return false;
                }
                foreach (var computedCable in p_cableGenerator.Cable.ComputedCables)
                {
                    if (IsGeneratedCableStraight(computedCable.positions))
                    {
                        Debug.LogWarning(
                            $"[Cable generation] Error : generated cable {p_cable.name} is not curved enough to be considered as a cable, generation aborted.",
                            p_cable);
                        Undo.DestroyObjectImmediate(p_cableGenerator);
                        return false;
                    }
                }

            }
            return true;
        }
        public static bool IsCableLessThan3Nodes(GameObject p_cable, System.Collections.Generic.List<XdeGeometry.BeamDescription> p_beamDescriptions)
        {

            foreach (var computedCable in p_beamDescriptions)
            {
                // A computed cable of two or fewer positions is a single segment, and the first
                // one found ends the search.
                if (computedCable.positions.Length <= 2)
                {
                    Debug.LogWarning($"Computed cable should have more than two nodes for gameobject {p_cable.name}", p_cable);
                    return true;
                }
            }
            return false;
        }   
        /// <summary>
        /// Compares every segment's direction with the first one; Vector3.Angle works in degrees,
        /// so the default tolerance is 0.02 degrees.
        /// </summary>
        public static bool IsGeneratedCableStraight(Vector3[] nodesPositions, float maxAngle = 0.02F)
        {
            int numberOfNodes = nodesPositions.Length;
            var firstSegment = nodesPositions[1] - nodesPositions[0];
            // Any segment that turns beyond the tolerance makes the cable curved, for example
            // points (0,0,0), (1,0,0), (2,0.1,0) give a second segment about 5.7 degrees off, so
            // the result is false.
            for (var i = 1; i < numberOfNodes - 1; i++)
            {
                var segment = nodesPositions[i + 1] - nodesPositions[i];
                var angle = Vector3.Angle(firstSegment, segment);
                if (angle > maxAngle)
                {
                    return false;
                }
            }

            return true;
        }

        private static void SetUndoGroupName(bool p_rephysicalize = false)
        {
            if (p_rephysicalize)
            {
                Undo.SetCurrentGroupName(UNDO_GROUP_NAME_REPHYSCALIZE);
                return;
            }

            Undo.SetCurrentGroupName(UNDO_GROUP_NAME);
        }

        private static MeshFilter GetCableMesh(GameObject p_cable)
        {
            MeshFilter component = p_cable.GetComponent<MeshFilter>();
            if (component != null)
            {
                return component;
            }

            // GetComponentsInChildren also looks at the object itself, but that case was handled
            // above; null comes back when no MeshFilter exists anywhere below.
            return p_cable.GetComponentsInChildren<MeshFilter>().FirstOrDefault();
        }

        private static BeamMaterial GenerateBeamMaterial()
        {
            var beamMaterial = ScriptableObject.CreateInstance<BeamMaterial>();

            var folderPath = CABLE_PREFAB_FOLDER;

            // The file name hashes the new object's instance ID joined with its hash code, so each
            // call writes a separate BeamMaterial asset rather than overwriting an earlier one.
            var baseString = beamMaterial.GetInstanceID().ToString();
            var offsetString = beamMaterial.GetHashCode().ToString();
            var materialHash = Hash128.Compute(baseString + offsetString);
            m_latestGeneratedMaterialHashString = materialHash.ToString();

            var fullPath = folderPath + "/BeamMaterial_" + m_latestGeneratedMaterialHashString + ".asset";

            // AssetDatabase.CreateAsset needs the target folder to exist, so it is created first
            // when missing.
            PersistentDataUtility.CreateDirectoryOfPath(fullPath);

            AssetDatabase.CreateAsset(beamMaterial, fullPath);
            EditorUtility.SetDirty(beamMaterial);
            AssetDatabase.SaveAssetIfDirty(beamMaterial);

            return beamMaterial;
        }


        private static Material GenerateCableMaterial(CableGenerator p_generator, CableGenerationMode p_mode,
            Interact.Simulation.Cable p_cable)
        {
            Material generatedMaterial = null;
            switch (p_mode)
            {
                case CableGenerationMode.FROM_3D_MODEL:
                    // Mesh-based cables reuse the first renderer's shared material found on the
                    // object or its children, and no material asset is written for them.
                    generatedMaterial = p_generator.GetComponentInChildren<Renderer>().sharedMaterial;
                    break;
                case CableGenerationMode.FROM_SPLINE:
                    generatedMaterial = AssetDatabase.LoadAssetAtPath<Material>(MATERIAL_PATH);

                    if (generatedMaterial == null)
                    {
                        // Fallback when no asset exists at MATERIAL_PATH: a material built from
                        // the named shader, tinted with the cable's color and given the same name,
                        // so the save below lands at MATERIAL_PATH.
                        var material = new Material(Shader.Find("LS/Standard Triplanar with Cut"))
                                           {
                                               name = "Standard Triplanar with Cut", color = p_cable.Color
                                           };
                        generatedMaterial = material;
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(p_mode), p_mode, null);
            }

            if (p_mode != CableGenerationMode.FROM_3D_MODEL)
            {
                if (string.IsNullOrEmpty(generatedMaterial.name))
                {
                    generatedMaterial.name = "Standard Triplanar with Cut";
                }

                var path = CABLE_PREFAB_FOLDER + "/" + generatedMaterial.name + ".mat";

                // Only a missing file gets the material saved; if the file already exists it is
                // loaded instead, so the cable color is written only when the asset is first
                // created.
                if (!File.Exists(path))
                {
                    PersistentDataUtility.CreateDirectoryOfPath(path);
                    AssetDatabase.CreateAsset(generatedMaterial, path);
                    EditorUtility.SetDirty(generatedMaterial);
                    AssetDatabase.SaveAssetIfDirty(generatedMaterial);
                }
                else
                {
                    generatedMaterial = AssetDatabase.LoadAssetAtPath<Material>(path);
                }
            }

            return generatedMaterial;
        }

        private static void InitCableGenerator(CableGenerator p_generator, CableGenerationMode p_mode,
            Interact.Simulation.Cable p_cable, bool p_rephysicalize = false)
        {
            if (p_rephysicalize == false)
            {
                var beamMaterial = GenerateBeamMaterial();
                var cableMaterial = GenerateCableMaterial(p_generator, p_mode, p_cable);

                p_generator.SplinePrecisionLevel = m_splinePrecisionLevel;

                // When a physics manager instance exists, its collision rule overwrites the one on
                // the passed cable settings before the generator copies it.
                if (InteractPhysicsManager.Instance != null)
                {
                    p_cable.CollisionRule = InteractPhysicsManager.Instance.CollisionRule;
                }

                p_generator.CollisionRule = p_cable.CollisionRule;
                // New cables get freshly created beam and render materials and the spline
                // precision level, and the current cancellation flag is passed along.
                p_generator.InitCableGenerator(p_mode, p_cable, beamMaterial, cableMaterial, m_cancellationRequested, false);

                return;
            }

            // Rephysicalization passes the generator's current materials back in, so no new assets
            // are made, and then copies the collision rule and contact material from the settings.
            p_generator.InitCableGenerator(p_mode, p_cable, p_generator.m_beamMaterial, p_generator.m_cableMaterial,
                m_cancellationRequested, false);
            p_generator.CollisionRule = p_cable.CollisionRule;
            p_generator.ContactMaterial = p_cable.ContactMaterial;
        }
    }
}
