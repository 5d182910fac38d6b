using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEditor;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Utils;

namespace XdeEditor.Core
{
    public class XdeAbout
    {

        public static void GetVersions(ref SortedDictionary<string, string> nameVersion, string[] files, string prefix, string suffix, string additonalSuffix)
        {
            var prefix_length = prefix.Length;
            var suffix_length = suffix.Length;
            foreach(var fullpathfilename in files)
            {
                var filename = Path.GetFileNameWithoutExtension(fullpathfilename);
                // The prefix is removed by length only, without checking that the name starts with
                // it; for xsm_foo_unity the prefix xsm_ leaves foo_unity.
                var name_without_prefix = prefix.Length > 0 ? filename.Substring(prefix_length, filename.Length - prefix_length) : filename;
                // Continuing the example, foo_unity is longer than _unity, so six characters are
                // cut and the key is foo. A file named xsm_unity leaves unity, which is not longer
                // than the suffix, so its key becomes core. With an empty suffix, any non-empty
                // name is kept whole.
                var name_without_suffix = name_without_prefix.Length > suffix_length ? name_without_prefix.Substring(0, name_without_prefix.Length - suffix_length) : "core";
                var name_key = name_without_suffix + additonalSuffix;
                // Each file gets an entry whatever happens: the parsed version, the legacy string
                // form, or unknown.
                try
                {
                    nameVersion[name_key] = XdeVersion.GetAssemblyVersion(fullpathfilename).ToString();
                }
                catch (System.FormatException)
                {
                    // it means the version is not defined in the expected manner in the AssemblyInfo, so parse with legacy functions
                    nameVersion[name_key] = XdeVersion.GetAssemblyVersionAsString(fullpathfilename).ToString();    
                }
                catch(System.Exception)
                {
                    nameVersion[name_key] = "unknown";
                }
            }
        }
        public static void CreateRoot()
        {
            StringBuilder message = new StringBuilder();

            message.AppendLine("Using XDE Version: " + XdeVersion.GetRaw());
            message.AppendLine(XdeVersion.GetCopyright());
            message.Append("Found plugins:\n");
            var nameVersion = new SortedDictionary<string, string>();

            // get all xsm_*unity.dll
            {
                string[] files = Directory.GetFiles(Assemblies.Path, "xsm*unity.dll");
                GetVersions(ref nameVersion, files, "xsm_", "_unity", "");
            }
            // get all wamp_*cs.dll for WebGL
            string webglpath = Assemblies.Path + "/WebGL";
            if (Directory.Exists(webglpath))
            {
                string[] files = Directory.GetFiles(webglpath, "wamp*cs.dll");
                GetVersions(ref nameVersion, files, "wamp_", "_cs", "-webgl");
            }

            // get all xsm_*unity.dll for UWP
            string uwppath = Assemblies.Path + "/UWP";
            if (Directory.Exists(uwppath))
            {
                string[] files = Directory.GetFiles(uwppath, "xsm*unity.dll");
                GetVersions(ref nameVersion, files, "xsm_", "_unity", "-uwp");
            }
            // get all xsm_studio*.dll
            {
                string[] files = Directory.GetFiles(Assemblies.Path, "xsm_studio*dll");
                // Empty prefix and suffix keep the whole file name as the key.
                GetVersions(ref nameVersion, files, "", "", "");
            }
            // get all xde_*server.dll for windows
            if (Directory.Exists(Plugins.Path))
            {
                string[] files = Directory.GetFiles(Plugins.Path, "xde*server.dll");
                GetVersions(ref nameVersion, files, "xde_", "_server", "-server");
            }
            // get all libxde_*server.so for unix
            if (Directory.Exists(Plugins.Path))
            {
                string[] files = Directory.GetFiles(Plugins.Path, "libxde*server.so");
                GetVersions(ref nameVersion, files, "libxde_", "_server", "-server(unix)");
            }
            // get all libxde_*server.so for Android
            if (Directory.Exists(Plugins.Path + "../Android"))
            {
                string[] files = Directory.GetFiles(Plugins.Path + "../Android", "libxde*server.so");
                GetVersions(ref nameVersion, files, "libxde_", "_server", "-server(android)");
                // This pattern catches names with the variant after server; libxde_server_foo.so
                // gives the key foo-server(android).
                string[] files2 = Directory.GetFiles(Plugins.Path + "../Android", "libxde_server_*.so");
                GetVersions(ref nameVersion, files2, "libxde_server_", "", "-server(android)");
            }

            // SortedDictionary enumerates by key, so the dialog lines come out sorted whatever
            // order the scans ran in.
            foreach(var kv in nameVersion)
            {
                message.Append("\t").Append(kv.Key);
                message.Append("\t\t");
                message.Append(kv.Value).Append("\n");
            }

            EditorUtility.DisplayDialog("About XDE", message.ToString(), "ok");

        }
    }


}
