/* Stands in for the native stereo display library (XdeQuadDisplay): nothing is shown; the windows registered, their
   size, position, gamma and focus are kept, and each render event counts a frame. */
#include <stdbool.h>

#define MAX_WINDOWS 16
typedef struct { int width, height, left, top; float gamma; bool focus; } window_t;

static window_t s_windows[MAX_WINDOWS];
static int s_count = 0;
static int s_frames = 0;

static window_t *at(int win) { return win >= 0 && win < s_count ? &s_windows[win] : 0; }

int GetNbFrames(void) { return s_frames; }
void Terminate(void) { s_count = 0; s_frames = 0; }
void InitDebug(void) {}
void SetShaderPath(int win, const char *path) { (void)win; (void)path; }
void SetWindowSize(int win, int w, int h) { window_t *x = at(win); if (x) { x->width = w; x->height = h; } }
void SetRenderGamma(int win, float g) { window_t *x = at(win); if (x) x->gamma = g; }
void SetWindowPosition(int win, int l, int t) { window_t *x = at(win); if (x) { x->left = l; x->top = t; } }
void SetWindowFocus(int win, bool focus) { window_t *x = at(win); if (x) x->focus = focus; }
int RegisterWindow(void) { if (s_count == MAX_WINDOWS) return -1; s_windows[s_count].gamma = 1.0f; return s_count++; }
void SetSyncOptions(bool double_buffer, bool nv_swap) { (void)double_buffer; (void)nv_swap; }
void InitSYNC(const char *server, const char *replica) { (void)server; (void)replica; }

static void OnRenderEvent(int eventId) { (void)eventId; s_frames++; }
void *GetRenderEventFunc(void) { return (void *)OnRenderEvent; }
