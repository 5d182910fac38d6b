/*
 * Defines the licence service contract. It has read-only status properties, among them an error
 * text and an error code, and operations that mostly report success as a bool.
 */
using System.Threading.Tasks;

namespace LicenseManager.Core
{
    /// <summary>
    /// What callers use of a licence service; LicenseService is the implementation.
    /// </summary>
    internal interface ILicenseService
    {
        string LicenseName { get; }
        LicenseType LicenseType { get; }
        LicenseBase.LicenseReturn LicenseState { get; }
        LicenseBase.LicenseDefinition LicenseDefinition { get; }
        bool IsLicenseValid { get; }
        bool IsLicenseActivated { get; }
        string Error { get; }
        int ErrorCode { get; }

        /// <summary>
        /// The expiry callback is optional and defaults to null.
        /// </summary>
        void Init(LicenseType p_type, LicenseBase.LicenseExpiredCallback p_callback = null);
        bool CheckLicense();
        /// <summary>
        /// Returns a Task&lt;bool&gt;, so callers await the result instead of blocking.
        /// </summary>
        Task<bool> CheckLicenseAsync();
        bool CheckToken(string p_token);
        bool CheckGenuineOnline();
        bool ActivateProduct(string p_productKey);
        bool ActivateProduct(FileActivation p_fileActivation);
        /// <summary>
        /// Takes a server and a port as strings and completes with the success flag.
        /// </summary>
        Task<bool> ActivateProductAsync(string p_server, string p_port);
        bool SaveProductKey(string p_productKey);
        string GetLicenseKey();
        bool GenerateActivationRequest(string p_generatedFilePath);
        bool DeactivateNodelockOnlineLicense();
        bool DeactivateNodelockOfflineLicense(string p_generatedFilePath);
        bool DeactivateFloatingLicense();
        void DisposeLicense();
        LicenseBase.LicenseSettings GetXMLConfiguration();
        /// <summary>
        /// These methods return success as a bool and hand their string results back through out
        /// parameters.
        /// </summary>
        bool GetTOTP(string p_service, out string p_signature);
        bool GenerateModuleSignature(string p_modulePath, out string p_signature);
        bool CheckModuleSignature(string p_modulePath, string p_signature);
        bool GetTimeValidityString(out string p_startDate, out string p_endDate, out string p_remainingDays);
        string GetLicenseInfo();
    }
}
