/*
 * Finds the project's XDE folder. It first tries Assets/XDE relative to the working directory,
 * otherwise it searches every subfolder of Assets, and it caches the match in a static field.
 */
using System.IO;
using UnityEngine;

namespace xde.unity.editor
{
  public class Root
  {
    /// XDE folder name. If Not initialized, path isn't valid.
    static string xdeFolder = "Assets" + System.IO.Path.DirectorySeparatorChar + "XDE";

    public static string Path
    {
      get
      {
        // The search reruns only while the cached path is missing on disk. With several matches it
        // logs an error but still uses the first.
        if (!Directory.Exists(xdeFolder))
        {
          string[] files = Directory.GetDirectories("Assets", "XDE", System.IO.SearchOption.AllDirectories);

          if (files.Length < 1)
          {
            UnityEngine.Debug.LogError("No XDE directory found, XDE folder should not be renamed");
            return "";
          }
          if (files.Length > 1)
            UnityEngine.Debug.LogError("More than one XDE directory found, please clean up your Asset folder");

          xdeFolder = files[0];
        }

        return xdeFolder;
      }
    }
  }
}
