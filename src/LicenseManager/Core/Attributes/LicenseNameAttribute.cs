using System;

namespace LicenseManager.Core.Attributes
{
    /// <summary>
    /// Custom attribute for defining the license name of a class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    internal sealed class LicenseNameAttribute : Attribute
    {
        /// <summary>
        /// Gets the license name specified by the attribute.
        /// </summary>
        public LicenseBase.LicenseName Name { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseNameAttribute"/> class with the specified license name.
        /// </summary>
        /// <param name="name">The license name.</param>
        public LicenseNameAttribute(LicenseBase.LicenseName name)
        {
            Name = name;
        }
    }
}
