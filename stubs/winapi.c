/*
 * Stand-in for the Windows API (user32.dll, gdi32.dll, shell32.dll) under Mono on X11.
 * TaskNotifier.exe.config maps those DLLs to this library. Each function does on X what
 * Windows does: an HRGN is a libgdiplus region, as Mono's System.Drawing takes it; a window's
 * region is its X shape; the caption drag moves the window while button 1 is down; clicks go
 * through XTest; SetWindowPos goes through Windows Forms (Control.SetBounds, called through
 * Mono's embedding API) so that the form's bounds are current when it returns.
 */
#include <spawn.h>
#include <stdint.h>
#include <stdlib.h>
#include <unistd.h>
#include <X11/Xlib.h>
#include <X11/extensions/shape.h>
#include <X11/extensions/XTest.h>
#include <mono/metadata/appdomain.h>
#include <mono/metadata/debug-helpers.h>
#include <mono/metadata/image.h>
#include <mono/metadata/object.h>

extern char **environ;

typedef struct { int32_t left, top, right, bottom; } RECT;
typedef struct { uint32_t dwSize, iType, nCount, nRgnSize; RECT rcBound; } RGNDATAHEADER;

/* libgdiplus */
typedef struct { int X, Y, Width, Height; } GpRect;
int GdipCreateRegion(void **region);
int GdipDeleteRegion(void *region);
int GdipSetEmpty(void *region);
int GdipCombineRegionRectI(void *region, const GpRect *rect, int combineMode);
int GdipCreateMatrix(void **matrix);
int GdipDeleteMatrix(void *matrix);
int GdipGetRegionScansCount(void *region, unsigned *count, void *matrix);
int GdipGetRegionScansI(void *region, GpRect *rects, int *count, void *matrix);

#define CombineModeUnion 2
#define NULLREGION 1
#define SIMPLEREGION 2
#define COMPLEXREGION 3
#define SWP_NOSIZE 0x1
#define SWP_NOMOVE 0x2
#define SWP_NOZORDER 0x4
#define SWP_SHOWWINDOW 0x40
#define WM_NCLBUTTONDOWN 0xA1
#define HTCAPTION 2
#define MOUSEEVENTF_LEFTDOWN 0x2
#define MOUSEEVENTF_LEFTUP 0x4
#define MOUSEEVENTF_RIGHTDOWN 0x8
#define MOUSEEVENTF_RIGHTUP 0x10

static Display *display(void)
{
    static Display *d;
    if (!d)
        d = XOpenDisplay(NULL);
    return d;
}

/* A control's handle is its X client window; its parent is the window X moves and shapes. */
static Window outer(void *hWnd)
{
    Window root, parent, *children;
    unsigned n;
    if (!XQueryTree(display(), (Window)hWnd, &root, &parent, &children, &n))
        return (Window)hWnd;
    if (children)
        XFree(children);
    return parent != root ? parent : (Window)hWnd;
}

/* The region's rectangles, untransformed; the caller frees them. */
static GpRect *scans(void *region, int *n)
{
    void *matrix;
    unsigned count = 0;
    GpRect *rects;
    GdipCreateMatrix(&matrix);
    GdipGetRegionScansCount(region, &count, matrix);
    rects = malloc((count + 1) * sizeof(GpRect));
    *n = count;
    GdipGetRegionScansI(region, rects, n, matrix);
    GdipDeleteMatrix(matrix);
    return rects;
}

static MonoObject *invoke(MonoMethod **method, const char *name, void *obj, void **args)
{
    MonoObject *exc = NULL;
    MonoImage *image = mono_image_loaded("System.Windows.Forms");
    if (!*method && image)
        *method = mono_method_desc_search_in_image(mono_method_desc_new(name, 1), image);
    if (!*method)
        return NULL;
    MonoObject *result = mono_runtime_invoke(*method, obj, args, &exc);
    return exc ? NULL : result;
}

void *ExtCreateRegion(int lpx, uint32_t nCount, const unsigned char *lpData)
{
    const RGNDATAHEADER *h = (const RGNDATAHEADER *)lpData;
    const RECT *r;
    void *region;
    if (nCount < sizeof(RGNDATAHEADER) || h->iType != 1 || h->dwSize + h->nCount * sizeof(RECT) > nCount)
        return NULL;
    r = (const RECT *)(lpData + h->dwSize);
    GdipCreateRegion(&region);
    GdipSetEmpty(region);
    for (uint32_t i = 0; i < h->nCount; i++) {
        GpRect g = { r[i].left, r[i].top, r[i].right - r[i].left, r[i].bottom - r[i].top };
        GdipCombineRegionRectI(region, &g, CombineModeUnion);
    }
    return region;
}

int DeleteObject(void *ho)
{
    return GdipDeleteRegion(ho) == 0;
}

int GetRgnBox(void *hrgn, RECT *lprc)
{
    int n;
    GpRect *g = scans(hrgn, &n);
    RECT box = { 0, 0, 0, 0 };
    for (int i = 0; i < n; i++) {
        if (i == 0 || g[i].X < box.left) box.left = g[i].X;
        if (i == 0 || g[i].Y < box.top) box.top = g[i].Y;
        if (i == 0 || g[i].X + g[i].Width > box.right) box.right = g[i].X + g[i].Width;
        if (i == 0 || g[i].Y + g[i].Height > box.bottom) box.bottom = g[i].Y + g[i].Height;
    }
    free(g);
    *lprc = box;
    return n == 0 ? NULLREGION : n == 1 ? SIMPLEREGION : COMPLEXREGION;
}

int SetWindowRgn(void *hWnd, void *hRgn, int bRedraw)
{
    Display *d = display();
    if (!hRgn) {
        XShapeCombineMask(d, outer(hWnd), ShapeBounding, 0, 0, None, ShapeSet);
    } else {
        int n;
        GpRect *g = scans(hRgn, &n);
        XRectangle *x = malloc((n + 1) * sizeof(XRectangle));
        for (int i = 0; i < n; i++) {
            x[i].x = g[i].X;
            x[i].y = g[i].Y;
            x[i].width = g[i].Width;
            x[i].height = g[i].Height;
        }
        XShapeCombineRectangles(d, outer(hWnd), ShapeBounding, 0, 0, x, n, ShapeSet, Unsorted);
        free(x);
        free(g);
        /* The window owns the region now; X keeps the shape, so the region is no longer needed. */
        GdipDeleteRegion(hRgn);
    }
    XFlush(d);
    return 1;
}

int SetWindowPos(void *hWnd, intptr_t hWndInsertAfter, int X, int Y, int cx, int cy, unsigned uFlags)
{
    static MonoMethod *fromHandle, *setBounds, *show;
    void *handle = hWnd;
    void *args1[] = { &handle };
    MonoObject *control = invoke(&fromHandle, "System.Windows.Forms.Control:FromHandle(intptr)", NULL, args1);
    int specified = (uFlags & SWP_NOMOVE ? 0 : 3) | (uFlags & SWP_NOSIZE ? 0 : 12);
    void *args5[] = { &X, &Y, &cx, &cy, &specified };
    if (!control)
        return 0;
    invoke(&setBounds, "System.Windows.Forms.Control:SetBounds(int,int,int,int,System.Windows.Forms.BoundsSpecified)", control, args5);
    if (uFlags & SWP_SHOWWINDOW)
        invoke(&show, "System.Windows.Forms.Control:Show()", control, NULL);
    if (!(uFlags & SWP_NOZORDER))
        XRaiseWindow(display(), outer(hWnd));
    XFlush(display());
    return 1;
}

int ShowWindow(void *hWnd, int nCmdShow)
{
    Window w = outer(hWnd);
    XWindowAttributes a;
    XGetWindowAttributes(display(), w, &a);
    XMapWindow(display(), w);
    XFlush(display());
    return a.map_state != IsUnmapped;
}

int GetWindowRect(void *hWnd, RECT *lpRect)
{
    Display *d = display();
    Window w = outer(hWnd), child;
    XWindowAttributes a;
    int x, y;
    XSync(d, False);
    if (!XGetWindowAttributes(d, w, &a))
        return 0;
    XTranslateCoordinates(d, w, DefaultRootWindow(d), 0, 0, &x, &y, &child);
    lpRect->left = x;
    lpRect->top = y;
    lpRect->right = x + a.width;
    lpRect->bottom = y + a.height;
    return 1;
}

int GetClientRect(void *hWnd, RECT *lpRect)
{
    XWindowAttributes a;
    XSync(display(), False);
    if (!XGetWindowAttributes(display(), (Window)hWnd, &a))
        return 0;
    lpRect->left = lpRect->top = 0;
    lpRect->right = a.width;
    lpRect->bottom = a.height;
    return 1;
}

/* Releases the pointer that Windows Forms holds since the button press; the window that held
 * it, which Windows Forms keeps in XplatUIX11.Grab.Hwnd, is told that it lost the capture. */
int ReleaseCapture(void)
{
    static MonoMethod *ungrab;
    MonoImage *image = mono_image_loaded("System.Windows.Forms");
    void *holder = NULL;
    void *args[] = { &holder };
    if (image) {
        MonoClass *x11 = mono_class_from_name(image, "System.Windows.Forms", "XplatUIX11");
        MonoObject *grab = mono_field_get_value_object(mono_domain_get(),
            mono_class_get_field_from_name(x11, "Grab"), NULL);
        mono_field_get_value(grab, mono_class_get_field_from_name(mono_object_get_class(grab), "Hwnd"), &holder);
    }
    invoke(&ungrab, "System.Windows.Forms.XplatUI:UngrabWindow(intptr)", NULL, args);
    return 1;
}

/* WM_NCLBUTTONDOWN on HTCAPTION: the caption drag, the window following the pointer. Once the
 * pointer moves, the drag holds it, so the button's release ends the drag and reaches no window;
 * a press released in place stays a click. */
int SendMessage(void *hWnd, int Msg, int wParam, int lParam)
{
    Display *d = display();
    Window w = outer(hWnd), root, child;
    XWindowAttributes a;
    int px, py, wx, wy, dx, dy, grabbed = 0;
    unsigned mask;
    if (Msg != WM_NCLBUTTONDOWN || wParam != HTCAPTION)
        return 0;
    XGetWindowAttributes(d, w, &a);
    XQueryPointer(d, DefaultRootWindow(d), &root, &child, &px, &py, &wx, &wy, &mask);
    dx = px - a.x;
    dy = py - a.y;
    while (XQueryPointer(d, DefaultRootWindow(d), &root, &child, &px, &py, &wx, &wy, &mask) && (mask & Button1Mask)) {
        if (!grabbed && (px - dx != a.x || py - dy != a.y))
            grabbed = XGrabPointer(d, DefaultRootWindow(d), False, ButtonReleaseMask, GrabModeAsync,
                GrabModeAsync, None, None, CurrentTime) == GrabSuccess;
        XMoveWindow(d, w, px - dx, py - dy);
        XFlush(d);
        usleep(10000);
    }
    if (grabbed) {
        XUngrabPointer(d, CurrentTime);
        XSync(d, True);
    }
    return 0;
}

int SystemParametersInfo(int uiAction, int uiParam, int pvParam, int fWinIni)
{
    return 1;
}

int SetCursorPos(int X, int Y)
{
    XWarpPointer(display(), None, DefaultRootWindow(display()), 0, 0, 0, 0, X, Y);
    XFlush(display());
    return 1;
}

void mouse_event(uint32_t dwFlags, uint32_t dx, uint32_t dy, uint32_t cButtons, uintptr_t dwExtraInfo)
{
    Display *d = display();
    if (dwFlags & MOUSEEVENTF_LEFTDOWN) XTestFakeButtonEvent(d, 1, True, CurrentTime);
    if (dwFlags & MOUSEEVENTF_LEFTUP) XTestFakeButtonEvent(d, 1, False, CurrentTime);
    if (dwFlags & MOUSEEVENTF_RIGHTDOWN) XTestFakeButtonEvent(d, 3, True, CurrentTime);
    if (dwFlags & MOUSEEVENTF_RIGHTUP) XTestFakeButtonEvent(d, 3, False, CurrentTime);
    XFlush(d);
}

/* Opens the file with the desktop's handler; above 32 means it was started. */
void *ShellExecute(void *hwnd, const char *lpOperation, const char *lpFile,
    const char *lpParameters, const char *lpDirectory, int nShowCmd)
{
    pid_t pid;
    char *argv[] = { "xdg-open", (char *)lpFile, NULL };
    return (void *)(intptr_t)(posix_spawnp(&pid, "xdg-open", NULL, NULL, argv, environ) == 0 ? 42 : 2);
}
