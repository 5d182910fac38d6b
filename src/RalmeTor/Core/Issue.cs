using UnityEngine;

namespace RalmeTor.Core
{
    /// <summary>
    /// A problem found while checking a scene, with the object it concerns and an optional
    /// suggested fix.
    /// </summary>
    [System.Serializable]
    public struct Issue
    {
        public enum LEVEL
        {
            // a lower level is the more severe: these two come before the others
            FATAL = -2,
            BUG = -1,
            DEPRECATION = 0,
            ERROR = 1,
            WARNING = 2,
            INFO = 3
        };

        public string message;
        public GameObject obj;
        public LEVEL level;
        public string solutionProposed;

        /// <summary>
        /// Level to log (every level &lt; logLevel is logged)
        /// </summary>
        public static Issue.LEVEL logLevel = Issue.LEVEL.INFO;
        /// <summary>
        /// The proposed solution defaults to null when the caller has none to give.
        /// </summary>
        public Issue(string m, GameObject o, LEVEL l, string solutionProposed_=null)
        {
            message = m;
            obj = o;
            level = l;
            solutionProposed = solutionProposed_;
        }
    }
}
