using System.Collections.Generic;
using UnityEngine;

namespace InteractEditor.SceneChecker
{
    /// <summary>
    /// Interface for scene check. Any new check should implement this interface.
    /// </summary>
    public interface ISceneCheck
    {
        /// <summary>
        /// Check the scene.
        /// </summary>
        /// <param name="context">Scene to check.</param>
        /// <param name="dryrun">Clean action if false, only get issue in the scene if true.</param>
        /// <param name="issues">Issues after running the cleaning action if dryrun is false, issues found in the scene if dryrun is true.</param>
        /// <param name="modifiedComponents">List of components modified with clean action if success, null otherwise.
        /// Ignored if dryrun is true.
        /// </param>
        public void Check(SceneCheckContext context, bool dryrun, List<SceneIssue> issues, List<Component> modifiedComponents);
    }
}
