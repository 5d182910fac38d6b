/*
 * Runs after each player build and copies the Stereo folder from Root.Path into the build's data
 * folder under XDE/Stereo. Android, WSA and WebGL builds are skipped. If the source folder is
 * missing, it logs an error instead of copying.
 */
using System.IO;

using UnityEngine;
using UnityEditor;
using UnityEditor.Callbacks;
using RalmeTor.Core.Utils;

namespace RalmeTor.Core.build {

public class StereoPostBuild 
{
    [PostProcessBuildAttribute]
    public static void OnPostProcessBuild(BuildTarget target, string path) 
    {
        if(target == BuildTarget.Android) {
            return;
        }

        if(target == BuildTarget.WSAPlayer) {
            return;
        }

        if(target == BuildTarget.WebGL) {
            return;
        }
        

        // get local path (from %CUR%/MyApp.exe to %CUR%/MyApp_Data)
        string folder;
        string srcFolder;
        char slash = Path.DirectorySeparatorChar;

        // Linux cuts the path at its last dot, while other targets drop the last four characters.
        // For example, "C:/b/MyApp.exe" becomes "C:/b/MyApp_Data/".
        if (target == BuildTarget.StandaloneLinux64)
        {
            string rawFolder = path.Substring(0, path.LastIndexOf('.'));
            folder = rawFolder + "_Data" + slash;
        }
        else
        {
            string rawFolder = path.Substring(0, path.Length - 4);
            folder = rawFolder + "_Data" + slash;
        }     



        
        folder = folder + "XDE" + slash;
        // Creates the XDE parent folder first, so the copy below has a destination parent that
        // exists.
        Directory.CreateDirectory(folder);
        folder = folder + "Stereo";

        srcFolder = Root.Path;
        srcFolder = srcFolder + slash + "Stereo";
        // we must get fuul path w/ standard linux separator
        srcFolder = System.IO.Path.GetFullPath(srcFolder.Replace("\\", "/"));

        if (Directory.Exists(Root.Path) && Directory.Exists(srcFolder))
        {
            Debug.Log("copy stereo shader from '" + srcFolder + "' to '" + folder + "'");
            // An existing Stereo folder is replaced as a whole, so files left over from an earlier
            // copy do not stay behind.
            if(Directory.Exists(folder)) {
                // delete target content before copy
                FileUtil.ReplaceDirectory(srcFolder, folder);
            } else {
                // nothing, just copy
                FileUtil.CopyFileOrDirectory(srcFolder, folder);
            }
        } else {
            Debug.LogError("Cannot copy the folder containing the stereo shaders since the source folder '" + srcFolder + "' is missing.");
        }
    }
}

}//namespace
