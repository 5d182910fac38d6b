/*
 * Static façade over one licence: InitializeLicense resolves the name, builds a Requirement from
 * mandatory tokens, creates the licence and verifies the library signature. It then wraps the
 * licence in a LicenseService that reads its mode from XML configuration, initialises and checks.
 * All members share the static fields below, so DisposeLicense, GetLicenseInfo and CheckToken need
 * a prior successful InitializeLicense and no LicenseRelease in between, as they use m_service
 * without a null check.
 */
using System;

namespace LicenseManager.Core
{
	public static class LicenseRequest
	{
		public static void InitializeLogFile(string p_directoryName, string p_subDirectoryName, string p_fileName)
		{
			LogFile.Initialise(p_directoryName, p_subDirectoryName, p_fileName);
		}

		public enum LicenseStatus
		{
			Activated = 0,
			ActivatedButWarning = 1,
			Error = -1,
			ActivatedButInvalid = -2,
			NotActivated = -3
		}

		private static LicenseBase m_license = null;
		private static ILicenseService m_service = null;
		private static Requirement m_requirement = null;
		private static string m_licenseName = "";

		public static bool InitializeLicense(string p_licenseStr, string[] p_mandatoryTokens = null)
		{
			m_licenseName = p_licenseStr;
			m_requirement = LicenseTools.CreateRequirement(p_mandatoryTokens);

			// A name that is not an enum member returns false, yet m_licenseName and m_requirement
			// have already been replaced.
			if (!LicenseTools.TryGetLicenseName(m_licenseName, out LicenseBase.LicenseName licenseName))
			{
				return false;
			}

			m_license = LicenseTools.CreateLicense(m_licenseName);
			// Reached for a valid enum member without a registered factory, such as Mocap.
			if (m_license is null)
			{
				throw new ArgumentException($"Unknown license name: '{m_licenseName}'", nameof(m_licenseName));
			}

			if (!m_license.ControlLibraryCheckSignature())
			{
				return false;
			}

			m_service = new LicenseService(m_license, m_requirement);
			LicenseBase.LicenseSettings settings = m_service.GetXMLConfiguration();
			// The configuration's mode integer is cast directly to LicenseType; no callback is
			// passed.
			m_service.Init((LicenseType)settings.mode, null);
			m_service.CheckLicense();
			return m_service.IsLicenseValid;
		}

		public static bool IsLicenseValid
		{
			get
			{
				// The library signature is re-checked on every read, not just at initialisation.
				if (m_license is null || !m_license.ControlLibraryCheckSignature())
				{
					return false;
				}
				else if (m_service is null)
				{
					return false;
				}
				else
				{
					return m_service.IsLicenseValid;
				}
			}
		}

		public static LicenseStatus LicenseState
		{
			get
			{
				if (m_service is null)
				{
					return LicenseStatus.Error;
				}
				else
				{
					// Each LicenseReturn maps to the status with the same numeric value; anything
					// else becomes Error.
					switch (m_service.LicenseState)
					{
						case LicenseBase.LicenseReturn.LicenseActivated:
							return LicenseStatus.Activated;

						case LicenseBase.LicenseReturn.LicenseNotActivated:
							return LicenseStatus.NotActivated;

						case LicenseBase.LicenseReturn.LicenseActivatedButWarning:
							return LicenseStatus.ActivatedButWarning;

						case LicenseBase.LicenseReturn.LicenseActivatedButInvalid:
							return LicenseStatus.ActivatedButInvalid;

						case LicenseBase.LicenseReturn.Error:
							return LicenseStatus.Error;
						default:
							return LicenseStatus.Error;
					}
				}
			}
		}

		public static bool GetTimeValidityString(out string p_startDate, out string p_endDate, out string p_remainindDays)
		{
			if (!(m_service is null))
			{
				return m_service.GetTimeValidityString(out p_startDate, out p_endDate, out p_remainindDays);
			}
			else
			{
				p_startDate = "";
				p_endDate = "";
				p_remainindDays = "";
				return false;
			}
		}

		public static bool CheckLicense()
		{
			if (m_service is null)
			{
				return false;
			}
			else if (!m_license.ControlLibraryCheckSignature())
			{
				return false;
			}
			else
			{
				// Configuration is re-read and the service disposed before re-initialising, so
				// each call runs Init again with whatever mode the configuration holds now.
				LicenseBase.LicenseSettings settings = m_service.GetXMLConfiguration();
				m_service.DisposeLicense();
				m_service.Init((LicenseType)settings.mode, null);
				m_service.CheckLicense();
				return m_service.IsLicenseValid;
			}
		}

		public static void LicenseRelease()
		{
			LicenseServiceManager.Instance.ReleaseLicenses();
			LicenseServiceManager.Instance.DestroyManager(true);
			// m_license is kept, but with m_service null, IsLicenseValid, LicenseState and
			// CheckLicense report failure until InitializeLicense runs again.
			m_service = null;
		}
		public static void DisposeLicense()
		{
			m_service.DisposeLicense();
		}

		public static string GetLicenseInfo()
		{
			return m_service.GetLicenseInfo();
		}

		public static bool CheckToken(string p_token)
		{
			return m_service.CheckToken(p_token);
		}
	}
}
