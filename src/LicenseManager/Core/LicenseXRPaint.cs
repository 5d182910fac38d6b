/*
 * Binds the license API of LicenseBase to a native license library through P/Invoke, with one thin
 * override per native entry point. Strings go in as UTF-16. Text that the native side writes comes
 * back through unmanaged buffers that each wrapper allocates, reads with PtrToStringUni and frees.
 * Handlers passed to Init, CheckLicenseAsync and AskTrialLicense are kept in static fields before
 * the native call, and static trampolines called by the native side run them on new threads.
 * ControlLibraryChecksum compares the loaded native module with an embedded SHA-256 value, and
 * most methods return the native integer code unchanged.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace LicenseManager.Core
{
    internal class LicenseXRPaint : LicenseBase
    {
        /// <summary>
        /// Expected hash of the native library file, as 64 lowercase hex characters matched exactly
        /// by CheckSum. Any change to that library file makes the check fail until this value
        /// matches the new file.
        /// </summary>
        private static readonly string m_KeySHA256 = "6ee62507afc4fb48ba4942d7facfd4ea1a20d301ee107487f06947cff100c7b5";

        public override LicenseName License { get; } = LicenseName.XRPaint;

        /// <summary>
        /// Every entry point uses the Cdecl convention and Unicode marshalling. String arguments
        /// therefore arrive as null-terminated UTF-16, and output text buffers are read back the
        /// same way.
        /// </summary>
        [DllImport("LSLicenseXRPaint", EntryPoint = "LSLicenseXRPaint_Init", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int InternalInit(LicenseMode licenseMode, LicenseExpiredCallbackInternal callback);

        [DllImport("LSLicenseXRPaint", EntryPoint = "LSLicenseXRPaint_LoadConfiguration", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int InternalLoadConfiguration(out LicenseSettings p_settings);

        [DllImport("LSLicenseXRPaint", EntryPoint = "LSLicenseXRPaint_Release", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        extern static void InternalRelease();

        [DllImport("LSLicenseXRPaint", EntryPoint = "LSLicenseXRPaint_LicenseErrorCodeToUserMessage", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern void InternalLicenseErrorCodeToUserMessage(int p_errorCode, IntPtr p_message);

        [DllImport("LSLicenseXRPaint", EntryPoint = "LSLicenseXRPaint_GetLicenseMode", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern LicenseMode InternalGetLicenseMode();

        [DllImport("LSLicenseXRPaint", EntryPoint = "LSLicenseXRPaint_CheckLicense", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int InternalCheckLicense(out LicenseReturn p_rc, out LicenseDefinition p_licenseDefinition);

        [DllImport("LSLicenseXRPaint", EntryPoint = "LSLicenseXRPaint_CheckLicenseAsync", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int InternalCheckLicenseAsync(CheckLicenseCallbackInternal callback);

        [DllImport("LSLicenseXRPaint", EntryPoint = "LSLicenseXRPaint_VerifyGenuineOnline", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int InternalVerifyGenuineOnline();

        [DllImport("LSLicenseXRPaint", EntryPoint = "LSLicenseXRPaint_SaveProductKey", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int InternalSaveProductKey(LicenseStorage storage, string productKey);

        [DllImport("LSLicenseXRPaint", EntryPoint = "LSLicenseXRPaint_GetProductKey", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int InternalGetProductKey(IntPtr productKey);

        [DllImport("LSLicenseXRPaint", EntryPoint = "LSLicenseXRPaint_IsProductKeyValid", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int InternalIsProductKeyValid();

        [DllImport("LSLicenseXRPaint", EntryPoint = "LSLicenseXRPaint_ActivateLicense", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int InternalActivateLicense();

        [DllImport("LSLicenseXRPaint", EntryPoint = "LSLicenseXRPaint_ActivationRequestToFile", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int InternalActivationRequestToFile(string requestFile);

        [DllImport("LSLicenseXRPaint", EntryPoint = "LSLicenseXRPaint_ActivateFromFile", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int InternalActivateFromFile(string activationFile);

        /// <summary>
        /// The flag is marshalled as a single byte, 0 or 1, rather than the default four-byte
        /// Windows BOOL.
        /// </summary>
        [DllImport("LSLicenseXRPaint", EntryPoint = "LSLicenseXRPaint_DeactivateLicense", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int InternalDeactivateLicense([MarshalAs(UnmanagedType.I1)] bool eraseProductKey);

        [DllImport("LSLicenseXRPaint", EntryPoint = "LSLicenseXRPaint_DeactivateLicenseRequestToFile", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int InternalDeactivateLicenseRequestToFile(string requestFile, [MarshalAs(UnmanagedType.I1)] bool eraseProductKey);

        [DllImport("LSLicenseXRPaint", EntryPoint = "LSLicenseXRPaint_GetExtraData", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int InternalGetExtraData(out LicenseInstallationMode installationMode, IntPtr computerName, IntPtr userName);

        [DllImport("LSLicenseXRPaint", EntryPoint = "LSLicenseXRPaint_AskTrialLicense", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int InternalAskTrialLicense(LicenseStorage p_storage, TrialLicenseExpiredCallback p_callback);

        [DllImport("LSLicenseXRPaint", EntryPoint = "LSLicenseXRPaint_GetTrialDaysRemaining", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int InternalGetTrialDaysRemaining(LicenseStorage p_storage, out uint p_trialDays);

        [DllImport("LSLicenseXRPaint", EntryPoint = "LSLicenseXRPaint_SetLicenseServer", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int InternalSetLicenseServer(LicenseStorage storage, string ipServer, ushort portServer);

        [DllImport("LSLicenseXRPaint", EntryPoint = "LSLicenseXRPaint_DropLeaseToServer", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int InternalDropLeaseToServer();

        [DllImport("LSLicenseXRPaint", EntryPoint = "LSLicenseXRPaint_GetTOTP", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int InternalGetTOTP(string p_service, IntPtr p_signature);

        [DllImport("LSLicenseXRPaint", EntryPoint = "LSLicenseXRPaint_GenerateModuleSignature", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int InternalGenerateModuleSignature(string p_module, IntPtr p_signature);

        [DllImport("LSLicenseXRPaint", EntryPoint = "LSLicenseXRPaint_CheckModuleSignature", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int InternalCheckModuleSignature(string p_module, string p_signature);

        /// <summary>
        /// Called by the native library when the license expires. The stored handler runs on a new
        /// thread so this callback returns to native code at once, and nothing happens if Init was
        /// given no handler.
        /// </summary>
        private static void LicenseExpired()
        {
            if (m_licenseExpired != null)
            {
                new Thread(m_licenseExpired.Invoke).Start();
            }
        }

        public override int Init(LicenseMode p_licenseMode, LicenseExpiredCallback p_callback)
        {
            // The handler is stored before the native init, so it is already in place if the
            // native side reports expiry during or right after initialisation. Being static, it is
            // shared by all instances, and a later Init replaces it.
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
            // 512 bytes hold 256 UTF-16 characters including the terminator. The text is copied
            // into a managed string before the buffer is freed.
            IntPtr p_pointer = System.Runtime.InteropServices.Marshal.AllocHGlobal(512);
            InternalLicenseErrorCodeToUserMessage(p_errorCode, p_pointer);
            p_message = System.Runtime.InteropServices.Marshal.PtrToStringUni(p_pointer);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(p_pointer);
        }

        /// <summary>
        /// The native library only appears among the process modules once loaded, which for
        /// P/Invoke happens on the first call into it. This therefore returns false if called
        /// before any native method, and also on a hash mismatch.
        /// </summary>
        public override bool ControlLibraryChecksum()
        {
            return LS.CheckSum.ControlModuleChecksum("LSLicenseXRPaint.dll", m_KeySHA256);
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
        /// Trampoline handed to the native asynchronous check. The result, together with the
        /// handler stored at this moment, is packed into a CheckLicenseWork and run on a new
        /// thread. With no handler, the result is dropped.
        /// </summary>
        private static void CheckLicenseCallbackFunction(int p_errorCode, LicenseReturn p_rc, LicenseDefinition p_licenseDefinition)
        {
            //use Thread to avoid going back to the native DLL
            CheckLicenseWork DoWork = new CheckLicenseWork(p_errorCode, p_rc, p_licenseDefinition, m_checkLicenseCallback);
            if(m_checkLicenseCallback != null)
            {
                new Thread(DoWork.Work).Start();
            }
        }

        public override int CheckLicenseAsync(CheckLicenseCallback p_callback)
        {
            // Stored before the native call so the trampoline finds it even if the native side
            // answers before this method returns. Because the trampoline reads the static field
            // when it fires, a second call also redirects any check still pending.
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
            // 512 bytes give room for 256 UTF-16 characters including the terminator. The text is
            // read back whatever rc is.
            IntPtr p_pointer = System.Runtime.InteropServices.Marshal.AllocHGlobal(512);
            int rc = InternalGetProductKey(p_pointer);
            p_productKey = System.Runtime.InteropServices.Marshal.PtrToStringUni(p_pointer);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(p_pointer);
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
            IntPtr p_pointer = System.Runtime.InteropServices.Marshal.AllocHGlobal(512);
            int rc = InternalDeactivateLicenseRequestToFile(p_requestFile, p_eraseProductKey);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(p_pointer);
            return rc;
        }

        public override int GetExtraData(out LicenseInstallationMode p_installationMode, out string p_computerName, out string p_userName)
        {
            // Two separate 512-byte buffers, one per string, both filled by the single native call
            // alongside the installation mode. Each is read and then freed.
            IntPtr p_computerNamePtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(512);
            IntPtr p_userNamePtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(512);
            int rc = InternalGetExtraData(out p_installationMode, p_computerNamePtr, p_userNamePtr);
            p_computerName = System.Runtime.InteropServices.Marshal.PtrToStringUni(p_computerNamePtr);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(p_computerNamePtr);
            p_userName = System.Runtime.InteropServices.Marshal.PtrToStringUni(p_userNamePtr);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(p_userNamePtr);
            return rc;
        }

        /// <summary>
        /// Runs on its own thread and takes the reason from the static field, because a thread
        /// start delegate takes no argument.
        /// </summary>
        private static void CallTrialLicenseExpiredCallback()
        {
            if (m_trialLicenseExpired != null)
            {
                m_trialLicenseExpired.Invoke(m_trialExpiredReason);
            }
        }

        /// <summary>
        /// Native trampoline for trial expiry. The reason is parked in a static field and the
        /// handler started on a new thread, so the native call returns without waiting for the
        /// handler.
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
            // The handler is stored before the request, so an expiry reported by the native side
            // during the request already reaches it. Days start at 0 and stay 0 when the request
            // fails.
            m_trialLicenseExpired = p_callback;
            p_trialDays = 0;
            int rc = InternalAskTrialLicense(p_storage, TrialLicenseExpired);
            // A code of 1 is treated as a granted trial, and the remaining days are then fetched
            // from the same storage. The days query's code replaces rc, so on this path the caller
            // sees that code rather than 1. Any other request code is returned at once with 0
            // days.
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
            return InternalSetLicenseServer(p_storage, p_ipServer, p_portServer);
        }

        public override int DropLeaseToServer()
        {
            return InternalDropLeaseToServer();
        }

        public override int GetTOTP(string p_service, out string p_signature)
        {
            // 128 bytes give room for 64 UTF-16 characters including the terminator.
            IntPtr pSignature = System.Runtime.InteropServices.Marshal.AllocHGlobal(128);
            int rc = InternalGetTOTP(p_service, pSignature);
            p_signature = System.Runtime.InteropServices.Marshal.PtrToStringUni(pSignature);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(pSignature);
            return rc;
        }

        public override int GenerateModuleSignature(string p_module, out string p_signature)
        {
            // 192 bytes give room for 96 UTF-16 characters including the terminator. The signature
            // text is copied out before the buffer is freed.
            IntPtr pSignature = System.Runtime.InteropServices.Marshal.AllocHGlobal(192);
            int rc = InternalGenerateModuleSignature(p_module, pSignature);
            p_signature = System.Runtime.InteropServices.Marshal.PtrToStringUni(pSignature);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(pSignature);
            return rc;
        }

        /// <summary>
        /// Counterpart of GenerateModuleSignature: the module name and a signature string are
        /// passed to the native side, and its integer code is returned unchanged.
        /// </summary>
        public override int CheckModuleSignature(string p_module, string p_signature)
        {
            return InternalCheckModuleSignature(p_module, p_signature);
        }
    }
}
