/*
 * Win32 imports for global memory, COM streams over such memory, and finding the window holding
 * the clipboard open.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

internal static class NativeMethods
{
    [DllImport("kernel32.dll", EntryPoint = "GlobalAlloc", ExactSpelling = true, CharSet = CharSet.Auto)]
    public static extern IntPtr GlobalAlloc(int flags, int size);

    [DllImport("kernel32.dll", EntryPoint = "GlobalFree", ExactSpelling = true, CharSet = CharSet.Auto)]
    public static extern IntPtr GlobalFree(HandleRef handle);

    /// <summary>
    /// PreserveSig false turns a failing HRESULT into a thrown exception; deleteOnRelease true
    /// frees the memory when the stream is released.
    /// </summary>
    [DllImport("ole32.dll", EntryPoint = "CreateStreamOnHGlobal", PreserveSig = false)]
    [return: MarshalAs(UnmanagedType.Interface)]
    public static extern IStream CreateStreamOnHGlobal(IntPtr hGlobal, [MarshalAs(UnmanagedType.Bool)] bool deleteOnRelease);

    [DllImport("user32.dll", EntryPoint = "GetOpenClipboardWindow")]
    public static extern IntPtr GetOpenClipboardWindow();
}
