/*
 * Wraps a native licensing library through P/Invoke, with nearly every public override forwarding
 * its arguments to one exported entry point and returning that call's integer code unchanged. Text
 * coming back from native code is written into a buffer allocated here with AllocHGlobal, copied
 * into a managed string with PtrToStringUni and then freed. Native notifications (license expiry,
 * asynchronous check result, trial expiry) arrive at static methods passed as callbacks. Each of
 * those looks up the managed delegate stored in a static field just before the native call, and
 * runs it on a new thread so the native caller does not wait for it.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;

namespace LicenseManager.Core
{
    /// <summary>
    /// Binds the XRErgo license kind to the LicenseBase operations; it holds no instance state,
    /// since every callback target and stored delegate is static.
    /// </summary>
    internal class	LicenseXRErgo : LicenseBase
	{
		public override LicenseName	License
		{
			get
			{
				return LicenseName.XRErgo;
			}
		}

		/// <summary>
		/// All imports use the cdecl convention and Unicode marshalling, so string arguments travel
		/// as UTF-16, the same encoding PtrToStringUni expects when reading the IntPtr output
		/// buffers.
		/// </summary>
		[DllImport("LSLicenseXRErgo", EntryPoint = "LSLicenseXRErgo_Init", CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		static extern int InternalInit(LicenseMode licenseMode, LicenseExpiredCallbackInternal  callback);
		[DllImport("LSLicenseXRErgo", EntryPoint = "LSLicenseXRErgo_LoadConfiguration", CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		static extern int InternalLoadConfiguration(out LicenseSettings  p_settings);
		[DllImport("LSLicenseXRErgo", EntryPoint = "LSLicenseXRErgo_Release", CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		static extern void InternalRelease();
		[DllImport("LSLicenseXRErgo", EntryPoint = "LSLicenseXRErgo_LicenseErrorCodeToUserMessage", CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		static extern void InternalLicenseErrorCodeToUserMessage(int p_errorCode, IntPtr  p_message);
		[DllImport("LSLicenseXRErgo", EntryPoint = "LSLicenseXRErgo_GetLicenseMode", CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		static extern LicenseMode InternalGetLicenseMode();
		[DllImport("LSLicenseXRErgo", EntryPoint = "LSLicenseXRErgo_CheckLicense", CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		static extern int	InternalCheckLicense(out LicenseReturn p_rc, out LicenseDefinition p_licenseDefinition);
		[DllImport("LSLicenseXRErgo", EntryPoint = "LSLicenseXRErgo_CheckLicenseAsync", CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		static extern int	InternalCheckLicenseAsync(CheckLicenseCallbackInternal  callback);
		[DllImport("LSLicenseXRErgo", EntryPoint = "LSLicenseXRErgo_VerifyGenuineOnline", CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		static extern int InternalVerifyGenuineOnline();
		[DllImport("LSLicenseXRErgo", EntryPoint = "LSLicenseXRErgo_SaveProductKey", CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		static extern int InternalSaveProductKey(LicenseStorage storage, string productKey);
		[DllImport("LSLicenseXRErgo", EntryPoint = "LSLicenseXRErgo_GetProductKey", CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		static extern int InternalGetProductKey(IntPtr  productKey);
		[DllImport("LSLicenseXRErgo", EntryPoint = "LSLicenseXRErgo_IsProductKeyValid", CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		static extern int InternalIsProductKeyValid();
		[DllImport("LSLicenseXRErgo", EntryPoint = "LSLicenseXRErgo_ActivateLicense", CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		static extern int InternalActivateLicense();
		[DllImport("LSLicenseXRErgo", EntryPoint = "LSLicenseXRErgo_ActivationRequestToFile", CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		static extern int InternalActivationRequestToFile(string requestFile);
		[DllImport("LSLicenseXRErgo", EntryPoint = "LSLicenseXRErgo_ActivateFromFile", CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		static extern int InternalActivateFromFile(string activationFile);
		[DllImport("LSLicenseXRErgo", EntryPoint = "LSLicenseXRErgo_DeactivateLicense", CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		static extern int InternalDeactivateLicense([MarshalAs(UnmanagedType.I1)]bool eraseProductKey);
		[DllImport("LSLicenseXRErgo", EntryPoint = "LSLicenseXRErgo_DeactivateLicenseRequestToFile", CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		static extern int InternalDeactivateLicenseRequestToFile(string requestFile, [MarshalAs(UnmanagedType.I1)]bool eraseProductKey);
		[DllImport("LSLicenseXRErgo", EntryPoint = "LSLicenseXRErgo_GetExtraData", CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		static extern int InternalGetExtraData(out LicenseInstallationMode  installationMode, IntPtr  computerName, IntPtr  userName);
		[DllImport("LSLicenseXRErgo", EntryPoint = "LSLicenseXRErgo_AskTrialLicense", CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		static extern int InternalAskTrialLicense(LicenseStorage p_storage, TrialLicenseExpiredCallback p_callback);
		[DllImport("LSLicenseXRErgo", EntryPoint = "LSLicenseXRErgo_GetTrialDaysRemaining", CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		static extern int InternalGetTrialDaysRemaining(LicenseStorage p_storage, out uint p_trialDays);
		[DllImport("LSLicenseXRErgo", EntryPoint = "LSLicenseXRErgo_SetLicenseServer", CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		static extern int InternalSetLicenseServer(LicenseStorage storage, string ipServer, UInt16 portServer);
		[DllImport("LSLicenseXRErgo", EntryPoint = "LSLicenseXRErgo_DropLeaseToServer", CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		static extern int InternalDropLeaseToServer();
		[DllImport("LSLicenseXRErgo", EntryPoint = "LSLicenseXRErgo_GetTOTP", CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		static extern int InternalGetTOTP(string p_service, IntPtr p_signature);
		[DllImport("LSLicenseXRErgo", EntryPoint = "LSLicenseXRErgo_GenerateModuleSignature", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		static extern int InternalGenerateModuleSignature(string p_module, IntPtr p_signature);
		[DllImport("LSLicenseXRErgo", EntryPoint = "LSLicenseXRErgo_CheckModuleSignature", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		static extern int InternalCheckModuleSignature(string p_module, string p_signature);

		/// <summary>
		/// Holds a 64-character hex string, the length of a SHA-256 digest; ControlLibraryChecksum
		/// passes it with the library file name.
		/// </summary>
		private static readonly string m_KeySHA256 =
		"64f77560192024562c6fae79497c5d10579ff486012c717ee3bbcb2e6bf0c538";

        /// <summary>
        /// Passed to the native Init as the expiry callback; with no managed delegate stored it
        /// does nothing, otherwise the delegate runs on its own thread and this method returns to
        /// native code at once.
        /// </summary>
        static void	LicenseExpired()
		{
			if (m_licenseExpired != null)
			{
				Thread secondThread = new Thread(new ThreadStart(m_licenseExpired));                                    
				secondThread.Start();
			}
		}

		public override int Init(LicenseMode p_licenseMode, LicenseExpiredCallback p_callback)
		{
			// Stored before InternalInit so the delegate is already in place if native code
			// reports expiry during or right after initialisation.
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
			// Buffer of 512 bytes, which holds up to 255 UTF-16 characters plus the terminator;
			// PtrToStringUni reads up to the first null character.
			IntPtr ptr = Marshal.AllocHGlobal(512);

			InternalLicenseErrorCodeToUserMessage(p_errorCode, ptr);
			p_message = Marshal.PtrToStringUni(ptr);

			// Freed only after the copy, because the managed string is read straight out of this
			// buffer.
			Marshal.FreeHGlobal(ptr);
		}

		public override bool ControlLibraryChecksum()
		{
			// Returns the checksum result as is, with no native call involved.
			return LS.CheckSum.ControlModuleChecksum("LSLicenseXRErgo.dll", m_KeySHA256);
		}

		public override LicenseMode	GetLicenseMode()
		{
			return InternalGetLicenseMode();
		}

		public override int	CheckLicense(out LicenseReturn p_rc, out LicenseDefinition p_licenseDefinition)
		{
			return InternalCheckLicense(out p_rc, out p_licenseDefinition);
		}

		static void	CheckLicenseCallbackFunction(int p_errorCode, LicenseReturn p_rc, LicenseDefinition p_licenseDefinition)
		{
			// Bundles this call's error code, results and the current delegate into one object,
			// since a ThreadStart cannot carry arguments; the object is built even when no
			// delegate is set and is then dropped.
			CheckLicenseWork work = new CheckLicenseWork(p_errorCode, p_rc, p_licenseDefinition, m_checkLicenseCallback);

			if (m_checkLicenseCallback != null)
			{
				Thread secondThread = new Thread(new ThreadStart(work.Work));                                    
				secondThread.Start();
			}
		}
	
		public override int CheckLicenseAsync(CheckLicenseCallback p_callback)
		{
			// Set before the native call, because native code may invoke
			// CheckLicenseCallbackFunction as soon as the request starts.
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
			int rc;

			// Same 512-byte scheme as the error message: the key is copied and the buffer freed
			// whatever rc is, so the key string is produced even when the call fails.
			IntPtr ptr = Marshal.AllocHGlobal(512);

			rc = InternalGetProductKey(ptr);
			p_productKey = Marshal.PtrToStringUni(ptr);

			Marshal.FreeHGlobal(ptr);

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
			int rc;

			IntPtr ptr = Marshal.AllocHGlobal(512);

			// The request file path is passed directly as a UTF-16 string, and the native return
			// code is handed back unchanged.
			rc = InternalDeactivateLicenseRequestToFile(p_requestFile, p_eraseProductKey);
			Marshal.FreeHGlobal(ptr);
			return rc;
		}

		public override int GetExtraData(out LicenseInstallationMode p_installationMode, out string p_computerName, out string p_userName)
		{
			int rc;

			// Each of the two 512-byte buffers receives one name; each is freed right after its
			// own copy.
			IntPtr ptr		= Marshal.AllocHGlobal(512);
			IntPtr ptr2		= Marshal.AllocHGlobal(512);

			rc = InternalGetExtraData(out p_installationMode, ptr, ptr2);
			p_computerName	= Marshal.PtrToStringUni(ptr);
			Marshal.FreeHGlobal(ptr);
			p_userName		= Marshal.PtrToStringUni(ptr2);
			Marshal.FreeHGlobal(ptr2);

			return rc;
		}

		// Trial license management

		static void CallTrialLicenseExpiredCallback()
		{
			// Runs on the thread started by TrialLicenseExpired and reads the reason that method
			// stored just before starting it; the delegate is checked for null again here because
			// the field is read anew on this thread.
			if ( m_trialLicenseExpired != null )
			{
				m_trialLicenseExpired(m_trialExpiredReason);
			}
		}

		static void	TrialLicenseExpired( TrialExpiredReason reason )
		{
			// Stored in a static field because the thread entry point takes no parameters.
			m_trialExpiredReason = reason;

			if ( m_trialLicenseExpired != null )
			{
				Thread secondThread = new Thread(new ThreadStart(CallTrialLicenseExpiredCallback));
				secondThread.Start();
			}
		}

		public override int AskTrialLicense(LicenseStorage p_storage, LicenseBase.TrialLicenseExpiredCallback p_callback, out uint p_trialDays)
		{
			int rc;
			m_trialLicenseExpired = p_callback;
			// Zeroed first so the out value is defined on every return path, including a failed
			// request.
			p_trialDays = 0;
			rc = InternalAskTrialLicense(p_storage, TrialLicenseExpired);

			// A 1 from the trial request is the only result that leads on to the days query; in
			// that case the returned code becomes the query's own result. Example: request gives 1
			// and the query gives 1 with 14 days, so the method returns 1 and p_trialDays is 14; a
			// request giving 0 returns 0 with p_trialDays still 0.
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
		/// The port is a UInt16, so only values 0 to 65535 can be passed.
		/// </summary>
		public override int SetLicenseServer(LicenseStorage p_storage, string p_ipServer, UInt16 p_portServer)
		{
			return InternalSetLicenseServer(p_storage, p_ipServer, p_portServer);
		}

		public override int DropLeaseToServer()
		{
			int rc;

			// The native result is returned unchanged.
			rc = InternalDropLeaseToServer();
			return rc;
		}

		public override int GetTOTP(string p_service, out string p_signature)
		{
			int rc;

			// Buffer of 128 bytes, room for 63 UTF-16 characters plus the terminator.
			IntPtr ptr = Marshal.AllocHGlobal(128);

			rc = InternalGetTOTP(p_service, ptr);
			p_signature = Marshal.PtrToStringUni(ptr);

			Marshal.FreeHGlobal(ptr);

			return rc;
		}

		public override int	GenerateModuleSignature(string p_module, out string p_signature)
		{
			int rc;

			// Buffer of 192 bytes, room for 95 UTF-16 characters plus the terminator; the string
			// is copied before the buffer is freed.
			IntPtr ptr = Marshal.AllocHGlobal(192);

			rc = InternalGenerateModuleSignature(p_module, ptr);
			p_signature = Marshal.PtrToStringUni(ptr);
			Marshal.FreeHGlobal(ptr);

			return rc;
		}

		public override int	CheckModuleSignature(string p_module, string p_signature)
		{
			// Both the module name and the signature go to native code as UTF-16 strings, and the
			// native result is returned unchanged.
			return InternalCheckModuleSignature(p_module, p_signature);
		}
	}
}
