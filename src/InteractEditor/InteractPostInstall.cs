using System.Collections.Generic;
using UnityEditor;
using UnityEngine;

namespace InteractEditor
{
    /// <summary>
    /// Checks made once INTERACT is installed in a project: whether the running Unity editor is a version
    /// INTERACT supports.
    /// </summary>
    public static class InteractPostInstall
    {
        // The code is built for Unity 2022.2 and later (its UNITY_2022_2_OR_NEWER branches) up to Unity 6.
        // A bound compares only the parts it names: "6000" holds every 6000.x.y version.
        private const string LOWEST_SUPPORTED_VERSION = "2022.2";
        private const string HIGHEST_SUPPORTED_VERSION = "6000";
        private const string PREFERRED_VERSION = "6000.0";

        /// <summary>
        /// Warns (console, and a dialog outside batch mode) when the editor's version is not supported,
        /// or, when asked, when it is not the preferred one.
        /// </summary>
        public static void CheckUnityVersionIsSupported(bool p_checkPreferedVersion = false)
        {
            string version = Application.unityVersion;
            string message = null;

            if (!UnityVersionIsSupported(version, LOWEST_SUPPORTED_VERSION, HIGHEST_SUPPORTED_VERSION))
            {
                message = $"Unity {version} is not supported by INTERACT. Supported versions: {LOWEST_SUPPORTED_VERSION} to {HIGHEST_SUPPORTED_VERSION}.x.";
            }
            else if (p_checkPreferedVersion && !UnityVersionIsSupported(version, PREFERRED_VERSION, PREFERRED_VERSION))
            {
                message = $"INTERACT is best used with Unity {PREFERRED_VERSION}. This editor is Unity {version}.";
            }

            if (message == null)
            {
                return;
            }

            Debug.LogWarning("[INTERACT] " + message);
            if (!Application.isBatchMode)
            {
                EditorUtility.DisplayDialog("Unity version", message, "Ok");
            }
        }

        /// <summary>
        /// True when p_lowestSupported &lt;= p_version &lt;= p_highestSupported. Versions read as Unity writes
        /// them (2022.3.10f1: year or major, minor, patch, release letter a/b/f/p, build); each bound compares
        /// only the parts it names. An empty bound sets no limit.
        /// </summary>
        public static bool UnityVersionIsSupported(string p_version, string p_lowestSupported, string p_highestSupported)
        {
            List<int> version = ParseVersion(p_version);
            if (version.Count == 0)
            {
                return false;
            }

            List<int> lowest = ParseVersion(p_lowestSupported);
            List<int> highest = ParseVersion(p_highestSupported);
            return Compare(version, lowest) >= 0 && Compare(version, highest) <= 0;
        }

        // Compares p_version with p_bound on the parts the bound names.
        private static int Compare(List<int> p_version, List<int> p_bound)
        {
            for (int i = 0; i < p_bound.Count; i++)
            {
                int part = i < p_version.Count ? p_version[i] : 0;
                if (part != p_bound[i])
                {
                    return part < p_bound[i] ? -1 : 1;
                }
            }
            return 0;
        }

        // "2022.3.10f1" -> 2022, 3, 10, rank of 'f', 1.
        private static List<int> ParseVersion(string p_version)
        {
            var parts = new List<int>();
            if (string.IsNullOrEmpty(p_version))
            {
                return parts;
            }

            int number = -1;
            foreach (char c in p_version.Trim())
            {
                if (char.IsDigit(c))
                {
                    number = (number < 0 ? 0 : number * 10) + (c - '0');
                    continue;
                }

                if (number >= 0)
                {
                    parts.Add(number);
                    number = -1;
                }

                if (char.IsLetter(c))
                {
                    parts.Add(ReleaseRank(c));
                }
            }

            if (number >= 0)
            {
                parts.Add(number);
            }
            return parts;
        }

        // Alpha, beta, final, patch releases, in that order.
        private static int ReleaseRank(char p_letter)
        {
            switch (char.ToLowerInvariant(p_letter))
            {
                case 'a': return 0;
                case 'b': return 1;
                case 'f': return 2;
                case 'p': return 3;
                default: return 2;
            }
        }
    }
}
