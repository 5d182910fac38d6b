/*
 * Decides whether a native DLL may be trusted by checking that the certificate embedded in its
 * Authenticode signature has one of a fixed set of SHA-1 thumbprints for the chosen owner, and
 * that WinVerifyTrust accepts the signature. Verify resolves the file path, hashes the file
 * contents with SHA-256 to build a cache key, and runs ComputeVerify through a Lazy stored in a
 * concurrent dictionary, so each key is checked once unless the check throws. ComputeVerify reads
 * the signer's thumbprint with crypt32 calls in TryGetSignerThumbprint, then calls
 * VerifyAuthenticode. A DLL that is not yet loaded is loaded through DllPathResolver only after it
 * passes, so DllDirectory should be set before Verify is called with relative names.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.Linq;
using System.Threading;
using System.Collections.Concurrent;
using System.Diagnostics;

namespace LicenseManager.Core {

    internal static class CheckSignature {
        #region Certificat stuff

        const int CERT_QUERY_OBJECT_FILE = 0x00000001;
        const int CERT_QUERY_CONTENT_FLAG_PKCS7_SIGNED_EMBED = 1024;
        const int CERT_QUERY_FORMAT_FLAG_BINARY = 2;
        const int X509_ASN_ENCODING = 0x00000001;
        const int PKCS_7_ASN_ENCODING = 0x00010000;
        /// <summary>
        /// Compare kind in the high 16 bits with no extra flags, so CertFindCertificateInStore
        /// matches the certificate whose issuer and serial number equal those in the CERT_INFO
        /// passed as pvFindPara.
        /// </summary>
        const int CERT_FIND_SUBJECT_CERT = (1 << 16) | 11;
        const int CERT_HASH_PROP_ID = 3;
        const int CMSG_SIGNER_INFO_PARAM = 6;

        /// <summary>
        /// Action GUID for the generic Authenticode verification policy of WinVerifyTrust.
        /// </summary>
        static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        const uint WTD_REVOKE_NONE = 0x00000000;
        const uint WTD_SAFER_FLAG = 0x00000010;

        /// <summary>
        /// Base directory that relative DLL names are combined with; null is treated as an empty
        /// string at every use.
        /// </summary>
        static string m_dllDirectory;

        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool CryptQueryObject(
            int dwObjectType,
            [MarshalAs(UnmanagedType.LPWStr)] string pvObject,
            int dwExpectedContentTypeFlags,
            int dwExpectedFormatTypeFlags,
            int dwFlags,
            out int pdwMsgAndCertEncodingType,
            out int pdwContentType,
            out int pdwFormatType,
            out IntPtr phCertStore,
            out IntPtr phMsg,
            out IntPtr ppvContext);

        [DllImport("crypt32.dll", SetLastError = true)]
        static extern IntPtr CertFindCertificateInStore(
            IntPtr hCertStore,
            int dwCertEncodingType,
            int dwFindFlags,
            int dwFindType,
            IntPtr pvFindPara,
            IntPtr pPrevCertContext);

        [DllImport("crypt32.dll", SetLastError = true)]
        static extern bool CertGetCertificateContextProperty(
            IntPtr pCertContext,
            int dwPropId,
            IntPtr pvData,
            ref int pcbData);

        [DllImport("crypt32.dll", SetLastError = true)]
        static extern bool CertFreeCertificateContext(IntPtr pCertContext);

        [DllImport("crypt32.dll", SetLastError = true)]
        static extern bool CertCloseStore(IntPtr hCertStore, int dwFlags);

        [DllImport("crypt32.dll", SetLastError = true)]
        static extern bool CryptMsgClose(IntPtr hCryptMsg);

        [DllImport("crypt32.dll", SetLastError = true)]
        static extern bool CryptMsgGetParam(
            IntPtr hCryptMsg,
            int dwParamType,
            int dwIndex,
            IntPtr pvData,
            ref int pcbData);

        /// <summary>
        /// Field order and types must follow the native layout, because the struct is copied to
        /// unmanaged memory and read by CertFindCertificateInStore; only Issuer and SerialNumber
        /// are filled.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct CERT_INFO {
            public uint dwVersion;
            public CRYPTOAPI_BLOB SerialNumber;
            public CRYPT_ALGORITHM_IDENTIFIER SignatureAlgorithm;
            public CRYPTOAPI_BLOB Issuer;
            public System.Runtime.InteropServices.ComTypes.FILETIME NotBefore;
            public System.Runtime.InteropServices.ComTypes.FILETIME NotAfter;
            public CRYPTOAPI_BLOB Subject;
            public CERT_PUBLIC_KEY_INFO SubjectPublicKeyInfo;
            public CRYPT_BIT_BLOB IssuerUniqueId;
            public CRYPT_BIT_BLOB SubjectUniqueId;
            public uint cExtension;
            public IntPtr rgExtension;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct CERT_PUBLIC_KEY_INFO {
            public CRYPT_ALGORITHM_IDENTIFIER Algorithm;
            public CRYPT_BIT_BLOB PublicKey;
        }

        /// <summary>
        /// Read from the buffer filled by CryptMsgGetParam; its blob pointers point into that same
        /// buffer, so pSignerInfo must stay allocated until the certificate search is done.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct CMSG_SIGNER_INFO {
            public uint dwVersion;
            public CRYPTOAPI_BLOB Issuer;
            public CRYPTOAPI_BLOB SerialNumber;
            public CRYPT_ALGORITHM_IDENTIFIER HashAlgorithm;
            public CRYPT_ALGORITHM_IDENTIFIER HashEncryptionAlgorithm;
            public CRYPTOAPI_BLOB EncryptedHash;
            public CRYPT_ATTRIBUTES AuthAttrs;
            public CRYPT_ATTRIBUTES UnauthAttrs;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct CRYPTOAPI_BLOB {
            public int cbData;
            public IntPtr pbData;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct CRYPT_ALGORITHM_IDENTIFIER {
            public IntPtr pszObjId;
            public CRYPTOAPI_BLOB Parameters;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct CRYPT_ATTRIBUTES {
            public int cAttr;
            public IntPtr rgAttr;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct CRYPT_BIT_BLOB {
            public int cbData;
            public IntPtr pbData;
            public int cUnusedBits;
        }

        //-----------------------------------------------------------------------
        // WINTRUST structures 
        //-----------------------------------------------------------------------

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct WINTRUST_FILE_INFO {
            public uint StructSize;
            public string FilePath;
            public IntPtr FileHandle;
            public IntPtr KnownSubject;

            /// <summary>
            /// StructSize is set to the marshaled size, which WinVerifyTrust uses to tell which
            /// version of the structure it receives.
            /// </summary>
            public WINTRUST_FILE_INFO(string filePath) {
                StructSize = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
                FilePath = filePath;
                FileHandle = IntPtr.Zero;
                KnownSubject = IntPtr.Zero;
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct WINTRUST_DATA {
            public uint StructSize;
            public IntPtr PolicyCallbackData;
            public IntPtr SIPClientData;
            public uint UIChoice;
            public uint RevocationChecks;
            public uint UnionChoice;
            public IntPtr FileInfoPtr;
            public uint StateAction;
            public IntPtr StateData;
            public string URLReference;
            public uint ProvFlags;
            public uint UIContext;

            /// <summary>
            /// Allocates unmanaged memory for the file info and stores it in FileInfoPtr; the
            /// caller must free it with FreeCoTaskMem, as VerifyAuthenticode does in its finally
            /// block.
            /// </summary>
            public WINTRUST_DATA(WINTRUST_FILE_INFO fileInfo) {
                StructSize = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA));
                PolicyCallbackData = IntPtr.Zero;
                SIPClientData = IntPtr.Zero;
                UIChoice = 2; // WTD_UI_NONE
                RevocationChecks = WTD_REVOKE_NONE;
                UnionChoice = 1; // WINTRUST_FILE_INFO

                FileInfoPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
                Marshal.StructureToPtr(fileInfo, FileInfoPtr, false);

                // StateAction 0 requests a one-shot check that keeps no state data, so no second
                // call is needed to close state.
                StateAction = 0;
                StateData = IntPtr.Zero;
                URLReference = null;
                ProvFlags = WTD_SAFER_FLAG;
                UIContext = 0;
            }
        }

        /// <summary>
        /// Returns a nonzero handle only for a module already loaded in this process, so Verify can
        /// test for a loaded DLL without loading it.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern IntPtr GetModuleHandle(string lpModuleName);

        [DllImport("wintrust.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern uint WinVerifyTrust(
            IntPtr hwnd,
            [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID,
            ref WINTRUST_DATA pWVTData);

        //-----------------------------------------------------------------------
        // Helper methods
        //-----------------------------------------------------------------------

        /// <summary>
        /// Retrieve the signer certificate from the signed file and returns its SHA-1 thumbprint
        /// (uppercase hex, no separators) suitable for subsequent comparison.
        /// </summary>
        /// <param name="p_filePath">File to inspect (must be Authenticode-signed).</param>
        /// <param name="p_thumbprint">Receives the uppercase hexadecimal SHA-1 thumbprint on success.</param>
        /// <returns>True if the signer certificate was found and its thumbprint retrieved, otherwise false.</returns>
        static bool TryGetSignerThumbprint(string p_filePath, out string p_thumbprint) {
            // Set before anything else so every early return and the catch path leave the out
            // value null.
            p_thumbprint = null;

            // All handles start at zero so the finally block releases only what was actually
            // obtained, whichever step fails.
            IntPtr hCertStore = IntPtr.Zero;
            IntPtr hMsg = IntPtr.Zero;
            IntPtr pCertContext = IntPtr.Zero;
            IntPtr pSignerInfo = IntPtr.Zero;
            IntPtr pCertInfoBlob = IntPtr.Zero;

            try {
                // Accepts only a binary file with an embedded PKCS#7 signature, so an unsigned
                // file fails here and the method returns false.
                bool success = CryptQueryObject(
                    CERT_QUERY_OBJECT_FILE,
                    p_filePath,
                    CERT_QUERY_CONTENT_FLAG_PKCS7_SIGNED_EMBED,
                    CERT_QUERY_FORMAT_FLAG_BINARY,
                    0,
                    out int dwEncodingType,
                    out int dwContentType,
                    out int dwFormatType,
                    out hCertStore,
                    out hMsg,
                    out IntPtr ppvContext);

                if (!success || hCertStore == IntPtr.Zero || hMsg == IntPtr.Zero)
                    return false;

                int cbData = 0;
                // First of two calls: a null buffer asks only for the required size. Index 0 reads
                // the first signer only.
                if (!CryptMsgGetParam(hMsg, CMSG_SIGNER_INFO_PARAM, 0, IntPtr.Zero, ref cbData) || cbData <= 0)
                    return false;

                pSignerInfo = Marshal.AllocHGlobal(cbData);
                if (!CryptMsgGetParam(hMsg, CMSG_SIGNER_INFO_PARAM, 0, pSignerInfo, ref cbData))
                    return false;

                CMSG_SIGNER_INFO signerInfo = Marshal.PtrToStructure<CMSG_SIGNER_INFO>(pSignerInfo);

                // prepare CERT_INFO structure holding the issuer & serial number of the signing certificate
                CERT_INFO certInfo = new CERT_INFO {
                    Issuer = signerInfo.Issuer,
                    SerialNumber = signerInfo.SerialNumber
                };

                // Copied to unmanaged memory because the find call takes a pointer to a CERT_INFO.
                pCertInfoBlob = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CERT_INFO)));
                Marshal.StructureToPtr(certInfo, pCertInfoBlob, false);

                // Find the certificate in the store by subject (issuer + serial)
                pCertContext = CertFindCertificateInStore(
                    hCertStore,
                    PKCS_7_ASN_ENCODING | X509_ASN_ENCODING,
                    0,
                    CERT_FIND_SUBJECT_CERT,
                    pCertInfoBlob,
                    IntPtr.Zero);

                if (pCertContext == IntPtr.Zero)
                    return false;

                // Query the certificate's thumbprint (SHA-1) property
                int hashLength = 0;
                // Same two-call size pattern; a SHA-1 hash property is normally 20 bytes.
                if (!CertGetCertificateContextProperty(pCertContext, CERT_HASH_PROP_ID, IntPtr.Zero, ref hashLength) || hashLength <= 0)
                    return false;

                IntPtr pHash = Marshal.AllocHGlobal(hashLength);
                try {
                    if (!CertGetCertificateContextProperty(pCertContext, CERT_HASH_PROP_ID, pHash, ref hashLength))
                        return false;

                    byte[] hashBytes = new byte[hashLength];
                    Marshal.Copy(pHash, hashBytes, 0, hashLength);

                    // Each byte becomes two uppercase hex digits, e.g. 0x0A gives "0A", so 20
                    // bytes give a 40-character thumbprint.
                    var sb = new StringBuilder(hashLength * 2);
                    foreach (var b in hashBytes)
                        sb.Append(b.ToString("X2"));

                    p_thumbprint = sb.ToString();
                }
                finally {
                    // pHash is allocated inside the outer try, so it has its own finally to be
                    // freed on every exit.
                    Marshal.FreeHGlobal(pHash);
                }

                return true;
            }
            catch {
                // Any exception from the interop calls is turned into a plain false result.
                p_thumbprint = null;
                return false;
            }
            finally {
                // Releases the certificate context before its store is closed; the signer info
                // buffer is freed only here, after the search that relied on its pointers.
                if (pCertContext != IntPtr.Zero)
                    CertFreeCertificateContext(pCertContext);

                if (pCertInfoBlob != IntPtr.Zero)
                    Marshal.FreeHGlobal(pCertInfoBlob);

                if (pSignerInfo != IntPtr.Zero)
                    Marshal.FreeHGlobal(pSignerInfo);

                if (hCertStore != IntPtr.Zero)
                    CertCloseStore(hCertStore, 0);

                if (hMsg != IntPtr.Zero)
                    CryptMsgClose(hMsg);
            }
        }

        #region DLL for verify dll
        /// <summary>
        /// Selects which thumbprint list ComputeVerify compares the signer against.
        /// </summary>
        public enum dllOwner {
            LS,
            LimeLm
        }

        /// <summary>
        /// A match with either entry of the owner's list is accepted; the comparison ignores case,
        /// so mixed-case entries still match.
        /// </summary>
        static string[] LSExpectedThumbprint = new string[] {"2747908376841400dbbd8801b69efced400f3f8c", "63FDEAD6165FA0115887EF03BAB64E5E342EFDF4" };
        static string[] LimeLmExpectedThumbprint = new string[] {"10437116E8512448FDE2B1FAF8D2DF9A14C8FCB7", "51A2E272E7A44C0C67D67E40CA5903DAD32E678A" };
        #endregion

        // Concurrent cache for verification results to avoid repeated expensive checks.
        // Key format: "<path>|<ownerName>|sha256:<hex>"
        // Uses Lazy<bool> for thread-safe "factory once" behavior when multiple threads verify concurrently.
        private static readonly ConcurrentDictionary<string, Lazy<bool>> s_verifyCache =
            new ConcurrentDictionary<string, Lazy<bool>>(StringComparer.OrdinalIgnoreCase);


        #endregion

        /// <summary>
        /// Must be set before Verify when callers pass bare file names.
        /// </summary>
        public static string DllDirectory {
            get {
                return m_dllDirectory;
            }
            set {
                m_dllDirectory = value;
            }
        }

        // Fast path: trust only in licensed MLR library or LS
        public static bool Verify(string p_filePath, dllOwner p_owner) {
            string l_dllName = Path.GetFileName(p_filePath);
            // Tests the bare file name against modules already loaded in the process, without
            // loading anything.
            bool l_alreadyLoaded = !string.IsNullOrEmpty(l_dllName) && GetModuleHandle(l_dllName) != IntPtr.Zero;
            string l_resolvedPath;
            if (l_alreadyLoaded) {
                // For a loaded DLL, the resolver returns the path of the copy already in the
                // process, so the file checked is the one in use.
                l_resolvedPath = DllPathResolver.GetDllFullPath(p_filePath, m_dllDirectory ?? "");
            }
            else {
                // Not loaded yet: check the file on disk first, it is loaded only once its signature is accepted
                l_resolvedPath = null;
                // Only names ending in ".dll" are looked up on disk; anything else leaves the
                // resolved path null and ComputeVerify reports the file as not found.
                if (!string.IsNullOrWhiteSpace(p_filePath) && !string.IsNullOrEmpty(l_dllName)
                    && l_dllName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)) {
                    // Path.Combine drops the directory if p_filePath is rooted; e.g. DllDirectory
                    // "C:\App" and "a.dll" give "C:\App\a.dll".
                    string l_candidate = Path.Combine(m_dllDirectory ?? "", p_filePath);
                    if (File.Exists(l_candidate))
                        l_resolvedPath = l_candidate;
                }
            }
            // When nothing was resolved, the raw input is used for the cache key, while
            // ComputeVerify still receives the null path.
            string l_cacheFilePath = l_resolvedPath ?? p_filePath;

            // Compute file fingerprint (SHA256 of contents)
            string fingerprint = "";
            try {
                if (File.Exists(l_cacheFilePath)) {
                    using (var fs = File.OpenRead(l_cacheFilePath))
                    using (var sha = System.Security.Cryptography.SHA256.Create()) {
                        var hashBytes = sha.ComputeHash(fs);
                        // 32 hash bytes become 64 lowercase hex characters with the dashes
                        // removed.
                        var hex = BitConverter.ToString(hashBytes).Replace("-", "").ToLowerInvariant();
                        fingerprint = "|sha256:" + hex;
                    }
                }
            }
            catch (Exception ex) {
                // If hashing fails, the key falls back to path and owner only so caching can still proceed.
                LogFile.Write("Verify: cannot hash '" + l_dllName + "': " + ex.Message);
            }

            // Build a cache key that combines path, owner and fingerprint so
            // changed files (different hash) produce different keys.
            string l_cacheKey = l_cacheFilePath + "|" + p_owner.ToString() + fingerprint;            
            // Key example: "C:\App\a.dll|LS|sha256:" followed by the hash. GetOrAdd may run its
            // factory more than once under a race, but only one Lazy is stored, and
            // ExecutionAndPublication makes ComputeVerify run once for it. A false result is
            // cached as well, so a failing file is checked again only after its contents change.
            Lazy<bool> lazyResult = s_verifyCache.GetOrAdd(l_cacheKey, _ => new Lazy<bool>(() => ComputeVerify(l_resolvedPath, p_owner, l_dllName), LazyThreadSafetyMode.ExecutionAndPublication));

            try {
                bool l_verified = lazyResult.Value; // computes on first call or returns cached value
                // The DLL is loaded only after it passes and only when it was not loaded before
                // the check.
                if (l_verified && !l_alreadyLoaded)
                    DllPathResolver.GetDllFullPath(p_filePath, m_dllDirectory ?? "");
                return l_verified;
            }
            catch(Exception e) {
                // Don't leave failed Lazy values in the cache. Remove key so future callers can retry.
                s_verifyCache.TryRemove(l_cacheKey, out var removedLazy);
                LogFile.Write($"Verify exception for '{l_dllName}': {e}");
                throw;
            }
        }

        /// <summary>
        /// Runs the checks in order, stopping at the first failure: file exists, signer thumbprint
        /// can be read, thumbprint is in the owner's list, and WinVerifyTrust accepts the file. The
        /// thumbprint match identifies the signer, while WinVerifyTrust confirms the signature
        /// still covers the file contents.
        /// </summary>
        static bool ComputeVerify(string p_resolvedPath, dllOwner p_owner, string p_dllName) {
            var sw = Stopwatch.StartNew();
            // Label written by the finally block, so each run logs one outcome with its elapsed
            // time.
            string result = "FAIL";
            try {
                LogFile.Write("Verify - " + (p_resolvedPath ?? p_dllName));
                // Any owner other than LimeLm uses the LS list.
                string[] expectedThumbprint = LSExpectedThumbprint;
                if (p_owner == dllOwner.LimeLm)
                    expectedThumbprint = LimeLmExpectedThumbprint;

                if (string.IsNullOrWhiteSpace(p_resolvedPath) || !File.Exists(p_resolvedPath))
                    return ReportError(p_dllName, $"File not found");

                if (!TryGetSignerThumbprint(p_resolvedPath, out var thumbprint))
                    return ReportError(p_dllName, $"Cannot read signer certificate info (not signed?)");

                if (!expectedThumbprint.Any(tp => string.Equals(tp, thumbprint, StringComparison.OrdinalIgnoreCase)))
                    return ReportError(p_dllName, $"Thumbprint incorrect");

                if (!VerifyAuthenticode(p_resolvedPath))
                    return ReportError(p_dllName, "is signed but invalid (maybe modified?)");

                result = "SUCCESS";
                return true;
            }
            catch (Exception e) {
                result = "EXCEPTION";
                LogFile.Write($"Verify exception for '{p_dllName}': {e}");
                // Rethrows after logging; Verify then removes the cached entry.
                throw; // surface errors to caller on failure
            }
            finally {
                sw.Stop();
                LogFile.Write($"Verify finished for '{p_dllName}' in {sw.Elapsed.TotalMilliseconds} ms - {result}");
            }
        }

        /// <summary>
        /// Runs WinVerifyTrust with no UI and no revocation checks.
        /// </summary>
        static bool VerifyAuthenticode(string p_fileName) {
            WINTRUST_FILE_INFO fileInfo = new WINTRUST_FILE_INFO(p_fileName);
            WINTRUST_DATA winTrustData = new WINTRUST_DATA(fileInfo);

            try {
                uint result = WinVerifyTrust(IntPtr.Zero, WINTRUST_ACTION_GENERIC_VERIFY_V2, ref winTrustData);
                // Zero means the signature is trusted; any nonzero code, such as an unsigned or
                // altered file, gives false.
                return result == 0;
            }
            finally {
                // Frees the file info buffer allocated by the WINTRUST_DATA constructor, even if
                // the call throws.
                Marshal.FreeCoTaskMem(winTrustData.FileInfoPtr);
            }
        }

        /// <summary>
        /// Writes the message to the console and to the log, then always returns false so callers
        /// can return its result directly.
        /// </summary>
        static bool ReportError(string p_dllName, string p_message) {
            Console.WriteLine("Error : '" + p_dllName + "' : " + p_message);
            LogFile.Write("Error : '" + p_dllName + "' : " + p_message);
            return false;
        }

    }
}
