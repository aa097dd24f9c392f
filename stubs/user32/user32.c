/*
 * Win32 stand-in: libuser32.so, which Mono loads for user32.dll on Linux. It replaces the four
 * user32 functions the plug-in calls, on X11: the global low-level mouse hook (SetWindowsHookEx,
 * UnhookWindowsHookEx, CallNextHookEx), which here reports only wheel turns, BringWindowToTop, and
 * GetKeyState for the mouse buttons.
 */
#include <X11/Xlib.h>
#include <X11/extensions/XInput2.h>
#include <poll.h>
#include <pthread.h>

#define WH_MOUSE_LL 14
#define WM_MOUSEWHEEL 0x020A
#define HOOK_ID 1

/* MSLLHOOKSTRUCT: the pointer's screen position, the wheel delta in the high word of mouseData. */
typedef struct
{
    int x, y, mouseData, flags, time;
    void *extraInfo;
} MouseInfo;

typedef int (*HookProc)(int nCode, int wParam, void *lParam);

static HookProc hook_proc;
static Display *hook_display;
static int xi_opcode;
static pthread_t hook_thread;
static volatile int hook_running;

/* Turns raw presses of buttons 4 and 5 into WM_MOUSEWHEEL calls of the hook procedure. */
static void *hook_loop(void *arg)
{
    struct pollfd pfd = { ConnectionNumber(hook_display), POLLIN, 0 };
    (void)arg;
    while (hook_running)
    {
        while (hook_running && XPending(hook_display))
        {
            XEvent ev;
            XNextEvent(hook_display, &ev);
            if (ev.xcookie.type == GenericEvent && ev.xcookie.extension == xi_opcode &&
                XGetEventData(hook_display, &ev.xcookie))
            {
                int button = ((XIRawEvent *)ev.xcookie.data)->detail;
                XFreeEventData(hook_display, &ev.xcookie);
                if (button == 4 || button == 5)
                {
                    Window root, child;
                    int rx = 0, ry = 0, wx, wy;
                    unsigned int mask;
                    XQueryPointer(hook_display, DefaultRootWindow(hook_display), &root, &child,
                                  &rx, &ry, &wx, &wy, &mask);
                    MouseInfo info = { rx, ry, (button == 4 ? 120 : -120) * 65536, 0, 0, 0 };
                    hook_proc(0, WM_MOUSEWHEEL, &info);
                }
            }
        }
        poll(&pfd, 1, 100);
    }
    return 0;
}

int SetWindowsHookEx(int idHook, HookProc lpfn, void *hInstance, int threadId)
{
    (void)hInstance;
    (void)threadId;
    if (idHook != WH_MOUSE_LL || hook_proc)
        return 0;
    hook_display = XOpenDisplay(0);
    if (!hook_display)
        return 0;
    int event, error, major = 2, minor = 0;
    if (!XQueryExtension(hook_display, "XInputExtension", &xi_opcode, &event, &error) ||
        XIQueryVersion(hook_display, &major, &minor) != Success)
    {
        XCloseDisplay(hook_display);
        return 0;
    }
    unsigned char bits[XIMaskLen(XI_LASTEVENT)] = { 0 };
    XIEventMask mask = { XIAllMasterDevices, sizeof bits, bits };
    XISetMask(bits, XI_RawButtonPress);
    XISelectEvents(hook_display, DefaultRootWindow(hook_display), &mask, 1);
    XFlush(hook_display);
    hook_proc = lpfn;
    hook_running = 1;
    pthread_create(&hook_thread, 0, hook_loop, 0);
    return HOOK_ID;
}

int UnhookWindowsHookEx(int idHook)
{
    if (idHook != HOOK_ID || !hook_proc)
        return 0;
    hook_running = 0;
    pthread_join(hook_thread, 0);
    XCloseDisplay(hook_display);
    hook_proc = 0;
    return 1;
}

/* There is no other hook in the chain. */
int CallNextHookEx(int idHook, int nCode, int wParam, void *lParam)
{
    (void)idHook;
    (void)nCode;
    (void)wParam;
    (void)lParam;
    return 0;
}

/* The connection of the calls made on the UI thread. */
static Display *ui_display(void)
{
    static Display *display;
    if (!display)
        display = XOpenDisplay(0);
    return display;
}

/* Raises the top-level window that holds hWnd. */
int BringWindowToTop(void *hWnd)
{
    Display *display = ui_display();
    Window window = (Window)hWnd, root, parent, *children;
    unsigned int count;
    if (!display)
        return 0;
    for (;;)
    {
        if (!XQueryTree(display, window, &root, &parent, &children, &count))
            return 0;
        if (children)
            XFree(children);
        if (parent == root)
            break;
        window = parent;
    }
    XRaiseWindow(display, window);
    XFlush(display);
    return 1;
}

/* The high bit is set while the button is held; of the virtual keys only the mouse buttons
 * (VK_LBUTTON 1, VK_RBUTTON 2, VK_MBUTTON 4), which are all the plug-in asks for, are known. */
short GetKeyState(int nVirtKey)
{
    Display *display = ui_display();
    Window root, child;
    int rx, ry, wx, wy;
    unsigned int mask = 0;
    unsigned int button = nVirtKey == 1 ? Button1Mask : nVirtKey == 2 ? Button3Mask : nVirtKey == 4 ? Button2Mask : 0;
    if (!display || !button)
        return 0;
    XQueryPointer(display, DefaultRootWindow(display), &root, &child, &rx, &ry, &wx, &wy, &mask);
    return (mask & button) ? (short)0x8000 : 0;
}
