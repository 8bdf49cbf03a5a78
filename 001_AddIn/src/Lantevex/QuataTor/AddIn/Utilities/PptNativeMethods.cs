using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.PowerPoint;

namespace Lantevex.QuataTor.AddIn.Utilities
{
    /// <summary>
    /// Provides Platform Invokations for the application.
    /// </summary>
    public static class PptNativeMethods
    {
        /// <summary>
        /// The object ID for AccessibleObjectFromWindow that requests the application's native
        /// object model rather than an accessibility object.
        /// </summary>
        public const uint OBJID_NATIVEOM = 0xFFFFFFF0;
        /// <summary>
        /// The well-known COM interface ID for IDispatch. It is passed as its byte array to the
        /// riid argument.
        /// </summary>
        public static readonly Guid IID_IDispatch = new Guid("{00020400-0000-0000-C000-000000000046}");

        /// <summary>
        /// Gets the object of the requested type for a window.
        /// </summary>
        /// <param name="hwnd">Window.</param>
        /// <param name="dwObjectID">Object type to retrieve from window. Use OBJID_NATIVEOM for the PowerPoint Object Model.</param>
        /// <param name="riid">Interface to retrieve. Use IID_IDispatch for the PowerPoint Object Model.</param>
        /// <returns>
        /// Zero if the function succeeds; an error code if an error occurs or if the window does not support the requested interface.
        /// </returns>
        [DllImport("Oleacc.dll")]
        public static extern int AccessibleObjectFromWindow(IntPtr hwnd, UInt32 dwObjectID, byte[] riid, ref DocumentWindow ptr);
    }
}
