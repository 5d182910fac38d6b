using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace LicenseManager.Core {
    /// <summary>
    /// Maps DLL file names to the paths they were loaded from in this process, and loads a DLL from
    /// a folder when it is not loaded yet.
    /// </summary>
    public static class DllPathResolver {
        // Lock object for thread-safe cache operations
        private static readonly object _cacheLock = new object();
        /// <summary>
        /// Resolved cache: key = DLL file name e.g. "yf_mlr.dll", value = loaded DLL file path e.g. "C:\Program\Bin\yf_mlr.dll"
        /// Rebuilt on calls; file names are unique within the process.
        /// </summary>
        private static Dictionary<string, string> _dllFullPathByFileName;

        [DllImport("psapi.dll")]
        private static extern bool EnumProcessModules(IntPtr hProcess, IntPtr[] lphModule, int cb, out int lpcbNeeded);

        [DllImport("psapi.dll", CharSet = CharSet.Auto)]
        private static extern int GetModuleFileNameEx(IntPtr hProcess, IntPtr hModule, StringBuilder lpFilename, int nSize);

        /// <summary>
        /// To load dll and resolves DLL path with: p_directory, already loaded DLLs (by filename). Try to load from directory else return null.
        /// </summary>
        public static string GetDllFullPath(string p_dllName, string p_directory = "") {
            if (string.IsNullOrWhiteSpace(p_dllName))
                return null;

            string fileName = Path.GetFileName(p_dllName);
            if (string.IsNullOrEmpty(fileName) || !fileName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                return null;

            EnsureCacheInitialized();
            // The dictionary already ignores case. Lowercasing only normalises the key.
            var key = fileName.ToLowerInvariant();

            // Lock for thread-safe cache access and potential cache refresh
            lock (_cacheLock) {
                // Try to get from cache
                string fromCache = _dllFullPathByFileName.TryGetValue(key, out string path) ? path : null;                
                // Let's test if we can fine the dll withthe predefine rule
                string fullPath = null;
                // A name already in the cache is returned as is, and p_directory is ignored. A DLL
                // already loaded from elsewhere always takes priority.
                if (fromCache == null) {
                    // not found, let's see in the expect directory
                    fullPath = Path.Combine(p_directory, p_dllName);
                    // Check if the file exists, try to load it
                    if (File.Exists(fullPath)) {
                        // The cache is rebuilt after loading so later lookups find the new module
                        // by its loaded path.
                        NativeDllLoader.LoadNativeDll(fullPath);
                        RefreshCache();
                        return fullPath;
                    }
                    else {
                        LogFile.WriteError($"File not found: {fullPath}");
                        return null;
                    }
                }

                return fromCache;
            }
        }

        /// <summary>
        /// Rebuilds the internal cache with currently loaded DLL paths. Call after loading new DLLs so GetDllFullPath finds them.
        /// </summary>
        public static void RefreshCache() {
            lock (_cacheLock) {
                _dllFullPathByFileName = BuildLoadedDllCache();
            }
        }

        public static void LogManagedDlls() {
            LogFile.Write("=== Managed DLLs (Assemblies) ===");
            Assembly[] assemblies;
            try {
                assemblies = AppDomain.CurrentDomain.GetAssemblies();
            }
            catch (Exception ex) {
                LogFile.WriteError($"Failed to get managed assemblies: {ex.Message}");
                return;
            }

            foreach (var asm in assemblies) {
                if (asm == null)
                    continue;

                string name = "<unknown>";
                try { name = asm.GetName().Name; } catch { /* best-effort */ }

                // Dynamic assemblies have no Location
                if (asm.IsDynamic) {
                    LogFile.Write($"{name} \n <dynamic assembly>");
                    continue;
                }

                try {
                    var location = asm.Location;
                    if (string.IsNullOrEmpty(location)) location = "<no location>";
                    LogFile.Write($"{name} \n {location}");
                }
                catch (NotSupportedException) {
                    LogFile.Write($"{name} \n <location not supported>");
                }
                catch (Exception ex) {
                    LogFile.Write($"{name} \n <error: {ex.GetType().Name}>");
                }
            }
        }

        public static void LogNativeDlls() {
            LogFile.Write("=== Native DLLs (Windows process modules) ===");

            foreach (var path in EnumerateNativeModulePaths()) {
                LogFile.Write(path);
            }
        }

        public static void LogAllLoadedDlls() {
            LogManagedDlls();
            LogNativeDlls();
        }

        /// <summary>Ensures the resolved cache is built if empty.</summary>
        private static void EnsureCacheInitialized() {
            lock (_cacheLock) {
                // An empty dictionary is treated as unbuilt, so a process where no modules could
                // be listed tries the scan again on each call.
                if (_dllFullPathByFileName != null && _dllFullPathByFileName.Count > 0)
                    return;
                _dllFullPathByFileName = BuildLoadedDllCache();
            }
        }

        private static Dictionary<string, string> BuildLoadedDllCache() {
            var cache = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            // Native modules are added before managed assemblies, so for a name present in both,
            // the native module's path is kept.
            foreach (string path in EnumerateNativeModulePaths()) {
                if (string.IsNullOrWhiteSpace(path)) continue;
                var file = Path.GetFileName(path);
                if (string.IsNullOrEmpty(file)) continue;
                // First path wins for duplicate names
                if (!cache.ContainsKey(file))
                    cache[file] = path;
            }

            try {
                foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies()) {
                    if (asm == null || asm.IsDynamic) continue;

                    string location;
                    try {
                        location = asm.Location;
                    }
                    catch {
                        continue;
                    }

                    if (string.IsNullOrEmpty(location)) continue;
                    var file = Path.GetFileName(location);
                    // Only managed assemblies whose file names end in .dll are kept. Executables
                    // are left out.
                    if (string.IsNullOrEmpty(file) || !file.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)) continue;
                    if (!cache.ContainsKey(file))
                        cache[file] = Path.GetFullPath(location);
                }
            }
            catch {
                // Best-effort; native list alone may still be usable
            }

            return cache;
        }

        private static IEnumerable<string> EnumerateNativeModulePaths() {
            Process process;
            try {
                process = Process.GetCurrentProcess();
            }
            catch {
                yield break;
            }

            IntPtr hProcess = process.Handle;
            // At most 4096 module handles are read. If needed reports more, the extra modules are
            // ignored.
            IntPtr[] modules = new IntPtr[4096];

            if (!EnumProcessModules(hProcess, modules, modules.Length * IntPtr.Size, out int needed)) {
                yield break;
            }

            // needed is in bytes, so it is divided by the pointer size. For example, 800 bytes on
            // a 64-bit process gives 100 modules.
            int count = needed / IntPtr.Size;
            var sb = new StringBuilder(2048);

            for (int i = 0; i < count && i < modules.Length; i++) {
                sb.Clear();
                // A name longer than the 2048-character buffer is truncated by
                // GetModuleFileNameEx.
                if (GetModuleFileNameEx(hProcess, modules[i], sb, sb.Capacity) > 0) {
                    yield return sb.ToString();
                }
            }
        }
    }
}
