using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LicenseManager.Core
{
    /// <summary>
    /// Wraps one LicenseBase and caches its last check result (state, mode, definition, type) plus
    /// error text and code; every public operation clears the error first and sets Error and
    /// ErrorCode on a nonzero native code.
    /// </summary>
    internal class LicenseService : ILicenseService
    {
        /// <summary>
        /// Captured at construction so that async completions can raise events on the constructing
        /// thread; if built off a thread with a context this is null and Post would throw.
        /// </summary>
        private SynchronizationContext m_mainThreadContext;
        private readonly LicenseBase m_licenseBase;
        private Requirement m_requirement;
        public List<string> Tokens => m_availaibleTokens;
        private List<string> m_mandatoryTokens;
        private List<string> m_availaibleTokens;
        public event Action ProductActivated;
        public event Action InitWithConfigFailed;
        public event Action StatusChanged;
        public string LicenseName => m_licenseBase.License.ToString();
        public bool IsInitialized { get; private set; }
        public LicenseBase.LicenseReturn LicenseState { get; private set; }
        public LicenseBase.LicenseMode LicenseMode { get; private set; }
        public LicenseBase.LicenseDefinition LicenseDefinition { get; private set; }
        public LicenseType LicenseType { get; private set; }
        public bool IsLicenseValid
        {
            get
            {
                return GetLicenseState(out string _);
            }
        }
        public bool IsLicenseActivated
        {
            get
            {
                // Relies on enum ordering: negative LicenseType or LicenseState values count as
                // not activated, except LicenseActivatedButInvalid, which is still treated as
                // activated so GetLicenseState can report why it is invalid.
                return LicenseType >= 0 && (LicenseState >= 0 || LicenseState == LicenseBase.LicenseReturn.LicenseActivatedButInvalid);
            }
        }
        public string Error { get; private set; }
        public int ErrorCode { get; private set; }

        /// <summary>
        /// This overload leaves the token lists null, so HasTokenMissing, GetMissingTokens and
        /// GetLicenseInfo would throw until CheckLicense or CheckLicenseAsync has called
        /// UpdateTokensInfo.
        /// </summary>
        internal LicenseService(LicenseBase p_licenseBase)
        {
            m_mainThreadContext = SynchronizationContext.Current;
            m_licenseBase = p_licenseBase;
            LicenseState = LicenseBase.LicenseReturn.Error;
            LicenseType = LicenseType.Undefined;
            IsInitialized = false;
        }

        internal LicenseService(LicenseBase p_licenseBase, Requirement p_requirement = null)
        {
            m_mainThreadContext = SynchronizationContext.Current;
            m_licenseBase = p_licenseBase;
            LicenseState = LicenseBase.LicenseReturn.Error;
            LicenseType = LicenseType.Undefined;
            IsInitialized = false;
            m_requirement = p_requirement;
            UpdateTokensInfo();
        }
        #region Getter
        /// <summary>
        /// Determines if any tokens are missing.
        /// </summary>
        /// <returns>True if the count of mandatory tokens is not equal to the count of available tokens, false otherwise.</returns>
        public bool HasTokenMissing()
        {
            // Compares counts only; since both lists hold distinct names, this can report true
            // when an available non-mandatory token outnumbers a missing mandatory one, so use
            // HasMissingMandatoryToken for a name-based check.
            return !(m_mandatoryTokens.Count == m_availaibleTokens.Count);
        }

        /// <summary>
        /// Checks if there is any mandatory token in the license requirements.
        /// </summary>
        /// <returns>True if a mandatory token is found, false otherwise.</returns>
        private bool HasMandatoryToken()
        {
            if (m_requirement != null && m_requirement.Tokens != null)
            {
                foreach (Token token in m_requirement.Tokens)
                {
                    if (token.Mandatory)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Gets a list of mandatory tokens from the provided list of tokens.
        /// </summary>
        /// <param name="p_tokens">The list of tokens to search for mandatory ones.</param>
        /// <returns>A list of names of mandatory tokens found.</returns>
        private List<string> GetMandatoryToken(IEnumerable<Token> p_tokens)
        {
            List<string> mandatoryTokenList = new List<string>();
            if (p_tokens == null)
            {
                return mandatoryTokenList;
            }
            foreach (Token token in p_tokens)
            {
                if (token.Mandatory && !mandatoryTokenList.Contains(token.Name))
                {
                    mandatoryTokenList.Add(token.Name);
                }
            }
            return mandatoryTokenList;
        }

        /// <summary>
        /// Checks for any missing mandatory tokens in the license requirements.
        /// </summary>
        /// <returns>True if there are missing mandatory tokens, false otherwise.</returns>
        public bool HasMissingMandatoryToken()
        {
            if (m_requirement == null || m_requirement.Tokens == null)
            {
                return false;
            }
            foreach (Token token in m_requirement.Tokens)
            {
                if (token.Mandatory && !IsTokenAvailable(token))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks for missing mandatory tokens and gets a list of them in the specified output parameter.
        /// </summary>
        /// <param name="p_missingMandatoryTokens">Output parameter for the list of names of missing mandatory tokens.</param>
        /// <returns>True if there are missing mandatory tokens, false otherwise.</returns>
        public bool HasMissingMandatoryToken(out List<string> p_missingMandatoryTokens)
        {
            // The out list is always a new instance, empty when there are no requirements, so
            // callers can enumerate it without a null check.
            p_missingMandatoryTokens = new List<string>();
            if (m_requirement == null || m_requirement.Tokens == null)
            {
                return false;
            }

            foreach (Token token in m_requirement.Tokens)
            {
                if (token.Mandatory && !IsTokenAvailable(token) && !p_missingMandatoryTokens.Contains(token.Name))
                {
                    p_missingMandatoryTokens.Add(token.Name);
                }
            }
            if (p_missingMandatoryTokens.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks if the specified token is available.
        /// </summary>
        /// <param name="p_token">The token to check.</param>
        /// <returns>True if the token is available, false otherwise.</returns>
        private bool IsTokenAvailable(Token p_token)
        {
            foreach (string token in m_availaibleTokens)
            {
                if (p_token.Name == token)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets a list of tokens that are missing.
        /// </summary>
        /// <returns>An array of strings representing the missing tokens.</returns>
        public string[] GetMissingTokens()
        {
            return Diff(m_mandatoryTokens, m_availaibleTokens);
        }

        /// <summary>
        /// Calculates the difference between two lists of tokens.
        /// </summary>
        /// <param name="p_list1">The first list of tokens.</param>
        /// <param name="p_list2">The second list of tokens.</param>
        /// <returns>An array of strings representing the tokens that are present in p_list1 but not in p_list2.</returns>
        private static string[] Diff(List<string> p_list1, List<string> p_list2)
        {
            // Linear Contains per item, so cost is the product of the list sizes; fine for the
            // handful of tokens a requirement holds.
            return p_list1.Where(item => !p_list2.Contains(item)).ToArray();
        }
        #endregion
        /// <summary>
        /// Initialize the license with a server or a file
        /// </summary>
        /// <param name="p_type">License verification type</param>
        /// <param name="p_callback">Optional callback if license is expired</param>
        public void Init(LicenseType p_type, LicenseBase.LicenseExpiredCallback p_callback = null)
        {
            // Floating maps to Server, Undefined to Undefined, and every other type (Nodelock,
            // Offline) to Nodelock mode.
            LicenseBase.LicenseMode licenseMode = (p_type == LicenseType.Floating) ? LicenseBase.LicenseMode.Server :
                        (p_type == LicenseType.Undefined) ? LicenseBase.LicenseMode.None : LicenseBase.LicenseMode.Nodelock;
            int errCode = m_licenseBase.Init(licenseMode, p_callback);
            if (errCode == 0)
            {
                // LicenseType and IsInitialized change only on success; on failure they keep their
                // previous values.
                LicenseType = p_type;
                IsInitialized = true;
            }
            else
            {
                SetErrorMessage(errCode);
            }
        }

        /// <summary>
        /// Signature verification of the Licensing Plugin
        /// </summary>
        /// <returns>True if signature is valid</returns>
        public bool ControlLibraryCheckSignature()
        {
            var rc = m_licenseBase.ControlLibraryCheckSignature();
            if (!rc)
                Error = "Something went wrong with license DLL. Please contact support.";
            return rc;
        }

        /// <summary>
        /// Activate product with a product key
        /// </summary>
        /// <param name="p_productKey">Product Key</param>
        /// <returns>True if product activation is succeed and license is valid</returns>
        public bool ActivateProduct(string p_productKey)
        {
            ClearErrorMessage();
            KeyActivation keyActivation = new KeyActivation(p_productKey);
            if (!keyActivation.IsValid)
            {
                Error = "Error: Invalid product key format.";
                // Local code used for a key that fails format validation before any native call is
                // made.
                ErrorCode = 4097;
                return false;
            }
            // The key is stored in system storage before activation because ActivateLicense takes
            // no key argument and reads the saved one.
            if (SaveProductKey(keyActivation.Key))
            {
                int errCode = m_licenseBase.ActivateLicense();
                if (errCode == 0)
                {
                    // Fired before CheckLicense, so handlers see the state of the previous check,
                    // not the new one.
                    ProductActivated?.Invoke();
                    return CheckLicense();
                }
                else
                {
                    SetErrorMessage(errCode);
                }
            }
            return false;
        }

        /// <summary>
        /// Activate product from activation info file
        /// </summary>
        /// <returns>True if product activation is succeed</returns>
        /// <param name="p_fileActivation">File Activation</param>
        public bool ActivateProduct(FileActivation p_fileActivation)
        {
            ClearErrorMessage();
            if (p_fileActivation.IsValid)
            {
                int errCode = m_licenseBase.ActivateFromFile(p_fileActivation.Path);
                if (errCode == 0)
                {
                    ProductActivated?.Invoke();
                    return CheckLicense();
                }
                else
                {
                    SetErrorMessage(errCode);
                }
            }
            else
            {
                Error = "Installation failed - Given path is not valid.\n" + p_fileActivation.Path;
            }
            return false;
        }

        /// <summary>
        /// Set license server configuration and perform license verification
        /// </summary>
        /// <param name="p_server">License server machine name</param>
        /// <param name="p_port">License server port</param>
        public async Task<bool> ActivateProductAsync(string p_server, string p_port)
        {
            ClearErrorMessage();
            ServerActivation serverActivation = new ServerActivation(p_server, p_port);
            if (serverActivation.IsValid)
            {
                // The server address goes to user storage, unlike product keys, which go to system
                // storage.
                int errCode = m_licenseBase.SetLicenseServer(LicenseBase.LicenseStorage.User, serverActivation.Address, serverActivation.Port);
                if (errCode == 0)
                {
                    // Posted rather than invoked, since the awaited continuation may run off the
                    // main thread.
                    m_mainThreadContext.Post((_) =>
                    {
                        ProductActivated?.Invoke();
                    }, null);
                    return await CheckLicenseAsync();
                }
                else
                {
                    SetErrorMessage(errCode);
                }
            }
            else
            {
                // Local code reported when the server or port fails ServiceActivation validation.
                SetErrorMessage(2067);
            }
            return false;
        }

        /// <summary>
        /// Save the given product key in the system configuration
        /// </summary>
        /// <param name="p_productKey">Product Key</param>
        /// <returns>True if product key has been saved</returns>
        public bool SaveProductKey(string p_productKey)
        {
            ClearErrorMessage();
            int errCode = m_licenseBase.SaveProductKey(LicenseBase.LicenseStorage.System, p_productKey);
            if (errCode == 0)
            {
                return true;
            }
            else
            {
                SetErrorMessage(errCode);
            }
            return false;
        }

        /// <summary>
        /// Generate an activation offline request that can bo sent to someone with an access to internet which will transform this request into a license file
        /// </summary>
        /// <param name="p_generatedFilePath">Generated file path : path where the request will be created</param>
        /// <returns>True if activation offline request has been created</returns>
        public bool GenerateActivationRequest(string p_generatedFilePath)
        {
            ClearErrorMessage();
            int errCode = m_licenseBase.ActivationRequestToFile(p_generatedFilePath);
            if (errCode == 0)
            {
                return true;
            }
            else
            {
                SetErrorMessage(errCode);
            }
            return false;
        }

        /// <summary>
        /// Deactivate a nodelock online activated product
        /// </summary>
        /// <returns>True if product is deactivated</returns>
        public bool DeactivateNodelockOnlineLicense()
        {
            ClearErrorMessage();
            int errCode = m_licenseBase.DeactivateLicense(true);
            if (errCode == 0)
            {
                // Deactivation succeeded natively, so cached state is reset here; DisposeLicense
                // also clears the error just set.
                DisposeLicense();
                return true;
            }
            else
            {
                SetErrorMessage(errCode);
            }
            return false;
        }

        /// <summary>
        /// Generate offline deactivate request to deactivate a nodelock license
        /// </summary>
        /// <param name="p_generatedFilePath">Path to the destination file to write</param>
        /// <returns>True if generated request file is valid</returns>
        public bool DeactivateNodelockOfflineLicense(string p_generatedFilePath)
        {
            ClearErrorMessage();
            int errCode = m_licenseBase.DeactivateLicenseRequestToFile(p_generatedFilePath, true);
            if (errCode == 0)
            {
                DisposeLicense();
                return true;
            }
            else
            {
                SetErrorMessage(errCode);
            }
            return false;
        }

        /// <summary>
        /// Deactivate a floating license, must use it when a floating user wants to stop working but still needs the manager.
        /// </summary>
        /// <returns>True if the lease has been dropped and the license released</returns>
        public bool DeactivateFloatingLicense()
        {
            ClearErrorMessage();
            // Same native call as DropLease, but followed by DisposeLicense, which for a Floating
            // type drops the lease a second time.
            int errCode = m_licenseBase.DropLeaseToServer();
            if (errCode == 0)
            {
                DisposeLicense();
                return true;
            }
            else
            {
                SetErrorMessage(errCode);
            }
            return false;
        }

        /// <summary>
        /// Drop Lease to server, this is NOT the same as the deactivate method
        /// </summary>
        /// <returns>True if can be dropped</returns>
        public bool DropLease()
        {
            ClearErrorMessage();
            int errCode = m_licenseBase.DropLeaseToServer();
            if (errCode == 0)
            {
                return true;
            }
            else
            {
                SetErrorMessage(errCode);
            }
            return false;
        }

        /// <summary>
        /// Release the license_manager object and close the trial or feature and drop the lease.
        /// </summary>
        public void DisposeLicense()
        {
            ClearErrorMessage();
            // Must run before the reset below, because it reads LicenseType, which is set to
            // Undefined afterwards.
            if (LicenseType == LicenseType.Floating) //We try drop lease only if the license was validated with server
                DropLease();
            m_licenseBase.Release();
            LicenseState = LicenseBase.LicenseReturn.Error;
            LicenseDefinition = new LicenseBase.LicenseDefinition();
            LicenseType = LicenseType.Undefined;
            // Re-read from the native side after Release rather than assumed, since release may
            // leave a mode configured.
            LicenseMode = GetLicenseMode();
            IsInitialized = false;
            StatusChanged?.Invoke();
        }

        /// <summary>
        /// Simple check on the current license mode
        /// </summary>
        /// <returns>The current license mode currently used (file, server)</returns>
        public LicenseBase.LicenseMode GetLicenseMode()
        {
            return m_licenseBase.GetLicenseMode();
        }

        private bool SetLicenseType()
        {
            //Determine if license is server or file
            if (LicenseMode == LicenseBase.LicenseMode.Server)
            {
                LicenseType = LicenseType.Floating;
            }
            else if (LicenseMode == LicenseBase.LicenseMode.Nodelock)
            {
                // Nodelock mode covers both online and offline activations; only the stored
                // installation mode tells them apart.
                int errCode = m_licenseBase.GetExtraData(out LicenseBase.LicenseInstallationMode licenseInstallationMode, out string _, out string _);
                if (errCode == 0)
                {
                    LicenseType = licenseInstallationMode == LicenseBase.LicenseInstallationMode.Online ? LicenseType.NodelockOnline : LicenseType.NodelockOffline;
                }
                else
                {
                    LicenseType = LicenseType.Undefined;
                    SetErrorMessage(errCode);
                    LogFile.WriteError(Error);
                    return false;
                }
            }
            else
            {
                LicenseType = LicenseType.Undefined;
            }
            return true;
        }

        /// <summary>
        /// Check license validation
        /// </summary>
        /// <returns>True if license is valid</returns>
        public bool CheckLicense()
        {
            ClearErrorMessage();
            LicenseMode = GetLicenseMode();
            // State, definition and tokens are updated even when the native call fails, so cached
            // values always reflect the latest attempt.
            int errCode = m_licenseBase.CheckLicense(out LicenseBase.LicenseReturn rc, out LicenseBase.LicenseDefinition licenseDefinition);
            LicenseState = rc;
            LicenseDefinition = licenseDefinition;
            UpdateTokensInfo();
            if (errCode == 0)
            {
                bool val = SetLicenseType();
                StatusChanged?.Invoke();
                return val;
            }
            else
            {
                // Called for its side effect of refreshing LicenseType; its result is ignored
                // because the check already failed.
                SetLicenseType();
                SetErrorMessage(errCode);
                StatusChanged?.Invoke();
            }
            return false;
        }

        /// <summary>
        /// Check the license asynchronously
        /// </summary>
        /// <returns>Task completed with true if license check succeeded</returns>
        public Task<bool> CheckLicenseAsync()
        {
            ClearErrorMessage();
            LicenseMode = GetLicenseMode();
            var tcs = new TaskCompletionSource<bool>();
            // The callback may run on a native thread: the result is set through the
            // TaskCompletionSource and StatusChanged is posted to the captured context, while
            // properties are written directly from that thread.
            int errCode = m_licenseBase.CheckLicenseAsync(new LicenseBase.CheckLicenseCallback((int p_errorCode, LicenseBase.LicenseReturn p_rc, LicenseBase.LicenseDefinition p_licendeDefinition) =>
            {
                LicenseState = p_rc;
                LicenseDefinition = p_licendeDefinition;
                UpdateTokensInfo();
                if (p_errorCode == 0)
                {
                    //Determine if license is server or file
                    bool val = SetLicenseType();
                    // TrySetResult is used because the immediate-error branch below may already
                    // have completed the task.
                    tcs.TrySetResult(val);
                    m_mainThreadContext.Post((param) =>
                    {
                        StatusChanged?.Invoke();
                    }, null);
                }
                else
                {
                    SetLicenseType();
                    SetErrorMessage(p_errorCode);
                    tcs.TrySetResult(false);
                    m_mainThreadContext.Post((param) =>
                    {
                        StatusChanged?.Invoke();
                    }, null);
                }
            }
            ));
            // A nonzero return means the check never started, so the task completes at once with
            // false.
            if (errCode != 0)
            {
                SetErrorMessage(errCode);
                tcs.TrySetResult(false);
            }
            return tcs.Task;
        }

        /// <summary>
        /// Update the available and mandatory token list
        /// </summary>
        private void UpdateTokensInfo()
        {
            m_availaibleTokens = new List<string>();
            m_mandatoryTokens = new List<string>();
            if ((m_requirement != null) && (m_requirement.Tokens != null))
            {
                foreach (Token ro_token in m_requirement.Tokens)
                {
                    CheckIfTokenAvailable(ro_token.Name);
                    if (ro_token.Mandatory && !m_mandatoryTokens.Contains(ro_token.Name))
                    {
                        m_mandatoryTokens.Add(ro_token.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Check if the token is available for the current license and add it to the tokenList if is true
        /// </summary>
        private void CheckIfTokenAvailable(string p_token)
        {
            if (CheckToken(p_token))
            {
                if (!m_availaibleTokens.Contains(p_token))
                {
                    m_availaibleTokens.Add(p_token);
                }
            }
        }

        /// <summary>
        /// Check if the token is available for the current license
        /// </summary>
        /// <param name="p_token">Token to look for</param>
        /// <returns>True if token is available A token must be checked in advance</returns>
        public bool CheckToken(string p_token)
        {
            bool isAvailable = false;
            // Availability stays false when the native call fails or m_licenseBase is null; the
            // native return code is ignored.
            m_licenseBase?.GetToken(p_token, out isAvailable);
            return isAvailable;
        }

        /// <summary>
        /// Check with the server that license is genuine
        /// </summary>
        /// <returns>True if license is genuine</returns>
        public bool CheckGenuineOnline()
        {
            // Online verification runs first; CheckLicense then refreshes cached state only if
            // verification succeeded.
            return VerifyGenuineOnline() && CheckLicense();
        }

        /// <summary>
        /// Check with the server that license is genuine
        /// </summary>
        /// <returns>True if license is genuine</returns>
        public bool VerifyGenuineOnline()
        {
            ClearErrorMessage();
            // Only online-activated nodelock licences can be verified online; Floating, Offline
            // and Undefined are rejected with local code 8.
            if (LicenseType != LicenseType.NodelockOnline) //Server Offline activation can not be checked online
            {
                SetErrorMessage(8);
                return false;
            }
            int errCode = m_licenseBase.VerifyGenuineOnline();
            if (errCode == 0)
            {
                return true;
            }
            else
            {
                SetErrorMessage(errCode);
            }
            return false;
        }

        /// <summary>
        /// Load the license settings from the configuration
        /// </summary>
        /// <returns>The loaded license settings</returns>
        public LicenseBase.LicenseSettings GetXMLConfiguration()
        {
            LicenseBase.LicenseSettings licenseSetting = new LicenseBase.LicenseSettings();
            // On failure the caller still gets a settings object, whichever one the native call
            // left in the out parameter, with Error set.
            int errCode = m_licenseBase.LoadConfiguration(out licenseSetting);
            if (errCode != 0)
            {
                SetErrorMessage(errCode);
            }
            return licenseSetting;
        }

        /// <summary>
        /// Get from the dll a Time-based One-Time Password that could be used by the user
        /// </summary>
        /// <returns>True if GetTOTP signature createtion is valid</returns>
        /// <param name="p_service">Service name that will be added in the signature</param>
        /// <param name="p_signature">Output string parameter for the signature; only valid when true is returned</param>
        public bool GetTOTP(string p_service, out string p_signature)
        {
            ClearErrorMessage();
            int errCode = m_licenseBase.GetTOTP(p_service, out p_signature);
            return HandleErrorCode(errCode);
        }

        /// <summary>
        /// Generates a signature for a file using the available license
        /// </summary>
        /// <param name="p_modulePath">Path of the module/file</param>
        /// <param name="p_signature">Output signature</param>
        /// <returns>True if generated</returns>
        public bool GenerateModuleSignature(string p_modulePath, out string p_signature)
        {
            ClearErrorMessage();
            int errCode = m_licenseBase.GenerateModuleSignature(p_modulePath, out p_signature);
            return HandleErrorCode(errCode);
        }

        /// <summary>
        /// Checks a module/file signature against the license
        /// </summary>
        /// <param name="p_modulePath">Path of the module/file</param>
        /// <param name="p_signature">Input signature</param>
        public bool CheckModuleSignature(string p_modulePath, string p_signature)
        {
            ClearErrorMessage();
            int errCode = m_licenseBase.CheckModuleSignature(p_modulePath, p_signature);
            return HandleErrorCode(errCode);
        }

        /// <summary>
        /// Get the current product key
        /// </summary>
        /// <returns>The product key, or an empty string on error</returns>
        public string GetLicenseKey()
        {
            int errCode = m_licenseBase.GetProductKey(out string productKey);
            if (errCode == 0)
            {
                return productKey;
            }
            else
            {
                SetErrorMessage(errCode);
            }
            return string.Empty;
        }

        /// <summary>
        /// Get the license type currently used
        /// </summary>
        [Obsolete("You can directly get LicenseType property instead")]
        public LicenseType GetLicenseType()
        {
            return LicenseType;
        }

        private bool HandleErrorCode(int p_errorCode)
        {
            if (p_errorCode == 0)
            {
                return true;
            }
            else
            {
                SetErrorMessage(p_errorCode);
            }
            return false;
        }

        private void SetErrorMessage(int p_errorCode)
        {
            m_licenseBase.LicenseErrorCodeToUserMessage(p_errorCode, out string userMessage);
            // The full stack trace is logged with each error to show which operation triggered it.
            LogFile.WriteError($"{userMessage} (errcode {p_errorCode})\n{Environment.StackTrace}");
            Error = $"Error {p_errorCode}: " + userMessage;
            ErrorCode = p_errorCode;
        }

        private void ClearErrorMessage()
        {
            Error = string.Empty;
            ErrorCode = 0;
        }

        /// <summary>
        /// Gets validity time information as strings.
        /// </summary>
        /// <param name="p_startDate">Output string parameter for the start date of the license.</param>
        /// <param name="p_endDate">Output string parameter for the end date of the license.</param>
        /// <param name="p_remainingDays">Output string parameter for the remaining days of the license.</param>
        /// <returns>True if the license validity time is valid; otherwise, false.</returns>
        public bool GetTimeValidityString(out string p_startDate, out string p_endDate, out string p_remainingDays)
        {
            ValidityTime validityTime = LicenseDefinition.GetValidityTime();
            p_remainingDays = validityTime.RemainingDays.ToString();
            p_startDate = validityTime.StartDate.ToString(System.Globalization.CultureInfo.InvariantCulture);
            p_endDate = validityTime.Expiration.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // A remaining-day count below -10000 is treated as no usable expiry: the end date and
            // days read "Unknown" and false is returned, while the start date is kept.
            if (validityTime.RemainingDays < -10000)
            {
                p_remainingDays = "Unknown";
                p_endDate = p_remainingDays;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets a string containing information about the license.
        /// </summary>
        /// <returns>A string containing information about the license.</returns>
        public string GetLicenseInfo()
        {
            // This call's result is ignored; on unknown validity the date strings simply read
            // "Unknown".
            GetTimeValidityString(out string startDate, out string endDate, out string remainingDay);
            bool isValid = GetLicenseState(out string reason);
            bool hasMandatoryToken = HasMandatoryToken();
            var sb = new System.Text.StringBuilder("LICENCE : '" + LicenseName + "' - DETAILS\n");
            sb.AppendLine($"\t- Is Valid : {isValid} {reason} ");
            // Details are printed only when a check has produced a licence definition;
            // not-activated and error states show validity alone.
            if (LicenseState != LicenseBase.LicenseReturn.LicenseNotActivated && LicenseState != LicenseBase.LicenseReturn.Error)
            {
                sb.AppendLine($"\t- Is Remaining Date Valid : {LicenseDefinition.IsRemainingDateValid()}");
                sb.AppendLine("\t- Start Date : " + startDate);
                sb.AppendLine("\t- End date : " + endDate);

                if (hasMandatoryToken || m_availaibleTokens.Count > 0)
                {
                    bool hasMissingMandatoryToken = HasMissingMandatoryToken(out List<string> missingMandatoryTokenList);
                    sb.AppendLine($"\t- Has Mandatory Token : {hasMandatoryToken}");
                    sb.AppendLine($"\t- Has Missing Mandatory Token : {hasMissingMandatoryToken}");
                    if (hasMissingMandatoryToken)
                    {
                        sb.AppendLine("\t- Missing Mandatory Token : " + string.Join(", ", missingMandatoryTokenList));
                    }
                    sb.AppendLine("\t- Tokens : " + string.Join(", ", m_availaibleTokens));
                }
                sb.AppendLine("\t- Customer : " + LicenseDefinition.CustomerEmail);
                sb.AppendLine("\t- Company : " + LicenseDefinition.CustomerCompany);
                sb.AppendLine("\t- Remaining days :" + remainingDay);
                sb.AppendLine("\t- Generated By : " + LicenseDefinition.GeneratedBy);
            }
            LogFile.Write(sb.ToString());
            return sb.ToString();
        }

        /// <summary>
        /// Gets the state of the license.
        /// </summary>
        /// <param name="p_reasonStr">Output string parameter for the reason of the license state.</param>
        /// <returns>True if the license is valid; otherwise, false.</returns>
        public bool GetLicenseState(out string p_reasonStr)
        {
            p_reasonStr = "";
            string dllVerificationError = "Dll verification error";

            string licenseDllNameForCode = "";
            if (IsLicenseActivated)
            {
                LicenseBase.LicenseDefinition licenseDef = LicenseDefinition;
                ValidityTime validityTime = licenseDef.GetValidityTime();
                string initVarTag = null;
                // Maps each licence to its own product DLL and log tag; an unlisted name leaves
                // the DLL name empty and the tag null, and the empty DLL name then goes to Verify.
                switch (m_licenseBase.License)
                {
                    case LicenseBase.LicenseName.HDCC:
                        licenseDllNameForCode = "LSLicenseHDCC.dll";
                        initVarTag = "HDCC";
                        break;
                    case LicenseBase.LicenseName.Interact:
                        licenseDllNameForCode = "LSLicenseInteract.dll";
                        initVarTag = "Interact";
                        break;
                    case LicenseBase.LicenseName.Mocap:
                        licenseDllNameForCode = "LSLicenseMocap.dll";
                        initVarTag = "Mocap";
                        break;
                    case LicenseBase.LicenseName.Overtools:
                        licenseDllNameForCode = "LSLicenseOvertools.dll";
                        initVarTag = "Overtools";
                        break;
                    case LicenseBase.LicenseName.Stipple:
                        licenseDllNameForCode = "LSLicenseStipple.dll";
                        initVarTag = "Stipple";
                        break;
                    case LicenseBase.LicenseName.XRErgo:
                        licenseDllNameForCode = "LSLicenseXRErgo.dll";
                        initVarTag = "XRErgo";
                        break;
                    case LicenseBase.LicenseName.XRKitting:
                        licenseDllNameForCode = "LSLicenseXRKitting.dll";
                        initVarTag = "XRKitting";
                        break;
                    case LicenseBase.LicenseName.XRPaint:
                        licenseDllNameForCode = "LSLicenseXRPaint.dll";
                        initVarTag = "XRPaint";
                        break;
                    case LicenseBase.LicenseName.XRTwin:
                        licenseDllNameForCode = "LSLicenseXRTwin.dll";
                        initVarTag = "XRTwin";
                        break;
                }

                LogFile.EnsureInitialised(initVarTag);
                // The four library signatures are rechecked on every call, including each read of
                // IsLicenseValid, before any date or token check.
                if (!CheckSignature.Verify("LSLicenseManager.dll", CheckSignature.dllOwner.LS) ||
                    !CheckSignature.Verify(licenseDllNameForCode, CheckSignature.dllOwner.LS) ||
                    !CheckSignature.Verify("TurboFloat.dll", CheckSignature.dllOwner.LimeLm) ||
                    !CheckSignature.Verify("TurboActivate.dll", CheckSignature.dllOwner.LimeLm))
                {
                    p_reasonStr = dllVerificationError;
                    Error = p_reasonStr;
                    return false;
                }

                // Check order sets which reason is reported: signatures, remaining date, start
                // date, activated-but-invalid state, then mandatory tokens.
                if (!licenseDef.IsRemainingDateValid())
                {
                    p_reasonStr = "Remaining date is not valid";
                    Error = p_reasonStr;
                    return false;
                }

                if (!licenseDef.IsStartDateValid())
                {
                    p_reasonStr = "Start date is not valid";
                    Error = p_reasonStr;
                    return false;
                }

                if (LicenseState == LicenseBase.LicenseReturn.LicenseActivatedButInvalid)
                {
                    p_reasonStr = "License is activated but not valid";
                    Error = p_reasonStr;
                    return false;
                }

                //Verify that all required token are valid
                if (HasMissingMandatoryToken())
                {
                    p_reasonStr = "Some required tokens are missing";
                    Error = p_reasonStr;
                    return false;
                }

                // Warning still counts as valid and only changes the reason text.
                if (LicenseState == LicenseBase.LicenseReturn.LicenseActivatedButWarning)
                {
                    p_reasonStr = "License is valid but Unverified";
                }
                else
                {
                    p_reasonStr = "License is activated and valid";
                }
                Error = string.Empty;
                return true;
            }
            else
            {
                p_reasonStr = "License is not activated";
                Error = p_reasonStr;
            }
            return false;
        }
    }

}
