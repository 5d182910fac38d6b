/* Stands in for the 3D mouse (SpaceMouse) driver: one 3D mouse whose model, six axes (translation x y z, rotation x y z)
   and buttons (a bit each) are those set by the host: the environment variable XDE_SPACEMOUSE="MODEL;tx,ty,tz,rx,ry,rz;BUTTONS"
   read at the first call, or SetSpacemouse. No model: no 3D mouse plugged. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static char s_model[128];
static float s_axes[6];
static int s_buttons;
static int s_read;

static void read_environment(void)
{
    const char *value = getenv("XDE_SPACEMOUSE");
    s_read = 1;
    if (!value) return;
    const char *axes = strchr(value, ';');
    size_t n = axes ? (size_t)(axes - value) : strlen(value);
    snprintf(s_model, sizeof s_model, "%.*s", (int)n, value);
    if (axes)
        sscanf(axes + 1, "%f,%f,%f,%f,%f,%f;%d", &s_axes[0], &s_axes[1], &s_axes[2], &s_axes[3], &s_axes[4], &s_axes[5], &s_buttons);
}

/* The host's side: plugs (a model), moves and presses the 3D mouse. */
void SetSpacemouse(const char *model, const float *axes, int buttons)
{
    s_read = 1;
    snprintf(s_model, sizeof s_model, "%s", model ? model : "");
    for (int i = 0; i < 6; i++) s_axes[i] = axes ? axes[i] : 0;
    s_buttons = buttons;
}

int SpacemouseCount(void) { if (!s_read) read_environment(); return s_model[0] ? 1 : 0; }
const char *GetSpacemouseInfo(int index) { return index == 0 && SpacemouseCount() ? s_model : ""; }

/* Copies the six axes of the 3D mouse and returns its buttons. */
int GetSpacemouseState(int index, float *axes)
{
    if (index != 0 || !SpacemouseCount()) { memset(axes, 0, 6 * sizeof(float)); return 0; }
    memcpy(axes, s_axes, sizeof s_axes);
    return s_buttons;
}
