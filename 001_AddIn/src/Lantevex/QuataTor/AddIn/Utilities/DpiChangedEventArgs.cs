using System;

namespace Lantevex.QuataTor.AddIn.Utilities
{
    /// <summary>
    /// Contains information about a DPI change.
    /// </summary>
    public class DpiChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The values are set only in the constructor, so an instance does not change after it is
        /// created.
        /// </summary>
        private IntPtr _windowHandle;
        private int    _dpiX;
        private int    _dpiY;

        public DpiChangedEventArgs(IntPtr windowHandle, int dpiX, int dpiY)
        {
            WindowHandle = windowHandle;
            DpiX         = dpiX;
            DpiY         = dpiY;
        }

        /// <summary>
        /// Handle of the window that is being moved to a new DPI setting.
        /// </summary>
        public IntPtr WindowHandle 
        {
            get { return _windowHandle; }
            private set { _windowHandle = value; }
        }

        /// <summary>
        /// DPI value on the X axis.
        /// </summary>
        public int DpiX 
        {
            get { return _dpiX; }
            private set { _dpiX = value; }
        }

        /// <summary>
        /// DPI value on the Y axis.
        /// </summary>
        public int DpiY 
        {
            get { return _dpiY; }
            private set { _dpiY = value; }
        }
    }
}
