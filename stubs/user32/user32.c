/*
 * Stand-in for the Windows libraries user32.dll and winmm.dll on a Linux machine with an X display.
 * It holds exactly the entry points the project imports through DllImport (mono loads it in their
 * place through the <dllmap> lines of each exe's .config) and does their work on the X display that
 * $DISPLAY names:
 *   window handles are X window ids; the foreground window is the top-level window holding the input
 *   focus (or, when none does, the one under the pointer); its text is _NET_WM_NAME or WM_NAME, its
 *   process _NET_WM_PID or else the X server's record of the client (X-Resource extension);
 *   with no window manager running, SetForegroundWindow also sets _NET_ACTIVE_WINDOW on the root, as
 *   one would (mono's WinForms takes its active form from there);
 *   key input goes out as XTest key events (X keycode = set-1 scan code + 8, as on Xvfb's and evdev's
 *   keymaps; E0 keys through a table), mouse input as XTest pointer events;
 *   key state comes from XQueryKeymap/XQueryPointer; virtual keys, scan codes and characters follow
 *   a US keyboard layout.
 * There is no sound device: the sound calls only tell whether the file is there. No device
 * notification ever arrives. Parameters are laid out as the project's C# declarations marshal them
 * on 64 bits; strings of the ...A entry points are UTF-8, those of the ...W ones UTF-16.
 * Build: gcc -shared -fPIC -O2 -o libuser32.so user32.c -lX11 -lXtst -lXRes
 */
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <X11/Xatom.h>
#include <X11/XKBlib.h>
#include <X11/extensions/XTest.h>
#include <X11/extensions/XRes.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef int BOOL;
typedef uint32_t UINT;
typedef uint16_t WCHAR;
typedef unsigned char BYTE;
typedef void *HWND;

#define E0 0xE000
#define HANDLE(w) ((HWND)(uintptr_t)(w))
#define WINDOW(h) ((Window)(uintptr_t)(h))

/* One connection to the display for every call, taken under the lock. */
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Display *dpy;
static XErrorHandler previous;

/* X errors of this connection are ignored (the call then fails); others go to the handler before. */
static int on_error(Display *d, XErrorEvent *e)
{
    if (d != dpy && previous)
        return previous(d, e);
    return 0;
}

/* Takes the lock and returns the display, opened on first use; NULL when there is none. */
static Display *take(void)
{
    pthread_mutex_lock(&lock);
    if (!dpy)
        dpy = XOpenDisplay(NULL);
    if (dpy) {
        XErrorHandler before = XSetErrorHandler(on_error);
        if (before != on_error)
            previous = before;
    }
    return dpy;
}

static void release(void)
{
    if (dpy)
        XSync(dpy, False);
    pthread_mutex_unlock(&lock);
}

/* ---- windows ---- */

static unsigned char *property(Window w, const char *name, unsigned long *count)
{
    Atom type;
    int format;
    unsigned long n, after;
    unsigned char *data = NULL;
    if (XGetWindowProperty(dpy, w, XInternAtom(dpy, name, False), 0, 65536, False, AnyPropertyType,
                           &type, &format, &n, &after, &data) != Success || type == None) {
        if (data)
            XFree(data);
        return NULL;
    }
    if (count)
        *count = n;
    return data;
}

static int has_property(Window w, const char *name)
{
    unsigned char *data = property(w, name, NULL);
    if (data)
        XFree(data);
    return data != NULL;
}

/* The child of the root window that holds w (w itself when it is one); 0 for the root or an error. */
static Window toplevel(Window w)
{
    Window root, parent, *children;
    unsigned int n;
    while (w) {
        if (!XQueryTree(dpy, w, &root, &parent, &children, &n))
            return 0;
        if (children)
            XFree(children);
        if (w == root)
            return 0;
        if (parent == root)
            return w;
        w = parent;
    }
    return 0;
}

/* The program's window inside a window manager's frame: the first one down with WM_STATE. */
static Window client_below(Window w, int depth)
{
    Window root, parent, *children, found = 0;
    unsigned int n, i;
    if (has_property(w, "WM_STATE"))
        return w;
    if (depth == 0 || !XQueryTree(dpy, w, &root, &parent, &children, &n))
        return 0;
    for (i = 0; i < n && !found; i++)
        found = client_below(children[i], depth - 1);
    if (children)
        XFree(children);
    return found;
}

static Window client(Window w)
{
    Window c;
    if (has_property(w, "_NET_WM_NAME") || has_property(w, "WM_NAME"))
        return w;
    c = client_below(w, 3);
    return c ? c : w;
}

/* The window's title in UTF-8 (to be freed), or NULL. */
static char *title(Window w)
{
    char *text = NULL, **list;
    int n;
    unsigned long count;
    XTextProperty tp;
    unsigned char *name;
    w = client(w);
    if ((name = property(w, "_NET_WM_NAME", &count))) {
        text = strndup((char *)name, count);
        XFree(name);
    } else if (XGetWMName(dpy, w, &tp)) {
        if (Xutf8TextPropertyToTextList(dpy, &tp, &list, &n) >= Success && n > 0) {
            text = strdup(list[0]);
            XFreeStringList(list);
        }
        XFree(tp.value);
    }
    return text;
}

static int viewable(Window w)
{
    XWindowAttributes a;
    return XGetWindowAttributes(dpy, w, &a) && a.map_state == IsViewable;
}

static int iconic(Window w)
{
    unsigned char *state = property(client(w), "WM_STATE", NULL);
    int result = state && ((long *)state)[0] == IconicState;
    if (state)
        XFree(state);
    return result;
}

/* UTF-8 to UTF-16: the units written (no terminator), at most max; counts only when out is NULL. */
static int to_utf16(const char *s, WCHAR *out, int max)
{
    const unsigned char *p = (const unsigned char *)s;
    int n = 0, len, i, units;
    uint32_t c;
    while (*p) {
        if (*p < 0x80) { c = *p; len = 1; }
        else if ((*p & 0xE0) == 0xC0) { c = *p & 0x1F; len = 2; }
        else if ((*p & 0xF0) == 0xE0) { c = *p & 0x0F; len = 3; }
        else { c = *p & 0x07; len = 4; }
        for (i = 1; i < len; i++) {
            if ((p[i] & 0xC0) != 0x80) { c = 0xFFFD; len = i; break; }
            c = (c << 6) | (p[i] & 0x3F);
        }
        p += len;
        units = c >= 0x10000 ? 2 : 1;
        if (out) {
            if (n + units > max)
                break;
            if (units == 2) {
                out[n] = 0xD800 | ((c - 0x10000) >> 10);
                out[n + 1] = 0xDC00 | ((c - 0x10000) & 0x3FF);
            } else {
                out[n] = c;
            }
        }
        n += units;
    }
    return n;
}

HWND GetForegroundWindow(void)
{
    Window focus = 0, root, child;
    int revert, x, y, wx, wy;
    unsigned int mask;
    if (take()) {
        XGetInputFocus(dpy, &focus, &revert);
        focus = focus > PointerRoot ? toplevel(focus) : 0;
        if (!focus && XQueryPointer(dpy, DefaultRootWindow(dpy), &root, &child, &x, &y, &wx, &wy, &mask))
            focus = child;
    }
    release();
    return HANDLE(focus);
}

BOOL SetForegroundWindow(HWND hWnd)
{
    BOOL result = 0;
    Window w;
    XEvent e;
    if (take() && (w = toplevel(WINDOW(hWnd))) && viewable(w)) {
        XRaiseWindow(dpy, w);
        XSetInputFocus(dpy, client(w), RevertToPointerRoot, CurrentTime);
        /* A window manager, where there is one, is asked as well. */
        memset(&e, 0, sizeof e);
        e.xclient.type = ClientMessage;
        e.xclient.window = client(w);
        e.xclient.message_type = XInternAtom(dpy, "_NET_ACTIVE_WINDOW", False);
        e.xclient.format = 32;
        e.xclient.data.l[0] = 2;
        XSendEvent(dpy, DefaultRootWindow(dpy), False, SubstructureRedirectMask | SubstructureNotifyMask, &e);
        if (!has_property(DefaultRootWindow(dpy), "_NET_SUPPORTING_WM_CHECK"))
            XChangeProperty(dpy, DefaultRootWindow(dpy), e.xclient.message_type, XA_WINDOW, 32, PropModeReplace,
                            (unsigned char *)&w, 1);
        result = 1;
    }
    release();
    return result;
}

int GetWindowTextW(HWND hWnd, WCHAR *lpString, int nMaxCount)
{
    int n = 0;
    char *text;
    if (nMaxCount <= 0)
        return 0;
    if (take() && (text = title(WINDOW(hWnd)))) {
        n = to_utf16(text, lpString, nMaxCount - 1);
        free(text);
    }
    lpString[n] = 0;
    release();
    return n;
}

int GetWindowTextLengthW(HWND hWnd)
{
    int n = 0;
    char *text;
    if (take() && (text = title(WINDOW(hWnd)))) {
        n = to_utf16(text, NULL, 0);
        free(text);
    }
    release();
    return n;
}

/* The window's process id through lpdwProcessId; the result stands for the thread id (0: no window). */
UINT GetWindowThreadProcessId(HWND hWnd, UINT *lpdwProcessId)
{
    UINT pid = 0, thread = 0;
    unsigned char *data;
    Window w;
    if (take() && (w = toplevel(WINDOW(hWnd)))) {
        if ((data = property(client(w), "_NET_WM_PID", NULL))) {
            pid = ((long *)data)[0];
            XFree(data);
        } else {
            XResClientIdSpec spec = { w, XRES_CLIENT_ID_PID_MASK };
            XResClientIdValue *ids = NULL;
            long n = 0, i;
            if (XResQueryClientIds(dpy, 1, &spec, &n, &ids) == Success) {
                for (i = 0; i < n; i++)
                    if (XResGetClientPid(&ids[i]) > 0)
                        pid = XResGetClientPid(&ids[i]);
                XResClientIdsDestroy(n, ids);
            }
        }
        thread = pid ? pid : 1;
    }
    release();
    if (lpdwProcessId)
        *lpdwProcessId = pid;
    return thread;
}

BOOL IsWindowVisible(HWND hWnd)
{
    BOOL result = take() && viewable(WINDOW(hWnd));
    release();
    return result;
}

BOOL IsIconic(HWND hWnd)
{
    Window w;
    BOOL result = take() && (w = toplevel(WINDOW(hWnd))) && iconic(w);
    release();
    return result;
}

/* Hides, shows or minimizes the top-level window; the result tells whether it was visible. */
BOOL ShowWindow(HWND hWnd, int nCmdShow)
{
    BOOL was = 0;
    Window w;
    if (take() && (w = toplevel(WINDOW(hWnd)))) {
        was = viewable(w);
        switch (nCmdShow) {
        case 0: /* SW_HIDE */
            XUnmapWindow(dpy, client(w));
            break;
        case 2: case 6: case 7: case 11: /* SW_SHOWMINIMIZED, SW_MINIMIZE, SW_SHOWMINNOACTIVE, SW_FORCEMINIMIZE */
            XIconifyWindow(dpy, client(w), DefaultScreen(dpy));
            break;
        default:
            XMapRaised(dpy, client(w));
            break;
        }
    }
    release();
    return was;
}

typedef struct { int x, y; } POINT;
typedef struct { int left, top, right, bottom; } RECT;
typedef struct {
    UINT length, flags, showCmd;
    POINT ptMinPosition, ptMaxPosition;
    RECT rcNormalPosition;
} WINDOWPLACEMENT;

BOOL GetWindowPlacement(HWND hWnd, WINDOWPLACEMENT *lpwndpl)
{
    BOOL result = 0;
    Window w, child;
    XWindowAttributes a;
    int x, y;
    if (take() && (w = toplevel(WINDOW(hWnd))) && XGetWindowAttributes(dpy, w, &a)) {
        XTranslateCoordinates(dpy, w, a.root, 0, 0, &x, &y, &child);
        lpwndpl->flags = 0;
        lpwndpl->showCmd = iconic(w) ? 2 : 1; /* SW_SHOWMINIMIZED : SW_SHOWNORMAL */
        lpwndpl->ptMinPosition.x = lpwndpl->ptMinPosition.y = -1;
        lpwndpl->ptMaxPosition.x = lpwndpl->ptMaxPosition.y = -1;
        lpwndpl->rcNormalPosition.left = x;
        lpwndpl->rcNormalPosition.top = y;
        lpwndpl->rcNormalPosition.right = x + a.width;
        lpwndpl->rcNormalPosition.bottom = y + a.height;
        result = 1;
    }
    release();
    return result;
}

/* Calls lpEnumFunc for each top-level window, topmost first, until it returns FALSE. */
BOOL EnumWindows(BOOL (*lpEnumFunc)(HWND, intptr_t), intptr_t lParam)
{
    Window root, parent, *children = NULL;
    unsigned int n = 0;
    BOOL go = 1;
    if (take())
        XQueryTree(dpy, DefaultRootWindow(dpy), &root, &parent, &children, &n);
    release();
    while (go && n > 0)
        go = lpEnumFunc(HANDLE(children[--n]), lParam);
    if (children)
        XFree(children);
    return go;
}

/* ---- keys ---- */

/* Scan code of each virtual key on a US keyboard (E0: extended key); 0: none. */
static const uint16_t vk_scan[256] = {
    [0x08] = 0x0E, [0x09] = 0x0F, [0x0C] = 0x4C, [0x0D] = 0x1C, [0x10] = 0x2A, [0x11] = 0x1D,
    [0x12] = 0x38, [0x14] = 0x3A, [0x1B] = 0x01, [0x20] = 0x39,
    [0x21] = E0 | 0x49, [0x22] = E0 | 0x51, [0x23] = E0 | 0x4F, [0x24] = E0 | 0x47, [0x25] = E0 | 0x4B,
    [0x26] = E0 | 0x48, [0x27] = E0 | 0x4D, [0x28] = E0 | 0x50, [0x2C] = E0 | 0x37, [0x2D] = E0 | 0x52,
    [0x2E] = E0 | 0x53,
    ['0'] = 0x0B, ['1'] = 0x02, ['2'] = 0x03, ['3'] = 0x04, ['4'] = 0x05, ['5'] = 0x06, ['6'] = 0x07,
    ['7'] = 0x08, ['8'] = 0x09, ['9'] = 0x0A,
    ['A'] = 0x1E, ['B'] = 0x30, ['C'] = 0x2E, ['D'] = 0x20, ['E'] = 0x12, ['F'] = 0x21, ['G'] = 0x22,
    ['H'] = 0x23, ['I'] = 0x17, ['J'] = 0x24, ['K'] = 0x25, ['L'] = 0x26, ['M'] = 0x32, ['N'] = 0x31,
    ['O'] = 0x18, ['P'] = 0x19, ['Q'] = 0x10, ['R'] = 0x13, ['S'] = 0x1F, ['T'] = 0x14, ['U'] = 0x16,
    ['V'] = 0x2F, ['W'] = 0x11, ['X'] = 0x2D, ['Y'] = 0x15, ['Z'] = 0x2C,
    [0x5B] = E0 | 0x5B, [0x5C] = E0 | 0x5C, [0x5D] = E0 | 0x5D, [0x5F] = E0 | 0x5F,
    [0x60] = 0x52, [0x61] = 0x4F, [0x62] = 0x50, [0x63] = 0x51, [0x64] = 0x4B, [0x65] = 0x4C,
    [0x66] = 0x4D, [0x67] = 0x47, [0x68] = 0x48, [0x69] = 0x49, [0x6A] = 0x37, [0x6B] = 0x4E,
    [0x6D] = 0x4A, [0x6E] = 0x53, [0x6F] = E0 | 0x35,
    [0x70] = 0x3B, [0x71] = 0x3C, [0x72] = 0x3D, [0x73] = 0x3E, [0x74] = 0x3F, [0x75] = 0x40,
    [0x76] = 0x41, [0x77] = 0x42, [0x78] = 0x43, [0x79] = 0x44, [0x7A] = 0x57, [0x7B] = 0x58,
    [0x7C] = 0x64, [0x7D] = 0x65, [0x7E] = 0x66, [0x7F] = 0x67, [0x80] = 0x68, [0x81] = 0x69,
    [0x82] = 0x6A, [0x83] = 0x6B, [0x84] = 0x6C, [0x85] = 0x6D, [0x86] = 0x6E, [0x87] = 0x76,
    [0x90] = 0x45, [0x91] = 0x46,
    [0xA0] = 0x2A, [0xA1] = 0x36, [0xA2] = 0x1D, [0xA3] = E0 | 0x1D, [0xA4] = 0x38, [0xA5] = E0 | 0x38,
    [0xA6] = E0 | 0x6A, [0xA7] = E0 | 0x69, [0xA8] = E0 | 0x67, [0xA9] = E0 | 0x68, [0xAA] = E0 | 0x65,
    [0xAB] = E0 | 0x66, [0xAC] = E0 | 0x32, [0xAD] = E0 | 0x20, [0xAE] = E0 | 0x2E, [0xAF] = E0 | 0x30,
    [0xB0] = E0 | 0x19, [0xB1] = E0 | 0x10, [0xB2] = E0 | 0x24, [0xB3] = E0 | 0x22, [0xB4] = E0 | 0x6C,
    [0xB5] = E0 | 0x6D, [0xB6] = E0 | 0x6B, [0xB7] = E0 | 0x21,
    [0xBA] = 0x27, [0xBB] = 0x0D, [0xBC] = 0x33, [0xBD] = 0x0C, [0xBE] = 0x34, [0xBF] = 0x35,
    [0xC0] = 0x29, [0xDB] = 0x1A, [0xDC] = 0x2B, [0xDD] = 0x1B, [0xDE] = 0x28, [0xE2] = 0x56,
};

/* X keycode of each E0 scan code. */
static const BYTE e0_keycode[128] = {
    [0x10] = 173, [0x19] = 171, [0x1C] = 104, [0x1D] = 105, [0x20] = 121, [0x21] = 148, [0x22] = 172,
    [0x24] = 174, [0x2E] = 122, [0x30] = 123, [0x32] = 180, [0x35] = 106, [0x37] = 107, [0x38] = 108,
    [0x45] = 77, [0x46] = 127, [0x47] = 110, [0x48] = 111, [0x49] = 112, [0x4B] = 113, [0x4D] = 114,
    [0x4F] = 115, [0x50] = 116, [0x51] = 117, [0x52] = 118, [0x53] = 119, [0x5B] = 133, [0x5C] = 134,
    [0x5D] = 135, [0x5E] = 124, [0x5F] = 150, [0x63] = 151, [0x65] = 225, [0x66] = 164, [0x67] = 181,
    [0x68] = 136, [0x69] = 167, [0x6A] = 166, [0x6B] = 165, [0x6C] = 163, [0x6D] = 234,
};

/* Characters of the scan codes up to the space bar, without and with shift. */
static const char us_lower[0x3A] = "\0\0331234567890-=\b\tqwertyuiop[]\r\0asdfghjkl;'`\0\\zxcvbnm,./\0*\0 ";
static const char us_upper[0x3A] = "\0\033!@#$%^&*()_+\b\tQWERTYUIOP{}\r\0ASDFGHJKL:\"~\0|ZXCVBNM<>?\0*\0 ";

#define VK_PAUSE 0x13
#define PAUSE_KEYCODE 127
#define SHIFT_KEYCODE 50

static int scan_keycode(int code)
{
    int scan = code & 0x7F;
    if ((code & 0xFF00) == E0)
        return e0_keycode[scan];
    if (scan >= 0x64 && scan <= 0x6E) /* F13-F23 */
        return scan - 0x64 + 191;
    if (scan == 0x76) /* F24 */
        return 202;
    return scan ? scan + 8 : 0;
}

static int keycode_scan(int keycode)
{
    int i;
    if (keycode > 8 && keycode <= 0x58 + 8)
        return keycode - 8;
    if (keycode >= 191 && keycode <= 201)
        return keycode - 191 + 0x64;
    if (keycode == 202)
        return 0x76;
    for (i = 0; i < 128; i++)
        if (e0_keycode[i] == keycode)
            return E0 | i;
    return 0;
}

static int vk_keycode(int vk)
{
    return (vk & 0xFF) == VK_PAUSE ? PAUSE_KEYCODE : scan_keycode(vk_scan[vk & 0xFF]);
}

static int is_numpad(int vk)
{
    return (vk >= 0x60 && vk <= 0x69) || vk == 0x6E;
}

/* Virtual key of a scan code (E0 for extended); numpad digits only with numlock, as Windows does. */
static int scan_vk(int code, int numlock)
{
    int vk, pass;
    if (numlock && (code & 0xFF00) != E0)
        for (vk = 0x60; vk <= 0x6E; vk++)
            if (is_numpad(vk) && vk_scan[vk] == code)
                return vk;
    for (pass = 0; pass < 2; pass++)
        for (vk = 1; vk < 256; vk++)
            if (!is_numpad(vk) && vk_scan[vk] && (pass ? (vk_scan[vk] & 0xFF) == (code & 0xFF) : vk_scan[vk] == code))
                return vk;
    return 0;
}

static int generic_vk(int vk)
{
    switch (vk) {
    case 0xA0: case 0xA1: return 0x10;
    case 0xA2: case 0xA3: return 0x11;
    case 0xA4: case 0xA5: return 0x12;
    }
    return vk;
}

static int sided_vk(int vk, int code)
{
    switch (generic_vk(vk)) {
    case 0x10: return (code & 0xFF) == 0x36 ? 0xA1 : 0xA0;
    case 0x11: return (code & 0xFF00) == E0 ? 0xA3 : 0xA2;
    case 0x12: return (code & 0xFF00) == E0 ? 0xA5 : 0xA4;
    }
    return vk;
}

static int vk_char(int vk, int shift, int caps)
{
    int scan;
    vk &= 0xFF;
    if (vk >= 0x60 && vk <= 0x69)
        return '0' + vk - 0x60;
    switch (vk) {
    case 0x6A: return '*';
    case 0x6B: return '+';
    case 0x6D: return '-';
    case 0x6E: return '.';
    case 0x6F: return '/';
    }
    scan = vk_scan[vk];
    if (scan >= 0x3A)
        return 0;
    if (vk >= 'A' && vk <= 'Z' && caps)
        shift = !shift;
    return (unsigned char)(shift ? us_upper : us_lower)[scan];
}

/* Virtual key in the low byte, 1 in the high byte for shift; -1 when no key gives ch. */
static short key_of_char(int ch)
{
    int shift, vk;
    for (shift = 0; ch && shift < 2; shift++)
        for (vk = 1; vk < 256; vk++)
            if (vk_char(vk, shift, 0) == ch)
                return (shift << 8) | vk;
    return -1;
}

/* Current state of the keys, indexed by virtual key: 0x80 down, 0x01 toggled (the locks). */
static void key_state(BYTE state[256])
{
    char keys[32];
    Window root, child;
    int x, y, wx, wy, keycode, code, vk;
    unsigned int mask = 0;
    memset(state, 0, 256);
    if (!take()) {
        release();
        return;
    }
    XQueryKeymap(dpy, keys);
    XQueryPointer(dpy, DefaultRootWindow(dpy), &root, &child, &x, &y, &wx, &wy, &mask);
    release();
    for (keycode = 8; keycode < 256; keycode++) {
        if (!(keys[keycode / 8] & (1 << (keycode % 8))))
            continue;
        code = keycode_scan(keycode);
        vk = keycode == PAUSE_KEYCODE ? VK_PAUSE : scan_vk(code, mask & Mod2Mask);
        if (vk) {
            state[vk] |= 0x80;
            state[generic_vk(vk)] |= 0x80;
            state[sided_vk(vk, code)] |= 0x80;
        }
    }
    if (mask & Button1Mask) state[0x01] |= 0x80;
    if (mask & Button3Mask) state[0x02] |= 0x80;
    if (mask & Button2Mask) state[0x04] |= 0x80;
    if (mask & LockMask) state[0x14] |= 0x01;
    if (mask & Mod2Mask) state[0x90] |= 0x01;
}

BOOL GetKeyboardState(BYTE *lpKeyState)
{
    key_state(lpKeyState);
    return 1;
}

short GetAsyncKeyState(int vKey)
{
    BYTE state[256];
    key_state(state);
    return (state[vKey & 0xFF] & 0x80) ? (short)0x8000 : 0;
}

UINT MapVirtualKey(UINT uCode, UINT uMapType)
{
    int code;
    switch (uMapType) {
    case 0: /* MAPVK_VK_TO_VSC */
        return vk_scan[uCode & 0xFF] & 0xFF;
    case 1: /* MAPVK_VSC_TO_VK */
        return generic_vk(scan_vk(uCode & 0xFF, 0));
    case 2: /* MAPVK_VK_TO_CHAR */
        return vk_char(uCode, (uCode & 0xFF) >= 'A' && (uCode & 0xFF) <= 'Z', 0);
    case 3: /* MAPVK_VSC_TO_VK_EX */
        code = (uCode & 0xFF00) == E0 ? (uCode & 0xFFFF) : (uCode & 0xFF);
        return sided_vk(scan_vk(code, 0), code);
    case 4: /* MAPVK_VK_TO_VSC_EX */
        return vk_scan[uCode & 0xFF];
    }
    return 0;
}

void *GetKeyboardLayout(UINT idThread)
{
    return (void *)(uintptr_t)0x04090409;
}

int ToUnicodeEx(UINT wVirtKey, UINT wScanCode, const BYTE *lpKeyState, WCHAR *pwszBuff, int cchBuff,
                UINT wFlags, void *dwhkl)
{
    int ch = vk_char(wVirtKey, lpKeyState[0x10] & 0x80, lpKeyState[0x14] & 0x01);
    if (lpKeyState[0x11] & 0x80) {
        if (lpKeyState[0x12] & 0x80)
            ch = 0;
        else if ((ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z') || ch == '[' || ch == '\\' || ch == ']')
            ch &= 0x1F;
        else if (ch == '\b')
            ch = 0x7F;
        else if (ch == '\r')
            ch = '\n';
        else if (ch != ' ')
            ch = 0;
    }
    if (!ch || cchBuff < 1)
        return 0;
    pwszBuff[0] = ch;
    if (cchBuff > 1)
        pwszBuff[1] = 0;
    return 1;
}

/* ---- input ---- */

#define KEYEVENTF_EXTENDEDKEY 0x1
#define KEYEVENTF_KEYUP 0x2
#define KEYEVENTF_UNICODE 0x4
#define KEYEVENTF_SCANCODE 0x8

static void key(int keycode, int down)
{
    if (keycode)
        XTestFakeKeyEvent(dpy, keycode, down, CurrentTime);
}

/* Types one UTF-16 character: through the US keys where it is on one, else through a spare keycode
   given the character's keysym (X clients that follow keymap changes get it; mono's WinForms, which
   keeps its own layout table, does not). The spare keycodes take turns, so a client that reads the
   mapping of a key only after the next character's mapping was made still reads its own. */
static void type_char(int ch)
{
    static int spares[32], count, turn;
    int spare;
    short vk = key_of_char(ch);
    int keycode, min, max, per, i;
    KeySym sym, *map;
    if (vk != -1) {
        if (vk >> 8)
            key(SHIFT_KEYCODE, 1);
        key(vk_keycode(vk), 1);
        key(vk_keycode(vk), 0);
        if (vk >> 8)
            key(SHIFT_KEYCODE, 0);
        return;
    }
    sym = ch < 0x100 ? (KeySym)ch : (KeySym)(0x01000000 | ch);
    if (!count) {
        XDisplayKeycodes(dpy, &min, &max);
        map = XGetKeyboardMapping(dpy, min, max - min + 1, &per);
        for (keycode = max; keycode >= min && count < 32; keycode--) {
            for (i = 0; i < per && map[(keycode - min) * per + i] == NoSymbol; i++)
                ;
            if (i == per)
                spares[count++] = keycode;
        }
        XFree(map);
    }
    if (!count)
        return;
    spare = spares[turn++ % count];
    {
        KeySym syms[2] = { sym, sym };
        XChangeKeyboardMapping(dpy, spare, 2, syms, 1);
    }
    XSync(dpy, False);
    key(spare, 1);
    key(spare, 0);
}

/* One keyboard input: a virtual key, a scan code (SCANCODE) or a character (UNICODE). */
static void key_input(int vk, int scan, UINT flags)
{
    int down = !(flags & KEYEVENTF_KEYUP);
    if (flags & KEYEVENTF_UNICODE) {
        if (down)
            type_char(scan);
    } else if (flags & KEYEVENTF_SCANCODE) {
        if ((scan & 0xFF00) == E0)
            flags |= KEYEVENTF_EXTENDEDKEY;
        key(scan_keycode((flags & KEYEVENTF_EXTENDEDKEY ? E0 : 0) | (scan & 0x7F)), down);
    } else if (vk) {
        key(vk_keycode(vk), down);
    } else {
        key(scan_keycode((flags & KEYEVENTF_EXTENDEDKEY ? E0 : 0) | (scan & 0x7F)), down);
    }
}

#define MOUSEEVENTF_MOVE 0x0001
#define MOUSEEVENTF_ABSOLUTE 0x8000

/* One mouse input: move (absolute: 0..65535 across the screen), buttons, wheel. */
static void mouse_input(int dx, int dy, int data, UINT flags)
{
    static const struct { UINT flag; int button, down; } buttons[] = {
        { 0x0002, 1, 1 }, { 0x0004, 1, 0 }, { 0x0008, 3, 1 }, { 0x0010, 3, 0 },
        { 0x0020, 2, 1 }, { 0x0040, 2, 0 },
    };
    int i, screen = DefaultScreen(dpy), clicks;
    if (flags & MOUSEEVENTF_MOVE) {
        if (flags & MOUSEEVENTF_ABSOLUTE)
            XTestFakeMotionEvent(dpy, screen,
                                 (int)(((int64_t)dx * DisplayWidth(dpy, screen) + 32768) / 65536),
                                 (int)(((int64_t)dy * DisplayHeight(dpy, screen) + 32768) / 65536), CurrentTime);
        else
            XTestFakeRelativeMotionEvent(dpy, dx, dy, CurrentTime);
    }
    for (i = 0; i < 6; i++)
        if (flags & buttons[i].flag)
            XTestFakeButtonEvent(dpy, buttons[i].button, buttons[i].down, CurrentTime);
    if (flags & 0x0180) /* MOUSEEVENTF_XDOWN, MOUSEEVENTF_XUP: XBUTTON1 is button 8, XBUTTON2 button 9 */
        XTestFakeButtonEvent(dpy, (data & 2) ? 9 : 8, (flags & 0x0080) != 0, CurrentTime);
    if (flags & 0x1800) { /* MOUSEEVENTF_WHEEL (up: button 4), MOUSEEVENTF_HWHEEL (right: button 7) */
        clicks = abs(data) / 120 ? abs(data) / 120 : 1;
        for (i = 0; i < clicks && data; i++) {
            int button = (flags & 0x0800) ? (data > 0 ? 4 : 5) : (data > 0 ? 7 : 6);
            XTestFakeButtonEvent(dpy, button, 1, CurrentTime);
            XTestFakeButtonEvent(dpy, button, 0, CurrentTime);
        }
    }
}

/* INPUT as 64-bit Windows lays it out: the type, then the union at offset 8 (at 4 in the 28-byte
   32-bit layout). MOUSEINPUT: dx, dy, mouseData, dwFlags; KEYBDINPUT: wVk, wScan, dwFlags. */
UINT SendInput(UINT cInputs, const BYTE *pInputs, int cbSize)
{
    UINT i;
    const BYTE *input, *u;
    if (!take()) {
        release();
        return 0;
    }
    for (i = 0; i < cInputs; i++) {
        input = pInputs + (size_t)i * cbSize;
        u = input + (cbSize == 28 ? 4 : 8);
        if (*(const uint32_t *)input == 0) /* INPUT_MOUSE */
            mouse_input(*(const int32_t *)u, *(const int32_t *)(u + 4), *(const int32_t *)(u + 8),
                        *(const uint32_t *)(u + 12));
        else if (*(const uint32_t *)input == 1) /* INPUT_KEYBOARD */
            key_input(*(const uint16_t *)u, *(const uint16_t *)(u + 2), *(const uint32_t *)(u + 4));
    }
    release();
    return cInputs;
}

/* ---- the rest ---- */

BOOL MessageBeep(UINT uType)
{
    if (take())
        XBell(dpy, 0);
    release();
    return 1;
}

UINT RegisterWindowMessageA(const char *lpString)
{
    UINT message = 0;
    if (take())
        message = 0xC000 | (XInternAtom(dpy, lpString, False) & 0x3FFF);
    release();
    return message;
}

/* No device notification ever arrives here; the handle only has to be non-null. */
void *RegisterDeviceNotification(void *hRecipient, void *NotificationFilter, UINT Flags)
{
    return (void *)1;
}

BOOL UnregisterDeviceNotification(void *Handle)
{
    return 1;
}

/* SPI_GETKEYBOARDSPEED (0..31) and SPI_GETKEYBOARDDELAY (0..3) from the X auto-repeat. */
BOOL SystemParametersInfo(UINT uiAction, UINT uiParam, void *pvParam, UINT fWinIni)
{
    unsigned int delay = 0, interval = 0;
    int speed = 31, delay_step = 1;
    if (uiAction != 0x000A && uiAction != 0x0016)
        return 0;
    if (take() && XkbGetAutoRepeatRate(dpy, XkbUseCoreKbd, &delay, &interval) && delay && interval) {
        delay_step = (delay + 125) / 250 - 1;
        delay_step = delay_step < 0 ? 0 : delay_step > 3 ? 3 : delay_step;
        speed = (int)((1000.0 / interval - 2.5) * 31 / 27.5 + 0.5);
        speed = speed < 0 ? 0 : speed > 31 ? 31 : speed;
    }
    release();
    *(UINT *)pvParam = uiAction == 0x000A ? speed : delay_step;
    return 1;
}

/* There is no sound device: a sound file is taken as played when it exists. */
static BOOL sound_file(const char *name)
{
    char *path = strdup(name), *p;
    BOOL found;
    for (p = path; *p; p++)
        if (*p == '\\')
            *p = '/';
    found = access(path, R_OK) == 0;
    free(path);
    return found;
}

BOOL sndPlaySoundA(const char *lpszSound, UINT fuSound)
{
    /* No name stops the sound; SND_MEMORY (4) gives the sound itself. */
    return !lpszSound || (fuSound & 4) || sound_file(lpszSound);
}

BOOL PlaySound(const char *pszSound, short hmod, int64_t fdwSound)
{
    /* SND_MEMORY (4), SND_ALIAS (0x10000) and SND_RESOURCE need no file. */
    return !pszSound || (fdwSound & (4 | 0x10000 | 0x40000)) || sound_file(pszSound);
}
