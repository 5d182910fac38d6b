using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

namespace xde.unity.editor
{
  public class XdeAbout
  {
    /// <summary>
    /// Strips the prefix, then the suffix, from each base name. With prefix "jointaxis" and suffix
    /// "_sdk", "jointaxis_physics_sdk" becomes "_physics_sdk" and then "_physics". A name made only
    /// of prefix and suffix leaves "_sdk", which is not longer than the suffix and so maps to
    /// "core". A repeated key overwrites the earlier entry.
    /// </summary>
    public static void GetVersions(
        ref System.Collections.Generic.SortedDictionary<string, string> nameVersion,
          string[] files, string prefix, string suffix, string additonalSuffix)
    {
      int prefixLength = prefix.Length;
      int suffixLength = suffix.Length;
      foreach (string file in files)
      {
        string baseName = Path.GetFileNameWithoutExtension(file);
        string moduleName = baseName.Substring(prefixLength, baseName.Length - prefixLength);
        string namespaceName = (moduleName.Length > suffixLength) ? moduleName.Substring(0, moduleName.Length - suffixLength) : "core" ;

        // Add a possible additionnal suffix -e.g. -wsa-
        namespaceName += additonalSuffix;

        // A missing file already yields 0.0 inside GetAssemblyVersion. Any other exception, such
        // as an unparsable version string, lands here as "unknown".
        try {
          nameVersion[namespaceName] = XdeVersion.GetAssemblyVersion(file).ToString();
        } catch (Exception) {
          nameVersion[namespaceName] = "unknown" ;
        }
      }
    }

    public static void DisplayAboutWindow()
    {
      StringBuilder versionStr = new StringBuilder();
      versionStr.AppendLine("Using JointAxis Version: " + XdeVersion.GetRaw());
      versionStr.AppendLine(XdeVersion.GetCopyright());

      SortedDictionary<string, string> nameVersion = new SortedDictionary<string, string>();

      string[] files = Directory.GetFiles(Assemblies.Path, "jointaxis*sdk.dll");
      GetVersions(ref nameVersion,files, "jointaxis", "_sdk", "");

      // optional for wsa builds
      string path = Assemblies.Path + "/WSA";
      // WSA entries get "-wsa" appended so they don't overwrite the same module from the main
      // folder.
      if (Directory.Exists(path)) {
        string[] filesWSADll = Directory.GetFiles(path, "jointaxis*sdk.dll");
        GetVersions(ref nameVersion,filesWSADll, "jointaxis", "_sdk", "-wsa");
      }

      if (nameVersion.Count > 0)
        versionStr.AppendLine("Found plugins:");
      foreach (var namespaceVersion in nameVersion)
      {
        versionStr.Append("\t").Append(namespaceVersion.Key.ToString());
        versionStr.Append("\t\t");
        versionStr.Append(namespaceVersion.Value).Append("\n");
      }

      UnityEditor.EditorUtility.DisplayDialog("About XDE", versionStr.ToString(), "ok");
    }
  }
}
