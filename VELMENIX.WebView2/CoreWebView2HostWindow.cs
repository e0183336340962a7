using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;

using Microsoft.Web.WebView2.Core;

namespace VELMENIX.WebView2;

/// <summary>
/// Helper class for doing windowed (not visual) WebView2 hosting, using a real win32 HWNDFramework
/// control. This allows whatever layering customers wish in the hosting application while still allowing
/// the scenario to bring the WebView2 high performance rendering system not available to Visual hosting.
/// </summary>
public class CoreWebView2HostWindow : IDisposable
{
    /// <summary>
    /// New HWND windows need a parent. The easiest way to have a new window parented
    /// to another HWND is to supply the parent handle to the constructor.
    /// </summary>
    private readonly IntPtr _originalWndProc;
    private readonly IntPtr _parentHandle;

    /// <summary>
    /// Our <see cref="WndProc"/> needs to be pinned to avoid GC, as well as to our object. This is why
    /// it is not inlined in the constructor.
    /// </summary>
    private readonly WndProcDelegate _wndProcDelegate;

    /// <summary>
    /// SetWindowPos need this in a few places.
    /// </summary>
    private const uint SWP_NOZORDER = 4;

    /// <summary>
    /// SetWindowPos need this in a few places.
    /// </summary>
    private const uint SWP_NOACTIVATE = 16;

    /// <summary>
    /// See SetWindowLongPtr doc for definition on why this is the magic value for WndProc.
    /// </summary>
    private const int GWL_WNDPROC = -4;

    /// <summary>
    /// See MessageHandler doc for definition of WM_PAINT.
    /// </summary>
    private const int WM_PAINT = 15;

    /// <summary>
    /// See MessageHandler doc for definition of WM_SIZE.
    /// </summary>
    private const int WM_SIZE = 5;

    /// <summary>
    /// See MessageHandler doc for definition of WM_PARENTNOTIFY.
    /// </summary>
    private const int WM_PARENTNOTIFY = 0x210;

    /// <summary>
    /// See MessageHandler doc for definition of WM_LBUTTONDOWN.
    /// </summary>
    private const int WM_LBUTTONDOWN = 0x201;

    /// <summary>
    /// See MessageHandler doc for definition of WM_LBUTTONUP.
    /// </summary>
    private const int WM_LBUTTONUP = 0x202;

    /// <summary>
    /// Window handle for Win32 SetParent.
    /// </summary>
    private const int HWND_TOP = 0;

    /// <summary>
    /// Message in Win32 to call for show window.
    /// </summary>
    private const uint WM_SHOWWINDOW = 0x18;

    /// <summary>
    /// Layered window constant.
    /// See https://docs.microsoft.com/en-us/windows/desktop/winmsg/extended-window-styles
    /// </summary>
    private const int WS_EX_LAYERED = 0x00080000;

    /// <summary>
    /// Forwards mouse events to parent window.
    /// See https://docs.microsoft.com/en-us/windows/desktop/winmsg/extended-window-styles
    /// </summary>
    private const int WS_EX_TRANSPARENT = 0x00000020;

    /// <summary>
    /// Win32 layered window considered for alpha.
    /// </summary>
    private const int LWA_ALPHA = 0x00000002;

    /// <summary>
    /// Win32 import for CreateWindowEx.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "CreateWindowEx", SetLastError = true)]
    public static extern IntPtr CreateWindowEx(
        int dwExStyle,
        string lpClassName,
        string lpWindowName,
        int dwStyle,
        int x,
        int y,
        int nWidth,
        int nHeight,
        IntPtr hWndParent,
        IntPtr hMenu,
        IntPtr hInstance,
        IntPtr lpParam
    );

    /// <summary>
    /// Win32 DestroyWindow.
    /// </summary>
    /// <param name="hWnd">Parent.</param>
    [DllImport("user32.dll", EntryPoint = "DestroyWindow", SetLastError = true)]
    public static extern bool DestroyWindow(IntPtr hWnd);

    /// <summary>
    /// Win32 import for SetWindowLongPtr.
    /// </summary>
    /// <param name="hWnd">Parent.</param>
    /// <param name="nIndex">Message type.</param>
    /// <param name="dwNewLong">New Windows proc.</param>
    [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr", SetLastError = true)]
    public static extern IntPtr SetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

    /// <summary>
    /// Win32 import for CallWindowProc.
    /// </summary>
    /// <param name="lpPrevWndFunc">Previous function.</param>
    /// <param name="hWnd">Parent.</param>
    /// <param name="Msg">Message type.</param>
    /// <param name="wParam">Data Information.</param>
    /// <param name="lParam">Data Information.</param>
    [DllImport("user32.dll", EntryPoint = "CallWindowProc", SetLastError = true)]
    public static extern IntPtr CallWindowProc(IntPtr lpPrevWndFunc, IntPtr hWnd, uint Msg, nuint wParam, IntPtr lParam);

    /// <summary>
    /// Sets window bounds and position.
    /// https://docs.microsoft.com/en-us/windows/winos/api/winuser/nf-winuser-setwindowpos.
    /// </summary>
    /// <param name="hWnd">Parent.</param>
    /// <param name="hWndInsertAfter">Window to insert after.</param>
    /// <param name="X">X-coord sent as IN from x axis.</param>
    /// <param name="Y">Y-coord sent as IN from y axis.</param>
    /// <param name="cx">Width in pixels.</param>
    /// <param name="cy">Height in pixels.</param>
    /// <param name="uFlags">Flags.</param>
    [DllImport("user32.dll", EntryPoint = "SetWindowPos", SetLastError = true)]
    public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

    /// <summary>
    /// Win32 import for SetParent.
    /// https://docs.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-setparent.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "SetParent", SetLastError = true)]
    private static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

    /// <summary>
    /// Win32 import for GetWindowRect.
    /// </summary>
    /// <param name="hWnd">Parent.</param>
    /// <param name="lpRect">Rectangle to fill.</param>
    [DllImport("user32.dll", EntryPoint = "GetWindowRect")]
    private static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

    /// <summary>
    /// Win32 import for GetClientRect.
    /// </summary>
    /// <param name="hWnd">Parent.</param>
    /// <param name="lpRect">Rectangle to fill.</param>
    [DllImport("user32.dll", EntryPoint = "GetClientRect")]
    private static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);

    /// <summary>
    /// Win32 import for BeginPaint, https://docs.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-beginpaint.
    /// </summary>
    /// <param name="hWnd">Parent.</param>
    /// <param name="lpPaint">Information about painting area.</param>
    [DllImport("user32.dll", EntryPoint = "BeginPaint", SetLastError = true)]
    public static extern IntPtr BeginPaint(IntPtr hWnd, out PAINTSTRUCT lpPaint);

    /// <summary>
    /// Win32 import for EndPaint, https://docs.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-endpaint.
    /// </summary>
    /// <param name="hWnd">Parent.</param>
    /// <param name="lpPaint">Struct for paint operation.</param>
    [DllImport("user32.dll", EntryPoint = "EndPaint", SetLastError = true)]
    public static extern bool EndPaint(IntPtr hWnd, ref PAINTSTRUCT lpPaint);

    /// <summary>
    /// SetLayeredWindowAttributes, https://docs.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-setlayeredwindowattributes.
    /// </summary>
    /// <param name="hwnd">Parent.</param>
    /// <param name="crKey">COLORREF structure that specifies the transparency color key to be used when composing the layered window.</param>
    /// <param name="bAlpha">Alpha value.</param>
    /// <param name="dwFlags">One or mor types of parameters.</param>
    [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    private static extern bool SetLayeredWindowAttributes(IntPtr hwnd, uint crKey, byte bAlpha, uint dwFlags);

    /// <summary>
    /// Win32 import DefWindowProc - https://docs.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-defwindowproca.
    /// </summary>
    /// <param name="hWnd">Parent.</param>
    /// <param name="Msg">Message.</param>
    /// <param name="wParam">Data Information.</param>
    /// <param name="lParam">Data Information.</param>
    [DllImport("user32.dll", EntryPoint = "DefWindowProc", SetLastError = true)]
    public static extern IntPtr DefWindowProc(IntPtr hWnd, uint Msg, nuint wParam, IntPtr lParam);

    /// <summary>
    /// Win32 import <see href="https://docs.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-setfocus">here.</see>.
    /// </summary>
    /// <param name="hWnd">Parent.</param>
    [DllImport("user32.dll", EntryPoint = "SetFocus")]
    public static extern IntPtr SetFocus(IntPtr hWnd);

    /// <summary>
    /// See IWindowEmbeddingHWNDHost.get_ParentWindow.
    /// The underlying APIs don't sanity check the Hwnd returned, but the EmbeddedBrowserWebView caller will
    /// do a check for zero.
    /// </summary>
    public IntPtr Handle { get; set; }

    /// <summary>
    /// WebView2 environment.
    /// </summary>
    public CoreWebView2Controller WebView2Controller { get; set; }

    /// <summary>
    /// Window handler for frame surface.
    /// This is the window procedure for our windows, and called by both Windows and potentially our UI thread.
    /// On WM_SIZE the hosted controller is resized, and on WM_PAINT the client area is filled with white.
    /// </summary>
    /// <param name="hwnd">Parent.</param>
    /// <param name="msg">Message type.</param>
    /// <param name="wParam">Data Information.</param>
    /// <param name="lParam">Data Information.</param>
    private IntPtr WndProc(IntPtr hwnd, uint msg, nuint wParam, IntPtr lParam)
    {
        // Only WM_SIZE and WM_PAINT get extra handling, and every message, those two included,
        // still goes on to the window's original procedure afterwards.
        switch (msg)
        {
            case WM_SIZE:
                // The controller bounds follow the client area, so the browser always fills this
                // window after it is resized.
                ResizeChildWindow();
                break;
            case WM_PAINT:
                {
                    // The fill uses the whole client rectangle rather than the update region.
                    // BeginPaint/EndPaint are never called here, so the original procedure is
                    // what validates the region afterwards.
                    GetClientRect(hwnd, out var clientRect);

                    // The Graphics object holds a device context for the window, so it is disposed
                    // at the end of each paint to release that context.
                    using (var g = Graphics.FromHwnd(hwnd))
                    {
                        // RECT holds edges, not a size, so width and height are computed. For
                        // example, left 0 and right 800 gives a width of 800.
                        g.FillRectangle(Brushes.White, clientRect.left, clientRect.top, clientRect.right - clientRect.left, clientRect.bottom - clientRect.top);
                    }
                }
                break;

            default:
                break;
        }

        // Forwarding to the procedure that was subclassed keeps the window's own handling, such as
        // erasing, validation and destruction, working for every message.
        return CallWindowProc(_originalWndProc, hwnd, msg, wParam, lParam);
    }

    /// <summary>
    /// Code to adjust from our host window to our parent HWND.
    /// </summary>
    /// <param name="parentHandle">Handle of the parent.</param>
    public void SetParentHandle(IntPtr parentHandle) => SetParent(Handle, parentHandle == IntPtr.Zero ? _parentHandle : parentHandle);

    /// <summary>
    /// Creates a hidden disabled parent and a child window inside it. The child can be moved into a
    /// real parent later with SetParentHandle.
    /// </summary>
    public CoreWebView2HostWindow()
    {
        // The window procedure handles resizing and background painting of the host window.
        _wndProcDelegate = WndProc;

        // We must create a parent, because Windows will automatically return WS_POPUP styles when an HWND with no parent is created.
        _parentHandle = CreateWindowEx(
            0,
            "static",
            String.Empty,
            0x08000000 | 0x01000000, // WS_DISABLED | WS_MAXIMIZE
            0,
            0,
            1,
            1,
            IntPtr.Zero,
            IntPtr.Zero,
            IntPtr.Zero,
            IntPtr.Zero);
        // This check has to run right after CreateWindowEx, because GetLastWin32Error only reports
        // the most recent failed native call.
        if (_parentHandle == IntPtr.Zero) throw new Win32Exception(Marshal.GetLastWin32Error(), "Failed to create temporary parent window.");

        // The child starts out under the temporary parent. Without some parent, Windows would not
        // give it WS_CHILD behaviour.
        Handle = CreateWindowEx(
            0,
            "static",
            String.Empty,
            0x40000000, // WS_CHILD
            0,
            0,
            // Doesn't need to fully overlap parent, and causes trouble if it's initially too large
            800,
            600,
            _parentHandle,
            IntPtr.Zero,
            IntPtr.Zero,
            IntPtr.Zero);
        // If this throws, the temporary parent window has already been created and is not
        // destroyed.
        if (Handle == IntPtr.Zero) throw new Win32Exception(Marshal.GetLastWin32Error(), "Failed to create window.");

        SetAlpha(255);

        // The procedure is swapped in only after the window exists. Messages sent during creation,
        // such as the first WM_SIZE, go to the original "static" procedure. The old pointer is
        // kept so that Dispose can put it back.
        _originalWndProc = SetWindowLongPtr(Handle, GWL_WNDPROC, Marshal.GetFunctionPointerForDelegate(_wndProcDelegate));
    }

    /// <summary>
    /// Parented case.
    /// </summary>
    /// <param name="childHandle">Parented handle.</param>
    public CoreWebView2HostWindow(IntPtr childHandle)
    {
        // The delegate is stored in a field so it stays reachable for as long as this object
        // lives. Native code holds only the raw function pointer, and if the delegate were
        // collected, the next message would call freed code.
        _wndProcDelegate = WndProc;
        // In this constructor the window is supplied by the caller, and _parentHandle stays zero.
        Handle = childHandle;
        // This subclasses the caller's existing window. If it returns zero, Dispose skips
        // restoring the old procedure.
        _originalWndProc = SetWindowLongPtr(Handle, GWL_WNDPROC, Marshal.GetFunctionPointerForDelegate(_wndProcDelegate));
    }

    /// <summary>
    /// Win32 struct for RECT.
    /// Workaround for having System.Drawing Rectangle and Win32 LPRect conflict.
    /// </summary>
    public struct RECT
    {
        /// <summary>
        /// The field order must match the native RECT layout (left, top, right, bottom), because
        /// these values are filled in by GetClientRect.
        /// </summary>
        public int left, top, right, bottom;
    }

    /// <summary>
    /// Logic for resizing a child window.
    /// </summary>
    public void ResizeChildWindow()
    {
        // If GetClientRect fails, the resize is skipped completely, so the controller keeps its
        // previous bounds.
        if (GetClientRect(Handle, out var clientRect))
        {
            // WM_SIZE can arrive before a controller has been assigned. In that case the call does
            // nothing.
            if (WebView2Controller is not null)
            {
                WebView2Controller.Bounds = new(clientRect.left, clientRect.top, clientRect.right - clientRect.left, clientRect.bottom - clientRect.top);
                // Notify parent controller that WndProc topmost parent is positioned or z-ordered
                // this impacts pop-ups.
                WebView2Controller.NotifyParentWindowPositionChanged();
            }
        }
    }

    /// <summary>
    /// Reserved for setting the alpha of the layered window; currently has no effect.
    /// </summary>
    /// <param name="value">The value.</param>
    public void SetAlpha(byte value)
    {
    }

    /// <summary>
    /// SetFocus here sends keyboard focus to the host window, not to the browser content.
    /// </summary>
    public void SetFocus() => SetFocus(Handle);

    /// <summary>
    /// Releases unmanaged and - optionally - managed resources.
    /// </summary>
    public void Dispose()
    {
        // Revert to original window procedure
        if (_originalWndProc != IntPtr.Zero) _ = SetWindowLongPtr(Handle, GWL_WNDPROC, _originalWndProc);

        // The original procedure has already been restored at this point, so the messages produced
        // while the window is destroyed do not reach WndProc.
        _ = DestroyWindow(Handle);
        // In the parented constructor this handle is zero, so the call does nothing.
        _ = DestroyWindow(_parentHandle);
    }

    /// <summary>
    /// Mirrors the native PAINTSTRUCT. BeginPaint and EndPaint are declared but never called in
    /// this class.
    /// </summary>
    public struct PAINTSTRUCT
    {
        public IntPtr hdc;
        public bool fErase;
        public RECT rcPaint;
        public bool fRestore;
        public bool fIncUpdate;
        public byte[] rgbReserved; // BYTE rgbReserved[32] = byte[] length 32
    }

    /// <summary>
    /// This signature must match the native window procedure, since it is passed through
    /// GetFunctionPointerForDelegate.
    /// </summary>
    public delegate IntPtr WndProcDelegate(IntPtr hWnd, uint msg, nuint wParam, IntPtr lParam);
}
