using System;
using System.IO;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEditor;
using System.Diagnostics;
using System.Reflection;
using Debug = UnityEngine.Debug;

namespace xde.unity.editor
{
    public class XdeVersion
    {

        /// <summary>
        /// Pairs a comparison with its symbol, so a failed requirement can be printed as e.g.
        /// "&gt;= 1.2".
        /// </summary>
        public struct CompareOperation
        {
            public CompareDelegate del;
            public string name;
            public CompareOperation(CompareDelegate op, string n)
            {
                del = op;
                name = n;
            }
        }
        /// <summary>
        /// These operators rely on Version.CompareTo, which compares components as numbers, so
        /// Less(1.2, 1.10) is true because 2 is below 10.
        /// </summary>
        public static CompareOperation Less = new CompareOperation( ( (Version x, Version y ) => { return (x.CompareTo(y) < 0) ; }), "<" );
        public static CompareOperation LessOrEqual = new CompareOperation( ( (Version x, Version y ) => { return (x.CompareTo(y) <= 0) ; }), "<=" );
        public static CompareOperation Equal = new CompareOperation( ( (Version x, Version y ) => { return (x.CompareTo(y) == 0) ; }), "==" );
        public static CompareOperation Greater = new CompareOperation( ( (Version x, Version y ) => { return (x.CompareTo(y) > 0) ; }), ">" );
        public static CompareOperation GreaterOrEqual = new CompareOperation( ( (Version x, Version y ) => { return (x.CompareTo(y) >= 0) ; }), ">=" );
        public delegate bool CompareDelegate(Version x, Version y);
        /// <summary>
        /// Keeps the FileVersion text before the first '-', e.g. 2.3.1-beta parses as 2.3.1. A
        /// missing file gives 0.0, while an unparsable string still throws.
        /// </summary>
        public static Version Get()
        {
            try
            {
                return new Version(GetGenericFileVersionInfo("octopcl_sdk.dll").FileVersion.Split('-')[0]);
            }
            catch (FileNotFoundException)
            {
                return new Version("0.0");
            }
        }
        /// <summary>
        /// Returns the full FileVersion string, suffix included, for display.
        /// </summary>
        public static string GetRaw()
        {
            try
            {
                return GetGenericFileVersionInfo("octopcl_sdk.dll").FileVersion;
            }
            catch (FileNotFoundException)
            {
                return "0.0";
            }

        }
        public static string GetCopyright()
        {
            try
            {
                return GetGenericFileVersionInfo("octopcl_sdk.dll").LegalCopyright;
            }
            catch (FileNotFoundException)
            {
                return "";
            }
        }

        public static Version GetAssemblyVersion(string assemblyName)
        {
            return new Version(GetAssemblyVersionAsString(assemblyName));
        }
        /// <summary>
        /// A missing file is logged here as well as in GetGenericFileVersionInfo, so two log
        /// entries appear, and "0.0" is returned.
        /// </summary>
        public static string GetAssemblyVersionAsString(string assemblyName)
        {
            try
            {
                return GetGenericFileVersionInfo(assemblyName).FileVersion.Split('-')[0];
            }
            catch (FileNotFoundException)
            {
                Debug.LogError("Assembly " + assemblyName + " was not found");
                return "0.0";
            }
        }

        /// <summary>
        /// Informs in the unity log that the dll was not found in the provided dll name or path
        /// </summary>
        /// <param name="assemblyName">the name (not full path) of the assembly.</param>
        public static void RequireAssembly(string assemblyName)
        {
            // Only checks that assembly metadata can be read; the name is discarded and only a
            // missing file is logged.
            string path = Assemblies.Path + assemblyName;
            try
            {
                System.Reflection.AssemblyName.GetAssemblyName(path);
            }
            catch (FileNotFoundException)
            {
                Debug.LogError("Assembly " + path + " was not found");
            }
        }


        /// <summary>
        /// Informs in the unity log the required version is met and return true
        /// or inform the version mismatch and return false
        /// </summary>
        /// <param name="assemblyName">the name (not full path) of the assembly.</param>
        /// <param name="op">the comparison operation</param>
        /// <param name="refVersion">the reference version</param>
        public static bool RequireAssembly(string assemblyName, CompareOperation op, Version refVersion)
        {
            string path = Assemblies.Path + assemblyName;
            try
            {
                // This compares the assembly version from metadata, not the file version used by
                // Get.
                Version assemblyVersion = System.Reflection.AssemblyName.GetAssemblyName(path).Version;
                if (! op.del(assemblyVersion, refVersion))
                {
                    Debug.LogError("Required: " + assemblyName + " " + op.name + " " + refVersion.ToString() + " (found:" + assemblyVersion.ToString() + ")");
                    return false;
                }
                return true;
            }
            catch (FileNotFoundException)
            {
                // A missing file is logged and falls through to return false.
                Debug.LogError("Assembly " + path + " was not found");
            }
            return false;
        }


        /// <summary>
        /// Informs in the unity log whether the required version is met
        /// </summary>
        /// <param name="assemblyName">the name (not full path) of the assembly.</param>
        /// <param name="op">the comparison operation</param>
        /// <param name="refVersion">the reference version as a string</param>
        public static void RequireAssembly(string assemblyName, CompareOperation op, string refVersion)
        {
            // The string is parsed with Version, so malformed text throws before any check. The
            // bool result is dropped.
            RequireAssembly(assemblyName, op, new Version(refVersion));
        }

        private static FileVersionInfo GetGenericFileVersionInfo(string assemblyName)
        {
            // Rooted paths are used as given, and any other name is appended to Assemblies.Path.
            string path = Path.IsPathRooted(assemblyName) ? assemblyName : Assemblies.Path + assemblyName;
            try
            {
                return FileVersionInfo.GetVersionInfo(path);
            }
            catch (FileNotFoundException f)
            {
                Debug.LogError("Assembly " + path + " was not found, impossible to know the xde version");
                // Rethrows after logging, so each caller's FileNotFoundException handler supplies
                // its own fallback.
                throw f;
            }
        }
    }
}
