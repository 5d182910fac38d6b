/*
 * Reads version data from assemblies under Assemblies.Path and checks it against required
 * versions. Get, GetRaw and GetCopyright read the file version info of xsm_sdk_cs.dll through
 * GetGenericFileVersionInfo. That method logs and rethrows when the file is missing, and each
 * caller catches this and returns a fallback. The Require methods compare a found version with a
 * reference through a CompareOperation and log an error on mismatch instead of throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace RalmeTor.Core.Utils {
    public class XdeVersion {

        public delegate bool CompareDelegate (System.Version x, System.Version y);

        /// <summary>
        /// Pairs a comparison with its symbol so that failure messages can print the operator, for
        /// example "XDE required: &gt;=" followed by the reference version.
        /// </summary>
        public struct CompareOperation {
            public CompareDelegate del;
            public string name;
            public CompareOperation(CompareDelegate op, string n) {
                del = op;
                name = n;
            }
        }

        /// <summary>
        /// Each operation wraps System.Version.CompareTo, which orders by major, minor, build and
        /// then revision.
        /// </summary>
        public static CompareOperation Less = new CompareOperation(
                new CompareDelegate(delegate(System.Version x, System.Version y) { return x.CompareTo(y) < 0; }),
                "<");
        public static CompareOperation LessOrEqual = new CompareOperation(
                new CompareDelegate(delegate(System.Version x, System.Version y) { return x.CompareTo(y) <= 0; }),
                "<=");
        public static CompareOperation Equal = new CompareOperation(
                new CompareDelegate(delegate(System.Version x, System.Version y) { return x.CompareTo(y) == 0; }),
                "==");
        public static CompareOperation Greater = new CompareOperation(
                new CompareDelegate(delegate(System.Version x, System.Version y) { return x.CompareTo(y) > 0; }),
                ">");
        public static CompareOperation GreaterOrEqual = new CompareOperation(
                new CompareDelegate(delegate(System.Version x, System.Version y) { return x.CompareTo(y) >= 0; }),
                ">=");

        /////////////////////////////////////////////////////////////////////////

        public static Version Get() {
            // Only the part before the first '-' is parsed, so a file version of the form
            // major.minor.build-tag gives major.minor.build. A missing DLL gives 0.0, after
            // GetGenericFileVersionInfo has logged the error.
            try {
                return new Version(GetGenericFileVersionInfo("xsm_sdk_cs.dll").FileVersion.Split('-')[0]);
            } catch (FileNotFoundException) {
                return new Version("0.0");
            }
        }

        /// Get the XDE version tag usable as input for the constructor of Version if it contains no '-'
        /// Normally, xde-1.0.3, therefore Get() and GetRaw() return identical values.
        public static string GetRaw() {
            try {
                return GetGenericFileVersionInfo("xsm_sdk_cs.dll").FileVersion;
            }
            catch (FileNotFoundException) {
                return "0.0";
            }
        }

        public static string GetCopyright() {
            try {
                return GetGenericFileVersionInfo("xsm_sdk_cs.dll").LegalCopyright;
            } catch (FileNotFoundException) {
                return "";
            }
        }

        /// <summary>
        /// The Version constructor parses the string and needs at least major.minor.
        /// </summary>
        public static void RequireXde(CompareOperation op, string refVersion) {
            RequireXde(op, new Version(refVersion));
        }
        /// <summary>
        /// Logs an error when the installed version fails the comparison, and neither throws nor
        /// returns a result. A missing DLL compares as 0.0.
        /// </summary>
        public static void RequireXde(CompareOperation op, Version refVersion) {
            Version xde_version = Get();

            if (!op.del(xde_version, refVersion)) {
                UnityEngine.Debug.LogError("XDE required: " +op.name+ refVersion + " (current:" + xde_version + ")");
            }
        }

        public static System.Version GetAssemblyVersion(string assemblyName) {
            return new Version(GetAssemblyVersionAsString(assemblyName));
        }

        /// <summary>
        /// A missing file is logged twice: once in GetGenericFileVersionInfo and once here.
        /// </summary>
        public static string GetAssemblyVersionAsString(string assemblyName) {
            try {
                return GetGenericFileVersionInfo(assemblyName).FileVersion.Split('-')[0];
            } catch (FileNotFoundException) {
                UnityEngine.Debug.LogError("Assembly " + assemblyName + " was not found");
                return "0.0";
            }
        }

        /// <summary>
        /// Only checks that the file can be read as an assembly name. The name is appended directly
        /// to Assemblies.Path.
        /// </summary>
        public static void RequireAssembly(string assemblyName) {
            string path = Assemblies.Path + assemblyName;
            try {
                System.Reflection.AssemblyName.GetAssemblyName(path);
            }
            catch (FileNotFoundException) {
                UnityEngine.Debug.LogError("Assembly " + path + " was not found");
            }
        }

        /** Check that the assembly assemblyName is present with the correct version
         * with respect to the comparison operator op and the reference version. 
         * If not, print an error message and return false. 
         * Otherwise return true.
         */
        public static bool RequireAssembly(string assemblyName, CompareOperation op, Version refVersion) {
            string path = Assemblies.Path + assemblyName;
            try {
                // Uses the assembly version from the metadata, not the file version that Get
                // reads, so the two checks can see different numbers.
                System.Version assemblyVersion = System.Reflection.AssemblyName.GetAssemblyName(path).Version;
                if (!op.del(assemblyVersion, refVersion)) {
                    UnityEngine.Debug.LogError("Required: " + assemblyName +  op.name + refVersion + " (found:" + assemblyVersion + ")");
                    return false;
                }
                return true;
            }
            catch (FileNotFoundException) {
                UnityEngine.Debug.LogError("Assembly " + path + " was not found");
            }
            return false;
        }


        /// <summary>
        /// The bool returned by the overload it calls is discarded, so the logged error is the only
        /// sign of a mismatch.
        /// </summary>
        public static void RequireAssembly(string assemblyName, CompareOperation op, string refVersion) {
            RequireAssembly(assemblyName, op, new Version(refVersion));
        }

        /**
         * Returns the FileVersionInfo for the file named assemblyName. 
         * If assemblyName is not a rooted path, the file to open is relative to the Assemblies path.
         */
        private static FileVersionInfo GetGenericFileVersionInfo(string assemblyName) {
            // A rooted path is used as given, and any other name is appended to Assemblies.Path.
            string path = System.IO.Path.IsPathRooted(assemblyName) ? assemblyName : Assemblies.Path + assemblyName;

            try {
                return FileVersionInfo.GetVersionInfo(path);
            }
            catch (FileNotFoundException e) {
                UnityEngine.Debug.LogError("Assembly " + path + " was not found, impossible to know the xde version");
                throw e;
            }     
        }
    }
}
