/*
 * Inspects the scene for XdeHumanManager components and records an Issue for each problem it
 * finds. When dryrun is false it also applies the correction and adds the changed component to
 * modifiedComponents. The overload that takes lists binds this checker's fields to the caller's
 * lists, so results land there. CheckHumanManager runs before CheckReplicaAutoStart, and both get
 * the same manager array.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using XdeNetwork;
using RalmeTor.Core;

namespace RalmeTor.Human
{
    public class HumanChecker : ISceneChecker
    {
        /// <summary>
        /// Each enum value is also the integer index used by GetOption and SetOption.
        /// </summary>
        private enum Options
        {
            CHECK_HUMAN_AUTO_START,
        }

        [SerializeField]
        public bool checkAutoStart = true;

        private List<Issue> issues = new List<Issue>();
        private List<UnityEngine.Component> modifiedComponents = new List<UnityEngine.Component>();

        public Dictionary<int, string> GetOptions()
        {
            Dictionary<int, string> options = new Dictionary<int, string>();
            // Each enum member becomes one entry, here {0: "CHECK_HUMAN_AUTO_START"}.
            foreach (var v in Enum.GetValues(typeof(Options)))
            {
                options.Add((int)v, v.ToString());
            }
            return options;
        }

        public bool GetOption(int index)
        {
            if (index == (int)Options.CHECK_HUMAN_AUTO_START)
            {
                return checkAutoStart;
            }

            // An index that matches no option reads as false.
            return false;
        }

        public void SetOption(int index, bool value)
        {
            // An index that matches no option falls through the switch and changes nothing.
            switch ((Options)index)
            {
                case Options.CHECK_HUMAN_AUTO_START:
                    checkAutoStart = value;
                    break;
            }
        }

        public string ModuleName => "human";

        public void CheckScene(bool dryrun, List<Issue> issues, List<UnityEngine.Component> modifiedComponents)
        {
            // These lists replace the checker's own, so later calls to CheckScene(bool) keep
            // writing into the caller's lists.
            this.issues = issues;
            this.modifiedComponents = modifiedComponents;
            this.CheckScene(dryrun);
        }

        public void CheckScene(bool dryrun)
        {

            // Sorting by instance ID makes issues come out in a repeatable order.
            XdeHumanManager[] mgrs = UnityEngine.Object.FindObjectsByType<XdeHumanManager>(FindObjectsSortMode.InstanceID);

            CheckHumanManager(mgrs, dryrun);
            CheckReplicaAutoStart(mgrs, dryrun);
        }

        private void CheckHumanManager(XdeHumanManager[] managers, bool dryrun = true)
        {
            foreach (var mgr in managers)
            {
                if (mgr.GetComponent<XdeRPCApi>() == null)
                {
                    string msg = "'" + mgr.name + "' XdeHumanManager now requires a XdeRPCApi";
                    this.issues.Add(new Issue(msg, mgr.gameObject, Issue.LEVEL.WARNING, "Add a XdeRPCApi component"));
                    if (!dryrun)
                    {
                        // The manager is recorded as modified, not the XdeRPCApi component added
                        // to its GameObject.
                        modifiedComponents.Add(mgr);
                        mgr.gameObject.AddComponent<XdeRPCApi>();
                    }
                }
            }
        }

        private void CheckReplicaAutoStart(XdeHumanManager[] managers, bool dryrun = true)
        {
            // A null array gives null > 0, which is false, so the check is skipped just as when
            // there are no managers or the option is off.
            if (checkAutoStart && managers?.Length > 0)
            {
                XdeScene scene = XdeScene.Instance;
                // Only a scene enabled in the hierarchy is inspected.
                if (XdeBehaviour.EnabledInHierarchy(scene))
                {
                    if (scene.replicaAutoStart == true)
                    {
                        string msg = "'" + scene.name + "' replicaAutoStart shall be disabled for XdeHumanManager to create all the users";
                        // This is raised as an ERROR, while a missing XdeRPCApi is only a WARNING.
                        this.issues.Add(new Issue(msg, scene.gameObject, Issue.LEVEL.ERROR, "Disable replicaAutoStart"));

                        if (!dryrun)
                        {
                            modifiedComponents.Add(scene);
                            scene.replicaAutoStart = false;
                        }
                    }
                }
            }
        }

    }
}
