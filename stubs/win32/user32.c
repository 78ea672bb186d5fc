/*
 * Stand-in for the parts of Windows' user32 that the library calls, for Linux under X11.
 * Under Mono a WinForms window handle is an X11 window id, so each answer comes from the
 * X server named by DISPLAY: the top-level windows are the children of the root window, a
 * window's parent is its X parent, its class name is WM_CLASS, and its owning process is
 * asked of the X-Resource extension.
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <string.h>
#include <unistd.h>
#include <sys/syscall.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <X11/extensions/XRes.h>

typedef int32_t (*EnumWindowsProc)(uintptr_t hWnd, intptr_t lParam);

static Display *display(void)
{
    static Display *d;
    if (d == NULL)
        d = XOpenDisplay(NULL);
    return d;
}

/* The children of w, bottom to top as X stacks them; the caller frees the list with XFree. */
static int children_of(Window w, Window **children, unsigned int *count, Window *parent)
{
    Window root, p;
    Display *d = display();
    *children = NULL;
    *count = 0;
    if (d == NULL || w == 0 || !XQueryTree(d, w, &root, &p, children, count))
        return 0;
    if (parent != NULL)
        *parent = (p == root) ? 0 : p;
    return 1;
}

int32_t EnumWindows(EnumWindowsProc proc, intptr_t lParam)
{
    Window *children;
    unsigned int count, i;
    int32_t go_on = 1;
    if (display() == NULL || !children_of(DefaultRootWindow(display()), &children, &count, NULL))
        return 0;
    for (i = 0; i < count && go_on; i++)
        go_on = proc(children[i], lParam);
    if (children != NULL)
        XFree(children);
    return go_on;
}

/* Each child, then its own descendants, depth first; stops as soon as proc answers false. */
static int32_t enum_descendants(Window w, EnumWindowsProc proc, intptr_t lParam)
{
    Window *children;
    unsigned int count, i;
    int32_t go_on = 1;
    if (!children_of(w, &children, &count, NULL))
        return 1;
    for (i = 0; i < count && go_on; i++)
    {
        go_on = proc(children[i], lParam);
        if (go_on)
            go_on = enum_descendants(children[i], proc, lParam);
    }
    if (children != NULL)
        XFree(children);
    return go_on;
}

int32_t EnumChildWindows(uintptr_t hWndParent, EnumWindowsProc proc, intptr_t lParam)
{
    return enum_descendants(hWndParent, proc, lParam);
}

/* 0 for a top-level window, whose X parent is the root. */
uintptr_t GetParent(uintptr_t hWnd)
{
    Window *children, parent = 0;
    unsigned int count;
    if (!children_of(hWnd, &children, &count, &parent))
        return 0;
    if (children != NULL)
        XFree(children);
    return parent;
}

/* The class part of WM_CLASS; 0 when the window has none. */
int32_t GetClassName(uintptr_t hWnd, char *className, int32_t maxCount)
{
    XClassHint hint;
    int32_t length = 0;
    if (display() == NULL || hWnd == 0 || maxCount <= 0 || !XGetClassHint(display(), hWnd, &hint))
        return 0;
    if (hint.res_class != NULL)
    {
        length = (int32_t)strlen(hint.res_class);
        if (length > maxCount - 1)
            length = maxCount - 1;
        memcpy(className, hint.res_class, length);
        className[length] = '\0';
        XFree(hint.res_class);
    }
    if (hint.res_name != NULL)
        XFree(hint.res_name);
    return length;
}

/*
 * The process id comes from the X-Resource extension. X11 keeps no thread per window, so a
 * window of the calling process answers the calling thread, and any other window its process's
 * main thread. 0 when the owner is unknown.
 */
uint32_t GetWindowThreadProcessId(uintptr_t hWnd, uint32_t *processId)
{
    XResClientIdSpec spec;
    XResClientIdValue *ids = NULL;
    long count = 0, i;
    pid_t pid = -1;
    if (processId != NULL)
        *processId = 0;
    if (display() == NULL || hWnd == 0)
        return 0;
    spec.client = hWnd;
    spec.mask = XRES_CLIENT_ID_PID_MASK;
    if (XResQueryClientIds(display(), 1, &spec, &count, &ids) != Success)
        return 0;
    for (i = 0; i < count && pid < 0; i++)
        pid = XResGetClientPid(&ids[i]);
    XResClientIdsDestroy(count, ids);
    if (pid <= 0)
        return 0;
    if (processId != NULL)
        *processId = (uint32_t)pid;
    return pid == getpid() ? (uint32_t)syscall(SYS_gettid) : (uint32_t)pid;
}
