/*
 * Wraps the native LSLicenseOvertools library as a LicenseBase implementation. Each licensing
 * operation goes through a P/Invoke entry point that uses Cdecl calls and Unicode strings. Most
 * overrides pass their arguments straight through and return the native integer code unchanged.
 * Overrides that return text allocate an unmanaged buffer, let native code write a UTF-16 string
 * into it, copy the string out and free the buffer. Init, CheckLicenseAsync and AskTrialLicense
 * store the caller's delegate in a static field and hand native code a private static callback
 * instead; that callback starts a new thread to run the stored delegate, and a later registration
 * replaces the earlier one.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace LicenseManager.Core
{
    internal class LicenseOvertools : LicenseBase
    {
        /// <summary>
        /// Hex string passed, together with the library file name, to the checksum call in
        /// ControlLibraryChecksum.
        /// </summary>
        private static readonly string m_KeySHA256 = "d43869b33da28a7814a40ef24695e6f21a93f63133a16852b4f9cbc39970eb60";

        /// <summary>
        /// Every import targets the same native module with Cdecl and CharSet.Unicode, so string
        /// arguments reach native code as UTF-16.
        /// </summary>
        [DllImport("LSLicenseOvertools", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseOvertools_Init")]
        private static extern int InternalInit(LicenseMode licenseMode, LicenseExpiredCallbackInternal callback);

        [DllImport("LSLicenseOvertools", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseOvertools_LoadConfiguration")]
        private static extern int InternalLoadConfiguration(out LicenseSettings p_settings);

        [DllImport("LSLicenseOvertools", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseOvertools_Release")]
        private static extern void InternalRelease();

        /// <summary>
        /// Native code writes the message into a buffer the caller supplies, so managed code owns
        /// the allocation and must free it.
        /// </summary>
        [DllImport("LSLicenseOvertools", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseOvertools_LicenseErrorCodeToUserMessage")]
        private static extern void InternalLicenseErrorCodeToUserMessage(int p_errorCode, IntPtr p_message);

        [DllImport("LSLicenseOvertools", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseOvertools_GetLicenseMode")]
        private static extern LicenseMode InternalGetLicenseMode();

        [DllImport("LSLicenseOvertools", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseOvertools_CheckLicense")]
        private static extern int InternalCheckLicense(out LicenseReturn p_rc, out LicenseDefinition p_licenseDefinition);

        [DllImport("LSLicenseOvertools", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseOvertools_CheckLicenseAsync")]
        private static extern int InternalCheckLicenseAsync(CheckLicenseCallbackInternal callback);

        [DllImport("LSLicenseOvertools", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseOvertools_VerifyGenuineOnline")]
        private static extern int InternalVerifyGenuineOnline();

        [DllImport("LSLicenseOvertools", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseOvertools_SaveProductKey")]
        private static extern int InternalSaveProductKey(LicenseStorage storage, string productKey);

        [DllImport("LSLicenseOvertools", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseOvertools_GetProductKey")]
        private static extern int InternalGetProductKey(IntPtr productKey);

        [DllImport("LSLicenseOvertools", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseOvertools_IsProductKeyValid")]
        private static extern int InternalIsProductKeyValid();

        [DllImport("LSLicenseOvertools", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseOvertools_ActivateLicense")]
        private static extern int InternalActivateLicense();

        [DllImport("LSLicenseOvertools", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseOvertools_ActivationRequestToFile")]
        private static extern int InternalActivationRequestToFile(string requestFile);

        [DllImport("LSLicenseOvertools", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseOvertools_ActivateFromFile")]
        private static extern int InternalActivateFromFile(string activationFile);

        /// <summary>
        /// MarshalAs I1 sends the bool as a single byte, not the default four-byte Win32 BOOL, so
        /// the native side must expect a one-byte flag.
        /// </summary>
        [DllImport("LSLicenseOvertools", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseOvertools_DeactivateLicense")]
        private static extern int InternalDeactivateLicense([MarshalAs(UnmanagedType.I1)] bool eraseProductKey);

        [DllImport("LSLicenseOvertools", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseOvertools_DeactivateLicenseRequestToFile")]
        private static extern int InternalDeactivateLicenseRequestToFile(string requestFile, [MarshalAs(UnmanagedType.I1)]bool eraseProductKey);

        [DllImport("LSLicenseOvertools", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseOvertools_GetExtraData")]
        private static extern int InternalGetExtraData(out LicenseInstallationMode installationMode, IntPtr computerName, IntPtr userName);

        /// <summary>
        /// The native side gets the managed TrialLicenseExpired method, wrapped in a
        /// TrialLicenseExpiredCallback delegate, as its callback.
        /// </summary>
        [DllImport("LSLicenseOvertools", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseOvertools_AskTrialLicense")]
        private static extern int InternalAskTrialLicense(LicenseStorage p_storage, TrialLicenseExpiredCallback p_callback);

        [DllImport("LSLicenseOvertools", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseOvertools_GetTrialDaysRemaining")]
        private static extern int InternalGetTrialDaysRemaining(LicenseStorage p_storage, out uint p_trialDays);

        /// <summary>
        /// The port is an unsigned 16-bit value, so it can range from 0 to 65535.
        /// </summary>
        [DllImport("LSLicenseOvertools", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseOvertools_SetLicenseServer")]
        private static extern int InternalSetLicenseServer(LicenseStorage storage, string ipServer, UInt16 portServer);

        [DllImport("LSLicenseOvertools", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseOvertools_DropLeaseToServer")]
        private static extern int InternalDropLeaseToServer();

        [DllImport("LSLicenseOvertools", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseOvertools_GetTOTP")]
        private static extern int InternalGetTOTP(string p_service, IntPtr p_signature);

        [DllImport("LSLicenseOvertools", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseOvertools_GenerateModuleSignature")]
        private static extern int InternalGenerateModuleSignature(string p_module, IntPtr p_signature);

        [DllImport("LSLicenseOvertools", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LSLicenseOvertools_CheckModuleSignature")]
        private static extern int InternalCheckModuleSignature(string p_module, string p_signature);

        /// <summary>
        /// Target of the native expiry callback. It runs the stored handler on a new thread, so the
        /// handler does not run on the thread native code called in on. If no handler is
        /// registered, the notification is dropped.
        /// </summary>
        private static void LicenseExpired()
        {
            if (m_licenseExpired != null)
            {
                new Thread(new ThreadStart(m_licenseExpired)).Start();
            }
        }

        public override int Init(LicenseMode p_licenseMode, LicenseExpiredCallback p_callback)
        {
            // The handler is stored before the native Init call, so an expiry reported during or
            // right after initialisation already finds it.
            m_licenseExpired = p_callback;
            return InternalInit(p_licenseMode, new LicenseExpiredCallbackInternal(LicenseExpired));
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
            // 512 bytes hold 256 UTF-16 characters: up to 255 characters plus the terminating null
            // where PtrToStringUni stops.
            IntPtr message = Marshal.AllocHGlobal(512);
            InternalLicenseErrorCodeToUserMessage(p_errorCode, message);
            p_message = Marshal.PtrToStringUni(message);
            // The buffer is freed only after PtrToStringUni has copied its contents into a managed
            // string, so freeing it does not affect p_message.
            Marshal.FreeHGlobal(message);
        }

        public override bool ControlLibraryChecksum()
        {
            // Passes the library file name and the stored hex string to the checksum call and
            // returns that call's result unchanged.
            bool result = LS.CheckSum.ControlModuleChecksum("LSLicenseOvertools.dll", m_KeySHA256);
            return result;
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
        /// Target of the native callback for CheckLicenseAsync. It bundles the error code, the
        /// result and the license definition with the handler stored at that moment into a
        /// CheckLicenseWork, then runs Work on a new thread if a handler is set. Otherwise the
        /// result is discarded.
        /// </summary>
        private static void CheckLicenseCallbackFunction(int p_errorCode, LicenseReturn p_rc, LicenseDefinition p_licenseDefinition)
        {
            CheckLicenseWork work = new CheckLicenseWork(p_errorCode, p_rc, p_licenseDefinition, m_checkLicenseCallback);
            if (m_checkLicenseCallback != null)
            {
                new Thread(new ThreadStart(work.Work)).Start();
            }
        }

        public override int CheckLicenseAsync(CheckLicenseCallback p_callback)
        {
            // The handler is stored before the native call starts the check, so a completion that
            // arrives quickly still finds it.
            m_checkLicenseCallback = p_callback;
            return InternalCheckLicenseAsync(new CheckLicenseCallbackInternal(CheckLicenseCallbackFunction));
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
            // This is the same 512-byte buffer size as the message buffer, so at most 255
            // characters come back; the native return code is passed on after the copy and free.
            IntPtr productKey = Marshal.AllocHGlobal(512);
            int rc = InternalGetProductKey(productKey);
            p_productKey = Marshal.PtrToStringUni(productKey);
            Marshal.FreeHGlobal(productKey);

            return rc;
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
            IntPtr tmp = Marshal.AllocHGlobal(512);
            int rc = InternalDeactivateLicenseRequestToFile(p_requestFile, p_eraseProductKey);
            Marshal.FreeHGlobal(tmp);

            return rc;
        }

        public override int GetExtraData(out LicenseInstallationMode p_installationMode, out string p_computerName, out string p_userName)
        {
            // Each string gets its own 512-byte buffer, copied out and freed separately, while the
            // installation mode comes back directly through the out parameter.
            IntPtr computerName = Marshal.AllocHGlobal(512);
            IntPtr userName = Marshal.AllocHGlobal(512);
            int rc = InternalGetExtraData(out p_installationMode, computerName, userName);
            p_computerName = Marshal.PtrToStringUni(computerName);
            Marshal.FreeHGlobal(computerName);
            p_userName = Marshal.PtrToStringUni(userName);
            Marshal.FreeHGlobal(userName);

            return rc;
        }

        /// <summary>
        /// Runs on the thread started by TrialLicenseExpired. It reads the reason from the static
        /// field because a ThreadStart delegate cannot take an argument.
        /// </summary>
        static void CallTrialLicenseExpiredCallback()
        {
            if(m_trialLicenseExpired != null)
            {
                m_trialLicenseExpired(m_trialExpiredReason);
            }
        }

        static void TrialLicenseExpired(TrialExpiredReason reason)
        {
            // The reason is stored before the thread starts, so CallTrialLicenseExpiredCallback
            // reads the value for this notification.
            m_trialExpiredReason = reason;
            if (m_trialLicenseExpired != null)
            {
                Thread thread = new Thread(new ThreadStart(CallTrialLicenseExpiredCallback));
                thread.Start();
            }
        }

        /// <summary>
        /// Registers the trial expiry handler, then asks native code for a trial. Only a return
        /// code of 1 leads on to querying the remaining days, and the method then returns the code
        /// from that second call. Any other code is returned at once with p_trialDays left at 0.
        /// Example: the request returns 1 and the days query returns 1 with 14 days, so the caller
        /// gets 1 and 14. If the request returns 5, the caller gets 5 and 0.
        /// </summary>
        public override int AskTrialLicense(LicenseStorage p_storage, TrialLicenseExpiredCallback p_callback, out uint p_trialDays)
        {
            m_trialLicenseExpired = p_callback;
            // An out parameter must be assigned on every path, including the early return below.
            p_trialDays = 0;
            int rc;

            // A method group used as a delegate argument becomes a new TrialLicenseExpiredCallback
            // instance here.
            rc = InternalAskTrialLicense(p_storage, TrialLicenseExpired);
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

        public override int SetLicenseServer(LicenseStorage p_storage, string p_ipServer, ushort p_portServer)
        {
            int rc = InternalSetLicenseServer(p_storage, p_ipServer, p_portServer);

            return rc;
        }

        public override int DropLeaseToServer()
        {
            return InternalDropLeaseToServer();
         }

        public override int GetTOTP(string p_service, out string p_signature)
        {
            // 128 bytes hold 64 UTF-16 characters, so the returned text can be at most 63
            // characters plus the terminator.
            IntPtr signature = Marshal.AllocHGlobal(128);
            int rc = InternalGetTOTP(p_service, signature);
            p_signature = Marshal.PtrToStringUni(signature);
            Marshal.FreeHGlobal(signature);

            return rc;
        }

        public override int GenerateModuleSignature(string p_module, out string p_signature)
        {
            // 192 bytes hold 96 UTF-16 characters, so the signature can be at most 95 characters
            // plus the terminator.
            IntPtr signature = Marshal.AllocHGlobal(192);
            int rc = InternalGenerateModuleSignature(p_module, signature);
            p_signature = Marshal.PtrToStringUni(signature);
            Marshal.FreeHGlobal(signature);

            return rc;
        }

        public override int CheckModuleSignature(string p_module, string p_signature)
        {
            // The signature goes to native code as an input string, so no buffer is needed and the
            // native result is returned directly.
            return InternalCheckModuleSignature(p_module, p_signature);
        }

        /// <summary>
        /// Identifies this implementation as the Overtools license. The value is set once by the
        /// initializer and has no setter.
        /// </summary>
        public override LicenseName License { get; } = LicenseName.Overtools;
    }
}
