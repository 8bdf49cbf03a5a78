/*
 * Gives window and device-context calls one entry point that works on both platforms. Each wrapper
 * checks IsWindows and calls the native function there; elsewhere it answers from Windows Forms
 * where it can, or returns IntPtr.Zero. WindowWrapper turns a raw handle into an IWin32Window
 * owner, and ThemeColors holds a shared warning colour.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Lantevex.QuataTor.UI.Common.Utilities
{
    /// <summary>
    /// Window calls of user32/gdi32. Mono has no user32, so there the answers come from Windows Forms, or say that
    /// no window or DC was found.
    /// </summary>
    public static class WindowHelper
    {
        /// <summary>
        /// Read once when the class is first used; only Win32NT counts as Windows.
        /// </summary>
        private static readonly bool IsWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

        /// <summary>
        /// Sequential layout of two ints matches the native POINT that WindowFromPoint takes by
        /// value.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;

            public POINT(Point point)
            {
                X = point.X;
                Y = point.Y;
            }
        }

        public static IntPtr GetActiveWindowHandle()
        {
            if (IsWindows)
                return NativeMethods.GetActiveWindow();
            // Off Windows, the active form stands in for the active window; with no active form
            // the result is IntPtr.Zero.
            Form form = Form.ActiveForm;
            return form == null ? IntPtr.Zero : form.Handle;
        }

        /// <summary>
        /// Returns whether the window was disabled before the call; the fallback does the same for
        /// a handle of a Windows Forms control, and returns false when the handle belongs to no
        /// control.
        /// </summary>
        public static bool EnableWindow(IntPtr handle, bool enable)
        {
            if (IsWindows)
                return NativeMethods.EnableWindow(handle, enable);
            Control control = Control.FromHandle(handle);
            if (control == null)
                return false;
            bool wasDisabled = !control.Enabled;
            control.Enabled = enable;
            return wasDisabled;
        }

        public static IntPtr WindowFromPoint(POINT point)
        {
            // Off Windows no window is ever found at a point.
            return IsWindows ? NativeMethods.WindowFromPoint(point) : IntPtr.Zero;
        }

        public static IntPtr SendMessage(IntPtr handle, int msg, IntPtr wParam, IntPtr lParam)
        {
            return IsWindows ? NativeMethods.SendMessage(handle, msg, wParam, lParam) : IntPtr.Zero;
        }

        public static IntPtr GetDC(IntPtr handle)
        {
            // Off Windows no device context is returned.
            return IsWindows ? NativeMethods.GetDC(handle) : IntPtr.Zero;
        }

        public static int GetDeviceCaps(IntPtr hdc, int index)
        {
            return NativeMethods.GetDeviceCaps(hdc, index);
        }

        public static int ReleaseDC(IntPtr handle, IntPtr hdc)
        {
            // Releases a device context taken with GetDC for the same window handle.
            return NativeMethods.ReleaseDC(handle, hdc);
        }

        private static class NativeMethods
        {
            [DllImport("user32.dll")]
            public static extern IntPtr GetActiveWindow();

            [DllImport("user32.dll")]
            public static extern bool EnableWindow(IntPtr hWnd, bool bEnable);

            [DllImport("user32.dll")]
            public static extern IntPtr WindowFromPoint(POINT point);

            [DllImport("user32.dll")]
            public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

            [DllImport("user32.dll")]
            public static extern IntPtr GetDC(IntPtr hWnd);

            [DllImport("gdi32.dll")]
            public static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

            [DllImport("user32.dll")]
            public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);
        }
    }

    /// <summary>
    /// Lets a raw window handle act as the owner of a message box or dialog.
    /// </summary>
    public sealed class WindowWrapper : IWin32Window
    {
        public WindowWrapper(IntPtr handle)
        {
            Handle = handle;
        }

        public WindowWrapper(int handle) : this(new IntPtr(handle))
        {
        }

        public IntPtr Handle { get; private set; }
    }

    public static class ThemeColors
    {
        public static readonly Color WarningColor = Color.Firebrick;
    }
}
