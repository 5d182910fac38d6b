/* Stand-in for kernel32.dll, only for the one call the licence code reaches on this machine: GetModuleHandle in its signature check (CheckSignature.Verify). No Windows module is loaded here, so every name answers NULL and the check goes on to look for the .dll file, which it refuses. */
#include <stdint.h>

void *GetModuleHandle(const uint16_t *p_moduleName)
{
    (void)p_moduleName;
    return 0;
}
