/*
 * Implements ISceneChecker for the zmq module with an empty option set. GetOptions returns an
 * empty map, GetOption reports false for any index, SetOption ignores its input, and CheckScene
 * only stores the lists it is given.
 */
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core;

namespace RalmeTor.Zmq
{
    // scene checker of the zmq module - it has no options and reports no issues
    public class ZMQChecker : ISceneChecker
    {
        public Dictionary<int, string> GetOptions()
        {
            return new Dictionary<int, string>();
        }

        public bool GetOption(int index)
        {
            return false;
        }

        public void SetOption(int index, bool value)
        {
        }

        public string ModuleName
        {
            get { return "zmq"; }
        }

        public void CheckScene(bool dryrun, List<Issue> issues, List<Component> modifiedComponents)
        {
            // Keeps references to the caller's lists without adding to them, so the field defaults
            // created below are replaced on the first call.
            this.issues = issues;
            this.modifiedComponents = modifiedComponents;
        }

        public void CheckScene(bool dryrun)
        {
        }

        private List<Issue> issues = new List<Issue>();
        private List<Component> modifiedComponents = new List<Component>();
    }
}
