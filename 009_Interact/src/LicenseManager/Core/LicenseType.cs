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
        Nodelock = 1,
        /// <summary>Node-locked, activated from a file.</summary>
        Offline = 2,
        // names other callers use for the same types
        NodelockOnline = Nodelock, MachineOnline = Nodelock,
        NodelockOffline = Offline, MachineOffline = Offline
    }
}
