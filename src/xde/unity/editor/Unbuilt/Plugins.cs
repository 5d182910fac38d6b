/*
 * Locates the native plugin folder. In the editor it probes bin/Plugins under the located root for
 * an x86_64 or x86 subfolder and appends the one found. A player build uses the Plugins folder
 * under the data path instead. CheckDll then tests whether a named library file exists there.
 */
using System.IO;
using System.Text;

using UnityEngine;

namespace xde.unity.editor
{
  public class Plugins
  {
    public const string buildType32 = "x86";
    public const string buildType64 = "x86_64";

    /// <summary>
    /// The 64-bit folder wins when both exist, because it is checked first. If neither exists, this
    /// logs an error and returns an empty string rather than throwing.
    /// </summary>
    public static string GetBuildType()
    {
      StringBuilder pathBuild = new StringBuilder();
      pathBuild.Append(Directory.GetCurrentDirectory());
      pathBuild.Append(System.IO.Path.DirectorySeparatorChar);
      pathBuild.Append(xde.unity.editor.Root.Path);
      pathBuild.Append(System.IO.Path.DirectorySeparatorChar);
      pathBuild.Append("bin");
      pathBuild.Append(System.IO.Path.DirectorySeparatorChar);
      pathBuild.Append("Plugins");
      pathBuild.Append(System.IO.Path.DirectorySeparatorChar);

      // The prefix ends with a separator, so an architecture folder name can be concatenated
      // directly for the existence checks.
      string pluginPathPrefix = pathBuild.ToString();

      if (Directory.Exists(pluginPathPrefix + buildType64))
        return buildType64;
      else if (Directory.Exists(pluginPathPrefix + buildType32))
        return buildType32;

      Debug.LogError("plugins directory does not exists. Did you import XDE unitypackage ?");
      return "";
    }

    public static string Path
    {
      get
      {
        StringBuilder path = new StringBuilder();
        if (!UnityEngine.Application.isEditor)
        {// player build
          path.Append(UnityEngine.Application.dataPath);
          path.Append(System.IO.Path.DirectorySeparatorChar);
          path.Append("Plugins");
          path.Append(System.IO.Path.DirectorySeparatorChar);
        }
        else
        {
          path.Append(Directory.GetCurrentDirectory());
          path.Append(System.IO.Path.DirectorySeparatorChar);
          path.Append(xde.unity.editor.Root.Path);
          path.Append(System.IO.Path.DirectorySeparatorChar);
          path.Append("bin");
          path.Append(System.IO.Path.DirectorySeparatorChar);
          path.Append("Plugins");
          path.Append(System.IO.Path.DirectorySeparatorChar);
          // GetBuildType touches the filesystem, so every read of Path repeats both directory
          // probes.
          path.Append(GetBuildType());
          path.Append(System.IO.Path.DirectorySeparatorChar);
        }

        return path.ToString();
      }
    }

    public static bool CheckDll(string dll_name)
    {
      return File.Exists(Path + System.IO.Path.DirectorySeparatorChar + dll_name + ".dll");
    }
  }
}
