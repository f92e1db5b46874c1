/*
 * Stand-in for user32.dll: a table of windows and, per thread, a chain of WH_CALLWNDPROCRET hooks.
 * It draws nothing and has no message loop. It serves the calls that WindowHook makes, and the
 * host's part that tests and tries use: CreateWindowEx, ShowWindow and MessageBox.
 * Handles are table indexes plus one and are never reused.
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <string.h>
#include <unistd.h>
#include <sys/syscall.h>

#define WH_CALLWNDPROCRET 12
#define GW_HWNDNEXT 2
#define GWL_STYLE (-16)
#define WM_CLOSE 0x10
#define WM_SHOWWINDOW 0x18
#define WM_COMMAND 0x111
#define IDOK 1
#define IDCANCEL 2
#define IDYES 6
#define WS_VISIBLE 0x10000000L
#define WS_POPUPWINDOW 0x80080000L
#define WS_CAPTION 0x00C00000L
#define MAX_ITEMS 1024

typedef intptr_t (*HOOKPROC)(int nCode, intptr_t wParam, intptr_t lParam);

typedef struct
{
    intptr_t lResult;
    intptr_t lParam;
    intptr_t wParam;
    unsigned int message;
    intptr_t hwnd;
} CWPRETSTRUCT;

typedef struct
{
    int alive;
    char caption[256];
    intptr_t parent; /* the parent, or the owner of a top-level window */
    long style;
    unsigned int thread;
    int endedWith; /* the id that ended the window, IDCANCEL when it was closed */
} WINDOW;

typedef struct
{
    int alive;
    int type;
    HOOKPROC proc;
    unsigned int thread;
} HOOK;

static WINDOW windows[MAX_ITEMS];
static int windowCount = 0;
static HOOK hooks[MAX_ITEMS];
static int hookCount = 0;

static WINDOW *Window(intptr_t hwnd)
{
    return hwnd > 0 && hwnd <= windowCount && windows[hwnd - 1].alive ? &windows[hwnd - 1] : NULL;
}

/* The chain of a thread runs from its newest hook to its oldest: the live hook below index 'below'. */
static intptr_t NextHook(intptr_t below, unsigned int thread)
{
    for (intptr_t i = below - 1; i > 0; i--)
        if (hooks[i - 1].alive && hooks[i - 1].type == WH_CALLWNDPROCRET && hooks[i - 1].thread == thread)
            return i;
    return 0;
}

intptr_t GetWindowThreadProcessId(intptr_t hwnd, unsigned int *lpdwProcessId)
{
    WINDOW *window = Window(hwnd);
    if (window == NULL)
        return 0;
    if (lpdwProcessId != NULL)
        *lpdwProcessId = (unsigned int)getpid();
    return window->thread;
}

intptr_t SetWindowsHookEx(int idHook, HOOKPROC lpfn, void *hmod, unsigned int dwThreadId)
{
    if (hookCount == MAX_ITEMS)
        return 0;
    hooks[hookCount] = (HOOK){ 1, idHook, lpfn, dwThreadId };
    return ++hookCount;
}

intptr_t CallNextHookEx(intptr_t hhk, int nCode, intptr_t wParam, intptr_t lParam)
{
    if (hhk <= 0 || hhk > hookCount)
        return 0;
    intptr_t next = NextHook(hhk, hooks[hhk - 1].thread);
    return next == 0 ? 0 : hooks[next - 1].proc(nCode, wParam, lParam);
}

intptr_t UnhookWindowsHookEx(intptr_t hhk)
{
    if (hhk <= 0 || hhk > hookCount || !hooks[hhk - 1].alive)
        return 0;
    hooks[hhk - 1].alive = 0;
    return 1;
}

int GetWindowText(intptr_t hwnd, char *lpString, int nMaxCount)
{
    WINDOW *window = Window(hwnd);
    if (nMaxCount <= 0)
        return 0;
    lpString[0] = '\0';
    if (window == NULL)
        return 0;
    strncat(lpString, window->caption, nMaxCount - 1);
    return (int)strlen(lpString);
}

/* Only GW_HWNDNEXT: the window below in Z order, that is the next older live window of the same parent. */
intptr_t GetWindow(intptr_t hwnd, unsigned int uCmd)
{
    WINDOW *window = Window(hwnd);
    if (window == NULL || uCmd != GW_HWNDNEXT)
        return 0;
    for (intptr_t i = hwnd - 1; i > 0; i--)
        if (windows[i - 1].alive && windows[i - 1].parent == window->parent)
            return i;
    return 0;
}

intptr_t GetParent(intptr_t hwnd)
{
    WINDOW *window = Window(hwnd);
    return window == NULL ? 0 : window->parent;
}

long GetWindowLong(intptr_t hwnd, int nIndex)
{
    WINDOW *window = Window(hwnd);
    return window == NULL || nIndex != GWL_STYLE ? 0 : window->style;
}

/* WM_CLOSE destroys the window; WM_COMMAND with IDOK or IDYES ends it with that id. */
int SendMessage(intptr_t hwnd, unsigned int msg, int wParam, int lParam)
{
    WINDOW *window = Window(hwnd);
    if (window == NULL)
        return 0;
    if (msg == WM_CLOSE)
        window->endedWith = IDCANCEL;
    else if (msg == WM_COMMAND && (wParam == IDOK || wParam == IDYES))
        window->endedWith = wParam;
    else
        return 0;
    window->alive = 0;
    return 0;
}

intptr_t CreateWindowEx(unsigned int dwExStyle, const char *lpClassName, const char *lpWindowName, unsigned int dwStyle,
    int x, int y, int nWidth, int nHeight, intptr_t hWndParent, intptr_t hMenu, intptr_t hInstance, intptr_t lpParam)
{
    if (windowCount == MAX_ITEMS)
        return 0;
    WINDOW *window = &windows[windowCount];
    memset(window, 0, sizeof(WINDOW));
    window->alive = 1;
    strncat(window->caption, lpWindowName == NULL ? "" : lpWindowName, sizeof(window->caption) - 1);
    window->parent = hWndParent;
    window->style = dwStyle;
    window->thread = (unsigned int)syscall(SYS_gettid);
    return ++windowCount;
}

/* Sends WM_SHOWWINDOW through the hook chain of the window's thread; returns whether it was visible before. */
int ShowWindow(intptr_t hwnd, int nCmdShow)
{
    WINDOW *window = Window(hwnd);
    if (window == NULL)
        return 0;
    int wasVisible = (window->style & WS_VISIBLE) != 0;
    if (nCmdShow != 0)
        window->style |= WS_VISIBLE;
    else
        window->style &= ~WS_VISIBLE;
    CWPRETSTRUCT message = { 0, 0, nCmdShow != 0, WM_SHOWWINDOW, hwnd };
    intptr_t first = NextHook(hookCount + 1, window->thread);
    if (first != 0)
        hooks[first - 1].proc(0, 0, (intptr_t)&message);
    return wasVisible;
}

/* Shows a box owned by hWnd and returns the id it was ended with, or 0 when nothing answered it. */
int MessageBox(intptr_t hWnd, const char *lpText, const char *lpCaption, unsigned int uType)
{
    intptr_t box = CreateWindowEx(0, "#32770", lpCaption, WS_POPUPWINDOW | WS_CAPTION, 0, 0, 0, 0, hWnd, 0, 0, 0);
    if (box == 0)
        return 0;
    ShowWindow(box, 1);
    windows[box - 1].alive = 0;
    return windows[box - 1].endedWith;
}
