/*
 * Three small holders describe how a license is to be activated, whether by a file, by a key, or
 * by a server address and port. Each one decides at construction whether its input is usable and
 * exposes the result as IsValid.
 */
using System.Text.RegularExpressions;

namespace LicenseManager.Core
{
    internal class FileActivation
    {
        public string Path { get; }
        public bool IsValid { get; }

        public FileActivation(string p_path)
        {
            Path = p_path;
            IsValid = System.IO.File.Exists(p_path);
        }
    }

    internal class KeyActivation
    {
        public string Key { get; }
        public bool IsValid { get; }
        /// <summary>
        /// Seven groups of four uppercase letters or digits joined by hyphens, e.g.
        /// "AB12-CD34-EF56-GH78-IJ90-KL12-MN34"; lowercase letters or any other group count fail.
        /// </summary>
        private static string m_keyPattern = @"^([A-Z0-9]{4}-){6}([A-Z0-9]{4})$";

        public KeyActivation(string p_key)
        {
            Key     = p_key == null? string.Empty : p_key.Trim();
            // IsValid checks the argument as passed, before trimming; null or empty is rejected
            // first, because Regex.IsMatch throws on a null input.
            IsValid = !string.IsNullOrEmpty(p_key) && Regex.IsMatch(p_key, m_keyPattern);
        }

        public static bool IsKeyFormatValid(string p_key)
        {
            return Regex.IsMatch(p_key, m_keyPattern);
        }
    }

    internal class ServerActivation
    {
        private readonly string m_address;
        private readonly ushort m_port;

        public string Address => m_address;
        public ushort Port    => m_port;

        public bool IsValid         => AddressIsValid && PortIsValid;
        public bool AddressIsValid  { get; }
        public bool PortIsValid     { get; }

        public ServerActivation(string p_address, string p_port)
        {
            m_address = p_address;
            // A port that is not a number from 0 to 65535, e.g. "70000" or "abc", is stored as 0;
            // PortIsValid is computed separately from the raw text.
            m_port    = ushort.TryParse(p_port, out var port) ? port : (ushort)0;

            AddressIsValid = ValidateAddress(p_address);
            PortIsValid    = ValidatePort(p_port);
        }

        private bool ValidateAddress(string p_address)
        {
            return !string.IsNullOrEmpty(p_address);
        }

        private bool ValidatePort(string p_port)
        {
            return !string.IsNullOrEmpty(p_port) && Regex.IsMatch(p_port, @"\d{1,5}");
        }
    }
}
