/*
 * Draws the Unity inspector for the XDE scene component and writes edited engine settings back
 * into it. Each draw copies the scene's current settings into locals and shows controls for them;
 * which controls appear depends on the selected collision engine and on the foldout. If any
 * control changed while physics isn't running, it records an undo step and then either resets to
 * defaults (when that button was pressed) or copies back only the locals that differ. Below that,
 * three async commands manage persistence files. The skeleton inspector also reads IsPhysicActive,
 * to lock editing while a simulation runs.
 */
using UnityEditor;
using UnityEngine;
using RalmeTor.Core;
using xde_types;
using xde_types.core;

namespace XdeEditor.Core
{
    [CustomEditor(typeof(XdeScene))]
    public class XdeSceneInspector : Editor
    {
        /// <summary>
        /// Open by default. When closed, the advanced fields are neither drawn nor written back to
        /// the scene.
        /// </summary>
        private bool engineFoldout = true;
        /// <summary>
        /// Static labels with tooltips, shared by every instance of this inspector instead of being
        /// rebuilt on each repaint.
        /// </summary>
        private static GUIContent angleToleranceGUIContent = new GUIContent("angle tolerance", "angular tolerance (deg)");
        private static GUIContent lmdMaxGUIContent = new GUIContent("LMD max", "Max distance for query (m)");
        private static GUIContent minGSIterGUIContent = new GUIContent("Gauss Seidel Min Iter", "Number of solver iterations done before checking for results");
        private static GUIContent maxGSIterGUIContent = new GUIContent("Gauss Seidel Max Iter", "Maximal number of iterations for the Gauss Seidel Algorithm");
        private static GUIContent voxelSizeGUIContent = new GUIContent("voxel size", "Size of the voxel (m)");

        /// <summary>
        /// One command object per persistence button, held as fields so they live as long as the
        /// inspector instead of being recreated on each repaint.
        /// </summary>
        private EditorAsyncCommand asyncRemoveScenePersistenceCmd = new EditorAsyncCommand();
        private EditorAsyncCommand asyncRemoveAllPersistenceCmd = new EditorAsyncCommand();
        private EditorAsyncCommand asyncBrowsePersistenceCmd = new EditorAsyncCommand();
    
        /// <summary>
        /// True only in Play mode with a scene instance whose simulation state is ACTIVE. In Edit
        /// mode it is false even when an instance exists, so settings stay editable.
        /// </summary>
        public static bool IsPhysicActive
        {
            get
            {
                if (!Application.isPlaying)
                {
                    return false;
                }
                // Reads the shared XdeScene.Instance, not the inspected target, so the result does
                // not depend on which object is being inspected.
                var scene = XdeScene.Instance;
                return scene != null && scene.SimulationState == SIMULATION_STATE.ACTIVE;
            }
        }
    
        /// <summary>
        /// Called on every inspector repaint. Edited values live only in locals for one pass, and
        /// nothing is written to the scene unless the change check opened at the start reports a
        /// change.
        /// </summary>
        public override void OnInspectorGUI()
        {
            var scene = target as XdeScene;
        
            // The change check spans the default inspector and all custom controls below, up to
            // EndChangeCheck.
            EditorGUI.BeginChangeCheck();
            // Greys out the controls while the simulation is active, so nothing can be edited
            // mid-run.
            GUI.enabled = !IsPhysicActive;
        
            base.DrawDefaultInspector();
        
            GUI.enabled = !IsPhysicActive;

            // Captured for the persistence command lambda at the end of the method, which acts on
            // the scene instance rather than on the target.
            var xdeScene = XdeScene.Instance;
        
            // Snapshot of every setting. The controls below edit these locals; any control not
            // drawn this pass leaves its local equal to the scene's value, so the later
            // comparisons find no difference for it.
            double LMDThreshold = scene.LMDThreshold;
            double LMDmax = scene.LMDmax;
            double angleTolerance = scene.angleTolerance;
            double customServerPeriod = scene.customServerPeriod;
            var directSolverType = scene.directSolverType;
            double voxelSize = scene.voxelSize;
            var embeddedThreshold = scene.embedded;
            double gaussSeidelLinearPositionTolerance = scene.gaussSeidelLinearPositionTolerance;
            double gaussSeidelAngularPositionTolerance = scene.gaussSeidelAngularPositionTolerance;
            double gaussSeidelLinearVelocityTolerance = scene.gaussSeidelLinearVelocityTolerance;
            double gaussSeidelAngularVelocityTolerance = scene.gaussSeidelAngularVelocityTolerance;
            int gaussSeidelMinIter = scene.gaussSeidelMinIter;
            int gaussSeidelMaxIter = scene.gaussSeidelMaxIter;
            double contactPenaltyStiffness = scene.contactPenaltyStiffness;
        
            // Set only by the button below. When true, restoring defaults replaces all per-field
            // copying.
            bool setDefaultParams = false;
            var gravity = scene.gravity;
            var northVector = scene.northVector;
            var ctrlMode = scene.timeStepControlMode;
            var enableVelGuard = scene.enableRigidBodyVelocityMonitoring;
            var enableTempCoherency = scene.enableTemporalCoherency;
            var enableBroadPhase = scene.enableBroadphase;
            float velThreshold = scene.linearVelocityThreshold;
            float angVelThreshold = scene.angularVelocityThreshold;
            var customPersistenceSubFolder = scene.persistenceSceneCustomSubFolder;
            bool autoSleepEnabled = scene.enableAutoSleep;
            double autoSleepThreshold = scene.autoSleepThreshold;
            bool replicaAutostart = scene.replicaAutoStart;

            // EditorStyles.foldout is a shared style, so this bold setting also affects foldouts
            // drawn elsewhere in the editor, not just this inspector's.
            EditorStyles.foldout.fontStyle = FontStyle.Bold;

            // Engine-specific fields: GJK/EPA exposes LMD max and angle tolerance, VOXELS exposes
            // LMD max and voxel size, and any other engine shows neither.
            if (scene.engine == collision_solver.SOLVER_GJK_EPA)
            {
                LMDmax = EditorGUILayout.DoubleField(lmdMaxGUIContent, LMDmax);
                angleTolerance = EditorGUILayout.DoubleField(angleToleranceGUIContent, angleTolerance);
            }
            else if (scene.engine == collision_solver.VOXELS)
            {
                LMDmax = EditorGUILayout.DoubleField(lmdMaxGUIContent, LMDmax);
                voxelSize = EditorGUILayout.DoubleField(voxelSizeGUIContent, voxelSize);
            }

            // Returns true only on the pass in which the button was clicked.
            setDefaultParams = GUILayout.Button(@"Set default parameters for engine");

            engineFoldout = EditorGUILayout.Foldout(engineFoldout, new GUIContent(@"Advanced engine parameters"));
        
            if (engineFoldout)
            {
                gravity =
                    EditorGUILayout.DoubleField(new GUIContent("Gravity", "Positive value means gravity directed downwards (opposite of Physics.gravity)"), gravity);
                northVector =
                    EditorGUILayout.Vector2Field(
                        new GUIContent("North Vector", "Horizontal vector that will be the first horizontal direction in scene, and considered North for heading values"),
                        northVector);
                contactPenaltyStiffness =
                    EditorGUILayout.DoubleField(@"Contact Penalty Stiffness", contactPenaltyStiffness);
                gaussSeidelLinearPositionTolerance =
                    EditorGUILayout.DoubleField(
                        new GUIContent("Gauss Seidel Linear Position Tolerance",
                                       "Default error tolerance for linear position (in meters)"), gaussSeidelLinearPositionTolerance);
                gaussSeidelAngularPositionTolerance =
                    EditorGUILayout.DoubleField(
                        new GUIContent("Gauss Seidel Angular Position Tolerance",
                                       "Default error tolerance for angular position (in radians)"), gaussSeidelAngularPositionTolerance);
                gaussSeidelLinearVelocityTolerance =
                    EditorGUILayout.DoubleField(
                        new GUIContent("Gauss Seidel Linear Velocity Tolerance",
                                       "Default error tolerance for linear velocity (in meters/s)"), gaussSeidelLinearVelocityTolerance);
                gaussSeidelAngularVelocityTolerance =
                    EditorGUILayout.DoubleField(
                        new GUIContent("Gauss Seidel Angular Velocity Tolerance",
                                       "Default error tolerance for angular velocity (in radians/s)"), gaussSeidelAngularVelocityTolerance);
                // Min and max iteration counts are entered independently; their order is enforced
                // only when changes are applied below.
                gaussSeidelMinIter = EditorGUILayout.IntField(minGSIterGUIContent, gaussSeidelMinIter);
                gaussSeidelMaxIter = EditorGUILayout.IntField(maxGSIterGUIContent, gaussSeidelMaxIter);
                customServerPeriod =
                    EditorGUILayout.DoubleField(
                        new GUIContent("Custom server period", "Custom server period (s), replaces time step if >0"), customServerPeriod);
                // EnumPopup returns the base Enum type, hence the cast back to the solver enum.
                directSolverType = (gvm_direct_solver) EditorGUILayout.EnumPopup(
                    new GUIContent("Direct Solver Type", "Use CSS if there are no weld and performances are critical"), directSolverType);
                ctrlMode =
                    (timestep_control_mode) EditorGUILayout.EnumPopup(
                        new GUIContent("Time Step Control Mode", "Determines the time step mode. Use Substepping for more resilient collision detection, As_Desired for constant time step."),
                        ctrlMode);
                // Temporal coherency is offered only for GJK/EPA. For other engines the local
                // keeps the scene's value, so the later comparison leaves it untouched.
                if (scene.engine == collision_solver.SOLVER_GJK_EPA)
                {
                    enableTempCoherency = EditorGUILayout.Toggle(new GUIContent("Enable Temporal Coherency"), enableTempCoherency);
                
                }
                enableBroadPhase = EditorGUILayout.Toggle(new GUIContent("Enable Broadphase"), enableBroadPhase);
                enableVelGuard =
                    EditorGUILayout.Toggle(new GUIContent("Enable Velocity Monitoring"), enableVelGuard);
                // Thresholds are shown only while monitoring is on, but they keep their stored
                // values while hidden.
                if (enableVelGuard)
                {
                    velThreshold = EditorGUILayout.FloatField("Linear Velocity Threshold", velThreshold);
                    angVelThreshold = EditorGUILayout.FloatField("Angular Velocity Threshold", angVelThreshold);
                }
                autoSleepEnabled = EditorGUILayout.Toggle(new GUIContent("Enable Auto Sleep"),
                    autoSleepEnabled);
                autoSleepThreshold = EditorGUILayout.DoubleField("Auto Sleep Threshold", autoSleepThreshold);
                customPersistenceSubFolder = EditorGUILayout.TextField(
                    new GUIContent("Persistence sub folder",
                                   "Persistence subfolder. If empty, the subfolder is based on the level index"),
                    customPersistenceSubFolder);
            }
        
            // Restores normal GUI state before the persistence commands are drawn.
            GUI.enabled = true;

            // True if any control drawn since BeginChangeCheck was edited in this pass.
            if (EditorGUI.EndChangeCheck())
            {
                // While the simulation is active nothing is written, even if a change was
                // reported.
                if (!IsPhysicActive)
                {
                    // Records the target's state before any writes, so one undo step reverts every
                    // change made in this pass.
                    Undo.RecordObject(target, "Change XdeScene");
                    if (setDefaultParams)
                    {
                        // Defaults take precedence: field edits made in the same pass are not
                        // written.
                        scene.SetDefaultParameters();
                    }
                    else
                    {
                        // Engine fields are written back under the same engine test used to draw
                        // them, so only the fields that were shown can change.
                        if (scene.engine == collision_solver.SOLVER_GJK_EPA)
                        {
                            // Each setting is assigned only when it differs from the edited local,
                            // so untouched values are never reassigned.
                            if (scene.LMDmax != LMDmax)
                            {
                                scene.LMDmax = LMDmax;
                            }

                            if (scene.angleTolerance != angleTolerance)
                            {
                                scene.angleTolerance = angleTolerance;
                            }
                        }
                        else if (scene.engine == collision_solver.VOXELS)
                        {
                            if (scene.LMDmax != LMDmax)
                            {
                                scene.LMDmax = LMDmax;
                            }

                            if (scene.voxelSize != voxelSize)
                            {
                                scene.voxelSize = voxelSize;
                            }
                        }
                        // Advanced values are applied only while the foldout is open, matching
                        // when they were drawn.
                        if (engineFoldout)
                        {
                            if (scene.contactPenaltyStiffness != contactPenaltyStiffness)
                            {
                                scene.contactPenaltyStiffness = contactPenaltyStiffness;
                            }
                            if (scene.gaussSeidelLinearPositionTolerance != gaussSeidelLinearPositionTolerance)
                            {
                                scene.gaussSeidelLinearPositionTolerance = gaussSeidelLinearPositionTolerance;
                            }
                            if (scene.gaussSeidelAngularPositionTolerance != gaussSeidelAngularPositionTolerance)
                            {
                                scene.gaussSeidelAngularPositionTolerance = gaussSeidelAngularPositionTolerance;
                            }
                            if (scene.gaussSeidelLinearVelocityTolerance != gaussSeidelLinearVelocityTolerance)
                            {
                                scene.gaussSeidelLinearVelocityTolerance = gaussSeidelLinearVelocityTolerance;
                            }
                            if (scene.gaussSeidelAngularVelocityTolerance != gaussSeidelAngularVelocityTolerance)
                            {
                                scene.gaussSeidelAngularVelocityTolerance = gaussSeidelAngularVelocityTolerance;
                            }
                            if (scene.gaussSeidelMinIter != gaussSeidelMinIter)
                            {
                                // The stored minimum is clamped to at least 1. For example,
                                // entering 0 stores 1, and entering 20 while the max is 10 stores
                                // 20, logs the warning and raises the local max to 20.
                                scene.gaussSeidelMinIter = Mathf.Max(1, gaussSeidelMinIter);
                                if (scene.gaussSeidelMinIter > gaussSeidelMaxIter)
                                {
                                    Debug.LogWarning(
                                        "The maximal number of iterations must be bigger than the minimal number.");
                                    gaussSeidelMaxIter = scene.gaussSeidelMinIter;
                                }
                            }

                            // Runs after the min block, so a max raised there is written in the
                            // same pass; in the example above the scene's max becomes 20.
                            if (scene.gaussSeidelMaxIter != gaussSeidelMaxIter)
                            {
                                scene.gaussSeidelMaxIter = gaussSeidelMaxIter;
                            }
                            if (scene.customServerPeriod != customServerPeriod)
                            {
                                scene.customServerPeriod = customServerPeriod;
                            }

                            if (scene.directSolverType != directSolverType)
                            {
                                scene.directSolverType = directSolverType;
                            }

                            if (scene.gravity != gravity)
                            {
                                scene.gravity = gravity;
                            }

                            if (scene.northVector != northVector)
                            {
                                scene.northVector = northVector;
                            }

                            if (scene.timeStepControlMode != ctrlMode)
                            {
                                scene.timeStepControlMode = ctrlMode;
                            }

                            if (scene.enableTemporalCoherency != enableTempCoherency)
                            {
                                scene.enableTemporalCoherency = enableTempCoherency;
                            }

                            if (scene.enableBroadphase != enableBroadPhase)
                            {
                                scene.enableBroadphase = enableBroadPhase;
                            }
                        
                            if (scene.enableRigidBodyVelocityMonitoring != enableVelGuard)
                            {
                                scene.enableRigidBodyVelocityMonitoring = enableVelGuard;
                            }

                            if (scene.linearVelocityThreshold != velThreshold)
                            {
                                scene.linearVelocityThreshold = velThreshold;
                            }

                            if (scene.angularVelocityThreshold != angVelThreshold)
                            {
                                scene.angularVelocityThreshold = angVelThreshold;
                            }

                            if (scene.enableAutoSleep != autoSleepEnabled)
                            {
                                scene.enableAutoSleep = autoSleepEnabled;
                            }

                            if (scene.autoSleepThreshold != autoSleepThreshold)
                            {
                                scene.autoSleepThreshold = autoSleepThreshold;
                            }

                            if (scene.persistenceSceneCustomSubFolder != customPersistenceSubFolder)
                            {
                                scene.persistenceSceneCustomSubFolder = customPersistenceSubFolder;
                            }
                            if (scene.replicaAutoStart != replicaAutostart)
                            {
                                scene.replicaAutoStart = replicaAutostart;
                            }
                        }
                    }

                    // Marks the target as modified so Unity saves it with the scene; this is done
                    // only in Edit mode.
                    if (!Application.isPlaying)
                    {
                        EditorUtility.SetDirty(target);
                    }
                }
            }

            // Persistence commands appear only while the simulation isn't active. The first acts
            // on the current scene instance and the other two are static calls; browsing counts as
            // successful when it returns a non-null result.
            if (!IsPhysicActive)
            {
                asyncRemoveScenePersistenceCmd.OnGui(target, new GUIContent("Remove current scene's persistence files", ""), () => xdeScene.RemoveScenePersistenceAsync(false));
                asyncRemoveAllPersistenceCmd.OnGui(target, new GUIContent("Remove all persistence files", ""), () => XdeScene.RemoveAllPersistenceAsync());
                asyncBrowsePersistenceCmd.OnGui(target, new GUIContent("Browse all persistence files", ""), async () => (await XdeScene.BrowsePersistenceAsync()) != null);
            }
        }
    }
}
