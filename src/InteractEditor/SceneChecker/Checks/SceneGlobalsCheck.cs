/*
 * Checks scene-wide physics settings: XdeScene objects, collision and contact rule sets, and
 * circular beams. Check first reports any Unity scene that holds more than one XdeScene or rule
 * set, then validates the main XdeScene's solver settings and finally its engine choice. For those
 * last two, a dry run reports each fixable problem with a suggested action, while a real run
 * writes corrected values and lists the main scene in modifiedComponents instead. The main scene
 * is XdeScene.Instance, or else the first context XdeScene accepted by
 * XdeScene.EnabledInHierarchy; with neither, those two helpers do nothing.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using RalmeTor.Core;
using RalmeTor.Core.Collision;

namespace InteractEditor.SceneChecker.Checks
{
    public class SceneGlobalsCheck : ISceneCheck
    {
        public void Check(SceneCheckContext context, bool dryrun, List<SceneIssue> issues, List<Component> modifiedComponents)
        {
            CheckUnicityOfXdeScene(context.Scenes, issues);
            CheckUnicityOfXdeCollisionRuleSet(context.CollisionRuleSets, issues);
            CheckUnicityOfXdeContactRuleSet(context.ContactRuleSets, issues);

            // Solver repair runs before the engine check. Outside a dry run, the engine check may
            // then set the engine to LMD.
            CheckSolverParameters(context.Scenes, dryrun, issues, modifiedComponents);

            CheckEngineConsistency(context.Scenes, context.CollisionRuleSets, context.Beams, dryrun, issues, modifiedComponents);
        }


        private static void CheckUnicityOfXdeScene(XdeScene[] scenes, List<SceneIssue> issues)
        {
            // Keyed by Unity scene, so one XdeScene per loaded scene is allowed. The first holder
            // stays in the dictionary and is reported again with each later duplicate, so three
            // XdeScenes in one scene give four Errors: two for the first and one for each other.
            Dictionary<Scene, XdeScene> scenesDictionnary = new Dictionary<Scene, XdeScene>();

            for (int i = 0; i < scenes.Length; ++i)
            {
                Scene scene = scenes[i].gameObject.scene;

                if (scenesDictionnary.ContainsKey(scene))
                {
                    issues.Add(new SceneIssue("'" + scenesDictionnary[scene].gameObject.name + "' There can be only one XdeScene in the scene! (scene A)", scenesDictionnary[scene].gameObject, SceneIssueLevel.Error));
                    issues.Add(new SceneIssue("'" + scenes[i].gameObject.name + "' There can be only one XdeScene in the scene! (scene B)", scenes[i].gameObject, SceneIssueLevel.Error));
                    continue;
                }

                scenesDictionnary[scene] = scenes[i];
            }
        }

        private static void CheckUnicityOfXdeCollisionRuleSet(XdeCollisionRuleSet[] ruleSets, List<SceneIssue> issues)
        {
            // Same per-scene rule and reporting as for XdeScene, applied to collision rule sets.
            Dictionary<Scene, XdeCollisionRuleSet> ruleSetDictionary = new Dictionary<Scene, XdeCollisionRuleSet>();

            for (int i = 0; i < ruleSets.Length; ++i)
            {
                Scene scene = ruleSets[i].gameObject.scene;

                if (ruleSetDictionary.ContainsKey(scene))
                {
                    issues.Add(new SceneIssue("'" + ruleSetDictionary[scene].gameObject.name + "' There can be only one XdeCollisionRuleSet in the scene! (XdeCollisionRuleSet A)", ruleSetDictionary[scene].gameObject, SceneIssueLevel.Error));
                    issues.Add(new SceneIssue("'" + ruleSets[i].gameObject.name + "' There can be only one XdeCollisionRuleSet in the scene! (XdeCollisionRuleSet B)", ruleSets[i].gameObject, SceneIssueLevel.Error));
                    continue;
                }

                ruleSetDictionary[scene] = ruleSets[i];
            }
        }

        private static void CheckUnicityOfXdeContactRuleSet(XdeContactRuleSet[] ruleSets, List<SceneIssue> issues)
        {
            // Same per-scene rule and reporting as for XdeScene, applied to contact rule sets.
            Dictionary<Scene, XdeContactRuleSet> ruleSetDictionary = new Dictionary<Scene, XdeContactRuleSet>();

            for (int i = 0; i < ruleSets.Length; ++i)
            {
                Scene scene = ruleSets[i].gameObject.scene;

                if (ruleSetDictionary.ContainsKey(scene))
                {
                    issues.Add(new SceneIssue("'" + ruleSetDictionary[scene].gameObject.name + "' There can be only one XdeContactRuleSet in the scene! (XdeContactRuleSet A)", ruleSetDictionary[scene].gameObject, SceneIssueLevel.Error));
                    issues.Add(new SceneIssue("'" + ruleSets[i].gameObject.name + "' There can be only one XdeContactRuleSet in the scene! (XdeContactRuleSet B)", ruleSets[i].gameObject, SceneIssueLevel.Error));
                    continue;
                }

                ruleSetDictionary[scene] = ruleSets[i];
            }
        }

        private static void CheckEngineConsistency(XdeScene[] scenes, XdeCollisionRuleSet[] ruleSets, XdeCircularBeam[] beams, bool dryrun, List<SceneIssue> issues, List<Component> modifiedComponents)
        {
            // Instance is preferred; Array.Find returns the first match in array order, or null.
            XdeScene mainScene = XdeScene.Instance;
            if (mainScene == null)
                mainScene = System.Array.Find(scenes, XdeScene.EnabledInHierarchy);

            if (mainScene == null)
                return;

            // Upper bound is the largest defined collision_solver member; a value above it is
            // reported but left as is, and values below the smallest member are not tested.
            xde_types.core.collision_solver max_enum_value = System.Enum.GetValues(typeof(xde_types.core.collision_solver)).Cast<xde_types.core.collision_solver>().Max();
            if (mainScene.engine > max_enum_value)
            {
                issues.Add(new SceneIssue("'" + mainScene.name + "' Unknown engine value", mainScene.gameObject, SceneIssueLevel.Warning));
            }

            // Check if any XdeCircularBeam is used in the scene while engine isn't LMD
            if (dryrun)
            {
                // In a dry run the engine test sits in the loop condition, so each beam gets its
                // own Error when the engine is not LMD and none when it is.
                for (int i = 0; i < beams.Length && mainScene.engine != xde_types.core.collision_solver.LMD; ++i)
                {
                    issues.Add(new SceneIssue("'" + beams[i].name + "' XdeCircularBeam can only be used with LMD engine!", beams[i].gameObject, SceneIssueLevel.Error, "Change engine to LMD"));
                }
            }
            else if (beams.Length != 0 && mainScene.engine != xde_types.core.collision_solver.LMD)
            {
                // Outside a dry run, one or more beams switch the engine to LMD once, with no
                // issue added. CheckSolverParameters runs first and may already have listed this
                // scene, so modifiedComponents can hold it twice.
                modifiedComponents.Add(mainScene);
                mainScene.engine = xde_types.core.collision_solver.LMD;
            }

            // Makes no sense to complain about collisions made for another engine if there are none
            if (mainScene.engine == xde_types.core.collision_solver.XDE_NOT_SET)
                return;

            // Check if it not better to compute contacts with multi-point penalty 
            XdeCollisionRuleSet activeRuleSet = XdeCollisionRuleSet.Instance;
            // Falls back to the first rule set in the context array, whichever Unity scene it
            // belongs to.
            if (activeRuleSet == null && ruleSets.Length > 0)
                activeRuleSet = ruleSets[0];

            if (activeRuleSet != null)
            {
                // Null rules are skipped. The break leaves only the infos loop, so each rule with
                // an interference entry adds its own identical warning: two such rules give two
                // warnings.
                for (int i = 0; i < activeRuleSet.rules.Count; i++)
                {
                    XdeCollisionRule rule = activeRuleSet.rules[i];
                    if (rule == null)
                        continue;

                    for (int j = 0; j < rule.infos.Count; j++)
                        if (rule.infos[j].mode == xde_types.core.collision_mode.MODE_INTERFERENCE)
                        {
                            issues.Add(new SceneIssue(string.Format("'{0}' Interferences are not supported for {1} engine.", mainScene.name, mainScene.engine), activeRuleSet.gameObject, SceneIssueLevel.Warning));
                            break;
                        }
                }

                // Override rules add at most one more warning, because this break leaves the whole
                // loop.
                for (int i = 0; i < activeRuleSet.overrideRules.Count; i++)
                {
                    if (activeRuleSet.overrideRules[i].mode == xde_types.core.collision_mode.MODE_INTERFERENCE)
                    {
                        issues.Add(new SceneIssue(string.Format("'{0}' Interferences are not supported for {1} engine.", mainScene.name, mainScene.engine), activeRuleSet.gameObject, SceneIssueLevel.Warning));
                        break;
                    }
                }
            }
        }

        private static void CheckSolverParameters(XdeScene[] scenes, bool dryrun, List<SceneIssue> issues, List<Component> modifiedComponents)
        {
            XdeScene mainScene = XdeScene.Instance;
            if (mainScene == null)
                mainScene = System.Array.Find(scenes, XdeScene.EnabledInHierarchy);


            if (mainScene == null)
                return;

            // Any repair below sets this; the scene is then added to modifiedComponents once,
            // however many values were changed.
            bool prefabModified = false;

            // To keep coherence between tolerances and times
            if (mainScene.gaussSeidelAngularPositionTolerance <= 0)
            {
                if (dryrun)
                {
                    issues.Add(new SceneIssue("'" + mainScene.name + "' angle position GS tolerance invalid", mainScene.gameObject, SceneIssueLevel.Error, "change angle position GS tolerance to a positive value"));
                }
                else
                {
                    prefabModified = true;
                    // Replacement tolerances are 0.0001 here and for the linear ones, but 0.01 for
                    // angular velocity.
                    mainScene.gaussSeidelAngularPositionTolerance = .0001;
                }
            }

            if (mainScene.gaussSeidelLinearPositionTolerance <= 0)
            {
                if (dryrun)
                {
                    issues.Add(new SceneIssue("'" + mainScene.name + "' linear position GS tolerance invalid", mainScene.gameObject, SceneIssueLevel.Error, "change linear position GS tolerance to a positive value"));
                }
                else
                {
                    prefabModified = true;
                    mainScene.gaussSeidelLinearPositionTolerance = .0001;
                }
            }


            if (mainScene.gaussSeidelAngularVelocityTolerance <= 0)
            {
                if (dryrun)
                {
                    issues.Add(new SceneIssue("'" + mainScene.name + "' angle velocity GS tolerance invalid", mainScene.gameObject, SceneIssueLevel.Error, "change angle velocity GS tolerance to a positive value"));
                }
                else
                {
                    prefabModified = true;
                    mainScene.gaussSeidelAngularVelocityTolerance = .01;
                }
            }

            if (mainScene.gaussSeidelLinearVelocityTolerance <= 0)
            {
                if (dryrun)
                {
                    issues.Add(new SceneIssue("'" + mainScene.name + "' linear velocity GS tolerance invalid", mainScene.gameObject, SceneIssueLevel.Error, "change linear velocity GS tolerance to a positive value"));
                }
                else
                {
                    prefabModified = true;
                    mainScene.gaussSeidelLinearVelocityTolerance = .0001;
                }
            }

            // Taken after the tolerance repairs, so outside a dry run it already uses the replaced
            // values. Example: angular 0.01 and linear 0.0001 give eps 0.01, so auto sleep needs
            // at least 0.015, and a real run sets 0.02.
            double eps = System.Math.Max(mainScene.gaussSeidelAngularVelocityTolerance, mainScene.gaussSeidelLinearVelocityTolerance);

            if (mainScene.enableAutoSleep && mainScene.autoSleepThreshold < 1.5 * eps)
            {
                if (dryrun)
                {
                    issues.Add(new SceneIssue("'" + mainScene.name + "' autosleep threshold too close to velocity tolerance", mainScene.gameObject, SceneIssueLevel.Warning, "bring autosleep threshold above vel tolerance to make it useful"));
                }
                else
                {
                    prefabModified = true;
                    mainScene.autoSleepThreshold = 2 * eps;
                }
            }

            // Min equal to max is treated as invalid too.
            if (mainScene.gaussSeidelMinIter >= mainScene.gaussSeidelMaxIter)
            {
                if (dryrun)
                {
                    issues.Add(new SceneIssue("'" + mainScene.name + "' min Gauss Seidel steps is equal or above to max GS iter", mainScene.gameObject, SceneIssueLevel.Error, "set minimal GS iterations under max GS iterations"));
                }
                else
                {
                    // The repair uses 10 when max exceeds 10, otherwise half of max. Example: max
                    // 30 gives 10, and max 8 gives 4.
                    mainScene.gaussSeidelMinIter = (mainScene.gaussSeidelMaxIter > 10 ? 10 : mainScene.gaussSeidelMaxIter / 2);
                    prefabModified = true;
                }
            }

            // Runs after the repair above, and a repaired value is never above 10, so a real run
            // triggers this only for a min above 50 that was already below max. In a dry run the
            // same scene can get both this warning and the Error above.
            if (mainScene.gaussSeidelMinIter > 50)
            {
                if (dryrun)
                {
                    issues.Add(new SceneIssue("'" + mainScene.name + "' min Gauss Seidel steps is high, performances may be affected", mainScene.gameObject, SceneIssueLevel.Warning, "set a low enough minimal GS step to allow fast convergence exit"));
                }
                else
                {
                    mainScene.gaussSeidelMinIter = 10;
                    prefabModified = true;
                }
            }

            if (prefabModified)
            {
                modifiedComponents.Add(mainScene);
            }
        }
    }
}
