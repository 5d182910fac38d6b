/*
 * Turns strings into licence names, licence instances and a Requirement whose tokens are all
 * mandatory.
 */
using System;
using System.Linq;

namespace LicenseManager.Core
{
	static class LicenseTools
	{
		public static LicenseBase CreateLicense(string p_licenseName)
		{
			if (string.IsNullOrWhiteSpace(p_licenseName))
			{
				return null;
			}
			// Parsing ignores case and also accepts numeric strings: "xrtwin" and "8" both give
			// XRTwin, while "99" parses to an undefined value for which the registry returns null.
			if (!Enum.TryParse(p_licenseName, true, out LicenseBase.LicenseName licenseName))
			{
				return null;
			}
			else
			{
				return LicenseRegistry.CreateLicense(licenseName);
			}
		}

		public static bool TryGetLicenseName(string p_licenseName, out LicenseBase.LicenseName licenseName)
		{
			licenseName = default;
			if (string.IsNullOrWhiteSpace(p_licenseName))
			{
				return false;
			}

			return Enum.TryParse(p_licenseName, true, out licenseName);
		}

		public static Requirement CreateRequirement(string[] p_mandatoryTokens)
		{
			if (p_mandatoryTokens is null)
			{
				return new Requirement(null);
			}
			else
			{
				return new Requirement(p_mandatoryTokens.Select(name => new Token { Name = name, Mandatory = true }).ToList());
			}
		}
	}
}
