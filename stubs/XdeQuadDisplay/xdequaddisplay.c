/* Stands in for the native stereo display library (XdeQuadDisplay): nothing is shown; the windows registered, their
   size, position, gamma, focus and the texture given for each of their signals (by signal type: 0 mono or left eye, 1 right eye) are kept, the sync server
   and replica given are kept, and each render event counts a frame (event 0 closes the windows). */
#include <stdbool.h>
#include <stdio.h>

#define MAX_WINDOWS 16
#define MAX_SIGNALS 3
typedef struct { int width, height, left, top; float gamma; bool focus; void *textures[MAX_SIGNALS]; } window_t;

static window_t s_windows[MAX_WINDOWS];
static int s_count = 0;
static int s_frames = 0;
static char s_sync[256];

static window_t *at(int win) { return win >= 0 && win < s_count ? &s_windows[win] : 0; }

int GetNbFrames(void) { return s_frames; }
void Terminate(void) { s_count = 0; s_frames = 0; }
void InitDebug(void) {}
void SetShaderPath(int win, const char *path) { (void)win; (void)path; }
void SetWindowSize(int win, int w, int h) { window_t *x = at(win); if (x) { x->width = w; x->height = h; } }
void SetRenderGamma(int win, float g) { window_t *x = at(win); if (x) x->gamma = g; }
void SetWindowPosition(int win, int l, int t) { window_t *x = at(win); if (x) { x->left = l; x->top = t; } }
void SetWindowFocus(int win, bool focus) { window_t *x = at(win); if (x) x->focus = focus; }
int RegisterWindow(void) { if (s_count == MAX_WINDOWS) return -1; s_windows[s_count] = (window_t){ .gamma = 1.0f }; return s_count++; }
void SetSyncOptions(bool double_buffer, bool nv_swap) { (void)double_buffer; (void)nv_swap; }
void InitSYNC(const char *server, const char *replica) { snprintf(s_sync, sizeof s_sync, "%s %s", server, replica); }
void SetTextureFromUnity(int win, int type, void *texture, int w, int h)
{
    window_t *x = at(win);
    (void)w; (void)h;
    if (x && type >= 0 && type < MAX_SIGNALS) x->textures[type] = texture;
}

/* Read back by a run: the texture given for a window's signal, and the sync server and replica ("" before InitSYNC). */
void *GetWindowTexture(int win, int type) { window_t *x = at(win); return x && type >= 0 && type < MAX_SIGNALS ? x->textures[type] : 0; }
const char *GetSync(void) { return s_sync; }

static void OnRenderEvent(int eventId) { if (eventId == 0) s_count = 0; else s_frames++; }
void *GetRenderEventFunc(void) { return (void *)OnRenderEvent; }
