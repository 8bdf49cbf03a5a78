/*
 * Declares the Win32 calls that find the window under a screen point, read its class name and get
 * a PowerPoint DocumentWindow from it through Active Accessibility.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.PowerPoint;

internal static class NativeMethods
{
    public static readonly Guid AccessibleInterfaceId = new Guid(StringResolver.ResolveString(-1104232706));

    [DllImport("user32.dll")]
    public static extern IntPtr WindowFromPoint(NativePoint p);

    /// <summary>
    /// Sequential layout keeps X then Y as two 32-bit ints, matching the POINT structure that
    /// WindowFromPoint takes by value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NativePoint
    {
        public NativePoint(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }
        public int X;
        public int Y;
    }

    [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    public static extern int GetClassName(IntPtr hwnd, System.Text.StringBuilder lpClassName, int nMaxCount);

    [DllImport("Oleacc.dll")]
    public static extern int AccessibleObjectFromWindow(IntPtr hwnd, UInt32 idObject, byte[] pUn, ref Microsoft.Office.Interop.PowerPoint.DocumentWindow ppDoc);
}
