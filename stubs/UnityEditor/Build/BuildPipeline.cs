// Stand-in for the Unity editor: BuildPipeline and build settings (a build writes the player folder layout and runs the build hooks; nothing is compiled).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEditor.Build;
using UnityEditor.Build.Reporting;
using UnityEditor.Callbacks;
using UnityEngine;

namespace UnityEditor
{
    public enum BuildTarget
    {
        StandaloneOSX = 2, StandaloneWindows = 5, iOS = 9, Android = 13, StandaloneWindows64 = 19, WebGL = 20, WSAPlayer = 21,
        StandaloneLinux64 = 24, PS4 = 31, XboxOne = 33, tvOS = 37, Switch = 38, NoTarget = -2
    }

    public enum BuildTargetGroup { Unknown = 0, Standalone = 1, iOS = 4, Android = 7, WebGL = 13, WSA = 14, PS4 = 19, XboxOne = 21, tvOS = 25, Switch = 27 }
    public enum ScriptingImplementation { Mono2x = 0, IL2CPP = 1, WinRTDotNET = 2 }
    public enum ApiCompatibilityLevel { NET_4_6 = 3, NET_Standard_2_0 = 6, NET_Standard = 6 }

    public struct BuildPlayerOptions
    {
        public string[] scenes { get; set; }
        public string locationPathName { get; set; }
        public BuildTarget target { get; set; }
    }

    public class EditorBuildSettingsScene
    {
        public bool enabled { get; set; }
        public string path { get; set; }

        public EditorBuildSettingsScene(string path, bool enable)
        {
            this.path = path;
            enabled = enable;
        }
    }

    public class EditorBuildSettings
    {
        public static EditorBuildSettingsScene[] scenes { get; set; } = new EditorBuildSettingsScene[0];
    }

    public class EditorUserBuildSettings
    {
        /// <summary>
        /// Here activeBuildTarget can be set and starts as StandaloneLinux64 whatever the project.
        /// In Unity it is read-only and changes only through
        /// EditorUserBuildSettings.SwitchActiveBuildTarget.
        /// </summary>
        public static BuildTarget activeBuildTarget { get; set; } = BuildTarget.StandaloneLinux64;
        public static BuildTarget selectedStandaloneTarget { get; set; } = BuildTarget.StandaloneLinux64;
    }

    // Player settings kept as data for this run.
    public sealed class PlayerSettings
    {
        public static ColorSpace colorSpace { get; set; } = ColorSpace.Gamma;
        public static StereoRenderingPath stereoRenderingPath { get; set; } = StereoRenderingPath.MultiPass;

        /// <summary>
        /// Gives Mono2x for every target here, unlike Unity, which returns the scripting backend
        /// set for that target.
        /// </summary>
        public static ScriptingImplementation GetScriptingBackend(NamedBuildTarget buildTarget) => ScriptingImplementation.Mono2x;
        /// <summary>
        /// Gives NET_Standard_2_0 for every target here, unlike Unity, which returns the level set
        /// for that target.
        /// </summary>
        public static ApiCompatibilityLevel GetApiCompatibilityLevel(NamedBuildTarget buildTarget) => ApiCompatibilityLevel.NET_Standard_2_0;
    }

    public class BuildPipeline
    {
        public static BuildTargetGroup GetBuildTargetGroup(BuildTarget platform)
        {
            switch (platform)
            {
                case BuildTarget.StandaloneOSX: case BuildTarget.StandaloneWindows: case BuildTarget.StandaloneWindows64: case BuildTarget.StandaloneLinux64: return BuildTargetGroup.Standalone;
                case BuildTarget.Android: return BuildTargetGroup.Android;
                case BuildTarget.iOS: return BuildTargetGroup.iOS;
                case BuildTarget.WebGL: return BuildTargetGroup.WebGL;
                case BuildTarget.WSAPlayer: return BuildTargetGroup.WSA;
                // PS4, XboxOne, tvOS and Switch fall through to Unknown here, although the enum
                // has groups for them. Unity maps each of these to its own group.
                default: return BuildTargetGroup.Unknown;
            }
        }

        // Runs the pre-build hooks, writes the player (a stub executable and its <name>_Data folder with Plugins, the scripts in
        // Managed and StreamingAssets), then runs the [PostProcessBuild] methods in their order.
        public static BuildReport BuildPlayer(BuildPlayerOptions buildPlayerOptions)
        {
            var report = new BuildReport();
            string location = buildPlayerOptions.locationPathName;
            report.Summary.outputPath = location;
            report.Summary.platform = buildPlayerOptions.target;
            if (string.IsNullOrEmpty(location))
            {
                Debug.LogError("Build failed: no location given for the player");
                report.Summary.result = BuildResult.Failed;
                return report;
            }
            foreach (IPreprocessBuildWithReport hook in EditorReflection.AllTypes()
                         .Where(t => typeof(IPreprocessBuildWithReport).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface)
                         .Select(t => (IPreprocessBuildWithReport)Activator.CreateInstance(t, true))
                         .OrderBy(h => h.callbackOrder))
                hook.OnPreprocessBuild(report);

            string folder = Path.GetDirectoryName(Path.GetFullPath(location));
            string name = Path.GetFileNameWithoutExtension(location);
            string data = Path.Combine(folder, name + "_Data");
            bool windows = buildPlayerOptions.target == BuildTarget.StandaloneWindows || buildPlayerOptions.target == BuildTarget.StandaloneWindows64;
            Directory.CreateDirectory(Path.Combine(data, "Plugins", windows ? "x86_64" : ""));
            Directory.CreateDirectory(Path.Combine(data, "Managed"));
            // the player's scripts in Managed (here the editor's build of them: one assembly for both)
            Assembly scripts = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "Assembly-CSharp");
            if (scripts != null) File.Copy(scripts.Location, Path.Combine(data, "Managed", "Assembly-CSharp.dll"), true);
            // Nothing is compiled: the player file is a shell script that only echoes its name and
            // scenes. Unity writes a real executable built from the scenes.
            File.WriteAllText(location, "#!/bin/sh\necho \"" + name + ": player built by the Unity editor stand-in (scenes: "
                + string.Join(", ", buildPlayerOptions.scenes ?? new string[0]) + ")\"\n");
            string streaming = Path.Combine(AssetDatabase.FullPath("Assets"), "StreamingAssets");
            if (Directory.Exists(streaming)) FileUtil.CopyFileOrDirectory(streaming, Path.Combine(data, "StreamingAssets"));

            foreach (var hook in EditorReflection.StaticMethodsWith<PostProcessBuildAttribute>().OrderBy(h => h.attribute.callbackOrder))
                EditorReflection.Invoke(hook.method, null, new object[] { buildPlayerOptions.target, location });
            report.Summary.result = BuildResult.Succeeded;
            return report;
        }
    }
}

namespace UnityEditor.Build
{
    public interface IOrderedCallback
    {
        int callbackOrder { get; }
    }

    public interface IPreprocessBuildWithReport : IOrderedCallback
    {
        void OnPreprocessBuild(Reporting.BuildReport report);
    }

    public struct NamedBuildTarget
    {
        public string TargetName { get; }
        NamedBuildTarget(string name) { TargetName = name; }

        public static readonly NamedBuildTarget Standalone = new NamedBuildTarget("Standalone");

        public static NamedBuildTarget FromBuildTargetGroup(BuildTargetGroup buildTargetGroup) => new NamedBuildTarget(buildTargetGroup.ToString());
    }
}

namespace UnityEditor.Build.Reporting
{
    public enum BuildResult { Unknown = 0, Succeeded = 1, Failed = 2, Cancelled = 3 }

    public struct BuildSummary
    {
        public BuildResult result { get; internal set; }
        public string outputPath { get; internal set; }
        public BuildTarget platform { get; internal set; }
    }

    public sealed class BuildReport : UnityEngine.Object
    {
        BuildSummary m_Summary;
        public BuildSummary summary => m_Summary;
        internal ref BuildSummary Summary => ref m_Summary;
    }
}
