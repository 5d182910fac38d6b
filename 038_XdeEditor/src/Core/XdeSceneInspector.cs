using UnityEditor;
using UnityEngine;
using RalmeTor.Core;
using xde_types;
using xde_types.core;

namespace XdeEditor.Core
{
    /// <summary>
    /// Inspector for the scene's global engine settings. Every edit is staged in locals and copied
    /// back only when the IMGUI change check fires, so one undo step covers the whole frame.
    /// </summary>
    [CustomEditor(typeof(XdeScene))]
    public class XdeSceneInspector : Editor
    {
        private bool engineFoldout = true;
        private static GUIContent angleToleranceGUIContent = new GUIContent("angle tolerance", "angular tolerance (deg)");
        private static GUIContent lmdMaxGUIContent = new GUIContent("LMD max", "Max distance for query (m)");
        private static GUIContent minGSIterGUIContent = new GUIContent("Gauss Seidel Min Iter", "Number of solver iterations done before checking for results");
        private static GUIContent maxGSIterGUIContent = new GUIContent("Gauss Seidel Max Iter", "Maximal number of iterations for the Gauss Seidel Algorithm");
        private static GUIContent voxelSizeGUIContent = new GUIContent("voxel size", "Size of the voxel (m)");

        private EditorAsyncCommand asyncRemoveScenePersistenceCmd = new EditorAsyncCommand();
        private EditorAsyncCommand asyncRemoveAllPersistenceCmd = new EditorAsyncCommand();
        private EditorAsyncCommand asyncBrowsePersistenceCmd = new EditorAsyncCommand();
    
        /// <summary>
        /// True only in play mode with a scene instance whose simulation has started; outside play
        /// mode it is always false, so edit-mode changes are never blocked by this.
        /// </summary>
        public static bool IsPhysicActive
        {
            get
            {
                if (!Application.isPlaying)
                {
                    return false;
                }
                var scene = XdeScene.Instance;
                return scene != null && scene.SimulationState == SIMULATION_STATE.ACTIVE;
            }
        }
    
        public override void OnInspectorGUI()
        {
            // The target is the object being inspected, while XdeScene.Instance is the singleton
            // used by the persistence buttons; the two are read separately.
            var constraint = target as XdeScene;
        
            EditorGUI.BeginChangeCheck();
            // Fields are greyed out while the simulation runs, and the write-back below also
            // checks IsPhysicActive, so values cannot change mid-simulation even if a field
            // reports a change.
            GUI.enabled = !IsPhysicActive;
        
            base.DrawDefaultInspector();
        
            // Set again after the default inspector in case a drawer changed GUI.enabled.
            GUI.enabled = !IsPhysicActive;

            var xdeScene = XdeScene.Instance;
        
            // Snapshot of the current values; each control below overwrites its local, and only
            // differing locals are written back.
            double LMDThreshold = constraint.LMDThreshold;
            double LMDmax = constraint.LMDmax;
            double angleTolerance = constraint.angleTolerance;
            double customServerPeriod = constraint.customServerPeriod;
            var directSolverType = constraint.directSolverType;
            double voxelSize = constraint.voxelSize;
            var embeddedThreshold = constraint.embedded;
            double gaussSeidelLinearPositionTolerance = constraint.gaussSeidelLinearPositionTolerance;
            double gaussSeidelAngularPositionTolerance = constraint.gaussSeidelAngularPositionTolerance;
            double gaussSeidelLinearVelocityTolerance = constraint.gaussSeidelLinearVelocityTolerance;
            double gaussSeidelAngularVelocityTolerance = constraint.gaussSeidelAngularVelocityTolerance;
            int gaussSeidelMinIter = constraint.gaussSeidelMinIter;
            int gaussSeidelMaxIter = constraint.gaussSeidelMaxIter;
            double contactPenaltyStiffness = constraint.contactPenaltyStiffness;
        
            bool setDefaultParams = false;
            var gravity = constraint.gravity;
            var northVector = constraint.northVector;
            var ctrlMode = constraint.timeStepControlMode;
            var enableVelGuard = constraint.enableRigidBodyVelocityMonitoring;
            var enableTempCoherency = constraint.enableTemporalCoherency;
            var enableBroadPhase = constraint.enableBroadphase;
            float velThreshold = constraint.linearVelocityThreshold;
            float angVelThreshold = constraint.angularVelocityThreshold;
            var customPersistenceSubFolder = constraint.persistenceSceneCustomSubFolder;
            bool autoSleepEnabled = constraint.enableAutoSleep;
            double autoSleepThreshold = constraint.autoSleepThreshold;
            // Read but never drawn, so the comparison further down never finds a difference.
            bool replicaAutostart = constraint.replicaAutoStart;

            // This changes the shared EditorStyles.foldout style, so other inspectors drawn
            // afterwards also get bold foldouts.
            EditorStyles.foldout.fontStyle = FontStyle.Bold;

            // Only the parameters used by the selected collision engine are shown; other engines
            // show neither LMD max nor the engine-specific field.
            if (constraint.engine == collision_solver.SOLVER_GJK_EPA)
            {
                LMDmax = EditorGUILayout.DoubleField(lmdMaxGUIContent, LMDmax);
                angleTolerance = EditorGUILayout.DoubleField(angleToleranceGUIContent, angleTolerance);
            }
            else if (constraint.engine == collision_solver.VOXELS)
            {
                LMDmax = EditorGUILayout.DoubleField(lmdMaxGUIContent, LMDmax);
                voxelSize = EditorGUILayout.DoubleField(voxelSizeGUIContent, voxelSize);
            }

            // The button's click also trips the change check, which is how it reaches the
            // write-back block.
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
                gaussSeidelMinIter = EditorGUILayout.IntField(minGSIterGUIContent, gaussSeidelMinIter);
                gaussSeidelMaxIter = EditorGUILayout.IntField(maxGSIterGUIContent, gaussSeidelMaxIter);
                customServerPeriod =
                    EditorGUILayout.DoubleField(
                        new GUIContent("Custom server period", "Custom server period (s), replaces time step if >0"), customServerPeriod);
                directSolverType = (gvm_direct_solver) EditorGUILayout.EnumPopup(
                    new GUIContent("Direct Solver Type", "Use CSS if there are no weld and performances are critical"), directSolverType);
                ctrlMode =
                    (timestep_control_mode) EditorGUILayout.EnumPopup(
                        new GUIContent("Time Step Control Mode", "Determines the time step mode. Use Substepping for more resilient collision detection, As_Desired for constant time step."),
                        ctrlMode);
                // Temporal coherency is only editable for the GJK/EPA engine; for other engines
                // the stored value is still copied back unchanged.
                if (constraint.engine == collision_solver.SOLVER_GJK_EPA)
                {
                    enableTempCoherency = EditorGUILayout.Toggle(new GUIContent("Enable Temporal Coherency"), enableTempCoherency);
                
                }
                enableBroadPhase = EditorGUILayout.Toggle(new GUIContent("Enable Broadphase"), enableBroadPhase);
                enableVelGuard =
                    EditorGUILayout.Toggle(new GUIContent("Enable Velocity Monitoring"), enableVelGuard);
                // The thresholds are hidden while monitoring is off but keep their stored values.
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
        
            // Re-enabled before the persistence buttons so they are drawn even though the fields
            // above may be disabled.
            GUI.enabled = true;

            if (EditorGUI.EndChangeCheck())
            {
                if (!IsPhysicActive)
                {
                    // Recorded before any assignment, including SetDefaultParameters, so the whole
                    // change can be undone in one step.
                    Undo.RecordObject(target, "Change XdeScene");
                    // Defaults win over any field edited in the same frame; those edits are
                    // dropped.
                    if (setDefaultParams)
                    {
                        constraint.SetDefaultParameters();
                    }
                    else
                    {
                        // Fields are written back under the same engine condition used to draw
                        // them, so hidden fields keep their stored values.
                        if (constraint.engine == collision_solver.SOLVER_GJK_EPA)
                        {
                            if (constraint.LMDmax != LMDmax)
                            {
                                constraint.LMDmax = LMDmax;
                            }

                            if (constraint.angleTolerance != angleTolerance)
                            {
                                constraint.angleTolerance = angleTolerance;
                            }
                        }
                        else if (constraint.engine == collision_solver.VOXELS)
                        {
                            if (constraint.LMDmax != LMDmax)
                            {
                                constraint.LMDmax = LMDmax;
                            }

                            if (constraint.voxelSize != voxelSize)
                            {
                                constraint.voxelSize = voxelSize;
                            }
                        }
                        // The advanced values are only written back while the foldout is open;
                        // with it closed the locals still hold the stored values.
                        if (engineFoldout)
                        {
                            if (constraint.contactPenaltyStiffness != contactPenaltyStiffness)
                            {
                                constraint.contactPenaltyStiffness = contactPenaltyStiffness;
                            }
                            if (constraint.gaussSeidelLinearPositionTolerance != gaussSeidelLinearPositionTolerance)
                            {
                                constraint.gaussSeidelLinearPositionTolerance = gaussSeidelLinearPositionTolerance;
                            }
                            if (constraint.gaussSeidelAngularPositionTolerance != gaussSeidelAngularPositionTolerance)
                            {
                                constraint.gaussSeidelAngularPositionTolerance = gaussSeidelAngularPositionTolerance;
                            }
                            if (constraint.gaussSeidelLinearVelocityTolerance != gaussSeidelLinearVelocityTolerance)
                            {
                                constraint.gaussSeidelLinearVelocityTolerance = gaussSeidelLinearVelocityTolerance;
                            }
                            if (constraint.gaussSeidelAngularVelocityTolerance != gaussSeidelAngularVelocityTolerance)
                            {
                                constraint.gaussSeidelAngularVelocityTolerance = gaussSeidelAngularVelocityTolerance;
                            }
                            // Min iterations is clamped to at least 1, and max is raised to match
                            // when it would fall below min. For example, min 0 and max 0 become
                            // min 1 and max 1.
                            if (constraint.gaussSeidelMinIter != gaussSeidelMinIter)
                            {
                                constraint.gaussSeidelMinIter = Mathf.Max(1, gaussSeidelMinIter);
                                if (constraint.gaussSeidelMinIter > gaussSeidelMaxIter)
                                {
                                    Debug.LogWarning(
                                        "The maximal number of iterations must be bigger than the minimal number.");
                                    gaussSeidelMaxIter = constraint.gaussSeidelMinIter;
                                }
                            }

                            // Runs after the min clamp so a max raised there is also stored, even
                            // when the user did not edit max.
                            if (constraint.gaussSeidelMaxIter != gaussSeidelMaxIter)
                            {
                                constraint.gaussSeidelMaxIter = gaussSeidelMaxIter;
                            }
                            if (constraint.customServerPeriod != customServerPeriod)
                            {
                                constraint.customServerPeriod = customServerPeriod;
                            }

                            if (constraint.directSolverType != directSolverType)
                            {
                                constraint.directSolverType = directSolverType;
                            }

                            if (constraint.gravity != gravity)
                            {
                                constraint.gravity = gravity;
                            }

                            if (constraint.northVector != northVector)
                            {
                                constraint.northVector = northVector;
                            }

                            if (constraint.timeStepControlMode != ctrlMode)
                            {
                                constraint.timeStepControlMode = ctrlMode;
                            }

                            if (constraint.enableTemporalCoherency != enableTempCoherency)
                            {
                                constraint.enableTemporalCoherency = enableTempCoherency;
                            }

                            if (constraint.enableBroadphase != enableBroadPhase)
                            {
                                constraint.enableBroadphase = enableBroadPhase;
                            }
                        
                            if (constraint.enableRigidBodyVelocityMonitoring != enableVelGuard)
                            {
                                constraint.enableRigidBodyVelocityMonitoring = enableVelGuard;
                            }

                            if (constraint.linearVelocityThreshold != velThreshold)
                            {
                                constraint.linearVelocityThreshold = velThreshold;
                            }

                            if (constraint.angularVelocityThreshold != angVelThreshold)
                            {
                                constraint.angularVelocityThreshold = angVelThreshold;
                            }

                            if (constraint.enableAutoSleep != autoSleepEnabled)
                            {
                                constraint.enableAutoSleep = autoSleepEnabled;
                            }

                            if (constraint.autoSleepThreshold != autoSleepThreshold)
                            {
                                constraint.autoSleepThreshold = autoSleepThreshold;
                            }

                            if (constraint.persistenceSceneCustomSubFolder != customPersistenceSubFolder)
                            {
                                constraint.persistenceSceneCustomSubFolder = customPersistenceSubFolder;
                            }
                            if (constraint.replicaAutoStart != replicaAutostart)
                            {
                                constraint.replicaAutoStart = replicaAutostart;
                            }
                        }
                    }

                    // In play mode the object is not marked dirty, so changes made then are not
                    // saved with the scene.
                    if (!Application.isPlaying)
                    {
                        EditorUtility.SetDirty(target);
                    }
                }
            }

            // Persistence commands are hidden while the simulation runs. The browse command counts
            // as successful when the browse result is non-null.
            if (!IsPhysicActive)
            {
                asyncRemoveScenePersistenceCmd.OnGui(target, new GUIContent("Remove current scene's persistence files", ""), () => xdeScene.RemoveScenePersistenceAsync(false));
                asyncRemoveAllPersistenceCmd.OnGui(target, new GUIContent("Remove all persistence files", ""), () => XdeScene.RemoveAllPersistenceAsync());
                asyncBrowsePersistenceCmd.OnGui(target, new GUIContent("Browse all persistence files", ""), async () => (await XdeScene.BrowsePersistenceAsync()) != null);
            }
        }
    }
}
