using System;
using System.Runtime.InteropServices;

namespace Lantevex.QuataTor.Common.Utilities.Native
{
    /// <summary>user32/kernel32 declarations of the window-procedure hook (WH_CALLWNDPROC).</summary>
    public static class NativeMethods
    {
        /// <summary>
        /// Keep the delegate given to SetWindowsHookEx referenced while hooked, or the garbage
        /// collector can collect it while native code still calls it.
        /// </summary>
        public delegate IntPtr CallWndHookProc(int code, IntPtr wParam, IntPtr lParam);

        [StructLayout(LayoutKind.Sequential)]
        public struct CWPSTRUCT
        {
            /// <summary>
            /// Field order must match the Win32 CWPSTRUCT (lParam, wParam, message, hwnd), or the
            /// hook's lParam is read wrongly.
            /// </summary>
            public IntPtr lParam;
            public IntPtr wParam;
            public uint message;
            public IntPtr hwnd;
        }

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SetWindowsHookEx(int idHook, CallWndHookProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        public static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll")]
        public static extern uint GetCurrentThreadId();

        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        public static extern IntPtr GetWindowLong(IntPtr hWnd, int nIndex);

        /// <summary>
        /// This entry point exists only in 64-bit user32; 32-bit processes must call GetWindowLong.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowLongPtr")]
        public static extern IntPtr GetWindowLongPtr(IntPtr hWnd, int nIndex);
    }
}
