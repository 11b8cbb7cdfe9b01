/* Stand-in for the device's OS library coredll.dll (built as libcoredll.so beside the programs).
   Every entry point the project declares is here: window calls succeed and do nothing, but for
   SetParent, which moves the child's X window into the parent's (libX11, loaded at first use);
   the desktop is a 240x320 screen, special folders come from $PROGRAMFILES and $STARTMENU, and the
   device ID is made of the bytes of the host name. Strings arrive as UTF-8 (Mono's default). */
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <dlfcn.h>

typedef struct { int left, top, right, bottom; } RECT;

void *SetCursor(void *cursor) { return 0; }
int UpdateWindow(void *hwnd) { return 1; }
int InvalidateRect(void *hwnd, void *rect, int erase) { return 1; }
void *GetForegroundWindow(void) { return 0; }
void *FindWindow(const char *cls, const char *title) { return 0; }
int MoveWindow(void *hwnd, int x, int y, int w, int h, int repaint) { return 1; }
int ShowWindow(void *hwnd, int cmd) { return 1; }
int SendMessage(void *hwnd, int msg, int wparam, int lparam) { return 0; }
int SetForegroundWindow(void *hwnd) { return 1; }
void *GetDesktopWindow(void) { return (void *)1; }
int SipShowIM(int flags) { return 1; }

/* Under Mono a control's handle is its X client window, and that window's X parent is its frame:
   the frame goes into the new parent's window at 0,0. */
void *SetParent(void *child, void *parent)
{
    static void *x11, *display;
    unsigned long root, frame, *children;
    unsigned int count;
    if (!x11 && (x11 = dlopen("libX11.so.6", RTLD_NOW)))
        display = ((void *(*)(const char *))dlsym(x11, "XOpenDisplay"))(0);
    if (!display)
        return 0;
    ((int (*)(void *, unsigned long, unsigned long *, unsigned long *, unsigned long **, unsigned int *))
        dlsym(x11, "XQueryTree"))(display, (unsigned long)child, &root, &frame, &children, &count);
    if (children)
        ((int (*)(void *))dlsym(x11, "XFree"))(children);
    ((int (*)(void *, unsigned long, unsigned long, int, int))dlsym(x11, "XReparentWindow"))(
        display, frame, (unsigned long)parent, 0, 0);
    ((int (*)(void *))dlsym(x11, "XFlush"))(display);
    return 0;
}

int GetClientRect(void *hwnd, RECT *rect)
{
    rect->left = 0; rect->top = 0; rect->right = 240; rect->bottom = 320;
    return 1;
}

/* csidl 38 is Program Files, 11 the Start Menu; the device's own paths otherwise. */
int SHGetSpecialFolderPath(void *hwnd, char *path, int csidl, int create)
{
    const char *env = csidl == 38 ? getenv("PROGRAMFILES") : csidl == 11 ? getenv("STARTMENU") : 0;
    if (!env || !*env)
        env = csidl == 11 ? "\\Windows\\Start Menu" : "\\Program Files";
    strncpy(path, env, 259);
    path[259] = 0;
    return 1;
}

/* The shell has no icons here: no handle is given. */
void *SHGetFileInfo(const char *path, int attributes, void *info, int size, int flags)
{
    memset(info, 0, size);
    return 0;
}

int GetDeviceUniqueID(unsigned char *appData, int appDataLength, int version,
                      unsigned char *output, unsigned int *outputLength)
{
    char host[256] = "";
    unsigned int i, n;
    gethostname(host, sizeof host - 1);
    n = strlen(host);
    if (n > *outputLength) n = *outputLength;
    for (i = 0; i < n; i++) output[i] = (unsigned char)host[i];
    *outputLength = n;
    return 0;
}
