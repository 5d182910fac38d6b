using System;
using System.Text;
using System.IO;
using UnityEditor;
using System.Collections.Generic;

namespace xde.unity.editor
{
    public class XdeAbout
    {

        /// <summary>
        /// Fills nameVersion with one key per file. A later file with the same key overwrites an
        /// earlier one. Any exception while reading a version stores "unknown".
        /// </summary>
        public static void GetVersions(ref SortedDictionary<string, string> nameVersion, string[] files, string prefix, string suffix, string additonalSuffix )
        {
            int removedFirst = prefix.Length;
            int removedLast = suffix.Length;
            foreach( string file in files )
            {
                string basename = Path.GetFileNameWithoutExtension(file);
                string removeFirst = basename.Substring(removedFirst, basename.Length - removedFirst);
                // With prefix "octopcl" and suffix "_sdk", octopcl_foo_sdk becomes _foo. The bare
                // octopcl_sdk leaves only "_sdk", which is not longer than the suffix, so it is
                // listed as core.
                string removeSecondAndLast = removeFirst.Length > removedLast ? removeFirst.Substring( 0, removeFirst.Length - removedLast ) : "core" ;
                string key = removeSecondAndLast + additonalSuffix;
                try
                {
                    nameVersion[key] = XdeVersion.GetAssemblyVersionAsString( file ).ToString();
                }
                catch (System.Exception)
                {
                    nameVersion[key] = "unknown" ;
                }
            }
        }

        public static void DisplayAboutWindow()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("Using Octopcl Version: "+ XdeVersion.GetRaw() );
            builder.AppendLine(XdeVersion.GetCopyright());




            builder.AppendLine("Found plugins:");

            // SortedDictionary keeps the plugin lines in alphabetical key order.
            SortedDictionary<string, string> nameVersion = new SortedDictionary<string, string>();

            string[] unity = Directory.GetFiles(Assemblies.Path, "octopcl*sdk.dll");

            GetVersions(ref nameVersion, unity , "octopcl", "_sdk", "");

            // WSA DLLs get the "-wsa" key suffix, so they are listed next to, not over, the
            // desktop entries.
            string wsa = Assemblies.Path + "/WSA";
            if (Directory.Exists(wsa))
            {
                string[] uwp = Directory.GetFiles(wsa, "octopcl*sdk.dll");
                GetVersions(ref nameVersion, uwp, "octopcl", "_sdk", "-wsa");
            }

            foreach (KeyValuePair<string, string> pair in nameVersion)
            {
                // Each plugin is written as a tab-indented key, two tabs, then its version.
                builder.Append("\t").Append(pair.Key.ToString());
                builder.Append("\t\t");
                builder.Append(pair.Value).Append("\n");
            }
            EditorUtility.DisplayDialog("About XDE", builder.ToString(), "ok");
        }

        /// <summary>
        /// Shows fixed help text describing the editor menu commands.
        /// </summary>
        public static void DisplayHelpWindow()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("`About` :\n Displays the version of the assemblies in the unity project");
            builder.AppendLine("\n");
            builder.AppendLine("`Create Settings` :\n Create resource files where you can paths for import/export");
            builder.AppendLine("\n");
            builder.AppendLine("`Update c++ [&& c# SDK]`:\n Lists all the dll [and assemblies] you have in unity and replaces them with the version in specified build folder");
            builder.AppendLine("`Import c++ && c# SDK`:\n Copy all the assemblies and dll in your * Release * build folder in unity iff the meta file is provided");
            builder.AppendLine("\n");
            builder.AppendLine("`Export scripts`:\n Export the content of Assets/$scriptDir to octopcl c++ sources dir  (overwrite existing files!)");

            EditorUtility.DisplayDialog("Help", builder.ToString(), "ok");
        }
    }
}
