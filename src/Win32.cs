/*
 * Declares the Windows API functions as static extern methods, along with the constants and
 * structs they take, so managed callers can pass values straight to user32, gdi32, shell32 and
 * kernel32. RECT and XFORM are sequential, so they marshal field by field in native order. RGNRECT
 * is a managed box only and is never handed to native code here.
 */
namespace TaskNotifier
{
    using System;
    using System.Drawing.Drawing2D;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Windows API declarations used by SkinDlg: window regions, placement, the caption drag,
    /// the shell and the working set.
    /// </summary>
    public class Win32
    {
        /// <summary>
        /// Send this with HTCAPTION as wParam right after ReleaseCapture, and Windows treats the
        /// press as a press on the title bar, running its own move loop to drag the window.
        /// </summary>
        public const int WM_NCLBUTTONDOWN = 0xA1;
        public const int HTCAPTION = 0x2;
        /// <summary>
        /// Shows a window without activating it, so keyboard focus stays with whatever window had
        /// it.
        /// </summary>
        public const int SW_SHOWNOACTIVATE = 4;

        public enum ShowCommands : int
        {
            SW_SHOWMAXIMIZED = 3
        }

        /// <summary>
        /// Values for SetWindowPos's hWndInsertAfter.
        /// </summary>
        public enum SWP_FLAGS : int
        {
            /// <summary>
            /// In the API a hWndInsertAfter of 0 is HWND_TOP.
            /// </summary>
            NULL = 0,
            /// <summary>
            /// A value of -1 puts the window above all non-topmost windows. The int overload of
            /// SetWindowPos lets this enum's value be passed without building an IntPtr.
            /// </summary>
            HWND_TOPMOST = -1
        }

        /// <summary>
        /// A region's box as origin and size.
        /// </summary>
        public struct RGNRECT
        {
            /// <summary>
            /// Holds an origin plus a size, not far edges, so the right edge is x1 + Width. For
            /// example, x1 10 and Width 373 end at 383.
            /// </summary>
            public int x1;
            public int y1;
            public int Width;
            public int Height;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            /// <summary>
            /// Right and bottom are edges, not sizes, so width is right - left. For example, left
            /// 10 and right 383 give 373.
            /// </summary>
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        /// <summary>
        /// A world transform: eM11..eM22 scale, rotate and shear, eDx and eDy translate.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct XFORM
        {
            public float eM11;
            public float eM12;
            public float eM21;
            public float eM22;
            public float eDx;
            public float eDy;

            /// <summary>
            /// Passes the six fields in GDI order to Matrix(m11, m12, m21, m22, dx, dy). eM11 =
            /// eM22 = 1 with the rest 0 gives the identity.
            /// </summary>
            public static explicit operator Matrix(XFORM xf)
            {
                return new Matrix(xf.eM11, xf.eM12, xf.eM21, xf.eM22, xf.eDx, xf.eDy);
            }
        }

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        [DllImport("user32.dll")]
        public static extern bool SystemParametersInfo(int uiAction, int uiParam, bool pvParam, int fWinIni);

        /// <summary>
        /// After a successful call the system owns hRgn, so the caller must not delete it. bRedraw
        /// repaints the window with its new shape.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int SetWindowRgn(IntPtr hWnd, IntPtr hRgn, bool bRedraw);

        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags);

        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// HandleRef keeps the object that owns the handle alive until the native call returns.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(HandleRef hWnd, out RECT lpRect);

        /// <summary>
        /// lpXform is declared as int, so the only transform that can be passed is 0, meaning none.
        /// lpRgnData holds the raw region bytes and nCount is their length. A region that is not
        /// given to SetWindowRgn must be freed with DeleteObject.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern IntPtr ExtCreateRegion(int lpXform, int nCount, byte[] lpRgnData);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        [DllImport("gdi32.dll")]
        public static extern int GetRgnBox(IntPtr hrgn, out RECT lprc);

        [DllImport("shell32.dll")]
        public static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile,
            string lpParameters, string lpDirectory, ShowCommands nShowCmd);

        /// <summary>
        /// Passing -1 for both sizes asks Windows to trim the process's working set as far as it
        /// can.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool SetProcessWorkingSetSize(IntPtr hProcess, int dwMinimumWorkingSetSize,
            int dwMaximumWorkingSetSize);
    }
}
