using System.IO;
using Interact.LicenseManager;
using LicenseManager.Core;
using UnityEngine;

namespace Interact.Server
{
    /// <summary>
    /// Licence check for the server processes: true only with a valid INTERACT licence, and then
    /// gives the time-based one-time password (TOTP) the physics server is started with.
    /// </summary>
    public static class LicenseSignature
    {
        private const string SERVICE = "run_server";

        /// <summary>
        /// A built player must also hold the "key.interact" file the build step wrote next to its
        /// data folder, with a signature of the assembly that matches under the licence.
        /// </summary>
        public static bool GetSignature(out string p_signature)
        {
            p_signature = null;
            ILicenseService l_service = InteractLicenseManager.Instance.Service;
            if (l_service == null)
                return false;

            if (!Application.isEditor)
            {
                string l_keyPath = Path.Combine(Application.dataPath, "key.interact");
                if (!File.Exists(l_keyPath)
                    || !l_service.CheckModuleSignature(typeof(LicenseSignature).Assembly.Location, File.ReadAllText(l_keyPath)))
                {
                    Debug.LogError("[INTERACT] The application signature could not be verified.");
                    return false;
                }
            }

            l_service.CheckLicense();
            if (!l_service.IsLicenseValid)
                return false;

            return l_service.GetTOTP(SERVICE, out p_signature);
        }
    }
}
