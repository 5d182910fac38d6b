/*
 * Builds the directory where managed assemblies are looked up, choosing a player layout or an
 * editor layout. The result always ends with a directory separator, so callers append a file name
 * directly.
 */
using System.IO;
using System.Text;

using UnityEngine;

namespace xde.unity.editor
{
  public class Assemblies
  {
    public static string Path
    {
      get
      {
        StringBuilder path = new StringBuilder();
        // A player keeps assemblies in Managed beside the data path. The editor uses
        // bin/assemblies under the folder Root.Path finds, resolved against the working directory.
        if (!UnityEngine.Application.isEditor)
        {
          path.Append(UnityEngine.Application.dataPath);
          path.Append(System.IO.Path.DirectorySeparatorChar);
          path.Append("Managed");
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
          path.Append("assemblies");
          path.Append(System.IO.Path.DirectorySeparatorChar);
        }

        return path.ToString();
      }
    }

  }
}
