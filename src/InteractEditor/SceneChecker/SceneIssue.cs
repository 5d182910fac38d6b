/*
 * Holds one finding from a scene check: the message, the object it concerns, its severity, and an
 * optional proposed solution that is null when a check gives none.
 */
using System;
using UnityEngine;


namespace InteractEditor.SceneChecker
{
    public struct SceneIssue
    {
        public string Message;
        public GameObject Object;
        public SceneIssueLevel Level;
        public string SolutionProposed;

        public SceneIssue(string message, GameObject obj, SceneIssueLevel level, string solution = null)
        {
            Message = message;
            Object = obj;
            Level = level;
            SolutionProposed = solution;
        }
    }
}
