using System;
using System.Collections.Generic;
using System.Linq;

namespace LicenseManager.Core
{
    /// <summary>
    /// Represents the license of a customer.
    /// </summary>
    internal class License
    {
        private readonly Customer m_customer;

        private readonly ValidityTime m_validityTime;

        private readonly string[] m_tokens;

        /// <summary>
        /// Gets the customer associated with the license.
        /// </summary>
        public Customer Customer
        {
            get { return m_customer; }
        }

        /// <summary>
        /// Gets the validity time of the license.
        /// </summary>
        public ValidityTime ValidityTime
        {
            get { return m_validityTime; }
        }

        /// <summary>
        /// Gets the tokens of the license.
        /// </summary>
        public IEnumerable<string> Tokens
        {
            get { return m_tokens; }
        }

        /// <summary>
        /// Gets a value indicating whether the start date of the license has passed.
        /// </summary>
        public bool IsStartDateValid
        {
            // Only the date part is compared, so a licence starting later today is already valid.
            get { return m_validityTime.StartDate.Date <= DateTime.Today; }
        }

        /// <summary>
        /// Gets a value indicating whether the remaining time of the license is not negative.
        /// </summary>
        public bool IsRemainingDateValid
        {
            // Zero remaining days still counts as valid, which covers the last day.
            get { return m_validityTime.RemainingDays >= 0; }
        }

        internal License(Customer p_customer, ValidityTime p_validityTime, IEnumerable<string> p_tokens)
        {
            m_customer = p_customer;
            m_validityTime = p_validityTime;
            // An array argument is kept as given, without copying. Any other sequence is
            // materialised once so later Contains calls do not re-enumerate it.
            m_tokens = p_tokens as string[] ?? p_tokens.ToArray();
        }

        /// <summary>
        /// Returns false for a requirement with no tokens. Otherwise only the mandatory tokens must
        /// be present, so a requirement with no mandatory tokens passes.
        /// </summary>
        internal bool HasMandatory(Requirement p_requirement)
        {
            return p_requirement.Tokens.Any()
                   && p_requirement.Tokens
                       .Where(p_token => p_token.Mandatory)
                       .All(p_token => m_tokens.Contains(p_token.Name));
        }

        /// <summary>
        /// Returns false for a requirement with no tokens. Otherwise every token, mandatory or not,
        /// must be present.
        /// </summary>
        internal bool HasTokens(Requirement p_requirement)
        {
            return p_requirement.Tokens.Any() &&  p_requirement.Tokens.All(p_token => m_tokens.Contains(p_token.Name));
        }

        internal bool HasToken(string p_name)
        {
            // Uses ordinal, case-sensitive comparison.
            return m_tokens.Any(p_token => p_token.Equals(p_name));
        }
    }
}
