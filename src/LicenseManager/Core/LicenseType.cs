namespace LicenseManager.Core
{
    /// <summary>
    /// How the licence is held. Undefined is negative: IsLicenseActivated counts only values >= 0.
    /// </summary>
    public enum LicenseType
    {
        Undefined = -1,
        Floating = 0,
        /// <summary>Node-locked, activated online.</summary>
        NodelockOnline = 1,
        /// <summary>Node-locked, activated from a file.</summary>
        NodelockOffline = 2
    }
}
