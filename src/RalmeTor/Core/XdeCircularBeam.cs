/*
 * A beam is represented as a chain of node poses: a reference configuration, an optional custom
 * start configuration, and the graphical positions that are drawn. Without physics (edit mode, or
 * no client), Update recomputes lengths and rebuilds graphicalPositions from the reference or
 * start data, mapping local poses to world through this transform. While physics runs, UpdateNodes
 * supplies external positions and UpdateRendering pushes them to a LineRenderer and an
 * XdeFlexibleRenderer. Static helpers and CSV importers build configurations, and ApplyState turns
 * a saved beam state into a custom NonOriented start. Gizmos use GetAttachIndex to show where
 * attach bodies meet the beam.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;
using xde.unity.math;
using XdeRendering;
using RalmeTor.Core.Utils;
using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    /// <summary>
    /// Running in edit mode lets Update rebuild the preview while not playing, which is when
    /// IsPhyicsActive is false.
    /// </summary>
    [ExecuteInEditMode]

    ///<summary> A beam modeled by piecewise constant curvature </summary>
    ///<remarks>
    /// Inspired by https://www.soft-robotics.org/softmanipulator-new
    ///</remarks>
    [AddComponentMenu("XDE/Bodies/Xde Circular Beam")]
    [IconAttribute("Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/rigid_body16.png")]
    // ATTENTION : same interface as Xde Cylinder but cannot implement IXdeRigidBody because of ClientComponent
    public class XdeCircularBeam : XdeBody, IXdeStateLoader
    {
        /// <summary>
        /// Component and BodyClientComponent read ClientComponent from this field without a null
        /// check.
        /// </summary>
        [Inject]
        UCCircularBeam m_component;

        /// <summary>
        /// EnableWeightAsync consults this for the server status and the simulation state.
        /// </summary>
        [Inject]
        XsmSceneManager m_sceneManager;

        public BeamMaterial beamMaterial;
        public xde_types.core.beam_configuration configurationType;
        public double translationAmbientDamping;

        [HideInInspector]
        public bool weightEnabledOnStart = true; // switch if we want to enable weight on start. This flag is adapted to be mixed with server switches. (modifiable at run-time from the editor before starting.)
        private bool weightEnabled = true;  // effective enabled flag. Within the editor, used to switch gravity state when the server is recording.

        public bool keep_rendering_updated = true; // If true, the rendering (positions of attach points) will be generated at Update
        /// <summary>
        /// Used only in Straight mode; Min(2) keeps the n - 1 divisor in StraightConfig nonzero.
        /// </summary>
        [FormerlySerializedAs("nbNodes")]
        [Min(2)]
        public int straightBeamNbNodes = 20;
        /// <summary>
        /// Raw points for ConvertPositionsConfig; they are cleared once converted.
        /// </summary>
        public Vector3[] referencePositions = new Vector3[0];
        /// <summary>
        /// NonOriented node poses in this transform's local frame; rendering and gizmos map them to
        /// world with this transform's pose.
        /// </summary>
        public Displacement[] referenceConfiguration = new Displacement[0];
        /// <summary>
        /// Read only when customStartConfiguration is set; poses are local to this transform, like
        /// the reference.
        /// </summary>
        public Displacement[] startConfiguration = new Displacement[0];  // start configuration when using preloaded xde context
        public Twist[] startVelocities = new Twist[0];
        public Transform referenceStartPosition;
        public Transform referenceEndPosition;
        public bool customStartConfiguration; // if true, start at startConfiguration, else use graphical positions
        public bool showGizmos = true;
        public XdeCircularBeam.DisplayMode displayMode = XdeCircularBeam.DisplayMode.Initial;
        public Color axisColor = Color.red;
        public Color circlesColor = Color.cyan;
        public Color attachColor = Color.red;
        public bool displayNodes;
        public bool displayAxis;
        public bool displayAttachPoints = true;
        public float displayScale = 0.1f;

        /// <summary>
        /// World-frame node poses handed to the renderers, either rebuilt locally or supplied
        /// through UpdateNodes; compressed and skipped describe reduced sets that DrawGizmos
        /// expands.
        /// </summary>
        xde_types.core.beam_positions graphicalPositions = xde_types.core.xde_beam_positions.default_value();
        private float beamLength; // sum of segment lengths (based on the reference configuration)
        private float segmentLength; // lenght of a given beam segment (based on the reference configuration)
        public bool useCompression;

        public float angleTolerance = 5f; // In Deg
        public int maxSkip = 5;

        public XdeCircularBeamAttach[] attachPoints;

        [Inject]
        void Register()
        {
            // The effective flag is seeded before registration so it matches the start switch.
            weightEnabled = weightEnabledOnStart;
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
        }

        public override IBodyComponent BodyInterface { get { return m_component; } }

        public override xde.client.core.Body BodyClientComponent { get { return m_component.ClientComponent; } }

        public xde.client.core.Beam Component { get { return m_component.ClientComponent; } }
        public override IUnityComponent UnityComponent { get { return m_component; } }

        void Reset()
        {

        }

        void Start()
        {
            XdeFlexibleRenderer flexRenderer = GetComponent<XdeFlexibleRenderer>();
            if (flexRenderer && beamMaterial != null)
            {
                flexRenderer.Radius = beamMaterial.Radius;
                // The full update is forced so the first frame shows the beam at its reference or
                // start shape even if physics is already active.
                UpdateRendering(forceFullUpdate: true);
            }
        }

        /// <summary>
        /// Node count depends on the mode: Straight uses the field, NonOriented uses the reference
        /// length, and any other mode throws, which also propagates through UpdateLengths,
        /// GetAttachIndex and gizmo drawing.
        /// </summary>
        public int NbNodes
        {
            get
            {
                if (configurationType == xde_types.core.beam_configuration.Straight)
                {
                    return straightBeamNbNodes;
                }
                else if (configurationType == xde_types.core.beam_configuration.NonOriented)
                {
                    return referenceConfiguration == null ? 0 : referenceConfiguration.Length;
                }
                else
                {
                    throw new ArgumentException("The configuration type " + configurationType.ToString() + " is not handled yet");
                }
            }
        }

        public float BeamLength { get { return beamLength; } }
        public float SegmentLength { get { return segmentLength; } }


        /// <summary>
        /// Straight results are in world space, built from the two transforms, while NonOriented
        /// returns the stored local-frame array; a missing transform or another mode gives null.
        /// </summary>
        public Displacement[] ReferenceDisplacement
        {
            get
            {
                if (configurationType == xde_types.core.beam_configuration.Straight)
                {
                    if (referenceEndPosition != null && referenceStartPosition != null)
                    {
                        return StraightConfig(referenceStartPosition.position, referenceEndPosition.position, straightBeamNbNodes);
                    }
                    return null;
                }
                else if (configurationType == xde_types.core.beam_configuration.NonOriented)
                {
                    return referenceConfiguration;
                }
                return null;
            }
        }

        /// <summary>
        /// Each call builds a new array copied from graphicalPositions.
        /// </summary>
        public Displacement[] GraphicalPositions
        {
            get
            {
                Displacement[] ret = new Displacement[graphicalPositions.positions.Count];
                for (int i = 0; i < graphicalPositions.positions.Count; ++i)
                {
                    ret[i] = graphicalPositions.positions[i].displacement;
                }
                return ret;
            }
        }

        bool IsPhyicsActive
        {
            // Physics counts as active only while playing with a live client component.
            get { return Application.isPlaying && m_component != null && m_component.ClientComponent != null; }
        }

        public bool WeightEnabled {
            get {
                // In the editor the start switch is what the inspector edits, so it is reported
                // instead of the effective flag.
                if (!Application.isPlaying) {
                    return weightEnabledOnStart;
                } else  {
                    return weightEnabled;
                }
            }
        }

        public async void EnableWeight(bool value)
        {
            await EnableWeightAsync(value);
        }
        public async Task EnableWeightAsync(bool value)
        {
            // When not playing, or the server is not OK, only the start switch changes.
            if (!Application.isPlaying || (m_sceneManager != null && !m_sceneManager.ServerOK)) {
                weightEnabledOnStart = value;
            } else {
                // The remote call is made only while the simulation is active and a client exists;
                // weightEnabled is updated in every case on this branch.
                if (m_sceneManager != null && m_sceneManager.SimulationState==SIMULATION_STATE.ACTIVE && m_component != null && m_component.ClientComponent != null) {
                    await m_component.ClientComponent.call_enableWeigthAsync(value);
                }
                weightEnabled = value;
            }
        }

        public void UpdateNodes(Displacement[] points)
        {
            // Replaces every node; the compressed flag and skipped list are left as they were.
            graphicalPositions.positions.Clear();
            for (int i = 0; i < points.Length; i++)
            {
                graphicalPositions.positions.Add(new xde_types.NormalizedDisplacement(points[i]));
            }
            UpdateRendering(forceFullUpdate: false);
        }
        public void UpdateNodes(ref xde_types.core.beam_positions values)
        {
            graphicalPositions = values;
            UpdateRendering(forceFullUpdate: false);
        }


        public void Update()
        {
            // Update graphical positions
            if (!IsPhyicsActive) {
                // Without physics, lengths track edits to the transforms or the reference each
                // frame.
                UpdateLengths();
            }
            if (!IsPhyicsActive && keep_rendering_updated) {
                UpdateRendering(forceFullUpdate: false);
            }
        }

        public void UpdateRendering(bool forceFullUpdate)
        {
            // Update graphical position for non physical display
            if (!IsPhyicsActive || forceFullUpdate)
            {
                UpdateRenderingWithoutPhysic();
            }
            // With fewer than two points nothing is sent, so the renderers keep their previous
            // data.
            if (graphicalPositions.positions.Count < 2)
            {
                return;
            }
            LineRenderer lr = GetComponent<LineRenderer>();
            if (lr)
            {
                lr.positionCount = graphicalPositions.positions.Count;
                for (int i = 0; i < graphicalPositions.positions.Count; ++i)
                {
                    lr.SetPosition(i, graphicalPositions.positions[i].displacement.position);
                }
            }
            XdeFlexibleRenderer r = GetComponent<XdeFlexibleRenderer>();
            if (r)
            {
                // The radius is refreshed from the material only outside physics.
                if (!IsPhyicsActive && beamMaterial != null)
                {
                    r.Radius = beamMaterial.Radius;
                }
                r.SetPositions(graphicalPositions);
            }
        }

        public void UpdateLengths()
        {
            // Reset first, so a missing transform or an empty reference leaves both lengths at
            // zero.
            beamLength = 0;
            segmentLength = 0;
            if (configurationType == xde_types.core.beam_configuration.Straight)
            {
                if (referenceStartPosition != null && referenceEndPosition != null)
                {
                    beamLength = (referenceEndPosition.position - referenceStartPosition.position).magnitude;
                }
            }
            else
            {
                // Sums the distances between consecutive reference nodes; for example, nodes at x
                // = 0, 1 and 3 give a length of 3.
                for (int i = 0; i < referenceConfiguration.Length - 1; i++)
                {
                    beamLength += (referenceConfiguration[i].position - referenceConfiguration[i + 1].position).magnitude;
                }
            }
            if (this.NbNodes > 0)
            {
                // Divides by the node count; for example, a 2 m Straight beam with 20 nodes gives
                // 0.1.
                segmentLength = beamLength / this.NbNodes;
            }
        }

        /// <summary>
        /// Function to compute a discretized straight line in line with Xde's definition of a beam 
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="n"></param>
        public static Displacement[] StraightConfig(Vector3 start, Vector3 end, int n)
        {
            // Places n nodes evenly from start to end, all with the same rotation. For example,
            // start (0,0,0), end (2,0,0) and n = 3 give a step of (1,0,0), nodes at x = 0, 1 and
            // 2, and identity rotations. n must be at least 2 for a finite step.
            Displacement[] config = new Displacement[n];
            var step = (1.0f / (n - 1)) * (end - start);
            var direction = step.normalized;
            // Rotating +X onto the direction makes each node's x axis point along the beam.
            Quaternion q = Quaternion.FromToRotation(Vector3.right, direction);
            for (int i = 0; i < n; ++i)
            {
                config[i] = new Displacement(start + ((float)i) * step, q);
            }
            return config;
        }

        /// <summary>
        /// Compute a configuration (in Xde sense), where x axis is in line with the positions and where rotation is expressed in absolute orientation
        /// </summary>
        /// <param name="positions"></param>
        /// <returns></returns>
        public static Displacement[] NonOrientedConfig(Vector3[] positions)
        {
            // At least 3 points are required
            if (positions.Length < 3)
            {
                // Fewer than three points yield an empty configuration rather than an error.
                return new Displacement[0];
            }
            Displacement[] ret = new Displacement[positions.Length];
            // First we compute the position
            for (int i = 0; i < positions.Length; i++)
            {
                ret[i].position = positions[i];
            }
            // Then we compute the rotation such that x is in line with the positions
            int n = positions.Length;
            var up = Vector3.up;
            // If the first segment is parallel to world up, the cross product vanishes and right
            // is used as up instead.
            var n_x = Vector3.Cross(positions[1] - positions[0], up);
            if (n_x.sqrMagnitude < Mathf.Epsilon)
            {
                up = Vector3.right;
                // We don't need to test again because only x the actual x axis is useful in the first iteration of this function
            }
            for (int i = 0; i < n - 1; i++)
            {
                var x_axis = positions[i + 1] - positions[i];
                x_axis = x_axis.normalized;
                // The normal to the segment and the current up serves as the node's forward axis.
                var n_x_axis = Vector3.Cross(x_axis, up);
                if (n_x_axis.sqrMagnitude < Mathf.Epsilon)
                {
                    // If there is a singularity, change up direction
                    if (Vector3.Cross(x_axis, Vector3.up).sqrMagnitude < Mathf.Epsilon)
                    {
                        // If x is in line with up then take
                        up = Vector3.right;
                    }
                    else
                    {
                        up = Vector3.up;
                    }
                    n_x_axis = Vector3.Cross(x_axis, up);
                }
                // otherwise there is no singularity and we do not need to change the up vector
                up = Vector3.Cross(n_x_axis, x_axis);
                up = up.normalized;
                // With forward = n and up = n × x, local x ends up along the segment. For example,
                // segment +X with up Y gives n = Z, up = Y, and LookRotation(Z, Y) = identity.
                ret[i].rotation = Quaternion.LookRotation(n_x_axis, up);
            }
            // Last node does not carry angle
            ret[n - 1].rotation = ret[n - 2].rotation;
            return ret;
        }


        public void UpdateRenderingWithoutPhysic()
        {
            Displacement world = Displacement.FromTransformWorld(this.transform);
            // Rebuilt positions are always full sets, so the compressed flag is cleared.
            graphicalPositions.compressed = false;
            if (!customStartConfiguration)
            {
                ////////////////////////////////////////////////////
                /// Graphical Positions are reference positions  ///
                ////////////////////////////////////////////////////

                // The two cases where it is possible to compute reference without the server

                if (configurationType == xde_types.core.beam_configuration.NonOriented)
                {
                    // NonOriented nodes are copied directly, in the local frame, and converted to
                    // world below.
                    graphicalPositions.positions.Clear();
                    foreach (var p in referenceConfiguration)
                    {
                        graphicalPositions.positions.Add(new xde_types.NormalizedDisplacement(p));
                    }
                }
                else if (configurationType == xde_types.core.beam_configuration.Straight && referenceEndPosition != null && referenceStartPosition != null)
                {
                    // Straight nodes come from world-space transforms; if either transform is
                    // missing, the previous positions are kept.
                    var config = StraightConfig(referenceStartPosition.position, referenceEndPosition.position, NbNodes);
                    graphicalPositions.positions.Clear();
                    foreach (var p in config)
                    {
                        graphicalPositions.positions.Add(new xde_types.NormalizedDisplacement(p));
                    }
                }
            }
            else
            {
                ////////////////////////////////////////////////////////
                /// Graphical Positions are customStartConfiguration ///
                ////////////////////////////////////////////////////////

                graphicalPositions.positions.Clear();
                // The custom start configuration overrides the reference in every mode.
                foreach (var p in startConfiguration)
                {
                    graphicalPositions.positions.Add(new xde_types.NormalizedDisplacement(p));
                }
            }
            // Do not forget to transform back in world frame (brackets -> span type handling)
            if (customStartConfiguration || configurationType != xde_types.core.beam_configuration.Straight)
            {
                for (int i = 0; i < graphicalPositions.positions.Count; ++i)
                {
                    graphicalPositions.positions[i] = new xde_types.NormalizedDisplacement(world * graphicalPositions.positions[i].displacement);
                }
            }
        }

        public bool ApplyState(System.Object o, bool apply_velocity)
        {
            var ret = false;
            // Only a complete beam state is accepted; any other type returns false and changes
            // nothing.
            if (o.GetType() == typeof(xde_types.core.beam_state_complete))
            {
                var v = (xde_types.core.beam_state_complete)o;
                // We have everything to apply the state ...
                this.weightEnabledOnStart = v.weight_enabled;

                graphicalPositions.positions.Clear();
                graphicalPositions.compressed = false;
                // Graphical positions are world * each saved pose, while the start and reference
                // configurations store world.inverse * each saved pose.
                Displacement world = Displacement.FromTransformWorld(this.transform);
                Displacement localToWorld = world.inverse;
                
                for (int i = 0; i < v.positions.Count; i++)
                {
                    graphicalPositions.positions.Add(new xde_types.NormalizedDisplacement(world * (Displacement)v.positions[i]));
                }
                customStartConfiguration = true; // use graphical position as start configuration
                startConfiguration = new Displacement[v.positions.Count];
                this.referenceConfiguration = new Displacement[v.ref_positions.Count];
                for (int i = 0; i < v.positions.Count; i++) {
                    startConfiguration[i] = localToWorld * (Displacement)v.positions[i];
                }
                for (int i = 0; i < v.ref_positions.Count; i++) {
                    this.referenceConfiguration[i] = localToWorld * (Displacement)v.ref_positions[i];
                }
                // Velocities are kept only when requested; otherwise any previous start velocities
                // are cleared.
                if (apply_velocity) {
                    this.startVelocities = v.velocities.ToArray();
                }  else {
                    this.startVelocities = new Twist[0];
                }
                // Switching to NonOriented makes NbNodes follow the restored reference length.
                this.configurationType = xde_types.core.beam_configuration.NonOriented;
                // Forced so that the rebuild from startConfiguration runs even while physics is
                // active.
                UpdateRendering(forceFullUpdate: true);
                ret = true;
            }
            return ret;
        }


        public int ApplySerializedState(byte[] src, int offset, bool apply_velocity)
        {
            // Deserialization starts from the default value, and the deserializer's return value
            // is passed back to the caller.
            var v = xde_types.core.xde_beam_state_complete.default_value();
            var ret = xde_types.core.xde_beam_state_complete.deserialize(src, ref v, offset);
            ApplyState(v, apply_velocity);
            return ret;
        }

        public void ConvertPositionsConfig()
        {
            // Converts only when no reference exists yet and points are present; the mode becomes
            // NonOriented in every case.
            if (referenceConfiguration.Length == 0 && referencePositions.Length != 0)
            {
                referenceConfiguration = NonOrientedConfig(referencePositions);
                referencePositions = new Vector3[0]; // clear to not save this information in the editor
            }
            configurationType = xde_types.core.beam_configuration.NonOriented;
        }

        // The CSV File must be stored relatively to the project's root
        // imports the positions as an array of Xde.unity.math.Displacement

        public void ImportStartConfiguration(string file_path, float scale)
        {
            List<List<string>> lines = new List<List<string>>();
            CSVParser.ParseCSV(file_path, out lines);
            // Sized to the line count; parsing stops at the first unreadable line, and the
            // remaining entries keep default values.
            startConfiguration = new Displacement[lines.Count];
            for (int i = 0; i < lines.Count; i++)
            {
                var stringDisp = lines[i];
                var d = new Displacement();
                if (!CSVParser.TryParse(stringDisp, ref d))
                {
                    break;
                }
                // Only the position is scaled; the rotation is kept as parsed.
                d.position = scale * d.position;
                startConfiguration[i] = d;
            }
        }

        /// <summary>
        /// Maps an attach to a node index, from 0 to NbNodes - 1, or -1 when a position-based
        /// attach has no body.
        /// </summary>
        public int GetAttachIndex(XdeCircularBeamAttach attach)
        {
            // Information returned by this function is used by GetCurrentBeamPositionsAsync rpc (supposed to be forwarded to the server)
            switch (attach.mode)
            {
                case xde_types.core.beam_attach_mode.BEAM_ATTACH_BY_INDEX:
                    return attach.nodeId;
                case xde_types.core.beam_attach_mode.Start:
                    return 0;
                case xde_types.core.beam_attach_mode.End:
                    return this.NbNodes - 1;
                case xde_types.core.beam_attach_mode.Proportion:
                    // Rounds the proportion of the last index; for example, 0.25 with 20 nodes
                    // gives 0.25 * 19 = 4.75, which becomes node 5.
                    return Mathf.Clamp(Mathf.RoundToInt(attach.proportion * (this.NbNodes - 1)), 0, this.NbNodes - 1);
                case xde_types.core.beam_attach_mode.Pos:
                    
                    // Use position of the body
                    if (attach.body == null)
                    {
                        return -1;
                    }
                    Vector3 objectPosition = attach.body.transform.position;
                    // With a custom start, the nearest start node by distance is chosen, and the
                    // first one wins on ties.
                    if (customStartConfiguration)
                    {
                        // Find cross info to guess where the other body should be attached
                        float minDist = float.MaxValue;
                        int ret = 0;
                        for (int i = 0; i < startConfiguration.Length; i++)
                        {
                            var v = objectPosition - startConfiguration[i].position;
                            var m = v.magnitude;
                            if (m < minDist)
                            {
                                minDist = m;
                                ret = i;
                            }
                        }
                        return ret;
                    }
                    else
                    {
                        if (configurationType == xde_types.core.beam_configuration.Straight)
                        {
                            // Example: start (0,0,0), end (10,0,0), body (4,1,0) and 11 nodes give
                            // 40 / 100 * 10 = 4, so node 4.
                            var v = referenceEndPosition.position - referenceStartPosition.position;
                            var u = objectPosition - referenceStartPosition.position;
                            // Projects the body onto the start-to-end axis, normalized by its
                            // squared length, and clamps to the valid node range.
                            return Mathf.Clamp(Mathf.RoundToInt(Vector3.Dot(v, u) / v.sqrMagnitude * (this.NbNodes - 1)), 0, this.NbNodes - 1);
                        }
                        else
                        {
                            // In NonOriented mode, the nearest reference node by distance is
                            // chosen, and the first one wins on ties.
                            float minDist = float.MaxValue;
                            int ret = 0;
                            for (int i = 0; i < referenceConfiguration.Length; i++)
                            {
                                var v = objectPosition - referenceConfiguration[i].position;
                                var m = v.magnitude;
                                if (m < minDist)
                                {
                                    minDist = m;
                                    ret = i;
                                }
                            }
                            return ret;
                        }
                    }
                // Any other mode attaches at node 0.
                default:
                    return 0;
            }
        }

        // The CSV File must be stored relatively to the project's root
        // imports the positions as an array of Vector3,
        // and automatically calulates an Displacement[] array from this 
        public void ImportReferencePosition(string file_path, float scale)
        {
            List<List<string>> lines = new List<List<string>>();
            CSVParser.ParseCSV(file_path, out lines);
            // Sized to the line count; lines after the first unreadable one leave zero vectors.
            Vector3[] positions = new Vector3[lines.Count];
            Vector3 vect = new Vector3();
            for (int i = 0; i < lines.Count; i++)
            {
                var line = lines[i];
                if (!CSVParser.TryParse(line, ref vect))
                {
                    break;
                }
                positions[i] = scale * vect;
                // The reference is rebuilt from the whole array after each parsed line, so the
                // last rebuild includes any still-zero entries; the mode is not changed here.
                referenceConfiguration = NonOrientedConfig(positions);
            }
        }

        // The CSV File must be stored relatively to the project's root
        // imports the positions as an array of Xde.unity.math.Displacement
        // saves the Displacement[] array directly
        public void ImportReferenceConfiguration(string file_path, float scale)
        {
            List<List<string>> lines = new List<List<string>>();
            CSVParser.ParseCSV(file_path, out lines);
            // As with the start import, parsing stops at the first bad line, the remaining entries
            // stay default, and only positions are scaled.
            referenceConfiguration = new Displacement[lines.Count];
            Displacement disp = new Displacement();
            for (int i = 0; i < lines.Count; i++)
            {
                var stringDisp = lines[i];
                if (!CSVParser.TryParse(stringDisp, ref disp))
                {
                    break;
                }
                disp.position = scale * disp.position;
                referenceConfiguration[i] = disp;
            }
        }

        // Services

        public async Task SetBeamPositionsAsync(Displacement[] positions)
        {
            // Copies the poses into the message type before the remote call.
            var ejs_positions = xde_types.xde_vector_displacementf.default_value();
            for(int i = 0 ; i < positions.Length ; i++)
            {
                ejs_positions.positions.Add(positions[i]);
            }
            await this.Component.call_setPositionsAsync(ejs_positions);
        }

        public async Task<Displacement[]> GetCurrentBeamPositionsAsync() {
            // Returns only the node poses from the server's current configuration.
            var ret = await this.Component.call_getCurrentConfigurationAsync();
            return ret.positions.ToArray();
        }

        public void OnDrawGizmos()
        {
            // Only the unselected gizmo pass respects showGizmos; OnDrawGizmosSelected always
            // draws.
            if (!showGizmos)
            {
                return;
            }
            DrawGizmos();
        }

        public void DrawGizmos()
        {
            if (displayAxis)
            {
                // Reference mode always draws the reference; Initial mode draws the start
                // configuration when a custom one is in use.
                if (displayMode == XdeCircularBeam.DisplayMode.Reference)
                {
                    DrawRefConfiguration(axisColor);
                }
                else
                {
                    if (customStartConfiguration)
                    {
                        DrawStartConfiguration(axisColor);
                    }
                    else
                    {
                        DrawRefConfiguration(axisColor);
                    }
                }
            }
            if (displayNodes)
            {
                DrawCircles(circlesColor, 8);
            }
            if (displayAttachPoints && attachPoints != null)
            {
                float size = displayScale;
                foreach (XdeCircularBeamAttach attach in attachPoints)
                {
                    // Disabled attaches and attaches without a body are skipped.
                    if (EnabledInHierarchy(attach))
                    {
                        if (attach != null && attach.body != null)
                        {
                            Vector3 tip = attach.body.transform.position;
                            // Start and End are pinned to the first and last node, matching
                            // GetAttachIndex.
                            var nodeId = GetAttachIndex(attach);
                            if (attach.mode == xde_types.core.beam_attach_mode.Start)
                            {
                                nodeId = 0;
                            } else if (attach.mode == xde_types.core.beam_attach_mode.End)
                            {
                                nodeId = this.NbNodes - 1;
                            }
                            Vector3 beam_attach = tip;
                            // When positions match the node count one to one, the node is read
                            // directly.
                            if (graphicalPositions.positions.Count == this.NbNodes)
                            {
                                beam_attach = graphicalPositions.positions[nodeId].displacement.position;
                            }
                            else
                            {
                                int nPositions = graphicalPositions.positions.Count;
                                if (nPositions > 0)
                                {
                                    // In a compressed set, each skipped[i] counts the nodes
                                    // dropped after position i. For example, skipped = [2, …] and
                                    // node 1 give skip 3, nSum 3, iFrom 0 and factor 2/3, so the
                                    // point is 2/3 of position 0 plus 1/3 of position 1.
                                    if (graphicalPositions.compressed || this.NbNodes == 0)
                                    {
                                        int iFrom = 0;
                                        int skip = 0;
                                        int nSum = 0;
                                        int i = 0;
                                        while (i < graphicalPositions.skipped.Count)
                                        {
                                            skip = graphicalPositions.skipped[i] + 1;
                                            nSum += skip;
                                            if (nSum > nodeId)
                                            {
                                                iFrom = i;
                                                break;
                                            }
                                            i++;
                                        }

                                        // When the walk stops at the last kept position, there is
                                        // no next point to interpolate toward.
                                        if (iFrom == nPositions - 1)
                                        {
                                            beam_attach = graphicalPositions.positions[nPositions - 1].displacement.position;
                                        }
                                        else
                                        {
                                            // Interpolation between graphicalPositions[iFrom] and graphicalPositions[iFrom + 1]
                                            float factor = (float)(nSum - nodeId) / (float)skip;
                                            beam_attach = factor * graphicalPositions.positions[iFrom].displacement.position + (1f - factor) * graphicalPositions.positions[iFrom + 1].displacement.position;
                                        }
                                    }
                                    else
                                    {
                                        // Interpolate graphicalPositions
                                        float pos = (float)(nodeId * nPositions) / (float)this.NbNodes;
                                        int index = Mathf.FloorToInt(pos);
                                        if (index < nPositions - 1)
                                        {
                                            float factor = (pos - index);
                                            beam_attach = factor * graphicalPositions.positions[index + 1].displacement.position + (1f - factor) * graphicalPositions.positions[index].displacement.position;
                                        }
                                        else
                                        {
                                            beam_attach = graphicalPositions.positions[nPositions - 1].displacement.position;
                                        }
                                    }
                                }
                            }

                            // Draws a sphere at the body, a cube at the beam point, and a line
                            // between them.
                            Gizmos.color = attachColor;
                            Gizmos.DrawSphere(tip, size);
                            Gizmos.DrawCube(beam_attach, new Vector3(size, size, size));
                            Gizmos.DrawLine(tip, beam_attach);
                        }
                    }
                }
            }
        }

        public void OnDrawGizmosSelected()
        {
 	        // Draws whenever the object is selected, regardless of showGizmos.
 	        DrawGizmos();
        }

        private void DrawRefConfiguration(Color color)
        {
            var previousColor = Gizmos.color;
            Gizmos.color = color;
            Displacement world = Displacement.FromTransformWorld(this.transform);
            // A Straight reference is drawn as one world-space line between the transforms, and an
            // error is logged if either is missing.
            if (configurationType == xde_types.core.beam_configuration.Straight)
            {
                if (referenceStartPosition != null && referenceEndPosition != null)
                {
                    Gizmos.DrawLine(referenceStartPosition.position, referenceEndPosition.position);
                }
                else
                {
                    Debug.LogError("Xde Beam : missing start or end position");
                }
            }
            else if (configurationType == xde_types.core.beam_configuration.NonOriented)
            {
                // NonOriented nodes are mapped to world and drawn as a polyline; one node or none
                // draws nothing.
                if (referenceConfiguration.Length > 1)
                {
                    for (int i = 0; i < referenceConfiguration.Length - 1; ++i)
                    {
                        Gizmos.DrawLine((world * referenceConfiguration[i]).position, (world * referenceConfiguration[i + 1]).position);
                    }
                }
            }
            // Restores the caller's gizmo color.
            Gizmos.color = previousColor;
        }

        private void DrawStartConfiguration(Color color)
        {
            Displacement world = Displacement.FromTransformWorld(this.transform);
            var previousColor = Gizmos.color;
            Gizmos.color = color;
            // Start nodes are local, so they are mapped to world before each segment is drawn.
            if (startConfiguration.Length > 1)
            {
                for (int i = 0; i < startConfiguration.Length - 1; ++i)
                {
                    Gizmos.DrawLine((world * startConfiguration[i]).position, (world * startConfiguration[i + 1]).position);
                }
            }
            Gizmos.color = previousColor;
        }

        /// <summary>
        /// Returns nPoints unit-circle points plus a copy of the first one to close the loop; for
        /// example, 4 points give (1,0), (0,1), (-1,0), (0,-1), (1,0).
        /// </summary>
        static Vector2[] GenerateCircle(int nPoints)
        {
            var ret = new Vector2[nPoints + 1];
            var step = 1f / (float)nPoints;
            for (int i = 0; i < nPoints; ++i)
            {
                var t = 2 * Mathf.PI * i * step;
                Vector2 point = new Vector2(Mathf.Cos(t), Mathf.Sin(t));
                ret[i] = point;
            }
            ret[nPoints] = ret[0];
            return ret;
        }

        private void DrawCircles(Color color, int numSides)
        {
            Gizmos.color = color;
            Vector2[] circle = GenerateCircle(numSides);
            Gizmos.color = color;
            Displacement world = Displacement.identity;
            Displacement[] config = referenceConfiguration;
            // Chooses the nodes and their frame: a custom start in Initial mode is mapped to
            // world, Straight nodes are already world so identity is kept, and otherwise the
            // reference is mapped to world.
            if (displayMode == XdeCircularBeam.DisplayMode.Initial && customStartConfiguration)
            {
                world = Displacement.FromTransformWorld(this.transform);
                config = startConfiguration;
            }
            else if (configurationType == xde_types.core.beam_configuration.Straight)
            {
                config = StraightConfig(referenceStartPosition.position, referenceEndPosition.position, NbNodes);
            }
            else
            {
                world = Displacement.FromTransformWorld(this.transform);
            }
            // Circles need a radius, so nothing is drawn without a beam material.
            if (beamMaterial != null)
            {
                float radius = this.beamMaterial.Radius;
                for (int i = 0; i < config.Length; i++)
                {
                    Displacement d = world * config[i];
                    Vector3 v = d.position;
                    Quaternion q = d.rotation;
                    // Circles lie in each node's local YZ plane, perpendicular to the node's x
                    // axis along the beam.
                    Vector3 lastPoint = radius * (q * new Vector3(0, circle[0].x, circle[0].y)) + v;
                    for (int j = 0; j < numSides; j++)
                    {
                        Vector2 v2 = circle[j + 1];
                        Vector3 p = radius * (q * new Vector3(0, v2.x, v2.y)) + v;
                        Gizmos.DrawLine(lastPoint, p);
                        lastPoint = p;
                    }
                }
            }
        }

        /// <summary>
        /// Selects which configuration the axis and circle gizmos show: Reference always uses the
        /// reference, and Initial uses the custom start when there is one.
        /// </summary>
        public enum DisplayMode
        {
            Reference,
            Initial
        };
    }
}
