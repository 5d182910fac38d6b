/*
 * Holds read-only customer contact details. The three-argument constructor stores the name, email
 * and company, and logs a warning when the email is missing or fails a simple pattern check. The
 * five-argument constructor chains to it and then sets the site and phone. The parameterless
 * constructor sets every field to an empty string.
 */
using System;
using System.Text.RegularExpressions;

namespace LicenseManager.Core
{
    /// <summary>
    /// This structure defines customer information
    /// </summary>
    internal class Customer
    {
        private readonly string m_name;
        private readonly string m_company;
        private readonly string m_email;
        private readonly string m_site;
        private readonly string m_phone;

        /// <summary>Customer name</summary>
        public string Name    => m_name;
        /// <summary>Customer company</summary>
        public string Company => m_company;
        /// <summary>Customer eMail</summary>
        public string Email   => m_email;
        /// <summary>Customer site</summary>
        public string Site    => m_site;
        /// <summary>Customer phone</summary>
        public string Phone   => m_phone;

        public Customer()
        {
            m_name     = string.Empty;
            m_email    = string.Empty;
            m_company  = string.Empty;
            m_site     = string.Empty;
            m_phone    = string.Empty;
        }

        public Customer(string p_name, string p_email, string p_company)
        {
            m_name = p_name;
            // A null or empty email is replaced by an empty string, so this path never leaves
            // Email null; the empty value then also fails the syntax check below, which writes a
            // second log entry.
            if (string.IsNullOrEmpty(p_email))
            {
                LogFile.Write("Warning - [Customer] Constructor - Email is empty !");
                p_email = "";
            }
            m_email = p_email;

            if (!IsEmailSyntaxValid(p_email))
            {
                LogFile.WriteError("Warning - [Customer] Constructor - Email not valid ! : " + p_email);
            }

            m_company = p_company;
            m_site    = string.Empty;
            m_phone   = string.Empty;
        }

        public Customer(string p_name, string p_email, string p_company, string p_site, string p_phone)
            : this(p_name, p_email, p_company)
        {
            m_site    = p_site;
            m_phone   = p_phone;
        }

        //Performance https://www.regular-expressions.info/email.html
        private bool IsEmailSyntaxValid(string p_email)
        {
            try
            {
                return Regex.IsMatch(p_email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$",
                    RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
            }
            catch (RegexMatchTimeoutException)
            {
                // A timeout counts as an invalid address instead of propagating out of the
                // constructor.
                return false;
            }
        }
    }
}
