/*
 * Wraps each native licence-manager entry point in a public method. Each method verifies the
 * library file again on every call and only then calls through to it. A failed check is logged.
 * Methods with an int result then return -1, and InitLicenseManager and DestroyManager simply skip
 * the native call.
 */
using System;
using System.Runtime.InteropServices;

namespace LicenseManager.Core
{
    /// <summary>
    /// Binds the licence manager operations to the LSLicenseManager native library (Cdecl, UTF-16
    /// strings). As for the product licences, the library is called only once its file passes the
    /// signature check; otherwise every call returns -1 without touching it.
    /// </summary>
    internal class LicenseManagerWrapper
    {
        /// <summary>
        /// The file name checked for a signature includes the extension. The DllImport attributes
        /// give the name without one and let the runtime add it.
        /// </summary>
        private const string LIBRARY_FILE = "LSLicenseManager.dll";

        [DllImport("LSLicenseManager", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSLicenseManager_Init")]
        private static extern int InternalInit();

        [DllImport("LSLicenseManager", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSLicenseManager_SetPluginsPath")]
        private static extern int InternalSetPluginsPath(string p_path);

        [DllImport("LSLicenseManager", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSLicenseManager_RegisterLicense")]
        private static extern int InternalRegisterLicense(string p_licenseName);

        [DllImport("LSLicenseManager", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSLicenseManager_RegisterAndInitLicense")]
        private static extern int InternalRegisterAndInitLicense(string p_licenseName);

        [DllImport("LSLicenseManager", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSLicenseManager_InitLicenses")]
        private static extern int InternalInitLicenses();

        /// <summary>
        /// MarshalAs I1 passes the bool as a single byte instead of the default four-byte Win32
        /// BOOL.
        /// </summary>
        [DllImport("LSLicenseManager", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSLicenseManager_SaveLicenseSettings")]
        private static extern int InternalSaveLicenseSettings(LicenseBase.LicenseSettings p_settings, [MarshalAs(UnmanagedType.I1)] bool p_allUsers);

        [DllImport("LSLicenseManager", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSLicenseManager_ReleaseLicense")]
        private static extern int InternalReleaseLicense(string p_licenseName);

        [DllImport("LSLicenseManager", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSLicenseManager_ReleaseLicenses")]
        private static extern int InternalReleaseLicenses();

        [DllImport("LSLicenseManager", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSLicenseManager_Destroy")]
        private static extern void InternalDestroy();

        /// <summary>
        /// Runs on every public call, so a library file replaced after start-up is caught at its
        /// next use.
        /// </summary>
        private static bool ControlLibraryCheckSignature()
        {
            if (CheckSignature.Verify(LIBRARY_FILE, CheckSignature.dllOwner.LS))
                return true;
            LogFile.WriteError(String.Format("ControlLibraryCheckSignature Failed for {0}", LIBRARY_FILE));
            return false;
        }

        public void InitLicenseManager()
        {
            // The native result of the init call is discarded.
            if (ControlLibraryCheckSignature())
                InternalInit();
        }

        /// <summary>
        /// The folder also becomes the one the signature check looks in for the licence libraries.
        /// </summary>
        public int SetPluginsPath(string p_path)
        {
            CheckSignature.DllDirectory = p_path;
            // The directory is changed before the check and stays changed even when the check
            // fails.
            return ControlLibraryCheckSignature() ? InternalSetPluginsPath(p_path) : -1;
        }

        public int RegisterLicense(string p_licenseName)
        {
            // Here -1 is produced by the wrapper without calling the library at all.
            return ControlLibraryCheckSignature() ? InternalRegisterLicense(p_licenseName) : -1;
        }

        public int RegisterAndInitLicense(string p_licenseName)
        {
            return ControlLibraryCheckSignature() ? InternalRegisterAndInitLicense(p_licenseName) : -1;
        }

        public int InitLicenses()
        {
            return ControlLibraryCheckSignature() ? InternalInitLicenses() : -1;
        }

        public int SaveLicenseSettings(LicenseBase.LicenseSettings p_settings, bool p_allUsers)
        {
            return ControlLibraryCheckSignature() ? InternalSaveLicenseSettings(p_settings, p_allUsers) : -1;
        }

        public int ReleaseLicense(string p_licenseName)
        {
            return ControlLibraryCheckSignature() ? InternalReleaseLicense(p_licenseName) : -1;
        }

        public int ReleaseLicenses()
        {
            return ControlLibraryCheckSignature() ? InternalReleaseLicenses() : -1;
        }

        public void DestroyManager()
        {
            // When the check fails, the native destroy call is skipped and nothing is logged apart
            // from the check failure.
            if (ControlLibraryCheckSignature())
                InternalDestroy();
        }
    }
}
