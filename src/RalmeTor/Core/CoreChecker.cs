/*
 * Runs the core group of scene checks for a Unity physics scene and either reports problems as
 * Issue entries or, when dryrun is false, repairs some of them in place. CheckScene is the entry
 * point: it looks up the scene-wide singletons and the active rigid bodies, joints, colliders,
 * beams, controllers and input matchers, then passes the same arrays through a fixed sequence of
 * private checks. Every check appends to the shared issues list, and most repairs append the
 * changed component to modifiedComponents; both lists belong to the caller when the three-argument
 * overload is used. The seven public bool fields switch individual checks on or off and are
 * exposed to an editor by integer index through GetOptions, GetOption and SetOption.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using SceneChecker;
using System.Reflection;
using RalmeTor.Core.UI;
using RalmeTor.Core.Device;
using RalmeTor.Core.Collision.Monitoring;

namespace RalmeTor.Core
{
    public class CoreChecker : ISceneChecker
    {
        /// <summary>
        /// Each flag gates one check, either in CheckScene or at the top of the check itself; all
        /// default to true except checkClientId, so the reflection scan over every GameObject runs
        /// only when it is turned on.
        /// </summary>
        [SerializeField]
        public bool checkMultipleMeshColliders = true;
        [SerializeField]
        public bool checkUnknownMaterial = true;
        [SerializeField]
        public bool checkOrphanXdeMeshCollider = true;
        [SerializeField]
        public bool checkPersistenceNameUnicity = true;
        [SerializeField]
        public bool checkParentScale = true;
        [SerializeField]
        public bool checkClientId = false;
        [SerializeField]
        public bool checkRigidBodyDynamicParameters = true;

        //Options list, for the editor
        private enum Options
        {
            /// <summary>
            /// The enum ordinals are the integer indices the editor works with: GetOptions
            /// publishes them and GetOption/SetOption cast them back, so a new option needs a value
            /// here, a field and a case in both switches.
            /// </summary>
            CHECK_MULTIPLE_MESH_COLLIDERS,
            CHECK_UNKNOWN_MATERIAL,
            CHECK_ORPHAN_XDE_MESH_COLLIDER,
            CHECK_PERSISTENCE_NAME_UNICITY,
            CHECK_PARENT_SCALE,
            CHECK_CLIENT_ID,
            CHECK_RIGIDBODY_DYNAMIC_PARAMETERS,
        }

        /// <summary>
        /// Returns a list of options, to automatically fill the checker parameters in the editor.
        /// </summary>
        public Dictionary<int, string> GetOptions()
        {
            // Builds ordinal-to-name pairs, from 0 → "CHECK_MULTIPLE_MESH_COLLIDERS" up to 6 →
            // "CHECK_RIGIDBODY_DYNAMIC_PARAMETERS"; the enum names are the strings the editor
            // receives.
            var options = new Dictionary<int, string>();
            foreach (Options val in Enum.GetValues(typeof(Options)))
            {
                options.Add((int)val, val.ToString());
            }
            return options;
        }

        public bool GetOption(int index)
        {
            // An index outside the enum falls to default and reads as false, so it looks like a
            // disabled check instead of throwing.
            switch ((Options)index)
            {
                case Options.CHECK_MULTIPLE_MESH_COLLIDERS: return this.checkMultipleMeshColliders;
                case Options.CHECK_UNKNOWN_MATERIAL: return this.checkUnknownMaterial;
                case Options.CHECK_ORPHAN_XDE_MESH_COLLIDER: return this.checkOrphanXdeMeshCollider;
                case Options.CHECK_PERSISTENCE_NAME_UNICITY: return this.checkPersistenceNameUnicity;
                case Options.CHECK_PARENT_SCALE: return this.checkParentScale;
                case Options.CHECK_CLIENT_ID: return this.checkClientId;
                case Options.CHECK_RIGIDBODY_DYNAMIC_PARAMETERS: return this.checkRigidBodyDynamicParameters;
                default:
                    return false;
            }
        }

        public void SetOption(int index, bool value)
        {
            // Indices outside the enum match no case and are ignored without any error.
            switch ((Options)index)
            {
                case Options.CHECK_MULTIPLE_MESH_COLLIDERS: this.checkMultipleMeshColliders = value; break;
                case Options.CHECK_UNKNOWN_MATERIAL: this.checkUnknownMaterial = value; break;
                case Options.CHECK_ORPHAN_XDE_MESH_COLLIDER: this.checkOrphanXdeMeshCollider = value; break;
                case Options.CHECK_PERSISTENCE_NAME_UNICITY: this.checkPersistenceNameUnicity = value; break;
                case Options.CHECK_PARENT_SCALE: this.checkParentScale = value; break;
                case Options.CHECK_CLIENT_ID: this.checkClientId = value; break;
                case Options.CHECK_RIGIDBODY_DYNAMIC_PARAMETERS: this.checkRigidBodyDynamicParameters = value; break;
            }
        }

        /// <summary>
        /// These default lists let the one-argument CheckScene run on its own; the three-argument
        /// overload replaces both references with the caller's lists, which are only appended to
        /// and never cleared here, so results accumulate across runs that share them.
        /// </summary>
        List<Issue> issues = new List<Issue>();
        List<UnityEngine.Component> modifiedComponents = new List<UnityEngine.Component>();

        /// <summary>
        /// Identifier of this checker's module.
        /// </summary>
        public string ModuleName { get { return "core"; } }

        /// <summary>
        /// Checks the scene.
        /// </summary>
        /// <param name="dryrun">If true, performs a check without modifying the scene. Otherwise, fixes issues.</param>
        /// <param name="issues">A list where issues are stored.</param>
        /// <param name="modifiedComponents">A list of Components that were modified.</param>
        public void CheckScene(bool dryrun, List<Issue> issues, List<UnityEngine.Component> modifiedComponents)
        {
            // The fields are assigned before delegating because every private check writes through
            // this.issues and this.modifiedComponents rather than taking the lists as parameters.
            this.issues = issues;
            this.modifiedComponents = modifiedComponents;
            CheckScene(dryrun);
        }

        /// <summary>
        /// Checks the scene
        /// </summary>
        /// <param name="dryrun">If true, performs a check without modifying the scene. Otherwise, fixes issues.</param>
        public void CheckScene(bool dryrun)
        {
            // The three uniqueness checks only report; the two checks after them read
            // XdeScene.Instance and do nothing when it is null.
            CheckUnicityOfXdeScene();
            CheckUnicityOfXdeCollisionRuleSet();
            CheckUnicityOfXdeContactRuleSet();
            CheckSolverParameters(dryrun);
            CheckEngineConsistency(dryrun);
            // FindObjectsByType with only a sort mode returns active objects, so disabled bodies
            // are neither checked nor counted; the array is fetched once, in instance-ID order,
            // and shared by all the rigid-body checks below.
            XdeRigidBody[] rbArr = GameObject.FindObjectsByType<XdeRigidBody>(FindObjectsSortMode.InstanceID);

            CheckUnicityOfXdeMeshCollider(rbArr, dryrun);
            CheckUnicityOfPersistenceName(rbArr);
            CheckUnknownMaterial(rbArr, dryrun);
            CheckNoLoop(rbArr);
            CheckOneRigidBodyPerMonoBehaviour(rbArr);

            // The controller and coupling checks search the scene themselves and have no repair
            // mode.
            CheckPDControllers();
            CheckCartesianPDCouplings();

            if (checkParentScale)
                CheckRigidBodyParentScale(rbArr);

            // Joints are fetched once and reused by every joint check below, except
            // CheckJointCycle, which queries the whole scene through XdeGraphAnalysis.
            XdeJoint[] jointArr = GameObject.FindObjectsByType<XdeJoint>(FindObjectsSortMode.InstanceID);
            CheckJoints(jointArr);

            XdeJointDryFrictionControl[] frictionArr = GameObject.FindObjectsByType<XdeJointDryFrictionControl>(FindObjectsSortMode.InstanceID);
            CheckJointFriction(jointArr, frictionArr, dryrun);

            CheckMappedJoints(jointArr);
            CheckCompositeJoints(jointArr, dryrun);
            CheckJointAxis(jointArr, dryrun);
            CheckJointCycle();

            // This check only adds issues and never changes a value, and it is always passed true
            // whatever dryrun is.
            if (checkRigidBodyDynamicParameters)
                CheckRigidBodyDynamicParameters(rbArr, jointArr, true);


            // Mesh colliders are searched only when the orphan check is enabled, since no other
            // check here uses this array.
            if (checkOrphanXdeMeshCollider)
            {
                XdeMeshCollider[] mcArr = GameObject.FindObjectsByType<XdeMeshCollider>(FindObjectsSortMode.InstanceID);
                CheckOrphanXdeMeshCollider(mcArr);
            }

            // Circular beams and input-matcher method callers are always checked; the client-id
            // scan depends on checkClientId.
            CheckCircularBeam(dryrun);
            CheckMethodCaller();

            if (checkClientId)
                CheckClientId(dryrun);

            CheckContactDisplay(dryrun);
        }

        /// <summary>
        /// Groups XdeScene components by the Unity scene that holds them, so additively loaded
        /// scenes may each have one. The first one found in a scene is kept in the dictionary and
        /// every later one adds two errors, one on the kept object and one on the newcomer; three
        /// in one scene give four issues, with the first object named twice.
        /// </summary>
        private void CheckUnicityOfXdeScene(bool dryrun = true)
        {
            XdeScene[] scenArr = GameObject.FindObjectsByType<XdeScene>(FindObjectsSortMode.InstanceID);
            if (scenArr.Length > 1)
            {
                Dictionary<UnityEngine.SceneManagement.Scene, XdeScene> dict = new();
                for (int i = 0; i < scenArr.Length; i++)
                {
                    UnityEngine.SceneManagement.Scene scene = scenArr[i].gameObject.scene;
                    if (dict.ContainsKey(scene))
                    {
                        issues.Add(new Issue("'" + dict[scene].gameObject.name + "' There can be only one XdeScene in the scene! (scene A)", dict[scene].gameObject, Issue.LEVEL.ERROR));
                        issues.Add(new Issue("'" + scenArr[i].gameObject.name + "' There can be only one XdeScene in the scene! (scene B)", scenArr[i].gameObject, Issue.LEVEL.ERROR));
                    }
                    else
                        dict[scene] = scenArr[i];
                }
            }
        }

        /// <summary>
        /// Same per-scene grouping as CheckUnicityOfXdeScene, applied to contact rule sets; with
        /// one rule set or none the loop is skipped and nothing is reported.
        /// </summary>
        private void CheckUnicityOfXdeContactRuleSet(bool dryrun = true)
        {
            Collision.XdeContactRuleSet[] ruleArr = GameObject.FindObjectsByType<Collision.XdeContactRuleSet>(FindObjectsSortMode.InstanceID);
            if (ruleArr.Length > 1)
            {
                Dictionary<UnityEngine.SceneManagement.Scene, Collision.XdeContactRuleSet> dict = new();
                for (int i = 0; i < ruleArr.Length; i++)
                {
                    UnityEngine.SceneManagement.Scene scene = ruleArr[i].gameObject.scene;
                    if (dict.ContainsKey(scene))
                    {
                        issues.Add(new Issue("'" + dict[scene].gameObject.name + "' There can be only one XdeContactRuleSet in the scene! (XdeContactRuleSet A)", dict[scene].gameObject, Issue.LEVEL.ERROR));
                        issues.Add(new Issue("'" + ruleArr[i].gameObject.name + "' There can be only one XdeContactRuleSet in the scene! (XdeContactRuleSet B)", ruleArr[i].gameObject, Issue.LEVEL.ERROR));
                    }
                    else
                        dict[scene] = ruleArr[i];
                }
            }
        }

        /// <summary>
        /// Same per-scene grouping as CheckUnicityOfXdeScene, applied to collision rule sets.
        /// </summary>
        private void CheckUnicityOfXdeCollisionRuleSet(bool dryrun = true)
        {
            Collision.XdeCollisionRuleSet[] ruleArr = GameObject.FindObjectsByType<Collision.XdeCollisionRuleSet>(FindObjectsSortMode.InstanceID);
            if (ruleArr.Length > 1)
            {
                Dictionary<UnityEngine.SceneManagement.Scene, Collision.XdeCollisionRuleSet> dict = new();
                for (int i = 0; i < ruleArr.Length; i++)
                {
                    UnityEngine.SceneManagement.Scene scene = ruleArr[i].gameObject.scene;
                    if (dict.ContainsKey(scene))
                    {
                        issues.Add(new Issue("'" + dict[scene].gameObject.name + "' There can be only one XdeCollisionRuleSet in the scene! (XdeCollisionRuleSet A)", dict[scene].gameObject, Issue.LEVEL.ERROR));
                        issues.Add(new Issue("'" + ruleArr[i].gameObject.name + "' There can be only one XdeCollisionRuleSet in the scene! (XdeCollisionRuleSet B)", ruleArr[i].gameObject, Issue.LEVEL.ERROR));
                    }
                    else
                        dict[scene] = ruleArr[i];
                }
            }
        }

        /// <summary>
        /// Reads the engine of XdeScene.Instance and reports three things: an engine number beyond
        /// the defined collision_solver values, interference collision modes, and circular beams
        /// used with an engine other than LMD.
        /// </summary>
        private void CheckEngineConsistency(bool dryrun = true)
        {
            XdeScene scene = XdeScene.Instance;
            if (scene == null)
                return;
            var values = Enum.GetValues(typeof(xde_types.core.collision_solver)).Cast<xde_types.core.collision_solver>();
            // The largest enumerator is taken as the upper bound, so any stored value greater than
            // every defined enumerator is reported as unknown.
            xde_types.core.collision_solver maxEngineEnum = values.Max();
            if (scene.engine > maxEngineEnum)
                this.issues.Add(new Issue("'" + scene.name + "' Unknown engine value", scene.gameObject, Issue.LEVEL.WARNING));

            // Interference mode is only checked when the engine is not the XDE collision solver,
            // and circular beams only when the engine is not LMD.
            if (scene.engine != xde_types.core.collision_solver.XDE_NOT_SET)
            {
                var rules = Collision.XdeCollisionRuleSet.Instance;
                if (rules != null)
                {
                    foreach (var r in rules.rules)
                    {
                        foreach (var i in r.infos)
                        {
                            if (i.mode == xde_types.core.collision_mode.MODE_INTERFERENCE)
                            {
                                this.issues.Add(new Issue(String.Format("'{0}' Interferences are not supported for {1} engine.", scene.name, scene.engine), rules.gameObject, Issue.LEVEL.WARNING));
                                // This break only leaves the current rule's infos loop, so each
                                // rule holding an interference info adds its own warning; two such
                                // rules give two warnings.
                                break;
                            }

                        }
                    }
                    // Override rules are scanned as one list, so together they add at most one
                    // warning however many of them use interference.
                    foreach (var i in rules.overrideRules)
                    {
                        if (i.mode == xde_types.core.collision_mode.MODE_INTERFERENCE)
                        {
                            this.issues.Add(new Issue(String.Format("'{0}' Interferences are not supported for {1} engine.", scene.name, scene.engine), rules.gameObject, Issue.LEVEL.WARNING));
                            break;
                        }
                    }
                }
            }

            // Beams are looked up directly here, independently of the later CheckCircularBeam
            // pass.
            if (scene.engine != xde_types.core.collision_solver.LMD)
            {
                XdeCircularBeam[] circBeams = GameObject.FindObjectsByType<XdeCircularBeam>(FindObjectsSortMode.InstanceID);
                if (circBeams != null && circBeams.Length != 0)
                {
                    string msg = "XdeCircularBeam can only be used with LMD engine!";
                    // In dry-run mode each beam gets its own error; otherwise the engine is
                    // switched once, the scene is recorded as modified, and no issue is added.
                    if (dryrun)
                    {
                        foreach (var cb in circBeams)
                        {
                            this.issues.Add(new Issue("'" + cb.name + "' " + msg, cb.gameObject, Issue.LEVEL.ERROR, "Change engine to LMD"));
                        }
                    }
                    else
                    {
                        Debug.LogWarning(msg + " >> Changing engine to LMD");
                        modifiedComponents.Add(scene);
                        scene.engine = xde_types.core.collision_solver.LMD;
                    }
                }
            }
        }

        /// <summary>
        /// Validates the Gauss-Seidel tolerances and iteration bounds of XdeScene.Instance; when
        /// dryrun is false, bad values are overwritten with fixed defaults and the scene is
        /// recorded once at the end if anything changed.
        /// </summary>
        private void CheckSolverParameters(bool dryrun = true)
        {
            XdeScene scene = XdeScene.Instance;
            if (scene == null)
                return;

            bool hasChanged = false;
            // Zero counts as invalid as well as negative values; both position tolerances are
            // reset to 0.0001 in repair mode.
            if (scene.gaussSeidelAngularPositionTolerance <= 0.0)
            {
                if (dryrun)
                    this.issues.Add(new Issue("'" + scene.name + "' angle position GS tolerance invalid", scene.gameObject, Issue.LEVEL.ERROR, "change angle position GS tolerance to a positive value"));
                else
                {
                    hasChanged = true;
                    scene.gaussSeidelAngularPositionTolerance = 0.0001;
                }
            }
            if (scene.gaussSeidelLinearPositionTolerance <= 0.0)
            {
                if (dryrun)
                    this.issues.Add(new Issue("'" + scene.name + "' linear position GS tolerance invalid", scene.gameObject, Issue.LEVEL.ERROR, "change linear position GS tolerance to a positive value"));
                else
                {
                    hasChanged = true;
                    scene.gaussSeidelLinearPositionTolerance = 0.0001;
                }
            }
            if (scene.gaussSeidelAngularVelocityTolerance <= 0.0)
            {
                if (dryrun)
                    this.issues.Add(new Issue("'" + scene.name + "' angle velocity GS tolerance invalid", scene.gameObject, Issue.LEVEL.ERROR, "change angle velocity GS tolerance to a positive value"));
                else
                {
                    hasChanged = true;
                    // The angular velocity tolerance is reset to 0.01 while the other three get
                    // 0.0001, so after a reset of both velocity tolerances the angular one is the
                    // larger.
                    scene.gaussSeidelAngularVelocityTolerance = 0.01;
                }
            }
            if (scene.gaussSeidelLinearVelocityTolerance <= 0.0)
            {
                if (dryrun)
                    this.issues.Add(new Issue("'" + scene.name + "' linear velocity GS tolerance invalid", scene.gameObject, Issue.LEVEL.ERROR, "change linear velocity GS tolerance to a positive value"));
                else
                {
                    hasChanged = true;
                    scene.gaussSeidelLinearVelocityTolerance = 0.0001;
                }
            }
            // maxTol is read after the resets above, so in repair mode it uses the corrected
            // tolerances. Example: angular 0.01 and linear 0.0001 give maxTol 0.01; with auto
            // sleep on, a threshold below 0.015 is reported, and the repair sets it to 0.02.
            double maxTol = (scene.gaussSeidelAngularVelocityTolerance > scene.gaussSeidelLinearVelocityTolerance) ? scene.gaussSeidelAngularVelocityTolerance : scene.gaussSeidelLinearVelocityTolerance;
            if (scene.enableAutoSleep && scene.autoSleepThreshold < 1.5 * maxTol)
            {
                if (dryrun)
                    this.issues.Add(new Issue("'" + scene.name + "' autosleep threshold too close to velocity tolerance", scene.gameObject, Issue.LEVEL.WARNING, "bring autosleep threshold above vel tolerance to make it useful"));
                else
                {
                    hasChanged = true;
                    Debug.LogWarning("changing scene auto sleep threshold");
                    scene.autoSleepThreshold = 2.0 * maxTol;
                }
            }

            // Repair example: a maximum of 30 gives a minimum of 10, and a maximum of 8 gives a
            // minimum of 4.
            if (scene.gaussSeidelMinIter >= scene.gaussSeidelMaxIter)
            {
                if (dryrun)
                    this.issues.Add(new Issue("'" + scene.name + "' min Gauss Seidel steps is equal or above to max GS iter", scene.gameObject, Issue.LEVEL.ERROR, "set minimal GS iterations under max GS iterations"));
                else
                {
                    if (scene.gaussSeidelMaxIter > 10)
                        scene.gaussSeidelMinIter = 10;
                    else
                        scene.gaussSeidelMinIter = scene.gaussSeidelMaxIter / 2;
                    hasChanged = true;
                }
            }
            // This test runs after the previous repair, so in repair mode it only sees minimums
            // that were already below the maximum; e.g. min 60 with max 100 passes the previous
            // test and is cut to 10 here.
            if (scene.gaussSeidelMinIter > 50)
            {
                if (dryrun)
                    this.issues.Add(new Issue("'" + scene.name + "' min Gauss Seidel steps is high, performances may be affected", scene.gameObject, Issue.LEVEL.WARNING, "set a low enough minimal GS step to allow fast convergence exit"));
                else
                {
                    hasChanged = true;
                    scene.gaussSeidelMinIter = 10;
                }
            }
            // The scene is recorded once however many of its values changed.
            if (hasChanged)
                this.modifiedComponents.Add(scene);
        }

        /// <summary>
        /// Keys bodies by PersistenceFilename within each Unity scene; a body is stored only when
        /// it does not clash, so the first body with a given name keeps it and only later bodies
        /// are reported.
        /// </summary>
        private void CheckUnicityOfPersistenceName(XdeRigidBody[] rbList, bool dryrun = true)
        {
            if (!this.checkPersistenceNameUnicity) return;

            // Dictionary of rigidbodies that are candidates for persistence (scene -> [path, path, ...])
            Dictionary<UnityEngine.SceneManagement.Scene, HashSet<string>> candidates = new();
            // Same dictionary but for rigidbodies that are not candidates
            Dictionary<UnityEngine.SceneManagement.Scene, HashSet<string>> others = new();

            foreach (XdeRigidBody rb in rbList)
            {
                UnityEngine.SceneManagement.Scene scene = rb.gameObject.scene;
                string key = rb.PersistenceFilename;

                // Check for duplicates between candidates and others, and other candidates
                bool duplicateCandidates = candidates.ContainsKey(scene) && candidates[scene].Contains(key);
                bool duplicateOthers = others.ContainsKey(scene) && others[scene].Contains(key);

                // Report issue if necessary
                if (duplicateCandidates || duplicateOthers)
                {
                    string message = "Two XdeRigidBodies have the same absolute name, which is forbidden if you want to use persistence\n" +
                    "Name: " + XdeRigidBody.GetGameObjectPath(rb.gameObject);

                    // Error only when the current body uses mesh collider persistence and clashes
                    // with an earlier persisting body. Example: A persists, then B persists with
                    // the same key, giving an error on B; A does not persist and B does, giving a
                    // warning, since only duplicateOthers is true.
                    if (rb.useMeshColliderPersistence && duplicateCandidates)
                        issues.Add(new Issue("'" + rb.name + "' " + message, rb.gameObject, Issue.LEVEL.ERROR));
                    else
                        issues.Add(new Issue("'" + rb.name + "' " + message, rb.gameObject, Issue.LEVEL.WARNING));
                }
                else
                {
                    // The rigidbody is not a duplicate, add it to the right dictionary
                    if (rb.useMeshColliderPersistence)
                    {
                        if (!candidates.ContainsKey(scene))
                            candidates[scene] = new HashSet<string>();

                        candidates[scene].Add(key);
                    }
                    else
                    {
                        if (!others.ContainsKey(scene))
                            others[scene] = new HashSet<string>();

                        others[scene].Add(key);
                    }
                }
            }
        }

        /// <summary>
        /// For each active rigid body, examines the XdeMeshCollider components on its GameObject
        /// and active descendants, a set that can include colliders of nested rigid bodies.
        /// </summary>
        private void CheckUnicityOfXdeMeshCollider(XdeRigidBody[] rbList, bool dryrun)
        {
            foreach (XdeRigidBody rb in rbList)
            {
                XdeMeshCollider[] mclist = rb.GetComponentsInChildren<XdeMeshCollider>();
                // The warning fires when a body has no collider, no custom moments of inertia, and
                // is not generated.
                if (mclist.Length == 0 && !rb.customMomentsOfInertia && !rb.generated)
                {
                    string message = "'" + rb.name + "' XdeRigidBody has no mesh collider, but the moments of inertia were not specified. Using dummy moments of inertia";
                    issues.Add(new Issue(message, rb.gameObject, Issue.LEVEL.WARNING));
                }

                for (int i = 0; i < mclist.Length; i++)
                {
                    if (mclist[i].mesh == null)
                    {
                        // The ownership test applies only to colliders lacking a mesh, so such a
                        // collider of a nested body is handled under its own body rather than
                        // again under each ancestor.
                        if (mclist[i].Body != rb)
                            continue;   //the mesh collider belongs to another rigid body, skip it

                        MeshFilter mf = mclist[i].GetComponent<MeshFilter>();
                        // The MeshFilter's shared mesh is copied into the collider, and a warning
                        // records that the reassignment happened.
                        if (mf != null && mf.sharedMesh != null) //if there is a mesh filter, reassign it
                        {
                            string message = "'" + mclist[i].name + "' Reassigning mesh for XdeMeshCollider";
                            mclist[i].mesh = mf.sharedMesh;
                            issues.Add(new Issue(message, mclist[i].gameObject, Issue.LEVEL.WARNING));
                        }
                        else if (!mclist[i].generated)//no mesh filter or mesh, and the collider was not generated
                        {
                            string message = "'" + mclist[i].name + "' XdeMeshCollider can't be associated to a mesh!";
                            issues.Add(new Issue(message, mclist[i].gameObject, Issue.LEVEL.WARNING));
                        }
                    }

                    // Pairs are compared forward only (j > i), so each pair is reported once;
                    // equal transforms mean both colliders sit on the same GameObject. Three such
                    // colliders give three warnings.
                    if (checkMultipleMeshColliders)
                    {
                        for (int j = i + 1; j < mclist.Length; j++)
                        {
                            if (mclist[i].mesh == mclist[j].mesh && mclist[i].transform == mclist[j].transform) // if the two meshes are the same
                            {
                                issues.Add(new Issue("'" + rb.name + "' Two XdeMeshCollider consider the same mesh for one rigid body (" + mclist[i].name + ", " + mclist[j].name + ")", rb.gameObject, Issue.LEVEL.WARNING));
                            }
                        }
                    }
                }
            }
        }

        private void CheckUnknownMaterial(XdeRigidBody[] rbList, bool dryrun)
        {
            if (!checkUnknownMaterial) return;
            foreach (XdeRigidBody rb in rbList)
            {
                // Info only: a body in at least one collision group but with no contact material;
                // bodies with null or empty collisionGroups, and generated bodies, are skipped.
                if (rb.contactMaterial == null && rb.collisionGroups != null && rb.collisionGroups.Count > 0 && !rb.generated)
                {
                    string message = "'" + rb.name + "' Rigid Body has no material";
                    issues.Add(new Issue(message, rb.gameObject, Issue.LEVEL.INFO));
                }
            }
        }

        /// <summary>
        /// Follows each body's XdeJoint.parentBody chain upward, removing every visited body from
        /// the work list so a chain already walked is not started again.
        /// </summary>
        private void CheckNoLoop(XdeRigidBody[] rbList, bool dryrun = false)
        {
            List<XdeRigidBody> temp = new List<XdeRigidBody>();
            foreach (var rb in rbList)
            {
                temp.Add(rb);
            }
            while (temp.Count > 0)
            {
                int i = 0;
                XdeRigidBody orgin = temp[0];
                XdeRigidBody rbCurrent = orgin;
                temp.Remove(orgin);
                XdeJoint jCurrent = rbCurrent.GetComponent<XdeJoint>();
                // The walk is capped at rbList.Length steps: a chain through N distinct bodies has
                // N−1 steps, so reaching N steps is treated as a closed loop.
                while (jCurrent?.parentBody != null && i < rbList.Length)
                {
                    rbCurrent = jCurrent.parentBody;
                    jCurrent = rbCurrent.GetComponent<XdeJoint>();
                    temp.Remove(rbCurrent);
                    i++;
                }

                if (i == rbList.Length)
                {
                    HashSet<XdeRigidBody> al = new HashSet<XdeRigidBody>();

                    rbCurrent = orgin;
                    jCurrent = rbCurrent.GetComponent<XdeJoint>();
                    // This second walk records bodies until one repeats, and the repeated body is
                    // named as the loop start. Example: A→B→C→B with N = 3 reaches i = 3, then
                    // collects A, B and C and stops at B, which the error names.
                    while (jCurrent.parentBody != null && !al.Contains(rbCurrent))
                    {
                        al.Add(rbCurrent);
                        rbCurrent = jCurrent.parentBody;
                        jCurrent = rbCurrent.GetComponent<XdeJoint>();
                    }

                    string message = "There is a closed loop in the scene, starting from " + rbCurrent.name;
                    issues.Add(new Issue(message, rbCurrent.gameObject, Issue.LEVEL.ERROR));
                }
            }
        }

        private void CheckOneRigidBodyPerMonoBehaviour(XdeRigidBody[] rbList, bool dryrun = false)
        {
            foreach (XdeRigidBody rb in rbList)
            {
                // Each of the bodies sharing a GameObject is in rbList, so two bodies on one
                // object give two identical errors.
                if (rb.GetComponents<XdeRigidBody>().Length != 1)
                {
                    string message = "'" + rb.name + "' Only one Rigid Body per GameObject is authorized";
                    issues.Add(new Issue(message, rb.gameObject, Issue.LEVEL.ERROR));
                }
            }
        }

        private void CheckRigidBodyParentScale(XdeRigidBody[] rbList, bool dryrun = true)
        {
            foreach (XdeRigidBody rb in rbList)
            {
                if (rb.transform.parent != null)
                {
                    // The parent's lossyScale already combines every ancestor's scale. Any pair of
                    // axes differing by more than 1e-4 counts, e.g. (1, 1, 1.001) differs by 0.001
                    // and gives an info issue; root bodies have no parent and are skipped.
                    Vector3 lScale = rb.transform.parent.lossyScale;
                    if (Math.Abs(lScale.x - lScale.y) > 1e-4 || Math.Abs(lScale.x - lScale.z) > 1e-4 || Math.Abs(lScale.y - lScale.z) > 1e-4)
                    {
                        string message = "'" + rb.gameObject.name + "' Lossy scale of RigidBody's parent is not homogeneous " + lScale.ToString("F4");
                        issues.Add(new Issue(message, rb.gameObject, Issue.LEVEL.INFO));
                    }
                }
            }
        }

        // Note that this test can also be done for XdeBoundingBox
        private void CheckRigidBodyDynamicParameters(XdeRigidBody[] rbList, XdeJoint[] jointList, bool dryrun = true)
        {
            // Classifies each body by mass: zero mass on a non-generated body, negative mass, then
            // all other bodies, where zero inertia terms are flagged. Only issues are added; no
            // value is changed.
            foreach (var rb in rbList)
            {
                if (rb.mass == 0 && !rb.generated)
                {
                    // Zero mass with all three custom diagonal moments at zero: a warning whose
                    // wording depends on whether the body owns mesh colliders.
                    if (rb.customMomentsOfInertia && !rb.defineFullInertiaMatrix && rb.momentsOfInertia.x==0 && rb.momentsOfInertia.y == 0 && rb.momentsOfInertia.z == 0)
                    {
                        bool hasMc = false;
                        XdeMeshCollider[] mclist = rb.GetComponentsInChildren<XdeMeshCollider>();
                        // GetComponentInParent returns the nearest XdeRigidBody at or above the
                        // collider, so colliders under a nested body do not count for this one;
                        // the loop stops at the first owned collider.
                        for (int i = 0; !hasMc && i < mclist.Length; i++)
                            hasMc = mclist[i].GetComponentInParent<XdeRigidBody>() == rb;
                        if (hasMc)
                        {
                            string message = "'" + rb.gameObject.name + "' The rigibody has a null mass and null momentsOfInertia but has XdeMeshColliders. This is physically inconsistent.";
                            issues.Add(new Issue(message, rb.gameObject, Issue.LEVEL.WARNING));
                        }
                        else
                        {
                            string message = "'" + rb.gameObject.name + "' This rigibody has a null mass and null momentsOfInertia. This may raise an issue within the physics engine";
                            issues.Add(new Issue(message, rb.gameObject, Issue.LEVEL.WARNING));
                        }
                    }
                    else if (rb.customMomentsOfInertia && !rb.defineFullInertiaMatrix)
                    {
                        // Reached when custom diagonal moments are used and at least one of them
                        // is nonzero.
                        string message = "'" + rb.gameObject.name + "' The rigibody has a null mass but its momentsOfInertia are not null (incoherent). This can raise an issue within the physics engine";
                        issues.Add(new Issue(message, rb.gameObject, Issue.LEVEL.WARNING));
                    }
                    else
                    {
                        // Covers zero mass with moments that are not custom, or with a full
                        // inertia matrix.
                        string message = "'" + rb.gameObject.name + "' The rigibody has a null mass. This can raise an issue within the physics engine";
                        issues.Add(new Issue(message, rb.gameObject, Issue.LEVEL.WARNING));
                    }
                }
                else if (rb.mass < 0.0)
                {
                    string message = "'" + rb.gameObject.name + "' Rigibody with negative mass.";
                    issues.Add(new Issue(message, rb.gameObject, Issue.LEVEL.ERROR));
                }
                else
                {
                    if (rb.customMomentsOfInertia && !rb.defineFullInertiaMatrix)
                    {
                        if (rb.momentsOfInertia.x == 0 || rb.momentsOfInertia.y == 0 || rb.momentsOfInertia.z == 0)
                        {
                            // Only generated bodies with zero mass can reach this test, since
                            // non-generated ones were handled above; they are skipped without a
                            // warning.
                            if (rb.mass == 0)
                                continue;
                            string message = "'" + rb.gameObject.name + "' A rigibody whose moments of inertia have a null value may raise an issue within the physics engine";
                            issues.Add(new Issue(message, rb.gameObject, Issue.LEVEL.WARNING));
                        }
                    }
                    if (rb.customMomentsOfInertia && rb.defineFullInertiaMatrix)
                    {
                        // Only the diagonal terms m11, m22 and m33 are checked; off-diagonal terms
                        // are not looked at.
                        if (rb.inertiaMatrix.m11 == 0 || rb.inertiaMatrix.m22 == 0 || rb.inertiaMatrix.m33 == 0)
                        {
                            string message = "'" + rb.gameObject.name + "' A rigibody whose inertia matrix has a null diagonal value may raise an issue within the physics engine";
                            issues.Add(new Issue(message, rb.gameObject, Issue.LEVEL.WARNING));
                        }
                    }
                }
            }
        }

        private void CheckJoints(XdeJoint[] jointList, bool dryrun = false)
        {
            foreach (XdeJoint j in jointList)
            {
                // A joint whose child body is not enabled is still accepted when its own
                // GameObject holds an XdeRigidBody.
                if (!XdeScene.EnabledInHierarchy(j.childBody) && j.gameObject.GetComponent<XdeRigidBody>()==null)
                {
                    issues.Add(new Issue("'" + j.gameObject.name + "' Joint has no active child rigid body. To display it in the editor, enable the display in Projects Settings / Xsm", j.gameObject, Issue.LEVEL.ERROR));
                }

                // The parent equals the child in two ways: an explicit childBody equal to
                // parentBody, or no childBody with parentBody being the XdeRigidBody on the
                // joint's own GameObject.
                if (j.parentBody != null && ((j.childBody != null && j.parentBody == j.childBody) || (j.childBody == null && j.parentBody == j.gameObject.GetComponent<XdeRigidBody>())))
                {
                    string message = "'" + j.name + "' Joint's parent body cannot be child body";
                    issues.Add(new Issue(message, j.gameObject, Issue.LEVEL.ERROR));
                }

                // Every joint on a GameObject with several joints reports, so two joints there
                // give two errors.
                if(j.GetComponents<XdeJoint>().Length > 1)
                {
                    string message = "'" + j.name + "' gameObject has more than one XdeJoint. This is no longer accepted, please associate one GameObject per XdeJoint";
                    issues.Add(new Issue(message, j.gameObject, Issue.LEVEL.ERROR));
                }
            }
        }

        /// <summary>
        /// Moves the legacy useFriction/friction pair of prismatic, hinge and helical joints to
        /// newer parameters. The first loop handles joints driven by a dry friction control whose
        /// own limit is still 0; the second loop handles every joint.
        /// </summary>
        private void CheckJointFriction(XdeJoint[] jointList, XdeJointDryFrictionControl[] frictionControlList, bool dryrun = false)
        {
            foreach (XdeJointDryFrictionControl fc in frictionControlList)
            {
                if(!XdeScene.EnabledInHierarchy(fc.targetJoint))
                {
                    issues.Add(new Issue("'" + fc.gameObject.name + "' Dry Friction Control has no active target joint. To display it in the editor, enable the display in Projects Settings / Xsm", fc.gameObject, Issue.LEVEL.ERROR));
                }
                else if (fc.controlFrictionLimit==0)
                {
                    // Controls with a nonzero limit are left alone, as are targets of any other
                    // joint type.
                    XdeUnitJoint joint = fc.targetJoint;
                    //detect deprecated friction parameterization
                    bool isDeprecated = false;
                    if (joint is XdePrismaticJoint)
                    {
                        XdePrismaticJoint j = joint as XdePrismaticJoint;
                        if (j.useFriction)
                        {
                            if (dryrun) isDeprecated = true;
                            else
                            {
                                Debug.LogWarning("setting dry friction control target to not have friction, putting into controller instead");
                                modifiedComponents.Add(fc);
                                // The joint is recorded unless it already is.
                                if (!modifiedComponents.Contains(joint))
                                    modifiedComponents.Add(joint);

                                // The joint's legacy friction becomes the control's limit, and
                                // both the legacy and the dry friction switches on the joint are
                                // turned off, with dryFriction set to 0.
                                fc.controlFrictionLimit = j.friction;
                                j.useFriction = false;

                                j.useDryFriction = false;
                                j.dryFriction = 0;
                            }
                        }
                    }
                    else if (joint is XdeHingeJoint)
                    {
                        XdeHingeJoint j = joint as XdeHingeJoint;
                        if (j.useFriction)
                        {
                            if (dryrun) isDeprecated = true;
                            else
                            {
                                Debug.LogWarning("setting dry friction control target to not have friction, putting into controller instead");
                                modifiedComponents.Add(fc);
                                if (!modifiedComponents.Contains(joint))
                                    modifiedComponents.Add(joint);

                                fc.controlFrictionLimit = j.friction;
                                j.useFriction = false;

                                j.useDryFriction = false;
                                j.dryFriction = 0;
                            }
                        }

                    }
                    else if (joint is XdeHelicalJoint)
                    {
                        XdeHelicalJoint j = joint as XdeHelicalJoint;
                        if (j.useFriction)
                        {
                            if (dryrun) isDeprecated = true;
                            else
                            {
                                Debug.LogWarning("setting dry friction control target to not have friction, putting into controller instead");
                                modifiedComponents.Add(fc);
                                if (!modifiedComponents.Contains(joint))
                                    modifiedComponents.Add(joint);

                                fc.controlFrictionLimit = j.friction;
                                j.useFriction = false;

                                j.useDryFriction = false;
                                j.dryFriction = 0;
                            }
                        }

                    }
                    if (isDeprecated)
                        issues.Add(new Issue("'" + fc.gameObject.name + "' Dry Friction Control target uses obsolete friction values", fc.gameObject, Issue.LEVEL.DEPRECATION, "Set dry friction control its own friction limit"));

                }

            }
            // This loop runs after the controls were processed: when dryrun is false their targets
            // already have useFriction false and are skipped, so their friction ends up in the
            // control rather than in dryFriction. In dry-run mode such a joint is reported twice,
            // once on the control and once here.
            foreach (XdeJoint j in jointList)
            {
                //detect deprecated friction parameterization
                bool isDeprecated = false;
                if (j is XdePrismaticJoint)
                {
                    XdePrismaticJoint jt = j as XdePrismaticJoint;
                    if (jt.useFriction)
                    {
                        if (dryrun) isDeprecated = true;
                        else
                        {
                            Debug.LogWarning("Changing joint to use new friction parameters");
                            modifiedComponents.Add(j);

                            // The legacy value moves to the dry friction fields and the legacy
                            // ones are cleared, e.g. friction 0.3 becomes dryFriction 0.3 with
                            // useDryFriction true and friction 0.
                            jt.useDryFriction = true;
                            jt.dryFriction = jt.friction;

                            jt.useFriction = false;
                            jt.friction = 0;
                        }
                    }
                }
                else if (j is XdeHingeJoint)
                {
                    XdeHingeJoint jt = j as XdeHingeJoint;
                    if (jt.useFriction)
                    {
                        if (dryrun) isDeprecated = true;
                        else
                        {
                            Debug.LogWarning("Changing joint to use new friction parameters");
                            modifiedComponents.Add(j);

                            jt.useDryFriction = true;
                            jt.dryFriction = jt.friction;

                            jt.useFriction = false;
                            jt.friction = 0;
                        }
                    }
                }
                else if (j is XdeHelicalJoint)
                {
                    XdeHelicalJoint jt = j as XdeHelicalJoint;
                    if (jt.useFriction)
                    {
                        if (dryrun) isDeprecated = true;
                        else
                        {
                            Debug.LogWarning("Changing joint to use new friction parameters");
                            modifiedComponents.Add(j);

                            jt.useDryFriction = true;
                            jt.dryFriction = jt.friction;

                            jt.useFriction = false;
                            jt.friction = 0;
                        }
                    }
                }
                if (isDeprecated)
                    issues.Add(new Issue("'" + j.gameObject.name + "'Joint uses obsolete friction parameters", j.gameObject, Issue.LEVEL.DEPRECATION, "Use useDryFriction and dryFriction if joint needs its own friction without control"));
            }
        }

        /// <summary>
        /// Both analyses are done by XdeGraphAnalysis over the whole scene; each joint in a
        /// returned list becomes one issue, an error for illegal cycles and a warning for
        /// problematic geometry.
        /// </summary>
        private void CheckJointCycle(bool dryrun = false)
        {
            List<XdeJoint> cycle;
            if (!XdeGraphAnalysis.CheckSceneIllegalCycles(out cycle))
            {
                foreach (XdeJoint j in cycle)
                {
                    issues.Add(new Issue("'" + j.gameObject.name + "' creates illegal kinematic graph", j.gameObject, Issue.LEVEL.ERROR));
                }
            }

            // The same list variable is passed by ref, so the second analysis receives the list
            // left by the first call.
            if (!XdeGraphAnalysis.CheckSceneProblematicGeometry(ref cycle))
            {
                foreach (XdeJoint j in cycle)
                {
                    issues.Add(new Issue("'" + j.gameObject.name + "' may have a geometry issue", j.gameObject, Issue.LEVEL.WARNING));
                }
            }
        }

        /// <summary>
        /// Reads the axis of each joint type that has one; the first matching type test wins, and
        /// joints of any other type are skipped.
        /// </summary>
        private void CheckJointAxis(XdeJoint[] jointList, bool dryrun)
        {
            float sqrMagn = 0.0f;
            foreach (XdeJoint j in jointList)
            {

                string type = "";

                if (j is XdeCylindricalJoint) { sqrMagn = (j as XdeCylindricalJoint).axis.sqrMagnitude; type = "cylindrical joint"; }
                else if (j is XdeHelicalJoint) { sqrMagn = (j as XdeHelicalJoint).axis.sqrMagnitude; type = "helical joint"; }
                else if (j is XdeHingeJoint) { sqrMagn = (j as XdeHingeJoint).axis.sqrMagnitude; type = "hinge joint"; }
                else if (j is XdeMappedJoint) { sqrMagn = (j as XdeMappedJoint).axis.sqrMagnitude; type = "mapped joint"; }
                else if (j is XdePointOnLineJoint) { sqrMagn = (j as XdePointOnLineJoint).axis.sqrMagnitude; type = "point on line joint"; }
                else
                    continue;

                // Check for null magnitude
                if (sqrMagn < 1e-6)
                {
                    // A squared length under 1e-6 means an axis shorter than 0.001; e.g. (0, 0,
                    // 0.0005) has squared length 2.5e-7 and is an error.
                    string message = "'" + j.name + "' " + type + " has a null axis. This will prevent any motion";
                    issues.Add(new Issue(message, j.gameObject, Issue.LEVEL.ERROR));
                }
                // Check for non unit magnitude
                else if (Mathf.Abs(sqrMagn - 1) > 1e-6)
                {
                    // Any other axis whose squared length is off from 1 by more than 1e-6 is a
                    // deprecation, e.g. (0, 0, 2) with squared length 4.
                    string message = "'" + j.name + "' " + type + " has a non unit axis vector. This will soon be a deprecated feature. Please normalize it.";
                    issues.Add(new Issue(message, j.gameObject, Issue.LEVEL.DEPRECATION));
                }
            }
        }

        void CheckMappedJoints(XdeJoint[] jointList, bool dryrun = false)
        {
            foreach (var j in jointList)
            {
                // The as cast gives null for joints of other types; a mapped joint that is enabled
                // in the hierarchy while its controlling joint is not gives an error.
                XdeMappedJoint m = j as XdeMappedJoint;

                if (XdeScene.EnabledInHierarchy(m) && !XdeScene.EnabledInHierarchy(m.controllingJoint))
                {
                    issues.Add(new Issue("'" + j.gameObject.name + "' Mapped joint has no active controlling joint", m.gameObject, Issue.LEVEL.ERROR));
                }
            }
        }

        /// <summary>
        /// Moves the scalar oldLinearDamping of rectangular, cubic and planar joints into the
        /// per-axis vector, trying those types in that order through nested else branches.
        /// </summary>
        void CheckCompositeJoints(XdeJoint[] jointList, bool dryrun = false)
        {
            foreach (var j in jointList)
            {
                XdeRectangularJoint r = j as XdeRectangularJoint;
                if (XdeScene.EnabledInHierarchy(r))
                {
                    // A zero old value means nothing to move. When the vector is still zero the
                    // scalar is copied to each axis, e.g. 0.5 becomes (0.5, 0.5); otherwise the
                    // vector is kept and the scalar is only cleared.
                    if (r.oldLinearDamping != 0)
                    {
                        if (r.linearDamping == Vector2.zero)
                        {
                            if (dryrun)
                            {
                                issues.Add(new Issue("'" + j.gameObject.name + "': it is now recommended to use the Vector2 rather than the single value to define the linearDamping of the Rectangular joint",
                                                     r.gameObject, Issue.LEVEL.DEPRECATION, "The value will be assigned to each axis, and oldLinearDamping will be set to 0."));
                            }
                            else
                            {
                                r.linearDamping = Vector2.one * r.oldLinearDamping;
                                r.oldLinearDamping = 0;
                            }
                        }
                        else
                        {
                            if (dryrun)
                            {
                                issues.Add(new Issue("'" + j.gameObject.name + "': Both linearDamping and oldLinearDamping are specified in the Rectangular joint. The old value will be ignored.",
                                         r.gameObject, Issue.LEVEL.WARNING, "oldLinearDamping will be set to 0."));
                            }
                            else
                            {
                                r.oldLinearDamping = 0;
                            }
                        }
                    }
                }
                else
                {
                    XdeCubicJoint c = j as XdeCubicJoint;
                    if (XdeScene.EnabledInHierarchy(c))
                    {
                        if (c.oldLinearDamping != 0)
                        {
                            if (c.linearDamping == Vector3.zero)
                            {
                                if (dryrun)
                                {
                                    issues.Add(new Issue("'" + j.gameObject.name + "': it is now recommended to use the Vector3 rather than the single value to define the linearDamping of the Cubic joint",
                                                         c.gameObject, Issue.LEVEL.DEPRECATION, "The value will be copied into the Vector3, and oldLinearDamping will be set to 0."));
                                }
                                else
                                {
                                    // Cubic joints copy the scalar to three axes, e.g. 0.5 becomes
                                    // (0.5, 0.5, 0.5).
                                    c.linearDamping = Vector3.one * c.oldLinearDamping;
                                    c.oldLinearDamping = 0;
                                }
                            }
                            else
                            {
                                if (dryrun)
                                {
                                    issues.Add(new Issue("'" + j.gameObject.name + "': Both linearDamping and oldLinearDamping are specified in the Cubic joint. The old value will be ignored.",
                                         c.gameObject, Issue.LEVEL.WARNING, "oldLinearDamping will be set to 0."));
                                }
                                else
                                {
                                    c.oldLinearDamping = 0;
                                }
                            }
                        }
                    }
                    else
                    {
                        XdePlanarJoint p = j as XdePlanarJoint;
                        // Same handling for planar joints, with the enabled test and the nonzero
                        // test combined.
                        if (XdeScene.EnabledInHierarchy(p) && p.oldLinearDamping != 0)
                        {
                            if (p.linearDamping == Vector2.zero)
                            {
                                if (dryrun)
                                {
                                    issues.Add(new Issue("'" + j.gameObject.name + "': it is now recommended to use the Vector2 rather than the single value to define the linearDamping of the Planar joint",
                                                         p.gameObject, Issue.LEVEL.DEPRECATION, "The value will be copied into the Vector2, and oldLinearDamping will be set to 0."));
                                }
                                else
                                {
                                    p.linearDamping = Vector2.one * p.oldLinearDamping;
                                    p.oldLinearDamping = 0;
                                }
                            }
                            else
                            {
                                if (dryrun)
                                {
                                    issues.Add(new Issue("'" + j.gameObject.name + "': Both linearDamping and oldLinearDamping are specified in the Planar joint. The old value will be ignored.",
                                         p.gameObject, Issue.LEVEL.WARNING, "oldLinearDamping will be set to 0."));
                                }
                                else
                                {
                                    p.oldLinearDamping = 0;
                                }
                            }
                        }
                    }
                }
            }
        }

        private void CheckOrphanXdeMeshCollider(XdeMeshCollider[] mcList, bool dryrun = false)
        {
            foreach (XdeMeshCollider mc in mcList)
            {
                // GetComponentInParent also looks at the collider's own GameObject, so the error
                // means there is no XdeRigidBody on it or on any ancestor.
                if (mc.GetComponentInParent<XdeRigidBody>() == null)
                {
                    string message = "'" + mc.gameObject.name + "' MeshCollider has no parent";
                    issues.Add(new Issue(message, mc.gameObject, Issue.LEVEL.ERROR));
                }
            }
        }

        /// <summary>
        /// Checks each enabled beam for the legacy position configuration, its material, its
        /// reference configuration, its attach points and clashes between attach points, then adds
        /// one scene-level note about contact monitoring.
        /// </summary>
        private void CheckCircularBeam(bool dryrun = true)
        {
            XdeCircularBeam[] beams = GameObject.FindObjectsByType<XdeCircularBeam>(FindObjectsSortMode.InstanceID);
            foreach (XdeCircularBeam b in beams)
            {
                if (XdeScene.EnabledInHierarchy(b))
                {
                    // The legacy position-based mode (configuration_positions) is converted to displacements.
                    if (b.configurationType == xde_types.core.beam_configuration.configuration_positions)
                    {
                        if (dryrun)
                        {
                            issues.Add(new Issue("'" + b.gameObject.name + "' Using positions for reference is now deprecated", b.gameObject, Issue.LEVEL.DEPRECATION, "Convert position references into displacement references"));
                        }
                        else
                        {
                            Debug.LogWarning(string.Format("'{0}' converting beam {1} from position to displacement references", b.gameObject.name, 0, b.name));
                            modifiedComponents.Add(b);
                            b.ConvertPositionsConfig();
                        }

                    }
                    // A Timoshenko material also needs a non-empty composition; both null and
                    // zero-length fail.
                    if (b.beamMaterial == null)
                    {
                        string message = "'" + b.gameObject.name + "' CircularBeam has no material";
                        issues.Add(new Issue(message, b.gameObject, Issue.LEVEL.ERROR));
                    }
                    else if (b.beamMaterial.stiffnessComputationMode == xde_types.core.beam_stiffness_computation_mode.TIMOSHENKO
                            && (b.beamMaterial.composition == null || b.beamMaterial.composition.Length == 0))
                    {
                        string message = "'" + b.gameObject.name + "' CircularBeam's material must have at least one layer in its composition";
                        issues.Add(new Issue(message, b.gameObject, Issue.LEVEL.ERROR));
                    }
                    // Straight beams need both reference end positions.
                    if (b.configurationType == xde_types.core.beam_configuration.Straight)
                    {
                        if (b.referenceStartPosition == null)
                        {
                            string message = "'" + b.gameObject.name + "' Null reference start position for beam.";
                            issues.Add(new Issue(message, b.gameObject, Issue.LEVEL.ERROR));
                        }
                        if (b.referenceEndPosition == null)
                        {
                            string message = "'" + b.gameObject.name + "' Null reference end position for beam.";
                            issues.Add(new Issue(message, b.gameObject, Issue.LEVEL.ERROR));
                        }
                    }
                    else if (b.configurationType == xde_types.core.beam_configuration.NonOriented)
                    {
                        // Only neighbouring displacements are compared: [d0, d1, d1] reports
                        // entries 1 and 2, while equal entries separated by a different one are
                        // not reported. Arrays of length 0 or 1 give no comparison.
                        for (int i = 0; i < b.referenceConfiguration.Length - 1; i++)
                        {
                            if (b.referenceConfiguration[i] == b.referenceConfiguration[i + 1])
                            {
                                string message = string.Format("'{0}' Beam: reference configuration's displacement {1} and {2} are equal. This is not allowed.",
                                                                b.gameObject.name, i, i + 1);
                                issues.Add(new Issue(message, b.gameObject, Issue.LEVEL.ERROR));
                            }
                        }
                    }

                    // Null entries in attachPoints are skipped here and in the clash loop below.
                    foreach (var apt in b.attachPoints)
                    {
                        if (apt != null)
                        {
                            if (apt.mode == xde_types.core.beam_attach_mode.BEAM_ATTACH_BY_INDEX)
                            {
                                // Valid indices run from 0 to NbNodes − 1; with 10 nodes, −1 or 10
                                // is an error.
                                if (apt.nodeId < 0 || apt.nodeId >= b.NbNodes)
                                {
                                    string message = string.Format("'{0}' Invalid node index for beam attach point. Should be in [0, {1}]",
                                                                    apt.gameObject.name, b.NbNodes - 1);
                                    issues.Add(new Issue(message, apt.gameObject, Issue.LEVEL.ERROR));
                                }
                            }
                            if (!XdeScene.EnabledInHierarchy(apt.body))
                            {
                                // The message tells a missing body apart from one that exists but
                                // is not enabled.
                                string message = (apt.body == null ? "Null body" : "Deactivated body") + " for beam attach point " + apt.gameObject.name + ".";
                                issues.Add(new Issue(message, apt.gameObject, Issue.LEVEL.WARNING));
                            }
                        }
                    }

                    // Check unicity of attach point. Two attach points must not target the same node.
                    var MODE_EXTREMITY = xde_types.core.beam_attach_mode.Start;
                    // MODE_EXTREMITY holds the Start mode and MODE_FREE holds End; sameNode treats
                    // Start as node 0 and End as node NbNodes − 1.
                    var MODE_FREE = xde_types.core.beam_attach_mode.End;
                    var MODE_INDEX = xde_types.core.beam_attach_mode.BEAM_ATTACH_BY_INDEX;
                    for (int i = 0; i < b.attachPoints.Length; i++)
                    {
                        XdeCircularBeamAttach at1 = b.attachPoints[i];
                        if (at1 == null) continue;
                        for (int j = i + 1; j < b.attachPoints.Length; j++)
                        {
                            XdeCircularBeamAttach at2 = b.attachPoints[j];
                            if (at2 == null) continue;

                            // Example with NbNodes = 10: Start and index 0 clash, End and index 9
                            // clash, and two Start points clash; both orders of each pair are
                            // listed, so position in the array does not matter. Each clashing
                            // pair, compared once with j > i, adds one warning on the beam.
                            bool sameNode = (
                                    (at1.mode == MODE_EXTREMITY && at2.mode == MODE_EXTREMITY) ||
                                    (at1.mode == MODE_EXTREMITY && at2.mode == MODE_INDEX && at2.nodeId == 0) ||
                                    (at1.mode == MODE_INDEX && at1.nodeId == 0 && at2.mode == MODE_EXTREMITY) ||
                                    (at1.mode == MODE_FREE && at2.mode == MODE_FREE) ||
                                    (at1.mode == MODE_FREE && at2.mode == MODE_INDEX && at2.nodeId == b.NbNodes - 1) ||
                                    (at1.mode == MODE_INDEX && at1.nodeId == b.NbNodes - 1 && at2.mode == MODE_FREE) ||
                                    (at1.mode == MODE_INDEX && at2.mode == MODE_INDEX && at1.nodeId == at2.nodeId));
                            if (sameNode)
                            {
                                // Body names fall back to "null" whenever the body is not enabled
                                // in the hierarchy, not only when it is missing.
                                string bodyName1 = XdeScene.EnabledInHierarchy(at1.body) ? at1.body.name : "null";
                                string bodyName2 = XdeScene.EnabledInHierarchy(at2.body) ? at2.body.name : "null";
                                string message = string.Format("The attach points number {0} ('{1}' for body '{2}') and number {3} ('{4}' for body '{5}') are associated to the same node. Only the second one will be attached to the beam.", i, at1.name, bodyName1, j, at2.name, bodyName2);
                                this.issues.Add(new Issue(message, b.gameObject, Issue.LEVEL.WARNING));
                            }
                        }
                    }

                }
            }

            if (beams.Length != 0)
            {
                XdeScene scene = XdeScene.Instance;
                // This runs whenever any beam exists, even a disabled one, and only when
                // XdeScene.Instance exists.
                if (scene != null && scene.contactMonitoring)
                {
                    this.issues.Add(new Issue("When the flag XdeScene.contactMonitoring is activated, beams self-collisions are ignored.", scene.gameObject, Issue.LEVEL.INFO));
                }
            }
        }

        /// <summary>
        /// PD and PID controllers share one list of controlled joints, so a joint with one of each
        /// is reported when the PID controller is reached. Each extra controller adds one error;
        /// three PD controllers on one joint give two.
        /// </summary>
        private void CheckPDControllers()
        {
            List<XdeUnitJoint> controlledJoints = new List<XdeUnitJoint>();
            var unitPDCtrlArr = GameObject.FindObjectsByType<XdeUnitJointPDController>(FindObjectsSortMode.InstanceID);
            var unitPIDCtrlArr = GameObject.FindObjectsByType<XdeUnitJointPIDController>(FindObjectsSortMode.InstanceID);
            for (int i = 0; i < unitPDCtrlArr.Length; i++)
            {
                XdeUnitJointPDController ctrl = unitPDCtrlArr[i];
                XdeUnitJoint j = ctrl.targetJoint;
                // A PD target counts as missing when it is not enabled in the hierarchy, while a
                // PID target below counts as missing only when null.
                if (!XdeScene.EnabledInHierarchy(j))
                {
                    issues.Add(new Issue("'" + ctrl.gameObject.name + "' XdeUnitJointPDController without target", ctrl.gameObject, Issue.LEVEL.ERROR));
                }
                else if (controlledJoints.Contains(j))
                {
                    // This error is placed on the joint, whereas the PID variant below places it
                    // on the controller.
                    issues.Add(new Issue("'" + j.gameObject.name + "' Unit joint has multiple controllers", j.gameObject, Issue.LEVEL.ERROR));
                }
                else
                {
                    controlledJoints.Add(j);
                }
            }
            for (int i = 0; i < unitPIDCtrlArr.Length; i++)
            {
                XdeUnitJointPIDController ctrl = unitPIDCtrlArr[i];
                XdeUnitJoint j = ctrl.targetJoint;
                if (j == null)
                {
                    issues.Add(new Issue("'" + ctrl.gameObject.name + "' XdeUnitJointPIDController without target", ctrl.gameObject, Issue.LEVEL.ERROR));
                }
                else if (controlledJoints.Contains(j))
                {
                    issues.Add(new Issue("'" + j.gameObject.name + "' Unit joint has multiple controllers", ctrl.gameObject, Issue.LEVEL.ERROR));
                }
                else
                {
                    controlledJoints.Add(j);
                }
            }
        }

        /// <summary>
        /// Only logs a console warning, with the coupling as context, when its target body sits on
        /// another transform; nothing is added to issues.
        /// </summary>
        private void CheckCartesianPDCouplings()
        {
            XdeCartesianPDcoupling[] couplingArr = GameObject.FindObjectsByType<XdeCartesianPDcoupling>(FindObjectsSortMode.InstanceID);
            foreach (XdeCartesianPDcoupling cpl in couplingArr)
            {
                if (cpl.targetRigidBody != null && cpl.targetRigidBody.transform != cpl.transform)
                {
                    Debug.LogWarning("'" + cpl.gameObject.name + "' XdeCartesianPDCoupling: if behaviour is incorrect after upgrade, check targetRigidBody and H_ic_0_t0.", cpl);
                }
            }
        }

        /// <summary>
        /// Dry run adds one deprecation issue per element; otherwise each element is recorded and
        /// then destroyed immediately, so modifiedComponents ends up holding references to
        /// destroyed components.
        /// </summary>
        private void CheckRemovableElements<T>(T[] elmts, bool dryrun, string additionalMessage = "") where T : MonoBehaviour
        {
            if (dryrun)
            {
                foreach (T elmt in elmts)
                {
                    issues.Add(new Issue(String.Format("'{0}' {1} is now deprecated. ", elmt.gameObject.name, elmt.GetType()) + additionalMessage,
                                         elmt.gameObject, Issue.LEVEL.DEPRECATION, "Remove the component"));
                }
            }
            else
            {
                for (int i = 0; i < elmts.Length; i++)
                {
                    modifiedComponents.Add(elmts[i]);
                    UnityEngine.Object.DestroyImmediate(elmts[i]);
                }
            }
        }

        /// <summary>
        /// Return types accepted without an extra attribute: void, bool, int, Task,
        /// Task&lt;bool&gt; and Task&lt;int&gt;.
        /// </summary>
        private static bool CheckReturnType(MethodInfo minfo)
        {
            return (minfo.ReturnType == typeof(void)) || (minfo.ReturnType == typeof(bool)) || (minfo.ReturnType == typeof(int))
                || (minfo.ReturnType == typeof(System.Threading.Tasks.Task))
                || (minfo.ReturnType == typeof(System.Threading.Tasks.Task<bool>))
                || (minfo.ReturnType == typeof(System.Threading.Tasks.Task<int>));
        }

        /// <summary>
        /// Collects the methods a MethodCaller may target on the component's runtime type: those
        /// with an accepted return type whose arguments pass MethodCaller.CheckArguments, plus
        /// methods with other return types that carry InteractiveUserAction and pass the same
        /// argument test. A null component gives an empty list.
        /// </summary>
        private static List<MethodInfo> FindAllowedMethods(UnityEngine.Component co)
        {
            List<MethodInfo> allowedMethods = new List<MethodInfo>();
            if (co == null)
            {
                return allowedMethods;
            }
            Type t = co.GetType();
            // Type.GetMethods() without flags returns the public instance and static methods,
            // inherited ones included.
            foreach (MethodInfo m in t.GetMethods())
            {
                if (m.IsPublic)
                {
                    if (CheckReturnType(m))
                    {
                        if (MethodCaller.CheckArguments(m))
                        {
                            allowedMethods.Add(m);
                        }
                    }
                    else
                    {
                        foreach (object i in m.GetCustomAttributes(true))
                        {
                            if ((i is InteractiveUserAction) && (MethodCaller.CheckArguments(m)))
                                allowedMethods.Add(m);
                        }
                    }
                }


            }
            return allowedMethods;
        }

        /// <summary>
        /// Static, with the issue list passed in, so it does not rely on this instance's fields. A
        /// caller with no target component or method name, or whose target's runtime type string is
        /// exactly UnityEngine.Component, is skipped.
        /// </summary>
        public static void CheckMethodCaller(MethodCaller mc, MonoBehaviour bh, List<Issue> issues)
        {
            if (mc == null || mc.targetComponent == null || mc.targetMethod == null || mc.targetComponent.GetType().ToString() == "UnityEngine.Component")
            {

                return;
            }

            foreach (MethodInfo m in FindAllowedMethods(mc.targetComponent))
            {
                //find function in target
                if (((m.Name == mc.targetMethod) && (MethodCaller.GetMethodParamName(m) == mc.arg_type)))
                {
                    return;
                }
            }
            // The warning goes on the GameObject of the behaviour that owns the caller, not on the
            // target component.
            issues.Add(new Issue(string.Format("'{0}' has no method '{1}'", mc.targetComponent.GetType(), mc.targetMethod), bh.gameObject, Issue.LEVEL.WARNING));
        }

        /// <summary>
        /// Gathers MethodCallers from the callback lists of four matcher types, pairing each with
        /// its owning matcher so issues point at that matcher, then checks each with the static
        /// overload. Matchers whose callback list is null add nothing.
        /// </summary>
        private void CheckMethodCaller()
        {
            List<KeyValuePair<MethodCaller, MonoBehaviour>> allMethodCallers = new List<KeyValuePair<MethodCaller, MonoBehaviour>>();

            XdeKeyMatcher[] kmArr = GameObject.FindObjectsByType<XdeKeyMatcher>(FindObjectsSortMode.InstanceID);
            foreach (XdeKeyMatcher km in kmArr)
            {
                if (km.callbacks != null)
                {
                    foreach (KeyCallback cb in km.callbacks)
                    {
                        allMethodCallers.Add(new KeyValuePair<MethodCaller, MonoBehaviour>(cb.caller, km));
                    }
                }
            }
            XdeSpaceMouseMatcher[] smmArr = GameObject.FindObjectsByType<XdeSpaceMouseMatcher>(FindObjectsSortMode.InstanceID);
            foreach (XdeSpaceMouseMatcher smm in smmArr)
            {
                if (smm.callbacks != null)
                {
                    foreach (XdeSpaceMouseMatcher.XdeSpaceMouseCallback cb in smm.callbacks)
                    {
                        allMethodCallers.Add(new KeyValuePair<MethodCaller, MonoBehaviour>(cb.caller, smm));
                    }
                }
            }
            ArtFlystickMatcher[] afsmArr = GameObject.FindObjectsByType<ArtFlystickMatcher>(FindObjectsSortMode.InstanceID);
            foreach (ArtFlystickMatcher afm in afsmArr)
            {
                if (afm.m_callbacks != null)
                {
                    foreach (ArtFlystickMatcher.ArtFlystickCallback cb in afm.m_callbacks)
                    {
                        allMethodCallers.Add(new KeyValuePair<MethodCaller, MonoBehaviour>(cb.cbMatch, afm));
                    }
                }
            }
            OpenVRButtonMatcher[] ovrmArr = GameObject.FindObjectsByType<OpenVRButtonMatcher>(FindObjectsSortMode.InstanceID);
            foreach (OpenVRButtonMatcher ovrm in ovrmArr)
            {
                if (ovrm.m_callbacks != null)
                {
                    foreach (OpenVRButtonMatcher.OpenVRButtonCallback cb in ovrm.m_callbacks)
                    {
                        allMethodCallers.Add(new KeyValuePair<MethodCaller, MonoBehaviour>(cb.cbMatch, ovrm));
                    }
                }
            }

            foreach (KeyValuePair<MethodCaller, MonoBehaviour> mc in allMethodCallers)
            {
                CheckMethodCaller(mc.Key, mc.Value, issues);
            }
        }

        /// <summary>
        /// Reflection looks the member up by this exact name on every component type.
        /// </summary>
        const String attrName = "clientId";
        // client id is moved to the XdeIdentity component
        private void CheckClientId(bool dryrun)
        {
            // For every active GameObject, finds each component with a public field named
            // clientId, collects its non-blank values, and reports values stored outside
            // XdeIdentity; when dryrun is false, a single agreed value is moved onto an
            // XdeIdentity.
            GameObject[] objList = GameObject.FindObjectsByType<GameObject>(FindObjectsSortMode.InstanceID);
            foreach (GameObject go in objList)
            {
                if (go == null)
                    continue;
                bool mulValError = false;
                string clid = null;
                List<UnityEngine.Component> comps = new List<UnityEngine.Component>();
                UnityEngine.Component[] cplist = go.GetComponents(typeof(UnityEngine.Component));
                foreach (UnityEngine.Component cp in cplist)
                {
                    if (cp == null)
                        continue;
                    MemberInfo[] menList = cp.GetType().GetMember(attrName);
                    foreach (var men in menList)
                    {
                        if (men.MemberType == MemberTypes.Field)
                        {
                            // Every component with the field is collected even when its value is
                            // blank, so the repair below clears blank fields as well.
                            comps.Add(cp);
                            string val = (string)((FieldInfo)men).GetValue(cp);
                            if (!string.IsNullOrWhiteSpace(val))
                            {
                                if ((cp as XdeNetwork.XdeIdentity) == null)
                                    issues.Add(new Issue(String.Format("'{0}' Deprecated location for {1} info on {2}", go.name, attrName, cp.GetType()), go, Issue.LEVEL.DEPRECATION, String.Format("Move {0} info in a XdeIdentity", attrName)));
                                // The first non-blank value becomes the reference and any later
                                // different value sets mulValError and adds an error; "a", "a",
                                // "b" gives one error, while "a" twice gives none.
                                if (string.IsNullOrWhiteSpace(clid))
                                    clid = val;
                                else if (clid != val)
                                {
                                    mulValError = true;
                                    issues.Add(new Issue("'" + go.name + "' Multiple " + attrName + " values on a same GameObject, this must be corrected manually", go, Issue.LEVEL.ERROR));
                                }
                            }
                            // Whatever the value, a clientId field on a non-XdeIdentity component
                            // must carry ObsoleteAttribute, otherwise a warning is added.
                            if ((cp as XdeNetwork.XdeIdentity) == null)
                            {
                                bool obsFlg = false;
                                var attrList = men.GetCustomAttributes(false);
                                foreach (var att in attrList.OfType<ObsoleteAttribute>())
                                {
                                    obsFlg = true;
                                }
                                if (!obsFlg)
                                    issues.Add(new Issue(String.Format("'{0}' {1} should be declared as obsolete {2}", go.name, attrName, cp.GetType()), go, Issue.LEVEL.WARNING));
                            }
                        }
                    }
                }
                // Repair acts only on one agreed non-blank value; e.g. a component holding "a" and
                // an XdeIdentity with a blank id end with XdeIdentity.clientId "a" and the other
                // field set to an empty string.
                if (!dryrun && !mulValError && !string.IsNullOrWhiteSpace(clid) && comps.Count > 0)
                {
                    // An XdeIdentity is added when the GameObject has none; only the identity is
                    // recorded as modified, not the components whose fields are cleared.
                    var idt = go.GetComponent<XdeNetwork.XdeIdentity>();
                    if (idt == null)
                        idt = go.AddComponent<XdeNetwork.XdeIdentity>();
                    idt.clientId = clid;
                    modifiedComponents.Add(idt);
                    foreach (UnityEngine.Component cp in comps)
                    {
                        if ((cp as XdeNetwork.XdeIdentity) == null)
                        {
                            MemberInfo[] menList = cp.GetType().GetMember(attrName);
                            foreach (var men in menList)
                            {
                                ((FieldInfo)men).SetValue(cp, "");
                            }
                        }
                    }
                    Debug.Log("ClientId handling corrected for " + go.name, go);
                }
            }
        }

        private void CheckContactDisplay(bool dryrun)
        {
            XdeContactsDisplay[] cdisLs = GameObject.FindObjectsByType<XdeContactsDisplay>(FindObjectsSortMode.InstanceID);
            foreach (XdeContactsDisplay cdis in cdisLs)
            {
                // A display missing any of its three materials is reported in dry run; otherwise
                // ResetMaterial is called and the display is recorded as modified.
                if (cdis.materialActive == null || cdis.materialInactive == null || cdis.materialViolated == null)
                {
                    if (dryrun)
                    {
                        issues.Add(new Issue("'" + cdis.gameObject.name + "' XdeContactsDisplay has null material(s)."
                         + " This may prevent contact display in built executables.\nFill those materials or set the value of 'Instancing Variants' in Project Settings > Graphics to 'Keep all'."
                         , cdis.gameObject, Issue.LEVEL.WARNING, "Set the default materials to the XdeContactsDisplay"));
                    }
                    else
                    {
                        cdis.ResetMaterial();
                        modifiedComponents.Add(cdis);
                    }
                }
            }
        }
    }
}
