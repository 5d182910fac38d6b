/* Stand-in for the native licence manager LSLicenseManager (LicenseManagerWrapper's imports). It always refuses: nothing is registered, initialised, saved or released, and every call answers -1. */
#include <stdint.h>
#include <stdbool.h>

#define REFUSED (-1)

/* LicenseBase.LicenseSettings, passed by value: two 256-character UTF-16 strings, a 16-bit port, the mode and a one-byte flag */
typedef struct { uint16_t name[256]; uint16_t server[256]; int16_t port; int32_t mode; bool adminOnly; } LicenseSettings;

int LSLicenseManager_Init(void) { return REFUSED; }
int LSLicenseManager_SetPluginsPath(const uint16_t *p_path) { (void)p_path; return REFUSED; }
int LSLicenseManager_RegisterLicense(const uint16_t *p_licenseName) { (void)p_licenseName; return REFUSED; }
int LSLicenseManager_RegisterAndInitLicense(const uint16_t *p_licenseName) { (void)p_licenseName; return REFUSED; }
int LSLicenseManager_InitLicenses(void) { return REFUSED; }
int LSLicenseManager_SaveLicenseSettings(LicenseSettings p_settings, bool p_allUsers) { (void)p_settings; (void)p_allUsers; return REFUSED; }
int LSLicenseManager_ReleaseLicense(const uint16_t *p_licenseName) { (void)p_licenseName; return REFUSED; }
int LSLicenseManager_ReleaseLicenses(void) { return REFUSED; }
void LSLicenseManager_Destroy(void) {}
