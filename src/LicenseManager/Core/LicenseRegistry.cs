/*
 * Maps licence names to factories that build a fresh LicenseBase subclass on each call. The bool
 * fields at the end run AddEntry during static initialisation, after the dictionary initializer
 * above them, so only HDCC, Interact and XRTwin are available and CreateLicense returns null for
 * any other name.
 */
using System;
using System.Collections.Generic;

namespace LicenseManager.Core
{
	internal static class LicenseRegistry
	{
		private static Dictionary<LicenseBase.LicenseName, Func<LicenseBase>> s_factories = new Dictionary<LicenseBase.LicenseName, Func<LicenseBase>>();

		private static bool AddEntry(LicenseBase.LicenseName name, Func<LicenseBase> factory)
		{
			if (s_factories is null)
			{
				s_factories = new Dictionary<LicenseBase.LicenseName, Func<LicenseBase>>();
			}
			// A later registration of the same name replaces the earlier factory; a null factory
			// throws before anything is stored.
			s_factories[name] = factory ?? throw new ArgumentNullException(nameof(factory));
			return true;
		}

		public static LicenseBase CreateLicense(LicenseBase.LicenseName licenseName)
		{
			Func<LicenseBase> value;
			if (!s_factories.TryGetValue(licenseName, out value))
				return null;

			return value();
		}

		public static IEnumerable<LicenseBase.LicenseName> GetRegisteredLicenses()
		{
			return s_factories.Keys;
		}

		private static readonly bool _hdccRegistered = AddEntry(LicenseBase.LicenseName.HDCC, () => new LicenseHDCC());
		private static readonly bool _interactRegistered = AddEntry(LicenseBase.LicenseName.Interact, () => new LicenseInteract());
		private static readonly bool _xrTwinRegistered = AddEntry(LicenseBase.LicenseName.XRTwin, () => new LicenseXRTwin());
	}
}
