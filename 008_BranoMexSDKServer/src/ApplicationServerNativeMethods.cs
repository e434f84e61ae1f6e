/*
 * Declares Win32 entry points from shell32, kernel32 and user32 for extracting an associated icon,
 * allocating, attaching and freeing a console, and restoring and focusing a window, together with
 * two constants passed to these calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace BranoMex.SDK.Server
{
  internal static class ApplicationServerNativeMethods
  {
    /// <summary>
    /// Value for the nCmdShow argument of ShowWindow that restores a minimized window.
    /// </summary>
    public const int SW_RESTORE = 9;
    /// <summary>
    /// Passed to AttachConsole to attach to the parent process's console; unchecked turns -1 into
    /// 0xFFFFFFFF.
    /// </summary>
    public const uint ATTACH_PARENT_PROCESS = unchecked((uint)-1);

    [DllImport("shell32.dll")]
    public static extern IntPtr ExtractAssociatedIcon(IntPtr hInst, StringBuilder lpIconPath, out ushort lpiIcon);

    [DllImport("kernel32.dll")]
    public static extern bool AllocConsole();

    [DllImport("kernel32.dll")]
    public static extern bool AttachConsole(uint pid);

    [DllImport("kernel32.dll")]
    public static extern bool FreeConsole();

    [DllImport("user32.dll")]
    public static extern bool SetForegroundWindow(IntPtr hWnd);

    [DllImport("user32.dll")]
    public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
  }
}
