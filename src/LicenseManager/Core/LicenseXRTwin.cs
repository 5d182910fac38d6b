/*
 * Implements the XRTwin license backend by forwarding each LicenseBase operation to the native
 * LSLicenseXRTwin library through P/Invoke. Init and CheckLicense first verify the library file's
 * signature and return -1 when that check fails. Init also registers the expiry callback.
 * Callbacks raised by the native code arrive at static methods, which read the user callbacks
 * stored in static fields and start each one on a new thread. Methods that return text allocate a
 * fixed-size unmanaged buffer, let the native call fill it, copy it into a managed UTF-16 string
 * and free the buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace LicenseManager.Core
{
    internal class LicenseXRTwin : LicenseBase
    {
        #region DllImports
        /// <summary>
        /// Every entry point uses the Cdecl convention and marshals strings as UTF-16; most
        /// wrappers below return the native status code unchanged.
        /// </summary>
        [DllImport("LSLicenseXRTwin", EntryPoint = "LSLicenseXRTwin_Init", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalInit(LicenseMode licenseMode, LicenseExpiredCallbackInternal callback);

        [DllImport("LSLicenseXRTwin", EntryPoint = "LSLicenseXRTwin_LoadConfiguration", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalLoadConfiguration(out LicenseSettings p_settings);

        [DllImport("LSLicenseXRTwin", EntryPoint = "LSLicenseXRTwin_Release", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern void InternalRelease();

        [DllImport("LSLicenseXRTwin", EntryPoint = "LSLicenseXRTwin_LicenseErrorCodeToUserMessage", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern void InternalLicenseErrorCodeToUserMessage(int p_errorCode, IntPtr p_message);

        [DllImport("LSLicenseXRTwin", EntryPoint = "LSLicenseXRTwin_GetLicenseMode", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern LicenseMode InternalGetLicenseMode();

        [DllImport("LSLicenseXRTwin", EntryPoint = "LSLicenseXRTwin_CheckLicense", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalCheckLicense(out LicenseReturn p_rc, out LicenseDefinition p_licenseDefinition);

        [DllImport("LSLicenseXRTwin", EntryPoint = "LSLicenseXRTwin_CheckLicenseAsync", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalCheckLicenseAsync(CheckLicenseCallbackInternal callback);

        [DllImport("LSLicenseXRTwin", EntryPoint = "LSLicenseXRTwin_GetToken", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalGetToken(string p_tokenName, out bool p_tokenValue);

        [DllImport("LSLicenseXRTwin", EntryPoint = "LSLicenseXRTwin_VerifyGenuineOnline", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalVerifyGenuineOnline();

        [DllImport("LSLicenseXRTwin", EntryPoint = "LSLicenseXRTwin_SaveProductKey", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalSaveProductKey(LicenseStorage storage, string productKey);

        [DllImport("LSLicenseXRTwin", EntryPoint = "LSLicenseXRTwin_GetProductKey", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalGetProductKey(IntPtr productKey);

        [DllImport("LSLicenseXRTwin", EntryPoint = "LSLicenseXRTwin_IsProductKeyValid", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalIsProductKeyValid();

        [DllImport("LSLicenseXRTwin", EntryPoint = "LSLicenseXRTwin_ActivateLicense", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalActivateLicense();

        [DllImport("LSLicenseXRTwin", EntryPoint = "LSLicenseXRTwin_ActivationRequestToFile", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalActivationRequestToFile(string requestFile);

        [DllImport("LSLicenseXRTwin", EntryPoint = "LSLicenseXRTwin_ActivateFromFile", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalActivateFromFile(string activationFile);

        /// <summary>
        /// The flag is marshalled as a one-byte value instead of the default four-byte Win32 BOOL.
        /// </summary>
        [DllImport("LSLicenseXRTwin", EntryPoint = "LSLicenseXRTwin_DeactivateLicense", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalDeactivateLicense([MarshalAs(UnmanagedType.I1)] bool eraseProductKey);

        [DllImport("LSLicenseXRTwin", EntryPoint = "LSLicenseXRTwin_DeactivateLicenseRequestToFile", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalDeactivateLicenseRequestToFile(string requestFile, [MarshalAs(UnmanagedType.I1)] bool eraseProductKey);

        [DllImport("LSLicenseXRTwin", EntryPoint = "LSLicenseXRTwin_GetExtraData", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalGetExtraData(out LicenseInstallationMode installationMode, IntPtr computerName, IntPtr userName);

        [DllImport("LSLicenseXRTwin", EntryPoint = "LSLicenseXRTwin_AskTrialLicense", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalAskTrialLicense(LicenseStorage p_storage, TrialLicenseExpiredCallback p_callback);

        [DllImport("LSLicenseXRTwin", EntryPoint = "LSLicenseXRTwin_GetTrialDaysRemaining", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalGetTrialDaysRemaining(LicenseStorage p_storage, out uint p_trialDays);

        [DllImport("LSLicenseXRTwin", EntryPoint = "LSLicenseXRTwin_SetLicenseServer", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalSetLicenseServer(LicenseStorage storage, string ipServer, ushort portServer);

        [DllImport("LSLicenseXRTwin", EntryPoint = "LSLicenseXRTwin_DropLeaseToServer", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalDropLeaseToServer();

        [DllImport("LSLicenseXRTwin", EntryPoint = "LSLicenseXRTwin_GetTOTP", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalGetTOTP(string p_service, IntPtr p_signature);

        [DllImport("LSLicenseXRTwin", EntryPoint = "LSLicenseXRTwin_GenerateModuleSignature", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalGenerateModuleSignature(string p_module, IntPtr p_signature);

        [DllImport("LSLicenseXRTwin", EntryPoint = "LSLicenseXRTwin_CheckModuleSignature", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalCheckModuleSignature(string p_module, string p_signature);
        #endregion

        /// <summary>
        /// This is the target handed to the native library in Init. It starts the stored user
        /// callback on its own thread, so the native caller returns at once, and it does nothing
        /// when no callback was given.
        /// </summary>
        private static void LicenseExpired()
        {
            if (m_licenseExpired != null)
            {
                // The callback's Invoke takes no arguments, so it serves directly as the thread
                // start method.
                new Thread(m_licenseExpired.Invoke).Start();
            }
        }

        public override int Init(LicenseMode p_licenseMode, LicenseExpiredCallback p_callback)
        {
            // A failed library signature check stops initialisation before any native function
            // runs, and the callback is not stored.
            if (!ControlLibraryCheckSignature())
            {
                LogFile.WriteError($"ControlLibraryCheckSignature Failed during Init");
                return -1;
            }

            // The callback is stored before the native init, so an expiry raised during or right
            // after it already finds the callback.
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
            // 512 bytes hold up to 255 UTF-16 characters plus the terminator; the string is copied
            // out before the buffer is freed.
            IntPtr ptr = Marshal.AllocHGlobal(512);
            InternalLicenseErrorCodeToUserMessage(p_errorCode, ptr);
            p_message = Marshal.PtrToStringUni(ptr);
            Marshal.FreeHGlobal(ptr);
        }

        public override bool ControlLibraryCheckSignature()
        {
            return CheckSignature.Verify("LSLicenseXRTwin.dll", CheckSignature.dllOwner.LS);
        }

        public override LicenseMode GetLicenseMode()
        {
            return InternalGetLicenseMode();
        }

        public override int CheckLicense(out LicenseReturn p_rc, out LicenseDefinition p_licenseDefinition)
        {
            // Only Init and this method re-verify the library signature before calling into it.
            if (!ControlLibraryCheckSignature())
            {
                LogFile.WriteError($"ControlLibraryCheckSignature Failed");
                // Both out parameters must be assigned before returning, so the failure case
                // reports Error and a default-constructed definition along with -1.
                p_rc = LicenseReturn.Error;
                p_licenseDefinition = new LicenseDefinition();
                return -1;
            }

            return InternalCheckLicense(out p_rc, out p_licenseDefinition);
        }

        /// <summary>
        /// Native completion handler for CheckLicenseAsync. It packs the error code, result and
        /// definition with the stored user callback into a CheckLicenseWork and runs its Work on a
        /// new thread, so the native call returns without waiting. With no stored callback, the job
        /// is built but never run.
        /// </summary>
        private static void CheckLicenseCallbackFunction(int p_errorCode, LicenseReturn p_rc, LicenseDefinition p_licenseDefinition)
        {
            CheckLicenseWork job = new CheckLicenseWork(p_errorCode, p_rc, p_licenseDefinition, m_checkLicenseCallback);

            if (m_checkLicenseCallback != null)
            {
                new Thread(job.Work).Start();
            }
        }

        public override int CheckLicenseAsync(CheckLicenseCallback p_callback)
        {
            // Only one callback is held at a time, so a later call replaces it for any result
            // still pending.
            m_checkLicenseCallback = p_callback;
            return InternalCheckLicenseAsync(CheckLicenseCallbackFunction);
        }

        public override int GetToken(string p_tokenName, out bool p_tokenValue)
        {
            return InternalGetToken(p_tokenName, out p_tokenValue);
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
            // The 512-byte buffer holds up to 255 characters plus the terminator; the text is
            // copied out whatever the return code.
            IntPtr ptr = Marshal.AllocHGlobal(512);
            int retVal = InternalGetProductKey(ptr);
            p_productKey = Marshal.PtrToStringUni(ptr);
            Marshal.FreeHGlobal(ptr);

            return retVal;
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
            IntPtr ptr = Marshal.AllocHGlobal(512);

            int retVal = InternalDeactivateLicenseRequestToFile(p_requestFile, p_eraseProductKey);

            Marshal.FreeHGlobal(ptr);

            return retVal;
        }

        public override int GetExtraData(out LicenseInstallationMode p_installationMode, out string p_computerName, out string p_userName)
        {
            // Two separate 512-byte buffers receive the computer name and the user name; each is
            // copied into a managed string and freed right after.
            IntPtr computerNamePtr = Marshal.AllocHGlobal(512);
            IntPtr userNamePtr = Marshal.AllocHGlobal(512);

            int retVal = InternalGetExtraData(out p_installationMode, computerNamePtr, userNamePtr);

            p_computerName = Marshal.PtrToStringUni(computerNamePtr);
            Marshal.FreeHGlobal(computerNamePtr);

            p_userName = Marshal.PtrToStringUni(userNamePtr);
            Marshal.FreeHGlobal(userNamePtr);

            return retVal;
        }

        /// <summary>
        /// Thread entry for a trial expiry. It takes no parameters, so the reason is read from the
        /// static field written by TrialLicenseExpired.
        /// </summary>
        private static void CallTrialLicenseExpiredCallback()
        {
            if (m_trialLicenseExpired != null)
            {
                m_trialLicenseExpired(m_trialExpiredReason);
            }
        }

        private static void TrialLicenseExpired(TrialExpiredReason reason)
        {
            // The reason is saved before the thread starts, so the started thread reads the value
            // for this notification.
            m_trialExpiredReason = reason;
            if (m_trialLicenseExpired != null)
            {
                new Thread(CallTrialLicenseExpiredCallback).Start();
            }
        }

        public override int AskTrialLicense(LicenseStorage p_storage, TrialLicenseExpiredCallback p_callback, out uint p_trialDays)
        {
            // The callback is stored before the native request, so an expiry reported during the
            // request already has a target; p_trialDays is zeroed so it is set on every return
            // path.
            m_trialLicenseExpired = p_callback;
            p_trialDays = 0;

            int retVal = InternalAskTrialLicense(p_storage, TrialLicenseExpired);

            // Only a native return of 1 leads to the days-remaining query, and that query's code
            // becomes the result.
            if (retVal == 1)
            {
                retVal = InternalGetTrialDaysRemaining(p_storage, out p_trialDays);
            }
            else
            {
                // Any other code, e.g. 0, is passed back unchanged with p_trialDays left at 0.
                return retVal;
            }

            return retVal;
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
            // 128 bytes hold at most 63 UTF-16 characters plus the terminator.
            IntPtr ptr = Marshal.AllocHGlobal(128);

            int retVal = InternalGetTOTP(p_service, ptr);

            p_signature = Marshal.PtrToStringUni(ptr);
            Marshal.FreeHGlobal(ptr);

            return retVal;
        }

        public override int GenerateModuleSignature(string p_module, out string p_signature)
        {
            // 192 bytes hold at most 95 UTF-16 characters plus the terminator.
            IntPtr ptr = Marshal.AllocHGlobal(192);

            int retVal = InternalGenerateModuleSignature(p_module, ptr);

            p_signature = Marshal.PtrToStringUni(ptr);
            Marshal.FreeHGlobal(ptr);

            return retVal;
        }

        public override int CheckModuleSignature(string p_module, string p_signature)
        {
            return InternalCheckModuleSignature(p_module, p_signature);
        }

        /// <summary>
        /// Identifies this backend as the XRTwin license to code that works through LicenseBase.
        /// </summary>
        public override LicenseName License { get; } = LicenseName.XRTwin;
    }
}
