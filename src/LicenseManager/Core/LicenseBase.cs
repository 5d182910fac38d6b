/*
 * Defines the common contract and data shapes for one product licence: enums for names, modes,
 * storage and check results, structs laid out for passing to and from native code, and abstract
 * operations that each concrete licence implements. Those operations cover initialisation,
 * synchronous and asynchronous checks, trial, product key, online and file-based activation and
 * deactivation, server lease, tokens and signatures. Callback holders are static, so all
 * subclasses share them. CheckLicenseWork packages a check result with its callback for later
 * invocation, and the extension methods judge a LicenseDefinition's dates against the current day
 * through ValidityTime.
 */
using System;
using System.Runtime.InteropServices;

namespace LicenseManager.Core
{
	internal abstract class LicenseBase
	{
		/// <summary>
		/// Plain year/month/day triple with no validation; a zero Year is read by GetValidityTime
		/// as no dates being set.
		/// </summary>
		public struct Date
		{
			public int Year;
			public int Month;
			public int Day;
			public Date(int p_y, int p_m, int p_d)
			{
				Year  = p_y;
				Month = p_m;
				Day   = p_d;
			}
		}

		/// <summary>
		/// Zero and positive values mean the licence is active; negative values are failures.
		/// LicenseRequest.LicenseStatus mirrors these numbers one for one.
		/// </summary>
		public enum LicenseReturn
		{
			LicenseActivated = 0,
			LicenseActivatedButWarning = 1,
			Error = -1,
			LicenseActivatedButInvalid = -2,
			LicenseNotActivated = -3
		}

		public enum LicenseName
		{
			HDCC = 0,
			Interact = 1,
			Mocap = 2,
			Overtools = 3,
			Stipple = 4,
			XRErgo = 5,
			XRKitting = 6,
			XRPaint = 7,
			XRTwin = 8
		}
		public enum LicenseMode
		{
			None = 0,
			Nodelock = 1,
			Server = 2
		}
		public enum LicenseInstallationMode
		{
			Online = 0,
			Offline = 1
		}
		public enum TrialExpiredReason
		{
			Undefined = 0,
			TrialPeriodExpired = 1,
			TrialExpiredTimeFraud = 2
		}
		public enum LicenseStorage
		{
			System = 0,
			User = 1
		}
		public delegate void LicenseExpiredCallback();
		/// <summary>
		/// The static callback fields below belong to LicenseBase itself, so every subclass
		/// instance reads and overwrites the same handlers.
		/// </summary>
		protected static LicenseExpiredCallback m_licenseExpired;
		public delegate void CheckLicenseCallback(int p_errorCode, LicenseReturn p_rc, LicenseDefinition p_licenseDefinition);

		protected static CheckLicenseCallback m_checkLicenseCallback;
		protected static TrialExpiredReason m_trialExpiredReason;
		public delegate void TrialLicenseExpiredCallback(TrialExpiredReason p_reason);

		protected static TrialLicenseExpiredCallback m_trialLicenseExpired;
		public const int STRING_LENGTH = 256;
		public const int STRING_TOTP_LENGTH = 64;
		public const int STRING_SIGNATURE_LENGTH = 96;

		/// <summary>
		/// Sequential layout with Unicode strings so the struct can be marshalled to native code;
		/// each ByValTStr field is an inline buffer of STRING_LENGTH characters rather than a
		/// pointer, and longer strings are truncated.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct LicenseDefinition
		{
			public Date StartDate;
			public Date EndDate;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = STRING_LENGTH)]
			public string CustomerCompany;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = STRING_LENGTH)]
			public string CustomerName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = STRING_LENGTH)]
			public string CustomerEmail;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = STRING_LENGTH)]
			public string CustomerPhone;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = STRING_LENGTH)]
			public string CustomerSite;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = STRING_LENGTH)]
			public string GeneratedBy;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = STRING_LENGTH)]
			public string Information;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = STRING_LENGTH)]
			public string Quotation;
			/// <summary>
			/// Marshalled as a single byte instead of the default four-byte Windows BOOL.
			/// </summary>
			[MarshalAs(UnmanagedType.I1)]
			public bool soldLicense;

			public ValidityTime GetValidityTime()
			{
				// Both years zero means no period is set; both bounds become the same fixed
				// midnight far in the past, so IsStartDateValid passes and RemainingDays is
				// strongly negative. If only one year is zero, the DateTime constructor throws
				// ArgumentOutOfRangeException.
				if (this.StartDate.Year == 0 && this.EndDate.Year == 0)
				{
					return new ValidityTime(new DateTime(1900, 1, 1, 0, 0, 0),
						new DateTime(1900, 1, 1, 0, 0, 0));
				}
				// The start counts from midnight and the end from 23:59:59, so the last day is
				// fully included; out-of-range month or day values also make DateTime throw.
				return new ValidityTime(new DateTime(this.StartDate.Year, this.StartDate.Month, this.StartDate.Day, 0, 0, 0),
					new DateTime(this.EndDate.Year, this.EndDate.Month, this.EndDate.Day, 23, 59, 59));
			}
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct LicenseSettings
		{
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = STRING_LENGTH)]
			public string name;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = STRING_LENGTH)]
			public string server;
			public Int16 port;
			public int mode;
			[MarshalAs(UnmanagedType.I1)]
			public bool adminOnly;
		};

		/// <summary>
		/// Captures the arguments of one check result together with its callback so Work can replay
		/// them later; Work does nothing when the callback is null.
		/// </summary>
		protected class CheckLicenseWork
		{
			public int m_errorCode;
			public LicenseReturn m_rc;
			public LicenseDefinition m_licenseDefinition;
			public CheckLicenseCallback m_callback;

			public CheckLicenseWork(int p_errorCode, LicenseReturn p_rc, LicenseBase.LicenseDefinition p_licenseDefinition, CheckLicenseCallback p_callback)
			{
				m_errorCode = p_errorCode;
				m_rc = p_rc;
				m_licenseDefinition = p_licenseDefinition;
				m_callback = p_callback;
			}

			public void Work()
			{
				if (m_callback != null)
				{
					m_callback(m_errorCode, m_rc, m_licenseDefinition);
				}
			}
		}
		// for library internal calls.
		[UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		protected delegate void CheckLicenseCallbackInternal(int p_errorCode, LicenseReturn p_rc, LicenseDefinition p_licenseDefinition);
		/// <summary>
		/// Cdecl delegates so native code can invoke them as function pointers.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		protected delegate void LicenseExpiredCallbackInternal();
		[UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private delegate void TrialLicenseExpiredCallbackInternal(TrialExpiredReason reason);

		public abstract LicenseName License { get; }
		public abstract int Init(LicenseMode p_licenseMode, LicenseExpiredCallback p_callback);
		public abstract int LoadConfiguration(out LicenseSettings p_settings);
		public abstract void Release();
		public abstract void LicenseErrorCodeToUserMessage(int p_errorCode, out string p_message);
		public abstract bool ControlLibraryCheckSignature();
		public abstract LicenseMode GetLicenseMode();
		/// <summary>
		/// CheckLicenseAsync's callback receives the same triple this method returns: an int code,
		/// the LicenseReturn and the definition.
		/// </summary>
		public abstract int CheckLicense(out LicenseReturn p_rc, out LicenseDefinition p_licenseDefinition);
		public abstract int CheckLicenseAsync(CheckLicenseCallback p_callback);
		public abstract int GetToken(string p_tokenName, out bool p_tokenValue);
		public abstract int VerifyGenuineOnline();
		public abstract int AskTrialLicense(LicenseStorage p_storage, TrialLicenseExpiredCallback p_callback, out uint p_trialDays);
		public abstract int SaveProductKey(LicenseStorage p_storage, string p_productKey);
		public abstract int GetProductKey(out string p_productKey);
		public abstract int IsProductKeyValid();
		public abstract int ActivateLicense();
		public abstract int ActivationRequestToFile(string p_requestFile);
		public abstract int ActivateFromFile(string p_activationFile);
		public abstract int DeactivateLicense(bool p_eraseProductKey);
		public abstract int DeactivateLicenseRequestToFile(string p_requestFile, bool p_eraseProductKey);
		public abstract int GetExtraData(out LicenseInstallationMode p_installationMode, out string p_computerName, out string p_userName);
		public abstract int SetLicenseServer(LicenseStorage p_storage, string p_ipServer, UInt16 p_portServer);
		public abstract int DropLeaseToServer();
		public abstract int GetTOTP(string p_service, out string p_signature);
		public abstract int GenerateModuleSignature(string p_module, out string p_signature);
		public abstract int CheckModuleSignature(string p_module, string p_signature);

		/// <summary>
		/// Protected so instances come only from subclasses, in this code through the factories in
		/// LicenseRegistry.
		/// </summary>
		protected LicenseBase()
		{

		}
	}
	static class LicenseExtentions
	{
		internal static bool IsStartDateValid(this LicenseBase.LicenseDefinition p_definition)
		{
			// Today is midnight and the start bound is midnight, so a licence counts as started
			// for the whole of its first day.
			return p_definition.GetValidityTime().StartDate <= DateTime.Today;
		}

		internal static bool IsRemainingDateValid(this LicenseBase.LicenseDefinition p_definition)
		{
			// Valid while the truncated day count to the end bound is zero or more; see
			// RemainingDays for the rounding.
			return p_definition.GetValidityTime().RemainingDays >= 0;
		}
	}
}
