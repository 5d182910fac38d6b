/*
 * Runs before every player build. When the active target's API compatibility level is .NET
 * Standard or .NET Standard 2.0 and a netstandard.dll sits in the Assemblies path, it stops the
 * build with an explanatory exception. Any other compatibility level, or a missing folder or file,
 * lets the build continue untouched.
 */
using System;
using System.IO;
using System.Text;
using UnityEditor;
using UnityEditor.Build;
using UnityEditor.Build.Reporting;

namespace XdeEditor.Core
{
    /// <summary>
    /// A pre build pipeline that prevent building with API .Net Standard 2.0 since it prevent load of some dlls and create mismatch between the game's dlls and the editor's.
    /// </summary>
    class XdePreBuild : IPreprocessBuildWithReport
    {

        /// <summary>
        /// Order 0 places this among other preprocessors according to Unity's ascending
        /// callbackOrder sorting.
        /// </summary>
        public int callbackOrder => 0;

        public void OnPreprocessBuild(BuildReport report)
        {
            AssertNetStandardAbsence();
        }

        private void AssertNetStandardAbsence()
        {
            // The compatibility level is stored per named build target, so it is resolved from the
            // active build target's group.
            var group = NamedBuildTarget.FromBuildTargetGroup(BuildPipeline.GetBuildTargetGroup(EditorUserBuildSettings.activeBuildTarget));

            if ((PlayerSettings.GetApiCompatibilityLevel(group) == ApiCompatibilityLevel.NET_Standard_2_0
                || PlayerSettings.GetApiCompatibilityLevel(group) == ApiCompatibilityLevel.NET_Standard)
                )
            {

                // Builds the expected location, the Assemblies folder plus the platform separator
                // plus "netstandard.dll".
                StringBuilder path = new StringBuilder(RalmeTor.Core.Utils.Assemblies.Path);
                path.Append(Path.DirectorySeparatorChar).Append("netstandard.dll");
                string netStandardPath = path.ToString();

                // Test if the assembly is needed on the scenario found
                if (Directory.Exists(RalmeTor.Core.Utils.Assemblies.Path)
                    && File.Exists(netStandardPath))
                {
                    string issue = "Error building player because script class layout might be incompatible between the editor and the player.";

                    StringBuilder msg = new StringBuilder();
                    msg.Append("The assembly " + netStandardPath + " will prevent the build, raising the following error:\n");
                    msg.Append("'" + issue + "'\n.");
                    msg.Append("You can solve the error by either:\n");
                    msg.Append("- Removing it\n");
                    msg.Append("- Change the API Compatibility Level to .Net Framework in the Project Settings > Player\n");
                    
                    // Throwing from OnPreprocessBuild stops the build and reports this message,
                    // which names the file and the two ways around the error.
                    throw new Exception(msg.ToString());
                }
            }
        }
    }
}
