/*
 * Finds scene-checker plugins by reflection and runs them over the current scene. ResearchModules
 * scans assemblies matching xsm_*unity.dll plus the main script assembly, creates an instance of
 * each type implementing ISceneChecker, keeps it in the shared checkers list and pairs each option
 * it reports with a saved setting of the same name when there is one. Check calls ResearchModules
 * itself, pushes each option's index and enabled flag into its checker, then lets every checker
 * fill two fresh lists of issues and dirty components.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using System.IO;
using System.Text;
using RalmeTor.Core.Utils;

namespace RalmeTor.Core
{
    public class CheckScene
    {

        [SerializeField]
        public bool checkSceneAtStartup=false;

        /// <summary>
        /// One checker setting: the checker instance it belongs to, the index passed to SetOption,
        /// a display name and an on/off flag. The checker is the same instance held in checkers, so
        /// SetOption on it changes the run made by Check.
        /// </summary>
        [Serializable]
        public struct Option
        {
            public ISceneChecker checker;
            public int index;
            public string name;
            public bool enabled;

            public Option(ISceneChecker checker, int index, string name, bool enabled)
            {
                this.checker = checker;
                this.index = index;
                this.name = name;
                this.enabled = enabled;
            }
        }



        // Critère de recherche de classe fonction des plugins utilisés (type?)
        [SerializeField]
        List<ISceneChecker> checkers = new List<ISceneChecker>();

        /// <summary>
        /// Rebuilds the checkers list and replaces localOptions with a new list built from the
        /// found checkers. Saved entries whose name no checker reports are dropped, and a null
        /// localOptions gives every option the checker's own current value.
        /// </summary>
        public void ResearchModules(ref List<Option> localOptions)
        {
            // Clearing first keeps repeated calls, one per Check, from stacking duplicate checker
            // instances.
            checkers.Clear();
            List<Option> outOptions = new List<Option>();

            var files = Directory.GetFiles(Assemblies.Path, "xsm_*unity.dll").ToList();
            // Second search folder, the editor's compiled script assemblies beside Assets, so
            // plugins built in the project are found along with those under Assemblies.Path.
            string scriptDllPath = Application.dataPath + "/../Library/ScriptAssemblies";
            files.AddRange(Directory.GetFiles(scriptDllPath, "xsm_*unity.dll").ToList());
            foreach (var f in files)
            {
                ResearchISceneChecker(f, ref localOptions, ref outOptions);
            }

            var builder = new StringBuilder();
            char sep = Path.DirectorySeparatorChar;
            // The main script assembly sits under Library/ScriptAssemblies in the editor and under
            // the Managed folder of the data path in a built player.
            if (Application.isEditor)
            {
                builder.Append(Directory.GetCurrentDirectory());
                builder.Append(sep).Append("Library");
                builder.Append(sep).Append("ScriptAssemblies");
                builder.Append(sep).Append("Assembly-CSharp.dll");
            }
            else
            {
                builder.Append(Application.dataPath);
                builder.Append(sep).Append("Managed");
                builder.Append(sep).Append("Assembly-CSharp.dll");
            }
            string filename = builder.ToString();
            // This assembly may hold several checkers, so it goes through the method that takes
            // every implementing type rather than a single one.
            if(File.Exists(filename))
            {
                ResearchISceneCheckers(filename, ref localOptions, ref outOptions);

            }
                

            localOptions = outOptions;
        }

        /// <summary>
        /// Takes at most one ISceneChecker type from the assembly; with more than one,
        /// SingleOrDefault throws and the outer catch logs the file, so no checker comes from it. A
        /// type-load failure is logged on its own and also yields none.
        /// </summary>
        private void ResearchISceneChecker(string filename, ref List<Option> localOptions, ref List<Option> outOptions)
        {
            try {
                var asm = System.Reflection.Assembly.LoadFile(filename);
                System.Type ct = null;
                try
                {
                    ct = asm.GetTypes().SingleOrDefault(x => x.GetInterfaces().Contains(typeof(ISceneChecker)));
                } catch (ReflectionTypeLoadException e)
                {
                    Debug.LogError("Failed loading " + filename + "\n\n" + e.Message);
                    ct = null; // Could not load class;
                }

                if (ct != null)
                {
                    var checker = (ISceneChecker)Activator.CreateInstance(ct);
                    checkers.Add(checker);
                    if (localOptions != null)
                    {
                        foreach (var option in checker.GetOptions())
                        {
                            bool localFound = false;
                            foreach (var lo in localOptions)
                            {
                                // Matching is by name only and the first match wins, keeping the
                                // saved index and flag: a saved {name "A", index 3, enabled false}
                                // against a reported pair (1, "A") gives Option(checker, 3, "A",
                                // false).
                                if (lo.name == option.Value)
                                {
                                    localFound = true;
                                    outOptions.Add(new Option(checker, lo.index, lo.name, lo.enabled));
                                    break;
                                }
                            }
                            if (!localFound)
                            {
                                outOptions.Add(new Option(checker, option.Key, option.Value, checker.GetOption(option.Key)));
                            }
                        }
                    }
                    else
                    {
                        foreach (var option in checker.GetOptions())
                        {
                            outOptions.Add(new Option(checker, option.Key, option.Value, checker.GetOption(option.Key)));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(string.Format("ResearchISceneChecker: Failed loading plugins {0} : {1}", filename, ex));
            }
        }

        /// <summary>
        /// Same pairing, but for every implementing type in the assembly; an exception stops the
        /// remaining types of this file, while checkers already created stay in both lists.
        /// </summary>
        private void ResearchISceneCheckers(string filename, ref List<Option> localOptions, ref List<Option> outOptions)
        {
            try
            {
                var ISceneCheckers = from x in System.Reflection.Assembly.LoadFile(filename).GetTypes()
                                     where x.GetInterfaces ().Contains (typeof(ISceneChecker))
                                     select x;
                foreach (var ct in ISceneCheckers)
                {
                    var checker = (ISceneChecker)Activator.CreateInstance(ct);
                    checkers.Add(checker);
                    if (localOptions != null)
                    {
                        foreach (var option in checker.GetOptions())
                        {
                            bool localFound = false;
                            foreach (var lo in localOptions)
                            {
                                if (lo.name == option.Value)
                                {
                                    localFound = true;
                                    outOptions.Add(new Option(checker, lo.index, lo.name, lo.enabled));
                                    break;
                                }
                            }
                            if (!localFound)
                            {
                                outOptions.Add(new Option(checker, option.Key, option.Value, checker.GetOption(option.Key)));
                            }
                        }
                    }
                    else
                    {
                        foreach (var option in checker.GetOptions())
                        {
                            outOptions.Add(new Option(checker, option.Key, option.Value, checker.GetOption(option.Key)));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(string.Format("ResearchISceneCheckers: Failed loading plugins {0} : {1}", filename, ex));
            }
        }

        /// <summary>
        /// The options passed in are rebuilt by ResearchModules before use; since options is not
        /// passed by ref here, the caller's variable still refers to its original list.
        /// </summary>
        public void Check(List<Option> options, bool dryrun, out List<Issue> issues, out List<UnityEngine.Component> dirtyComp)
        {
            ResearchModules(ref options);

            foreach (var option in options)
            {
                // Must follow ResearchModules: each option points at a checker created in that
                // call, and those are the instances run below.
                option.checker.SetOption(option.index, option.enabled);
            }

            dirtyComp = new List<UnityEngine.Component>();
            issues = new List<Issue>();
            foreach (var checker in checkers)
            {
                // issues and dirtyComp are shared, so all checkers' results pile up in the order
                // the checkers were found.
                checker.CheckScene (dryrun, issues, dirtyComp);
            }
        }
    }
}
