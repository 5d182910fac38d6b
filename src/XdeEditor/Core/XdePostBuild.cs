/*
 * After a standalone Windows or Linux 64-bit Mono build, copies the server executables from the
 * plugins folder into the build's Plugins folder, along with a set of shared libraries on Linux.
 * It does nothing unless the copyServersInBuild setting is on, and it skips WebGL, IL2CPP and all
 * other targets. Files already present in the build are left as they are.
 */
using System.IO;
using UnityEditor;
using UnityEditor.Callbacks;
using UnityEngine;
using RalmeTor.Core.Utils;

namespace XdeEditor.Core
{
    public class XdePostBuild
    {

        static string[] serverNames = new string[]
        {
             "run_server",
             "run_art_server",
             "run_leapmotion_server",
             "run_moticon_server",
             "run_openvr_server",
             "run_optitrack_server",
             "run_xsens_server"
        };

        static string[] symbLinks = new string[]
        {
            "libwebsockets.so.15",
            "libzmq.so.4.2.2",
            "libzmq.so.5.1.2",
            "libtbb.so.2",
            "libtbbmalloc.so.2",
            "libcurl.so.4",
            "libcurl.so.4.6.0"
        };

        /// <summary>
        /// Order 1 runs this callback after build callbacks with a lower order.
        /// </summary>
        [PostProcessBuild(1)]
        public static void OnPostprocessBuild(BuildTarget target, string path)
        {
            if (!XsmEditorSettings.EditorSettings.copyServersInBuild)
                return;

            if (target == BuildTarget.WebGL)
                return;

            if(PlayerSettings.GetScriptingBackend(UnityEditor.Build.NamedBuildTarget.FromBuildTargetGroup(BuildPipeline.GetBuildTargetGroup(target))) == ScriptingImplementation.IL2CPP)
                return;

            string buildFolder = Path.GetDirectoryName(path);
            string buildName;
            string ext = "";
            // For example, C:/out/Game.exe gives buildName Game and the folder
            // C:/out/Game_Data/Plugins/x86_64, while /out/Game.x86_64 on Linux gives
            // /out/Game_Data/Plugins.
            if (target == BuildTarget.StandaloneLinux64)
            {
                buildName = path.Substring(path.LastIndexOf('/') + 1).Replace(".x86_64", "");
            }
            else
            {
                if (target != BuildTarget.StandaloneWindows && target != BuildTarget.StandaloneWindows64)
                    return;
                ext = ".exe";
                buildName = path.Substring(path.LastIndexOf('/') + 1).Replace(".exe", "");
            }

            string x86_64 = target == BuildTarget.StandaloneLinux64 ? "" : "/x86_64";

            string pathToPlugins = buildFolder + "/" + buildName + "_Data/Plugins" + x86_64;

            // File names are appended to this path directly, so it has to end with a separator.
            string pluginsPath = Plugins.Path;
            foreach (string serverName in serverNames)
            {
                // Windows servers carry the .exe extension; Linux ones have no extension.
                string serverNameWithTarget = serverName + ext;
                string originalServerPath = pluginsPath + serverNameWithTarget;
                string copyServerPath = pathToPlugins + "/" + serverNameWithTarget;
                if (File.Exists(originalServerPath) && !File.Exists(copyServerPath))
                    File.Copy(originalServerPath, copyServerPath);
            }

            // File.Copy writes the file contents, so the build gets regular files under these
            // names even where the plugins folder holds links.
            if (target == BuildTarget.StandaloneLinux64)
            {
                // handle symb links
                foreach (string linkName in symbLinks)
                {
                    string originalServerPath = pluginsPath + linkName;
                    string copyServerPath = pathToPlugins + "/" + linkName;
                    if (File.Exists(originalServerPath) && !File.Exists(copyServerPath))
                        File.Copy(originalServerPath, copyServerPath);
                }
            }
        }

    }
}
