/*
 * Wraps the native LSLicenseXRKitting library for the XRKitting license by forwarding each
 * overridden LicenseBase operation to a matching exported C function through P/Invoke. Most
 * methods pass their arguments straight through and return the native integer status unchanged.
 * Methods that return text allocate an unmanaged buffer, let the native side fill it, copy it out
 * as a null-terminated UTF-16 string and then free it. Native callbacks for license expiry,
 * asynchronous checks and trial expiry go to static trampolines. Each trampoline reads the
 * caller's handler from a shared static field set just before the native call, then runs that
 * handler on a new thread.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace LicenseManager.Core
{
    class LicenseXRKitting : LicenseBase
    {
        /// <summary>
        /// Every import below binds to an entry point in LSLicenseXRKitting with the Cdecl
        /// convention, and CharSet.Unicode makes string parameters travel as UTF-16; the
        /// Internal-prefixed methods are the raw native calls that the public overrides wrap.
        /// </summary>
        [DllImport("LSLicenseXRKitting", EntryPoint = "LSLicenseXRKitting_Init", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalInit(LicenseMode licenseMode, LicenseExpiredCallbackInternal callback);

        [DllImport("LSLicenseXRKitting", EntryPoint = "LSLicenseXRKitting_LoadConfiguration", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalLoadConfiguration(out LicenseSettings p_settings);

        [DllImport("LSLicenseXRKitting", EntryPoint = "LSLicenseXRKitting_Release", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern void InternalRelease();

        [DllImport("LSLicenseXRKitting", EntryPoint = "LSLicenseXRKitting_LicenseErrorCodeToUserMessage", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern void InternalLicenseErrorCodeToUserMessage(int p_errorCode, System.IntPtr p_message);

        [DllImport("LSLicenseXRKitting", EntryPoint = "LSLicenseXRKitting_GetLicenseMode", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern LicenseMode InternalGetLicenseMode();

        [DllImport("LSLicenseXRKitting", EntryPoint = "LSLicenseXRKitting_CheckLicense", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalCheckLicense(out LicenseReturn p_rc, out LicenseDefinition p_licenseDefinition);

        [DllImport("LSLicenseXRKitting", EntryPoint = "LSLicenseXRKitting_CheckLicenseAsync", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalCheckLicenseAsync(CheckLicenseCallbackInternal callback);

        [DllImport("LSLicenseXRKitting", EntryPoint = "LSLicenseXRKitting_VerifyGenuineOnline", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalVerifyGenuineOnline();

        [DllImport("LSLicenseXRKitting", EntryPoint = "LSLicenseXRKitting_SaveProductKey", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalSaveProductKey(LicenseStorage storage, string productKey);

        [DllImport("LSLicenseXRKitting", EntryPoint = "LSLicenseXRKitting_GetProductKey", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalGetProductKey(System.IntPtr productKey);

        [DllImport("LSLicenseXRKitting", EntryPoint = "LSLicenseXRKitting_IsProductKeyValid", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalIsProductKeyValid();

        [DllImport("LSLicenseXRKitting", EntryPoint = "LSLicenseXRKitting_ActivateLicense", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalActivateLicense();

        [DllImport("LSLicenseXRKitting", EntryPoint = "LSLicenseXRKitting_ActivationRequestToFile", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalActivationRequestToFile(string requestFile);

        [DllImport("LSLicenseXRKitting", EntryPoint = "LSLicenseXRKitting_ActivateFromFile", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalActivateFromFile(string activationFile);

        [DllImport("LSLicenseXRKitting", EntryPoint = "LSLicenseXRKitting_DeactivateLicense", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalDeactivateLicense(
            [MarshalAs(UnmanagedType.I1)]
            bool eraseProductKey);

        [DllImport("LSLicenseXRKitting", EntryPoint = "LSLicenseXRKitting_DeactivateLicenseRequestToFile", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalDeactivateLicenseRequestToFile(
            string requestFile,
            [MarshalAs(UnmanagedType.I1)]
            bool eraseProductKey);

        /// <summary>
        /// The install mode comes back by value, while computer and user names are written into two
        /// separate caller-allocated buffers.
        /// </summary>
        [DllImport("LSLicenseXRKitting", EntryPoint = "LSLicenseXRKitting_GetExtraData", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalGetExtraData(out LicenseInstallationMode installationMode, System.IntPtr computerName, System.IntPtr userName);

        [DllImport("LSLicenseXRKitting", EntryPoint = "LSLicenseXRKitting_AskTrialLicense", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalAskTrialLicense(LicenseStorage p_storage, TrialLicenseExpiredCallback p_callback);

        [DllImport("LSLicenseXRKitting", EntryPoint = "LSLicenseXRKitting_GetTrialDaysRemaining", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalGetTrialDaysRemaining(LicenseStorage p_storage, out UInt32 p_trialDays);

        /// <summary>
        /// The port is an unsigned 16-bit value, so the managed side limits it to 0 through 65535
        /// before it reaches native code.
        /// </summary>
        [DllImport("LSLicenseXRKitting", EntryPoint = "LSLicenseXRKitting_SetLicenseServer", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalSetLicenseServer(LicenseStorage storage, string ipServer, UInt16 portServer);

        [DllImport("LSLicenseXRKitting", EntryPoint = "LSLicenseXRKitting_DropLeaseToServer", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalDropLeaseToServer();

        [DllImport("LSLicenseXRKitting", EntryPoint = "LSLicenseXRKitting_GetTOTP", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalGetTOTP(string p_service, System.IntPtr p_signature);

        [DllImport("LSLicenseXRKitting", EntryPoint = "LSLicenseXRKitting_GenerateModuleSignature", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalGenerateModuleSignature(string p_module, System.IntPtr p_signature);

        [DllImport("LSLicenseXRKitting", EntryPoint = "LSLicenseXRKitting_CheckModuleSignature", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalCheckModuleSignature(string p_module, string p_signature);


        /// <summary>
        /// Holds 64 hex characters, the length of a SHA-256 digest; ControlLibraryChecksum passes
        /// it with the DLL file name to the checksum call.
        /// </summary>
        static readonly string m_KeySHA256 = "5f5a6b82f8d47fff2bb978ae67e8c7068496859283e9aca3b66b07eefd5d2b9c";

        /// <summary>
        /// Trampoline handed to the native Init. It reads m_licenseExpired when the callback fires,
        /// so a later Init replaces the handler. With no handler it does nothing, and otherwise it
        /// starts a thread so the native callback returns without waiting on user code.
        /// </summary>
        static private void LicenseExpired()
        {
            if (m_licenseExpired != null)
            {
                new Thread(m_licenseExpired.Invoke).Start();
            }
        }

        public override int Init(LicenseMode p_licenseMode, LicenseExpiredCallback p_callback)
        {
            // The handler is stored before the native call so the trampoline already sees it if
            // the library reports expiry right away.
            m_licenseExpired = p_callback;
            return InternalInit(p_licenseMode, LicenseExpired);
        }

        public override int LoadConfiguration(out LicenseSettings p_settings)
        {
            return InternalLoadConfiguration(out p_settings);
        }

        public override void Release()
        {
            InternalRelease();
        }

        public override void LicenseErrorCodeToUserMessage(int p_errorCode, out string p_message)
        {
            // AllocHGlobal counts bytes, so 512 bytes hold at most 256 UTF-16 characters including
            // the terminating null.
            IntPtr message = System.Runtime.InteropServices.Marshal.AllocHGlobal(512);
            InternalLicenseErrorCodeToUserMessage(p_errorCode, message);
            // PtrToStringUni reads up to the first null character and returns a managed copy,
            // which is why the buffer can be freed on the next line.
            p_message = System.Runtime.InteropServices.Marshal.PtrToStringUni(message);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(message);
        }

        public override Boolean ControlLibraryChecksum()
        {
            // Returns whatever the checksum call reports for the DLL file name together with the
            // stored hash string.
            return LS.CheckSum.ControlModuleChecksum("LSLicenseXRKitting.dll", m_KeySHA256);
        }

        public override LicenseMode GetLicenseMode()
        {
            return InternalGetLicenseMode();
        }

        public override int CheckLicense(out LicenseReturn p_rc, out LicenseDefinition p_licenseDefinition)
        {
            return InternalCheckLicense(out p_rc, out p_licenseDefinition);
        }

        /// <summary>
        /// Native completion handler for CheckLicenseAsync. It packages the error code, result and
        /// definition with the callback current at this moment, and only starts the worker thread
        /// when a callback is registered.
        /// </summary>
        private static void CheckLicenseCallbackFunction(int p_errorCode, LicenseReturn p_rc, LicenseDefinition p_licenseDefinition)
        {
            CheckLicenseWork work = new CheckLicenseWork(p_errorCode, p_rc, p_licenseDefinition, m_checkLicenseCallback);
            if (m_checkLicenseCallback != null)
            {
                new Thread(work.Work).Start();
            }
        }

        public override int CheckLicenseAsync(CheckLicenseCallback p_callback)
        {
            // The callback lives in one shared static field, so if several async checks overlap,
            // every completion reports to the most recently registered callback.
            m_checkLicenseCallback = p_callback;
            return InternalCheckLicenseAsync(CheckLicenseCallbackFunction);
        }

        public override int VerifyGenuineOnline()
        {
            return InternalVerifyGenuineOnline();
        }

        public override int SaveProductKey(LicenseStorage p_storage, string p_productKey)
        {
            return InternalSaveProductKey(p_storage, p_productKey);
        }

        public override int GetProductKey(out string p_productKey)
        {
            // Same buffer pattern as the error message: 512 bytes, at most 256 UTF-16 characters.
            IntPtr pk = System.Runtime.InteropServices.Marshal.AllocHGlobal(512);
            // The status is saved before the string is copied and the buffer freed, so it can be
            // returned afterwards.
            int intError = InternalGetProductKey(pk);
            p_productKey = System.Runtime.InteropServices.Marshal.PtrToStringUni(pk);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(pk);
            return intError;
        }

        public override int IsProductKeyValid()
        {
            return InternalIsProductKeyValid();
        }

        public override int ActivateLicense()
        {
            return InternalActivateLicense();
        }

        public override int ActivationRequestToFile(string p_requestFile)
        {
            return InternalActivationRequestToFile(p_requestFile);
        }

        public override int ActivateFromFile(string p_activationFile)
        {
            return InternalActivateFromFile(p_activationFile);
        }

        public override int DeactivateLicense(bool p_eraseProductKey)
        {
            return InternalDeactivateLicense(p_eraseProductKey);
        }

        public override int DeactivateLicenseRequestToFile(string p_requestFile, bool p_eraseProductKey)
        {
            IntPtr pk = System.Runtime.InteropServices.Marshal.AllocHGlobal(512);
            // The request path and erase flag pass straight through, and the flag is marshalled as
            // one byte.
            int intError = InternalDeactivateLicenseRequestToFile(p_requestFile, p_eraseProductKey);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(pk);
            return intError;
        }

        public override int GetExtraData(out LicenseInstallationMode p_installationMode, out string p_computerName, out string p_userName)
        {
            // Each name gets its own 512-byte buffer, at most 256 UTF-16 characters, so the two
            // native writes cannot overlap.
            IntPtr compName = System.Runtime.InteropServices.Marshal.AllocHGlobal(512);
            IntPtr uName = System.Runtime.InteropServices.Marshal.AllocHGlobal(512);
            int k = InternalGetExtraData(out p_installationMode, compName, uName);
            // Each string is copied out before its buffer is freed, because the pointer is invalid
            // after FreeHGlobal.
            p_computerName = System.Runtime.InteropServices.Marshal.PtrToStringUni(compName);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(compName);
            p_userName = System.Runtime.InteropServices.Marshal.PtrToStringUni(uName);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(uName);
            return k;
        }

        /// <summary>
        /// Runs on the thread started by TrialLicenseExpired and reads the reason from the shared
        /// field, since a ThreadStart delegate takes no argument.
        /// </summary>
        private static void CallTrialLicenseExpiredCallback()
        {
            if (m_trialLicenseExpired != null)
            {
                m_trialLicenseExpired(m_trialExpiredReason);
            }
        }

        /// <summary>
        /// Native trial-expiry trampoline. It stores the reason in a static field before starting
        /// the thread that reads it, and skips the thread when no handler is registered.
        /// </summary>
        private static void TrialLicenseExpired(TrialExpiredReason reason)
        {
            m_trialExpiredReason = reason;
            if (m_trialLicenseExpired != null)
            {
                new Thread(CallTrialLicenseExpiredCallback).Start();
            }
        }

        public override int AskTrialLicense(LicenseStorage p_storage, TrialLicenseExpiredCallback p_callback, out uint p_trialDays)
        {
            // The handler is registered before the native request so that an expiry reported
            // during or after the call reaches the caller.
            m_trialLicenseExpired = p_callback;
            // Set up front so the out parameter holds 0 on the early-return path, where the day
            // count is never queried.
            p_trialDays = 0;
            int internalResult = InternalAskTrialLicense(p_storage, TrialLicenseExpired);
            // Only a native result of 1 leads to a day-count query. For example, if
            // InternalAskTrialLicense returns 1, p_trialDays is filled by
            // InternalGetTrialDaysRemaining and its status replaces the 1. If it returns 0, the
            // method returns 0 with p_trialDays left at 0.
            if (internalResult == 1)
            {
                internalResult = InternalGetTrialDaysRemaining(p_storage, out p_trialDays);
            }
            else
            {
                return (internalResult);
            }
            return (internalResult);
        }

        public override int SetLicenseServer(LicenseStorage p_storage, string p_ipServer, ushort p_portServer)
        {
            return InternalSetLicenseServer(p_storage, p_ipServer, p_portServer);
        }

        public override int DropLeaseToServer()
        {
            return InternalDropLeaseToServer();
        }

        public override int GetTOTP(string p_service, out string p_signature)
        {
            // 128 bytes give room for at most 64 UTF-16 characters including the terminator.
            IntPtr sign = System.Runtime.InteropServices.Marshal.AllocHGlobal(128);
            int intRes = InternalGetTOTP(p_service, sign);
            // The native status is kept in intRes, and the string is copied whatever that status
            // is.
            p_signature = System.Runtime.InteropServices.Marshal.PtrToStringUni(sign);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(sign);
            return intRes;
        }

        public override int GenerateModuleSignature(string p_module, out string p_signature)
        {
            // 192 bytes give room for at most 96 UTF-16 characters including the terminator.
            IntPtr sign = System.Runtime.InteropServices.Marshal.AllocHGlobal(192);
            int intRes = InternalGenerateModuleSignature(p_module, sign);
            p_signature = System.Runtime.InteropServices.Marshal.PtrToStringUni(sign);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(sign);
            return intRes;
        }

        public override int CheckModuleSignature(string p_module, string p_signature)
        {
            // Both strings go to native code as UTF-16, and the native integer status is returned
            // unchanged.
            return InternalCheckModuleSignature(p_module, p_signature);
        }

        /// <summary>
        /// Fixed by an auto-property initializer, so every instance reports XRKitting.
        /// </summary>
        public override LicenseName License { get; } = LicenseName.XRKitting;
    }
}
