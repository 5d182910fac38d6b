/*
 * Wraps the native LSLicenseStipple library as a LicenseBase implementation. Each public override
 * forwards its arguments to a matching P/Invoke entry point and returns the native result
 * unchanged. Strings coming back from native code are read out of fixed-size unmanaged buffers
 * that are allocated here, filled by the library, and freed right after conversion. Three
 * notifications (license expiry, asynchronous check results and trial expiry) reach static
 * handlers that the native side calls. Each handler hands the event to the caller's delegate on a
 * new thread. Init, CheckLicenseAsync and AskTrialLicense store those delegates in static fields,
 * so all instances share them.
 */
namespace LicenseManager.Core
{
    using System;
    using System.Runtime.InteropServices;
    using System.Threading;

    internal class LicenseStipple : LicenseBase
    {
        #region Attributes
        /// <summary>
        /// ControlLibraryChecksum passes this value to LS.CheckSum.ControlModuleChecksum as its
        /// second argument, next to the library's file name, and returns that call's result
        /// directly.
        /// </summary>
        private static readonly string m_KeySHA256 = "bd2f08c8f6243616f9c81cf91f92b9b42171af2b697b0b8fce725bb6e8203010";
        #endregion // Attributes

        #region Constructors
        public LicenseStipple()
        { }
        #endregion // Constructors

        #region Interface implementation
        /// <summary>
        /// Every import in this class uses Cdecl and CharSet.Unicode, so string arguments are
        /// marshaled as UTF-16 and the managed caller cleans up the stack after each call.
        /// </summary>
        [DllImport("LSLicenseStipple", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseStipple_Init")]
        private static extern int InternalInit(LicenseMode licenseMode, LicenseExpiredCallbackInternal callback);

        /// <summary>
        /// The native library calls this through the delegate registered in Init. The Thread is
        /// built from m_licenseExpired.Invoke, so it binds the delegate held at that moment, and a
        /// later Init does not redirect a call already started. When no callback is stored, the
        /// notification is dropped.
        /// </summary>
        private static void LicenseExpired()
        {
            if (m_licenseExpired != null)
            {
                // Call the callback on a separate thread to avoid blocking the current thread
                new Thread(m_licenseExpired.Invoke).Start();
            }
        }

        public override int Init(LicenseMode p_licenseMode, LicenseExpiredCallback p_callback)
        {
            // The callback is stored before the native init so that an expiry notification raised
            // during or right after initialization already finds it. A second Init replaces the
            // earlier callback.
            m_licenseExpired = p_callback;
            return InternalInit(p_licenseMode, new LicenseExpiredCallbackInternal(LicenseExpired));
        }

        [DllImport("LSLicenseStipple", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseStipple_LoadConfiguration")]
        private static extern int InternalLoadConfiguration(out LicenseSettings p_settings);

        public override int LoadConfiguration(out LicenseSettings p_settings)
        {
            return InternalLoadConfiguration(out p_settings);
        }

        [DllImport("LSLicenseStipple", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseStipple_Release")]
        private static extern void InternalRelease();

        public override void Release()
        {
            InternalRelease();
        }

        [DllImport("LSLicenseStipple", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseStipple_LicenseErrorCodeToUserMessage")]
        private static extern void InternalLicenseErrorCodeToUserMessage(int p_errorCode, IntPtr p_message);

        public override void LicenseErrorCodeToUserMessage(int p_errorCode, out string p_message)
        {
            // 512 bytes hold 256 UTF-16 characters, terminator included. PtrToStringUni reads up
            // to the first null character, so the message must fit in 255 characters.
            IntPtr ptr = Marshal.AllocHGlobal(512);
            InternalLicenseErrorCodeToUserMessage(p_errorCode, ptr);
            p_message = Marshal.PtrToStringUni(ptr);
            Marshal.FreeHGlobal(ptr);
        }

        public override bool ControlLibraryChecksum()
        {
            // The checksum targets the file name with its .dll extension, whereas the imports name
            // the library without it. The bool result is returned as is.
            return LS.CheckSum.ControlModuleChecksum("LSLicenseStipple.dll", m_KeySHA256);
        }

        /// <summary>
        /// Identifies this backend as LicenseName.Stipple. The get-only auto-property is
        /// initialized once per instance and cannot be reassigned.
        /// </summary>
        public override LicenseName License { get; } = LicenseName.Stipple;

        [DllImport("LSLicenseStipple", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseStipple_GetLicenseMode")]
        private static extern LicenseMode InternalGetLicenseMode();

        public override LicenseMode GetLicenseMode()
        {
            return InternalGetLicenseMode();
        }

        [DllImport("LSLicenseStipple", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseStipple_CheckLicense")]
        private static extern int InternalCheckLicense(out LicenseReturn p_rc, out LicenseDefinition p_licenseDefinition);

        public override int CheckLicense(out LicenseReturn p_rc, out LicenseDefinition p_licenseDefinition)
        {
            return InternalCheckLicense(out p_rc, out p_licenseDefinition);
        }

        [DllImport("LSLicenseStipple", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseStipple_CheckLicenseAsync")]
        private static extern int InternalCheckLicenseAsync(CheckLicenseCallbackInternal callback);

        /// <summary>
        /// The native library calls this when an asynchronous check finishes. CheckLicenseWork
        /// receives the m_checkLicenseCallback current at this moment, so the result goes to that
        /// delegate even if CheckLicenseAsync stores a new one before the thread runs. The work
        /// object is built even when no callback exists, but its thread only starts when one does.
        /// </summary>
        private static void CheckLicenseCallbackFunction(int p_errorCode, LicenseReturn p_rc, LicenseDefinition p_licenseDefinition)
        {
            CheckLicenseWork checkLicenseWork = new CheckLicenseWork(p_errorCode, p_rc, p_licenseDefinition, m_checkLicenseCallback);

            if (m_checkLicenseCallback != null)
            {
                // Call the callback on a separate thread to avoid blocking the current thread
                new Thread(checkLicenseWork.Work).Start();
            }
        }

        public override int CheckLicenseAsync(CheckLicenseCallback p_callback)
        {
            // Each call replaces the stored callback, so any earlier pending check that completes
            // afterwards reports to the newest delegate.
            m_checkLicenseCallback = p_callback;
            return InternalCheckLicenseAsync(new CheckLicenseCallbackInternal(CheckLicenseCallbackFunction));
        }

        [DllImport("LSLicenseStipple", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseStipple_VerifyGenuineOnline")]
        private static extern int InternalVerifyGenuineOnline();

        public override int VerifyGenuineOnline()
        {
            return InternalVerifyGenuineOnline();
        }

        [DllImport("LSLicenseStipple", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseStipple_SaveProductKey")]
        private static extern int InternalSaveProductKey(LicenseStorage storage, string productKey);

        public override int SaveProductKey(LicenseStorage p_storage, string p_productKey)
        {
            return InternalSaveProductKey(p_storage, p_productKey);
        }

        [DllImport("LSLicenseStipple", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseStipple_GetProductKey")]
        private static extern int InternalGetProductKey(IntPtr productKey);

        public override int GetProductKey(out string p_productKey)
        {
            // The same 512-byte (256-character) buffer scheme as the error message. rc is returned
            // only after the string has been read and the buffer freed.
            IntPtr ptr = Marshal.AllocHGlobal(512);
            int rc = InternalGetProductKey(ptr);
            p_productKey = Marshal.PtrToStringUni(ptr);
            Marshal.FreeHGlobal(ptr);
            return rc;
        }

        [DllImport("LSLicenseStipple", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseStipple_IsProductKeyValid")]
        private static extern int InternalIsProductKeyValid();

        public override int IsProductKeyValid()
        {
            return InternalIsProductKeyValid();
        }

        [DllImport("LSLicenseStipple", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseStipple_ActivateLicense")]
        private static extern int InternalActivateLicense();

        public override int ActivateLicense()
        {
            return InternalActivateLicense();
        }

        [DllImport("LSLicenseStipple", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseStipple_ActivationRequestToFile")]
        private static extern int InternalActivationRequestToFile(string requestFile);

        public override int ActivationRequestToFile(string p_requestFile)
        {
            return InternalActivationRequestToFile(p_requestFile);
        }

        [DllImport("LSLicenseStipple", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseStipple_ActivateFromFile")]
        private static extern int InternalActivateFromFile(string activationFile);

        public override int ActivateFromFile(string p_activationFile)
        {
            return InternalActivateFromFile(p_activationFile);
        }

        /// <summary>
        /// I1 marshals the bool as a single byte instead of the default four-byte Win32 BOOL.
        /// </summary>
        [DllImport("LSLicenseStipple", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseStipple_DeactivateLicense")]
        private static extern int InternalDeactivateLicense([MarshalAs(UnmanagedType.I1)] bool eraseProductKey);

        public override int DeactivateLicense(bool p_eraseProductKey)
        {
            return InternalDeactivateLicense(p_eraseProductKey);
        }

        [DllImport("LSLicenseStipple", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseStipple_DeactivateLicenseRequestToFile")]
        private static extern int InternalDeactivateLicenseRequestToFile(string requestFile, [MarshalAs(UnmanagedType.I1)] bool eraseProductKey);

        public override int DeactivateLicenseRequestToFile(string p_requestFile, bool p_eraseProductKey)
        {
            IntPtr ptr = Marshal.AllocHGlobal(512);
            int rc = InternalDeactivateLicenseRequestToFile(p_requestFile, p_eraseProductKey);
            Marshal.FreeHGlobal(ptr);
            return rc;
        }

        [DllImport("LSLicenseStipple", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseStipple_GetExtraData")]
        private static extern int InternalGetExtraData(out LicenseInstallationMode installationMode, IntPtr computerName, IntPtr userName);

        public override int GetExtraData(out LicenseInstallationMode p_installationMode, out string p_computerName, out string p_userName)
        {
            // Each output string gets its own 512-byte buffer, and each buffer is freed right
            // after its own conversion. The installation mode comes back directly through the out
            // parameter.
            IntPtr cnPtr = Marshal.AllocHGlobal(512);
            IntPtr unPtr = Marshal.AllocHGlobal(512);
            int rc = InternalGetExtraData(out p_installationMode, cnPtr, unPtr);
            p_computerName = Marshal.PtrToStringUni(cnPtr);
            Marshal.FreeHGlobal(cnPtr);
            p_userName = Marshal.PtrToStringUni(unPtr);
            Marshal.FreeHGlobal(unPtr);
            return rc;
        }

        [DllImport("LSLicenseStipple", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseStipple_AskTrialLicense")]
        private static extern int InternalAskTrialLicense(LicenseStorage p_storage, TrialLicenseExpiredCallback p_callback);

        /// <summary>
        /// Runs on the thread started by TrialLicenseExpired. It reads the reason from the static
        /// field because a ThreadStart delegate takes no arguments.
        /// </summary>
        private static void CallTrialLicenseExpiredCallback()
        {
            if (m_trialLicenseExpired != null)
            {
                m_trialLicenseExpired(m_trialExpiredReason);
            }
        }

        /// <summary>
        /// AskTrialLicense passes this to the native library as its expiry callback. The reason is
        /// stored in a static field first so that CallTrialLicenseExpiredCallback can pick it up on
        /// the new thread.
        /// </summary>
        private static void TrialLicenseExpired(TrialExpiredReason reason)
        {
            m_trialExpiredReason = reason;

            if (m_trialLicenseExpired != null)
            {
                // Call the callback on a separate thread to avoid blocking the current thread
                new Thread(CallTrialLicenseExpiredCallback).Start();
            }
        }

        public override int AskTrialLicense(LicenseStorage p_storage, TrialLicenseExpiredCallback p_callback, out uint p_trialDays)
        {
            // Stored before the native call so that a trial expiry reported immediately already
            // finds the caller's delegate.
            m_trialLicenseExpired = p_callback;
            // Set to 0 first, so every return other than a successful trial request leaves the out
            // parameter at 0.
            p_trialDays = 0;
            // The method group TrialLicenseExpired becomes a new delegate on each call and is
            // handed to the native side.
            int rc = InternalAskTrialLicense(p_storage, TrialLicenseExpired);

            // Only a return of 1 triggers the remaining-days query. In that case the query's own
            // code becomes the method's result, so 1 from the trial request can turn into another
            // value. For example, a trial request returning 0 is returned as 0 with p_trialDays
            // still 0.
            if (rc == 1)
            {
                rc = InternalGetTrialDaysRemaining(p_storage, out p_trialDays);
            }
            else
            {
                return rc;
            }

            return rc;
        }

        /// <summary>
        /// Only AskTrialLicense calls this import; it has no public wrapper in this class.
        /// </summary>
        [DllImport("LSLicenseStipple", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseStipple_GetTrialDaysRemaining")]
        private static extern int InternalGetTrialDaysRemaining(LicenseStorage p_storage, out uint p_trialDays);

        [DllImport("LSLicenseStipple", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseStipple_SetLicenseServer")]
        private static extern int InternalSetLicenseServer(LicenseStorage storage, string ipServer, ushort portServer);

        public override int SetLicenseServer(LicenseStorage p_storage, string p_ipServer, ushort p_portServer)
        {
            // The port is a ushort, so it ranges from 0 to 65535. The server address goes to the
            // native side as a UTF-16 string.
            return InternalSetLicenseServer(p_storage, p_ipServer, p_portServer);
        }

        [DllImport("LSLicenseStipple", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseStipple_DropLeaseToServer")]
        private static extern int InternalDropLeaseToServer();

        public override int DropLeaseToServer()
        {
            return InternalDropLeaseToServer();
        }

        [DllImport("LSLicenseStipple", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseStipple_GetTOTP")]
        private static extern int InternalGetTOTP(string p_service, IntPtr p_signature);

        public override int GetTOTP(string p_service, out string p_signature)
        {
            // 128 bytes hold 64 UTF-16 characters including the terminator, which is smaller than
            // the other buffers in this class.
            IntPtr ptr = Marshal.AllocHGlobal(128);
            int rc = InternalGetTOTP(p_service, ptr);
            p_signature = Marshal.PtrToStringUni(ptr);
            Marshal.FreeHGlobal(ptr);
            return rc;
        }

        [DllImport("LSLicenseStipple", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseStipple_GenerateModuleSignature")]
        private static extern int InternalGenerateModuleSignature(string p_module, IntPtr p_signature);

        public override int GenerateModuleSignature(string p_module, out string p_signature)
        {
            // 192 bytes hold 96 UTF-16 characters including the terminator. The signature is
            // converted and the buffer freed before rc is returned.
            IntPtr ptr = Marshal.AllocHGlobal(192);
            int rc = InternalGenerateModuleSignature(p_module, ptr);
            p_signature = Marshal.PtrToStringUni(ptr);
            Marshal.FreeHGlobal(ptr);
            return rc;
        }

        [DllImport("LSLicenseStipple", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseStipple_CheckModuleSignature")]
        private static extern int InternalCheckModuleSignature(string p_module, string p_signature);

        public override int CheckModuleSignature(string p_module, string p_signature)
        {
            // Both the module and the signature go to the native side as UTF-16 strings, and its
            // integer code is returned unchanged.
            return InternalCheckModuleSignature(p_module, p_signature);
        }
        #endregion // Interface implementation
    }
}
