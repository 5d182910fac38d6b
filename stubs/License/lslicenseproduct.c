/* Stand-in for a product licence library LSLicense<PRODUCT> (the imports of LicenseInteract, LicenseHDCC, LicenseXRTwin; built once per product with -DPRODUCT=Interact|HDCC|XRTwin). It always refuses: no licence, mode, key, token, TOTP or signature is ever given, callbacks are never called, and every call answers -1. */
#include <stdint.h>
#include <stdbool.h>
#include <string.h>

#define REFUSED (-1)
#define LICENSE_NOT_ACTIVATED (-3) /* LicenseBase.LicenseReturn.LicenseNotActivated */
#define JOIN2(p, f) LSLicense##p##_##f
#define JOIN(p, f) JOIN2(p, f)
#define NAME(f) JOIN(PRODUCT, f)

typedef uint16_t wchar16; /* CharSet.Unicode: UTF-16 */
/* LicenseBase.Date, LicenseDefinition and LicenseSettings as the code lays them out */
typedef struct { int32_t year, month, day; } Date;
typedef struct { Date start, end; wchar16 text[8][256]; bool soldLicense; } LicenseDefinition;
typedef struct { wchar16 name[256]; wchar16 server[256]; int16_t port; int32_t mode; bool adminOnly; } LicenseSettings;

/* writes p_text into a caller's UTF-16 buffer of p_capacity characters */
static void put(wchar16 *p_buffer, int p_capacity, const char *p_text)
{
    int i = 0;
    for (; p_text[i] && i < p_capacity - 1; i++) p_buffer[i] = (wchar16)p_text[i];
    p_buffer[i] = 0;
}

int NAME(Init)(int32_t p_mode, void *p_expired) { (void)p_mode; (void)p_expired; return REFUSED; }
int NAME(LoadConfiguration)(LicenseSettings *p_settings) { memset(p_settings, 0, sizeof *p_settings); return REFUSED; }
void NAME(Release)(void) {}
void NAME(LicenseErrorCodeToUserMessage)(int32_t p_code, wchar16 *p_message) { (void)p_code; put(p_message, 256, "No licence: this licence library is a stand-in that always refuses"); }
int32_t NAME(GetLicenseMode)(void) { return 0; /* LicenseMode.None */ }
int NAME(CheckLicense)(int32_t *p_rc, LicenseDefinition *p_definition) { *p_rc = LICENSE_NOT_ACTIVATED; memset(p_definition, 0, sizeof *p_definition); return REFUSED; }
int NAME(CheckLicenseAsync)(void *p_callback) { (void)p_callback; return REFUSED; }
int NAME(GetToken)(const wchar16 *p_tokenName, int32_t *p_tokenValue) { (void)p_tokenName; *p_tokenValue = 0; return REFUSED; }
int NAME(VerifyGenuineOnline)(void) { return REFUSED; }
int NAME(SaveProductKey)(int32_t p_storage, const wchar16 *p_productKey) { (void)p_storage; (void)p_productKey; return REFUSED; }
int NAME(GetProductKey)(wchar16 *p_productKey) { put(p_productKey, 256, ""); return REFUSED; }
int NAME(IsProductKeyValid)(void) { return REFUSED; }
int NAME(ActivateLicense)(void) { return REFUSED; }
int NAME(ActivationRequestToFile)(const wchar16 *p_requestFile) { (void)p_requestFile; return REFUSED; }
int NAME(ActivateFromFile)(const wchar16 *p_activationFile) { (void)p_activationFile; return REFUSED; }
int NAME(DeactivateLicense)(bool p_eraseProductKey) { (void)p_eraseProductKey; return REFUSED; }
int NAME(DeactivateLicenseRequestToFile)(const wchar16 *p_requestFile, bool p_eraseProductKey) { (void)p_requestFile; (void)p_eraseProductKey; return REFUSED; }
int NAME(GetExtraData)(int32_t *p_installationMode, wchar16 *p_computerName, wchar16 *p_userName) { *p_installationMode = 0; put(p_computerName, 256, ""); put(p_userName, 256, ""); return REFUSED; }
int NAME(AskTrialLicense)(int32_t p_storage, void *p_expired) { (void)p_storage; (void)p_expired; return REFUSED; }
int NAME(GetTrialDaysRemaining)(int32_t p_storage, uint32_t *p_trialDays) { (void)p_storage; *p_trialDays = 0; return REFUSED; }
int NAME(SetLicenseServer)(int32_t p_storage, const wchar16 *p_ipServer, uint16_t p_portServer) { (void)p_storage; (void)p_ipServer; (void)p_portServer; return REFUSED; }
int NAME(DropLeaseToServer)(void) { return REFUSED; }
int NAME(GetTOTP)(const wchar16 *p_service, wchar16 *p_signature) { (void)p_service; put(p_signature, 64, ""); return REFUSED; }
int NAME(GenerateModuleSignature)(const wchar16 *p_module, wchar16 *p_signature) { (void)p_module; put(p_signature, 96, ""); return REFUSED; }
int NAME(CheckModuleSignature)(const wchar16 *p_module, const wchar16 *p_signature) { (void)p_module; (void)p_signature; return REFUSED; }
