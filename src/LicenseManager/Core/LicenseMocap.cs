/*
 * Wraps the native LSLicenseMocap library through P/Invoke, so that each LicenseBase override here
 * forwards to a matching native export and returns its integer result code unchanged. Text results
 * come back through fixed-size unmanaged buffers that the wrapper allocates, reads as UTF-16 and
 * then frees. User callbacks for expiry, asynchronous checks and trial expiry are kept in static
 * fields. The native side gets private static handlers, and these call the stored user delegate on
 * a new thread. Because those fields are static, registering a callback again replaces the earlier
 * one for every caller of this class.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using LS;

namespace LicenseManager.Core
{
	/// <summary>
	/// Mocap licensing.
	/// </summary>
	class LicenseMocap : LicenseBase
	{
		#region External Init Control

		//! SHA-256 key for checking library checksum
		private static readonly string m_KeySHA256 = "2f14c582ed6bb46a6808492406f6b99cc10b12decbbac6c02ccd35ef194707ec";

		//! Init library
		[DllImport("LSLicenseMocap", EntryPoint = "LSLicenseMocap_Init", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern int InternalInit(LicenseMode licenseMode, LicenseExpiredCallbackInternal callback);

		//! Load configuration
		[DllImport("LSLicenseMocap", EntryPoint = "LSLicenseMocap_LoadConfiguration", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern int InternalLoadConfiguration(out LicenseSettings p_settings);

		//! Library release
		[DllImport("LSLicenseMocap", EntryPoint = "LSLicenseMocap_Release", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern void InternalRelease();

		/// <summary>
		/// The native side writes a UTF-16 message into the caller-supplied buffer;
		/// LicenseErrorCodeToUserMessage passes it a 512-byte block.
		/// </summary>
		[DllImport("LSLicenseMocap", EntryPoint = "LSLicenseMocap_LicenseErrorCodeToUserMessage", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern void InternalLicenseErrorCodeToUserMessage(int p_errorCode, IntPtr p_message);

		#endregion

		#region External License Case uncommon

		//! Get present license mode
		[DllImport("LSLicenseMocap", EntryPoint = "LSLicenseMocap_GetLicenseMode", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern LicenseMode InternalGetLicenseMode();

		#endregion

		#region External Check License

		//! Synchronous license checking
		[DllImport("LSLicenseMocap", EntryPoint = "LSLicenseMocap_CheckLicense", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern int InternalCheckLicense(out LicenseReturn p_rc, out LicenseDefinition p_licenseDefinition);

		//! Asynchronous license checking
		[DllImport("LSLicenseMocap", EntryPoint = "LSLicenseMocap_CheckLicenseAsync", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern int InternalCheckLicenseAsync(CheckLicenseCallbackInternal callback);

		#endregion

		#region External Online Server Management

		//! Online verification of product key : check product activation on server (Internet connection is mandatory)
		[DllImport("LSLicenseMocap", EntryPoint = "LSLicenseMocap_VerifyGenuineOnline", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern int InternalVerifyGenuineOnline();

		#endregion

		#region External License Operations

		//! Save product key
		[DllImport("LSLicenseMocap", EntryPoint = "LSLicenseMocap_SaveProductKey", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern int InternalSaveProductKey(LicenseStorage storage, [MarshalAs(UnmanagedType.LPWStr)] string productKey);

		//! Get protected product key
		[DllImport("LSLicenseMocap", EntryPoint = "LSLicenseMocap_GetProductKey", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern int InternalGetProductKey(IntPtr productKey);

		//! Is product key valid ?
		[DllImport("LSLicenseMocap", EntryPoint = "LSLicenseMocap_IsProductKeyValid", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern int InternalIsProductKeyValid();

		//! License activation
		[DllImport("LSLicenseMocap", EntryPoint = "LSLicenseMocap_ActivateLicense", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern int InternalActivateLicense();

		//! License activation (file generation)
		[DllImport("LSLicenseMocap", EntryPoint = "LSLicenseMocap_ActivationRequestToFile", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern int InternalActivationRequestToFile([MarshalAs(UnmanagedType.LPWStr)] string requestFile);

		//! License activation (file input)
		[DllImport("LSLicenseMocap", EntryPoint = "LSLicenseMocap_ActivateFromFile", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern int InternalActivateFromFile([MarshalAs(UnmanagedType.LPWStr)] string activationFile);

		//! License deactivation
		[DllImport("LSLicenseMocap", EntryPoint = "LSLicenseMocap_DeactivateLicense", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern int InternalDeactivateLicense([MarshalAs(UnmanagedType.I1)] bool eraseProductKey);

		//! License deactivation (with request file output)
		[DllImport("LSLicenseMocap", EntryPoint = "LSLicenseMocap_DeactivateLicenseRequestToFile", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern int InternalDeactivateLicenseRequestToFile([MarshalAs(UnmanagedType.LPWStr)] string requestFile, [MarshalAs(UnmanagedType.I1)] bool eraseProductKey);

		#endregion

		#region External Extra Data

		//! Get extra data from license
		[DllImport("LSLicenseMocap", EntryPoint = "LSLicenseMocap_GetExtraData", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern int InternalGetExtraData(out LicenseInstallationMode installationMode, IntPtr computerName, IntPtr userName);

		#endregion

		#region External Trial Management

		//! Ask for a trial license
		[DllImport("LSLicenseMocap", EntryPoint = "LSLicenseMocap_AskTrialLicense", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern int InternalAskTrialLicense(LicenseStorage p_storage, TrialLicenseExpiredCallback p_callback);

		//! Get number of trial days remaining when using trial software
		[DllImport("LSLicenseMocap", EntryPoint = "LSLicenseMocap_GetTrialDaysRemaining", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern int InternalGetTrialDaysRemaining(LicenseStorage p_storage, out uint p_trialDays);

		#endregion

		#region External Lease Management

		//! Set server for leasing
		[DllImport("LSLicenseMocap", EntryPoint = "LSLicenseMocap_SetLicenseServer", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern int InternalSetLicenseServer(LicenseStorage storage, [MarshalAs(UnmanagedType.LPWStr)] string ipServer, ushort portServer);

		//! Release license to server when using leasing
		[DllImport("LSLicenseMocap", EntryPoint = "LSLicenseMocap_DropLeaseToServer", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern int InternalDropLeaseToServer();

		#endregion

		#region External Runtime Protection

		//! Generate TOTP from library
		[DllImport("LSLicenseMocap", EntryPoint = "LSLicenseMocap_GetTOTP", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern int InternalGetTOTP([MarshalAs(UnmanagedType.LPWStr)] string p_service, IntPtr p_signature);

		/// <summary>
		/// Writes a UTF-16 signature for the named module into the caller buffer;
		/// GenerateModuleSignature supplies 192 bytes.
		/// </summary>
		[DllImport("LSLicenseMocap", EntryPoint = "LSLicenseMocap_GenerateModuleSignature", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern int InternalGenerateModuleSignature([MarshalAs(UnmanagedType.LPWStr)] string p_module, IntPtr p_signature);

		/// <summary>
		/// Both the module name and the signature to verify are marshalled as wide strings, and the
		/// int result is passed back as-is.
		/// </summary>
		[DllImport("LSLicenseMocap", EntryPoint = "LSLicenseMocap_CheckModuleSignature", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern int InternalCheckModuleSignature([MarshalAs(UnmanagedType.LPWStr)] string p_module, [MarshalAs(UnmanagedType.LPWStr)] string p_signature);

		#endregion

		#region need internal Cbk

		//! CallBack license expired
		private static void LicenseExpired()
		{
			// Called by the native library. If no user callback is stored, the expiry is ignored;
			// otherwise the callback runs on its own thread, so the native caller returns without
			// waiting for user code.
			if (null != m_licenseExpired)
				new Thread(m_licenseExpired.Invoke).Start();
		}

		#endregion

		#region LicenseBase Control Init

		//! Init library
		public override int Init(LicenseMode p_licenseMode, LicenseExpiredCallback p_callback)
		{
			// The user callback is stored before native init, so it is already in place by the
			// time the native side can first invoke LicenseExpired.
			m_licenseExpired = p_callback;
			// The native side receives the static LicenseExpired dispatcher rather than the user
			// delegate, and reaches the user code through m_licenseExpired.
			return InternalInit(p_licenseMode, new LicenseExpiredCallbackInternal(LicenseExpired));
		}

		//! Load configuration
		public override int LoadConfiguration(out LicenseSettings p_settings)
		{
			// Settings are filled directly by the native call through the out parameter.
			return InternalLoadConfiguration(out p_settings);
		}

		//! Library release
		public override void Release()
		{
			// Passes straight to the native release export.
			InternalRelease();
		}

		//! Get user message corresponding to error code
		public override void LicenseErrorCodeToUserMessage(int p_errorCode, out string p_message)
		{
			// 512 bytes hold 256 UTF-16 code units, so a message of up to 255 characters plus its
			// terminator.
			IntPtr ptr = Marshal.AllocHGlobal(512);
			InternalLicenseErrorCodeToUserMessage(p_errorCode, ptr);
			// Copies up to the first null character into a managed string, so the unmanaged block
			// can be freed right after.
			p_message = Marshal.PtrToStringUni(ptr);
			Marshal.FreeHGlobal(ptr);
		}

		//! Check library control sum
		public override bool ControlLibraryChecksum()
		{
			// Checks the DLL file against the SHA-256 hex digest held in m_KeySHA256 and returns
			// CheckSum's verdict unchanged.
			return CheckSum.ControlModuleChecksum("LSLicenseMocap.dll", m_KeySHA256);
		}
		#endregion

		#region LicenseBase License Case Long

		//! Get present license mode
		public override LicenseMode GetLicenseMode()
		{
			// Queries the native side each time; the mode is not cached here.
			return InternalGetLicenseMode();
		}

		#endregion

		#region Check License

		//! Synchronous license checking
		public override int CheckLicense(out LicenseReturn p_rc, out LicenseDefinition p_licenseDefinition)
		{
			// Both outputs are filled by the native call, and its int code is returned unchanged.
			return InternalCheckLicense(out p_rc, out p_licenseDefinition);
		}

		//! CallBack license check complete
		static private void CheckLicenseCallbackFunction(int p_errorCode, LicenseReturn p_rc, LicenseDefinition p_licenseDefinition)
		{
			// The work object captures the callback reference at the moment the native result
			// arrives, so the new thread uses that delegate even if the field changes afterwards.
			CheckLicenseWork cboCheckLicence = new CheckLicenseWork(p_errorCode, p_rc, p_licenseDefinition, m_checkLicenseCallback);

			// With no callback registered, the result is dropped and no thread is started.
			if (null != m_checkLicenseCallback)
				new Thread(cboCheckLicence.Work).Start();
		}

		//! Asynchronous license checking
		public override int CheckLicenseAsync(CheckLicenseCallback p_callback)
		{
			// Kept in a static field that CheckLicenseCallbackFunction reads when the native
			// result arrives. If CheckLicenseAsync is called twice before the first result comes
			// back, both results go to the second callback.
			m_checkLicenseCallback = p_callback;
			// The returned code reflects only whether the native side accepted the request; the
			// check result arrives later through the callback.
			return InternalCheckLicenseAsync(new CheckLicenseCallbackInternal(CheckLicenseCallbackFunction));
		}

		#endregion

		#region Online Server Management

		//! Online verification of product key
		public override int VerifyGenuineOnline()
		{
			// Passes straight to the native online verification and returns its code.
			return InternalVerifyGenuineOnline();
		}

		#endregion

		#region License Operations

		//! Save product key
		public override int SaveProductKey(LicenseStorage p_storage, string p_productKey)
		{
			// The key is marshalled as a wide string together with the chosen storage.
			return InternalSaveProductKey(p_storage, p_productKey);
		}

		//! Get protected product key
		public override int GetProductKey(out string p_productKey)
		{
			// 512 bytes give room for 255 UTF-16 characters plus a terminator.
			IntPtr ptr = Marshal.AllocHGlobal(512);

			int errorCode = InternalGetProductKey(ptr);

			// The buffer is read whatever errorCode says, so callers check the returned code
			// before using the key.
			p_productKey = Marshal.PtrToStringUni(ptr);

			// Freed after the copy; the managed string no longer depends on the buffer.
			Marshal.FreeHGlobal(ptr);

			return errorCode;
		}

		//! Is product key valid ?
		public override int IsProductKeyValid()
		{
			// The native validity result is returned as an int code.
			return InternalIsProductKeyValid();
		}

		//! License activation
		public override int ActivateLicense()
		{
			return InternalActivateLicense();
		}

		//! License activation (file generation)
		public override int ActivationRequestToFile(string p_requestFile)
		{
			// The native side writes the activation request to the given path.
			return InternalActivationRequestToFile(p_requestFile);
		}

		//! License activation (file input)
		public override int ActivateFromFile(string p_activationFile)
		{
			// Reads the activation response from the given path on the native side.
			return InternalActivateFromFile(p_activationFile);
		}

		//! License deactivation
		public override int DeactivateLicense(bool p_eraseProductKey)
		{
			// The erase flag is marshalled as a one-byte bool.
			return InternalDeactivateLicense(p_eraseProductKey);
		}

		//! License deactivation (with request file output)
		public override int DeactivateLicenseRequestToFile(string p_requestFile, bool p_eraseProductKey)
		{
			IntPtr ptr = Marshal.AllocHGlobal(512);

			// Both the path and the erase flag go straight to the native export, and its code is
			// returned.
			int errorCode = InternalDeactivateLicenseRequestToFile(p_requestFile, p_eraseProductKey);

			Marshal.FreeHGlobal(ptr);

			return errorCode;
		}

		#endregion

		#region Extra Data

		//! Get extra data from license
		public override int GetExtraData(out LicenseInstallationMode p_installationMode, out string p_computerName, out string p_userName)
		{
			// Each name gets its own 512-byte block, that is 256 UTF-16 units including the
			// terminator.
			IntPtr ptComputerName = Marshal.AllocHGlobal(512);
			IntPtr ptUserName = Marshal.AllocHGlobal(512);

			// The installation mode is written straight into the out parameter, while the two
			// names are written into the buffers.
			int errorCode = InternalGetExtraData(out p_installationMode, ptComputerName, ptUserName);

			p_computerName = Marshal.PtrToStringUni(ptComputerName);
			// Each buffer is freed as soon as its string has been copied.
			Marshal.FreeHGlobal(ptComputerName);

			p_userName = Marshal.PtrToStringUni(ptUserName);
			Marshal.FreeHGlobal(ptUserName);

			return errorCode;
		}

		#endregion

		#region Trial Management

		//! Ask for a trial Callback license expired
		static private void CallTrialLicenseExpiredCallback()
		{
			// Runs on the thread started by TrialLicenseExpired and reads the reason that was
			// stored before that thread began.
			if (null != m_trialLicenseExpired)
				m_trialLicenseExpired(m_trialExpiredReason);
		}

		/// <summary>
		/// Native-facing trial handler. The reason goes into a static field because the thread
		/// entry point takes no arguments, so two expirations close together can overwrite the
		/// reason before the first thread reads it.
		/// </summary>
		static private void TrialLicenseExpired(TrialExpiredReason reason)
		{
			m_trialExpiredReason = reason;
			// No stored callback means no thread is started.
			if (null != m_trialLicenseExpired)
				new Thread(CallTrialLicenseExpiredCallback).Start();
		}

		//! Ask for a trial license
		public override int AskTrialLicense(LicenseStorage p_storage, TrialLicenseExpiredCallback p_callback, out uint p_trialDays)
		{
			// Stored before the native request so that the handler can find it as soon as the
			// native side calls TrialLicenseExpired.
			m_trialLicenseExpired = p_callback;

			// Set up front so that the out value is defined (0) on every path where the days query
			// does not run.
			p_trialDays = 0;
			// The native side gets the static TrialLicenseExpired handler, not the user delegate.
			int errorCode = InternalAskTrialLicense(p_storage, new TrialLicenseExpiredCallback(TrialLicenseExpired));

			// A native return of 1 triggers the remaining-days query, and that query's code
			// becomes the result. For example, 1 followed by a successful query yields the query's
			// code and the days, while any other value, such as 0, is returned with days left at
			// 0.
			if (errorCode == 1)
				errorCode = InternalGetTrialDaysRemaining(p_storage, out p_trialDays);

			return errorCode;
		}

		#endregion

		#region Lease Management

		//! Set server for leasing
		public override int SetLicenseServer(LicenseStorage p_storage, string p_ipServer, ushort p_portServer)
		{
			// Host string and port go to the native side for the chosen storage.
			return InternalSetLicenseServer(p_storage, p_ipServer, p_portServer);
		}

		//! Release license to server when using leasing
		public override int DropLeaseToServer()
		{
			// Passes straight to the native export that releases the lease.
			return InternalDropLeaseToServer();
		}

		#endregion

		#region Runtime Protection

		//! Generate TOTP from library
		public override int GetTOTP(string p_service, out string p_signature)
		{
			// 128 bytes hold 64 UTF-16 units, so a code of up to 63 characters plus its
			// terminator.
			IntPtr ptr = Marshal.AllocHGlobal(128);

			int errorCode = InternalGetTOTP(p_service, ptr);

			// Read whatever errorCode says, then freed right after.
			p_signature = Marshal.PtrToStringUni(ptr);

			Marshal.FreeHGlobal(ptr);

			return errorCode;
		}

		public override int GenerateModuleSignature(string p_module, out string p_signature)
		{
			// 192 bytes hold 96 UTF-16 units, so a signature of up to 95 characters plus its
			// terminator.
			IntPtr ptr = Marshal.AllocHGlobal(192);

			int errorCode = InternalGenerateModuleSignature(p_module, ptr);

			// Copied to a managed string before the buffer is freed, whatever the returned code.
			p_signature = Marshal.PtrToStringUni(ptr);

			Marshal.FreeHGlobal(ptr);

			return errorCode;
		}

		public override int CheckModuleSignature(string p_module, string p_signature)
		{
			// Verification happens entirely on the native side, and its code is returned
			// unchanged.
			return InternalCheckModuleSignature(p_module, p_signature);
		}

		#endregion

		#region LicenseBase License Long

		//! Get kind of licensing used
		public override LicenseName License { get; } = LicenseName.Mocap;
		#endregion

	}
}
