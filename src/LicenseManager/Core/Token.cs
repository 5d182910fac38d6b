namespace LicenseManager.Core
{
    /// <summary>
    /// A licence token named in a Requirement; a mandatory one must be granted for the licence to
    /// be valid.
    /// </summary>
    internal class Token
    {
        public string Name { get; set; }
        public bool Mandatory { get; set; }
    }
}
