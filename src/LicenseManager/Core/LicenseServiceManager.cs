/*
 * Keeps one process-wide registry of license services keyed by license name and forwards
 * registration, initialisation, settings and release calls to a single LicenseManagerWrapper,
 * storing each wrapper result in ErrorCode. A service enters the registry only after the wrapper
 * accepts its name. CheckLicensesAsync then checks each registered service in turn and reports
 * each result through ServiceChecked. ServiceSettings is a separate value holding a named server,
 * port and mode.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Threading.Tasks;
using System.Linq;

namespace LicenseManager.Core
{
    internal class LicenseServiceManager
    {
        /// <summary>
        /// Holds the code from the last wrapper call made through this manager; 0 means success,
        /// and every call overwrites it, so read it straight after the call of interest.
        /// </summary>
        public int ErrorCode { get; private set; }
        public event Action<ILicenseService, bool> ServiceChecked;

        private LicenseManagerWrapper m_wrapper;
        private Dictionary<string, ILicenseService> m_services = new Dictionary<string, ILicenseService>();
        public LicenseServiceManager()
        {
            ErrorCode = 0;
            m_wrapper = new LicenseManagerWrapper();
        }
        /// <summary>
        /// Lazy builds the single manager on the first read of Instance; its default mode lets only
        /// one thread run the factory.
        /// </summary>
        private static readonly Lazy<LicenseServiceManager> LAZY = new Lazy<LicenseServiceManager>(() => { return new LicenseServiceManager(); });

        public static LicenseServiceManager Instance
        {
            get
            {
                return LAZY.Value;
            }
        }

        public void InitializeManager()
        {
            m_wrapper.InitLicenseManager();
        }

        public bool SetLicensePluginsPath(string p_path)
        {
            ErrorCode = m_wrapper.SetPluginsPath(p_path);
            return ErrorCode == 0;
        }

        public bool RegisterLicense(ILicenseService p_licenseService)
        {
            ErrorCode = m_wrapper.RegisterLicense(p_licenseService.LicenseName);
            if (ErrorCode == 0)
            {
                // Dictionary.Add throws if the same license name was already stored, so
                // registering a name twice that the wrapper accepts both times fails here.
                m_services.Add(p_licenseService.LicenseName, p_licenseService);
            }
            return ErrorCode == 0;
        }

        public bool RegisterAndInitLicense(ILicenseService p_licenseService)
        {
            ErrorCode = m_wrapper.RegisterAndInitLicense(p_licenseService.LicenseName);
            if (ErrorCode == 0)
            {
                m_services.Add(p_licenseService.LicenseName, p_licenseService);
            }
            return ErrorCode == 0;
        }

        /// <summary>
        /// Initialise registered tokens with config file
        /// </summary>
        public bool InitLicenses()
        {
            ErrorCode = m_wrapper.InitLicenses();
            return ErrorCode == 0;
        }

        /// <summary>
        /// Check licenses asynchronously
        /// </summary>
        public async Task<bool> CheckLicensesAsync()
        {
            List<bool> results = new List<bool>();
            // Services are awaited one at a time, and a failed check does not stop the loop, so
            // every registered service is checked and reported. With no services the list is empty
            // and All returns true.
            foreach (var service in m_services.Values)
            {
                var result = await service.CheckLicenseAsync();
                results.Add(result);
                ServiceChecked?.Invoke(service, result);
            }
            return results.All(result => result == true);
        }

        public bool SaveXMLSettings(LicenseBase.LicenseSettings p_settings)
        {
            ErrorCode = m_wrapper.SaveLicenseSettings(p_settings, false);
            return ErrorCode == 0;
        }

        public bool ReleaseLicense(string p_identifier)
        {
            ErrorCode = m_wrapper.ReleaseLicense(p_identifier);
            return ErrorCode == 0;
        }

        public bool ReleaseLicenses()
        {
            ErrorCode = m_wrapper.ReleaseLicenses();
            return ErrorCode == 0;
        }

        public void DestroyManager(bool p_releaseLicensesFirst = false)
        {
            if (p_releaseLicensesFirst)
            {
                // The release result is only kept in ErrorCode; the manager is destroyed whether
                // or not the release succeeded.
                ReleaseLicenses();
            }
            m_wrapper.DestroyManager();
        }

        public bool HasService(string p_identifier)
        {
            return m_services.ContainsKey(p_identifier);
        }

        internal ILicenseService this[string p_serviceName]
        {
            get
            {
                // An unknown name yields null instead of throwing, so callers must test the
                // result.
                if (!m_services.TryGetValue(p_serviceName, out ILicenseService service))
                {
                    return null;
                }
                return service;
            }
        }
    }

    internal struct ServiceSettings
    {
        [XmlAttribute("name")]
        public string tag;
        public string server;
        public string port;
        public int mode;
        /// <summary>
        /// Starts with mode -1 and empty server and port, so isValid returns false until both
        /// server and port are set.
        /// </summary>
        public ServiceSettings(string p_tag) { tag = p_tag; server = string.Empty; port = string.Empty; mode = -1; }
        public bool isValid() { return server != string.Empty && port != string.Empty; }
    }
}
