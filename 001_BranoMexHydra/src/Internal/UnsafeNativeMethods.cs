/*
 * Declares user32 P/Invoke entry points for reparenting windows, reading key state and sending
 * window messages, plus a dialog-code constant.
 */
using System;
using System.Runtime.InteropServices;

namespace BranoMex.Hydra.Internal
{
    public static class UnsafeNativeMethods
    {
        /// <summary>
        /// GetDialogCode result: the window wants all character input (WM_GETDLGCODE).
        /// </summary>
        public const int DLGC_WANTCHARS = 0x0080;

        [DllImport("user32.dll", CharSet = CharSet.Auto, BestFitMapping = false)]
        public static extern IntPtr GetParent(HandleRef hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Auto, BestFitMapping = false)]
        public static extern IntPtr SetParent(IntPtr hWnd, IntPtr hWndParent);

        /// <summary>
        /// GetKeyState sets the high bit of its result when the key is down, so a negative short
        /// means the key is pressed.
        /// </summary>
        [DllImport("user32.dll", BestFitMapping = false)]
        public static extern short GetKeyState(int key);

        [DllImport("user32.dll", BestFitMapping = false)]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);
    }
}
