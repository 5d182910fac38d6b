/*
 * Wraps the native LSLicenseHDCC library behind the LicenseBase interface, turning each override
 * into a P/Invoke call with UTF-16 strings and the Cdecl convention. Init and CheckLicense first
 * verify the library's signature and return -1 without entering native code if that fails. Native
 * callbacks for license expiry, async license checks and trial expiry come back through private
 * static methods. These methods read handlers that the public methods store beforehand in
 * LicenseBase's static fields, and they run those handlers on new threads. Native text outputs are
 * read from fixed-size unmanaged buffers that are allocated before each call and freed after the
 * string is copied out.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace LicenseManager.Core
{
    /// <summary>
    /// Each instance shares the static handler fields in LicenseBase, so a later registration
    /// through any instance replaces the handler every earlier caller set.
    /// </summary>
    internal class LicenseHDCC : LicenseBase
    {
        /// <summary>
        /// Target of the native expiry callback set up in Init; it starts the stored handler on a
        /// new thread, so the native caller returns without waiting for it, and does nothing when
        /// no handler is stored.
        /// </summary>
        private static void LicenseExpired()
        {
            if (LicenseBase.m_licenseExpired != null)
                new Thread(m_licenseExpired.Invoke).Start();
        }

        public override LicenseBase.LicenseName License { get { return LicenseBase.LicenseName.HDCC; } }

        [DllImport("LSLicenseHDCC", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSLicenseHDCC_Init")]
        private static extern int InternalInit(LicenseMode licenseMode, LicenseExpiredCallbackInternal callback);
        /// <summary>
        /// Order matters here: the signature check runs first, and on failure neither the handler
        /// is stored nor the native init called. Otherwise the handler is stored before
        /// InternalInit, so an expiry reported during or after init finds it.
        /// </summary>
        public override int Init(LicenseMode p_licenseMode, LicenseExpiredCallback p_callback)
        {
            if (ControlLibraryCheckSignature() == false)
            {
                LogFile.WriteError(String.Format("ControlLibraryCheckSignature Failed during Init"));
                return -1;
            }

            LicenseBase.m_licenseExpired = p_callback;
            return InternalInit(p_licenseMode, new LicenseExpiredCallbackInternal(LicenseExpired));
        }

        [DllImport("LSLicenseHDCC", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSLicenseHDCC_LoadConfiguration")]
        private static extern int InternalLoadConfiguration(out LicenseSettings p_settings);
        public override int LoadConfiguration(out LicenseSettings p_settings)
        {
            return InternalLoadConfiguration(out p_settings);
        }

        [DllImport("LSLicenseHDCC", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSLicenseHDCC_Release")]
        private static extern void InternalRelease();
        public override void Release()
        {
            InternalRelease();
        }


        [DllImport("LSLicenseHDCC", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSLicenseHDCC_LicenseErrorCodeToUserMessage")]
        private static extern void InternalLicenseErrorCodeToUserMessage(int p_errorCode, System.IntPtr p_message);
        /// <summary>
        /// The 512-byte buffer holds 256 UTF-16 characters including the terminator; PtrToStringUni
        /// copies up to the first null before the buffer is freed, so p_message never points into
        /// unmanaged memory.
        /// </summary>
        public override void LicenseErrorCodeToUserMessage(int p_errorCode, out string p_message)
        {
            int messageLength = 512;
            System.IntPtr iMessage = System.Runtime.InteropServices.Marshal.AllocHGlobal(messageLength);

            InternalLicenseErrorCodeToUserMessage(p_errorCode, iMessage);
            p_message = System.Runtime.InteropServices.Marshal.PtrToStringUni(iMessage);

            System.Runtime.InteropServices.Marshal.FreeHGlobal(iMessage);
        }

        /// <summary>
        /// Only Init and CheckLicense call this check within this class; every other wrapper calls
        /// into the native library without it.
        /// </summary>
        public override bool ControlLibraryCheckSignature()
        {
            return (CheckSignature.Verify("LSLicenseHDCC.dll", CheckSignature.dllOwner.LS));
        }

        [DllImport("LSLicenseHDCC", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSLicenseHDCC_GetLicenseMode")]
        private static extern LicenseMode InternalGetLicenseMode();
        public override LicenseMode GetLicenseMode()
        {
            return InternalGetLicenseMode();
        }

        [DllImport("LSLicenseHDCC", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSLicenseHDCC_CheckLicense")]
        private static extern int InternalCheckLicense(out LicenseReturn p_rc, out LicenseDefinition p_licenseDefinition);
        /// <summary>
        /// On a failed signature check both out parameters are still assigned, with Error and an
        /// empty LicenseDefinition, and -1 is returned, so callers can read them without a native
        /// call having run.
        /// </summary>
        public override int CheckLicense(out LicenseReturn p_rc, out LicenseDefinition p_licenseDefinition)
        {
            if (ControlLibraryCheckSignature() == false)
            {
                LogFile.WriteError(String.Format("ControlLibraryCheckSignature Failed"));
                p_rc = LicenseReturn.Error;
                p_licenseDefinition = new LicenseDefinition();
                return -1;
            }

            return InternalCheckLicense(out p_rc, out p_licenseDefinition);
        }

        [DllImport("LSLicenseHDCC", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSLicenseHDCC_CheckLicenseAsync")]
        private static extern int InternalCheckLicenseAsync(CheckLicenseCallbackInternal callback);
        /// <summary>
        /// Target of the native async-check callback. The work object captures the result with the
        /// handler as it stands at this moment, and Work runs on a new thread only when a handler
        /// is set, so the native callback returns at once.
        /// </summary>
        private static void CheckLicenseCallbackFunction(int p_errorCode, LicenseReturn p_rc, LicenseDefinition p_licenseDefinition)
        {
            CheckLicenseWork checkLicenseWork = new CheckLicenseWork(p_errorCode, p_rc, p_licenseDefinition, LicenseBase.m_checkLicenseCallback);

            if (LicenseBase.m_checkLicenseCallback != null)
                new Thread(new ThreadStart(checkLicenseWork.Work)).Start();
        }
        /// <summary>
        /// The handler is stored before the native call because the native result arrives through
        /// CheckLicenseCallbackFunction, which reads it from the shared field.
        /// </summary>
        public override int CheckLicenseAsync(CheckLicenseCallback p_callback)
        {
            LicenseBase.m_checkLicenseCallback = p_callback;
            return InternalCheckLicenseAsync(new CheckLicenseCallbackInternal(CheckLicenseCallbackFunction));
        }

        [DllImport("LSLicenseHDCC", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSLicenseHDCC_GetToken")]
        private static extern int InternalGetToken(string p_tokenName, out bool p_tokenValue);
        /// <summary>
        /// CharSet.Unicode sends p_tokenName as UTF-16; the out bool uses the default four-byte
        /// Win32 BOOL marshaling, unlike the one-byte flags in the deactivate calls.
        /// </summary>
        public override int GetToken(string p_tokenName, out bool p_tokenValue)
        {
            return InternalGetToken(p_tokenName, out p_tokenValue);
        }

        [DllImport("LSLicenseHDCC", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSLicenseHDCC_VerifyGenuineOnline")]
        private static extern int InternalVerifyGenuineOnline();
        public override int VerifyGenuineOnline()
        {
            return InternalVerifyGenuineOnline();
        }

        [DllImport("LSLicenseHDCC", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSLicenseHDCC_SaveProductKey")]
        private static extern int InternalSaveProductKey(LicenseStorage storage, string productKey);
        public override int SaveProductKey(LicenseStorage p_storage, string p_productKey)
        {
            return InternalSaveProductKey(p_storage, p_productKey);
        }

        [DllImport("LSLicenseHDCC", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSLicenseHDCC_GetProductKey")]
        private static extern int InternalGetProductKey(System.IntPtr productKey);
        public override int GetProductKey(out string p_productKey)
        {
            // 512 bytes gives room for 256 UTF-16 characters including the terminating null; the
            // returned code is passed back unchanged after the string is copied out.
            int productKeyLength = 512;
            System.IntPtr iProductKey = System.Runtime.InteropServices.Marshal.AllocHGlobal(productKeyLength);

            int rc = InternalGetProductKey(iProductKey);
            p_productKey = System.Runtime.InteropServices.Marshal.PtrToStringUni(iProductKey);

            System.Runtime.InteropServices.Marshal.FreeHGlobal(iProductKey);
            return rc;
        }

        [DllImport("LSLicenseHDCC", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSLicenseHDCC_IsProductKeyValid")]
        private static extern int InternalIsProductKeyValid();
        public override int IsProductKeyValid()
        {
            return InternalIsProductKeyValid();
        }

        [DllImport("LSLicenseHDCC", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSLicenseHDCC_ActivateLicense")]
        private static extern int InternalActivateLicense();
        public override int ActivateLicense()
        {
            return InternalActivateLicense();
        }

        [DllImport("LSLicenseHDCC", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSLicenseHDCC_ActivationRequestToFile")]
        private static extern int InternalActivationRequestToFile(string requestFile);
        public override int ActivationRequestToFile(string p_requestFile)
        {
            return InternalActivationRequestToFile(p_requestFile);
        }

        [DllImport("LSLicenseHDCC", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSLicenseHDCC_ActivateFromFile")]
        private static extern int InternalActivateFromFile(string activationFile);
        public override int ActivateFromFile(string p_activationFile)
        {
            return InternalActivateFromFile(p_activationFile);
        }

        /// <summary>
        /// MarshalAs I1 passes the flag as a single byte instead of the default four-byte BOOL, so
        /// true arrives as 1 and false as 0 in a one-byte native parameter.
        /// </summary>
        [DllImport("LSLicenseHDCC", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSLicenseHDCC_DeactivateLicense")]
        private static extern int InternalDeactivateLicense([MarshalAs(UnmanagedType.I1)] bool eraseProductKey);
        public override int DeactivateLicense(bool p_eraseProductKey)
        {
            return InternalDeactivateLicense(p_eraseProductKey);
        }

        [DllImport("LSLicenseHDCC", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSLicenseHDCC_DeactivateLicenseRequestToFile")]
        private static extern int InternalDeactivateLicenseRequestToFile(string requestFile, [MarshalAs(UnmanagedType.I1)] bool eraseProductKey);
        public override int DeactivateLicenseRequestToFile(string p_requestFile, bool p_eraseProductKey)
        {
            int computerNameLength = 512;
            System.IntPtr iComputerName = System.Runtime.InteropServices.Marshal.AllocHGlobal(computerNameLength);

            // Only the request path and the erase flag reach the native call; the buffer allocated
            // above is freed after it without being passed in.
            int rc = InternalDeactivateLicenseRequestToFile(p_requestFile, p_eraseProductKey);

            System.Runtime.InteropServices.Marshal.FreeHGlobal(iComputerName);
            return rc;
        }

        [DllImport("LSLicenseHDCC", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSLicenseHDCC_GetExtraData")]
        private static extern int InternalGetExtraData(out LicenseInstallationMode installationMode, System.IntPtr computerName, System.IntPtr userName);
        /// <summary>
        /// Two separate 512-byte buffers, 256 UTF-16 characters each, receive the computer and user
        /// names, while the installation mode comes back directly through the out parameter; each
        /// buffer is read before it is freed.
        /// </summary>
        public override int GetExtraData(out LicenseInstallationMode p_installationMode, out string p_computerName, out string p_userName)
        {
            int computerNameLength = 512;
            System.IntPtr iComputerName = System.Runtime.InteropServices.Marshal.AllocHGlobal(computerNameLength);

            int userNameLength = 512;
            System.IntPtr iUserName = System.Runtime.InteropServices.Marshal.AllocHGlobal(userNameLength);

            int rc = InternalGetExtraData(out p_installationMode, iComputerName, iUserName);

            p_computerName = System.Runtime.InteropServices.Marshal.PtrToStringUni(iComputerName);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(iComputerName);

            p_userName = System.Runtime.InteropServices.Marshal.PtrToStringUni(iUserName);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(iUserName);

            return rc;
        }

        [DllImport("LSLicenseHDCC", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSLicenseHDCC_AskTrialLicense")]
        static private extern int InternalAskTrialLicense(LicenseStorage p_storage, TrialLicenseExpiredCallback p_callback);

        /// <summary>
        /// A ThreadStart takes no argument, so the expiry reason reaches the handler through
        /// LicenseBase.m_trialExpiredReason, which TrialLicenseExpired sets before starting this
        /// thread.
        /// </summary>
        static private void CallTrialLicenseExpiredCallback()
        {
            if (LicenseBase.m_trialLicenseExpired != null)
                LicenseBase.m_trialLicenseExpired(LicenseBase.m_trialExpiredReason);
        }

        /// <summary>
        /// Native trial-expiry callback: it records the reason in the shared field first, then
        /// starts the handler on a new thread only when one is registered.
        /// </summary>
        static private void TrialLicenseExpired(TrialExpiredReason reason)
        {
            LicenseBase.m_trialExpiredReason = reason;

            if (LicenseBase.m_trialLicenseExpired != null)
                new Thread(CallTrialLicenseExpiredCallback).Start();
        }

        /// <summary>
        /// p_trialDays is set to 0 first because the days query runs only when the trial request
        /// returns 1, and the out parameter must be assigned on every path. For example, a result
        /// of 1 followed by a days query returning 1 with 14 days yields rc 1 and 14; any other
        /// first result returns that code with 0 days.
        /// </summary>
        override public int AskTrialLicense(LicenseStorage p_storage, TrialLicenseExpiredCallback p_callback, out uint p_trialDays)
        {
            LicenseBase.m_trialLicenseExpired = p_callback;

            p_trialDays = 0;
            int rc = InternalAskTrialLicense(p_storage, TrialLicenseExpired);
            // When the days query runs, its return code replaces the trial request's code, so the
            // caller sees the result of the second call.
            if (rc == 1)
                rc = InternalGetTrialDaysRemaining(p_storage, out p_trialDays);

            return rc;
        }

        [DllImport("LSLicenseHDCC", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSLicenseHDCC_GetTrialDaysRemaining")]
        static private extern int InternalGetTrialDaysRemaining(LicenseStorage p_storage, out uint p_trialDays);

        [DllImport("LSLicenseHDCC", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSLicenseHDCC_SetLicenseServer")]
        private static extern int InternalSetLicenseServer(LicenseStorage storage, string ipServer, ushort portServer);
        /// <summary>
        /// The port is a ushort, so only 0 to 65535 can be passed; the address string goes to
        /// native code as UTF-16 without any check here.
        /// </summary>
        public override int SetLicenseServer(LicenseStorage p_storage, string p_ipServer, ushort p_portServer)
        {
            return InternalSetLicenseServer(p_storage, p_ipServer, p_portServer);
        }

        [DllImport("LSLicenseHDCC", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSLicenseHDCC_DropLeaseToServer")]
        private static extern int InternalDropLeaseToServer();
        public override int DropLeaseToServer()
        {
            return InternalDropLeaseToServer();
        }

        [DllImport("LSLicenseHDCC", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSLicenseHDCC_GetTOTP")]
        private static extern int InternalGetTOTP(string p_service, System.IntPtr p_signature);
        public override int GetTOTP(string p_service, out string p_signature)
        {
            // 128 bytes hold 64 UTF-16 characters including the terminator, smaller than the
            // 512-byte buffers used elsewhere.
            int signatureLength = 128;
            System.IntPtr iSignature = System.Runtime.InteropServices.Marshal.AllocHGlobal(signatureLength);

            int rc = InternalGetTOTP(p_service, iSignature);
            p_signature = System.Runtime.InteropServices.Marshal.PtrToStringUni(iSignature);

            System.Runtime.InteropServices.Marshal.FreeHGlobal(iSignature);
            return rc;
        }

        [DllImport("LSLicenseHDCC", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSLicenseHDCC_GenerateModuleSignature")]
        private static extern int InternalGenerateModuleSignature(string p_module, System.IntPtr p_signature);
        public override int GenerateModuleSignature(string p_module, out string p_signature)
        {
            // 192 bytes hold 96 UTF-16 characters including the terminator; the signature is
            // copied into a managed string before the buffer is freed and the native code
            // returned.
            int signatureLength = 192;
            System.IntPtr iSignature = System.Runtime.InteropServices.Marshal.AllocHGlobal(signatureLength);

            int rc = InternalGenerateModuleSignature(p_module, iSignature);
            p_signature = System.Runtime.InteropServices.Marshal.PtrToStringUni(iSignature);

            System.Runtime.InteropServices.Marshal.FreeHGlobal(iSignature);
            return rc;
        }

        [DllImport("LSLicenseHDCC", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LSLicenseHDCC_CheckModuleSignature")]
        private static extern int InternalCheckModuleSignature(string p_module, string p_signature);
        /// <summary>
        /// Both strings go to native code as UTF-16, and the native result is returned unchanged,
        /// with no signature check on the library first.
        /// </summary>
        public override int CheckModuleSignature(string p_module, string p_signature)
        {
            return InternalCheckModuleSignature(p_module, p_signature);
        }
    }
}
