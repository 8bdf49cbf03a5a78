using System;
using System.Windows.Forms;

namespace Lantevex.QuataTor.UI.Common.Utilities
{
    /// <summary>
    /// Runs actions on a control's UI thread.
    /// </summary>
    public static class ControlUtils
    {
        public static void ExecuteThreadSafe(Control control, Action action)
        {
            if (control.InvokeRequired)
                control.Invoke(action);
            else
                action();
        }

        /// <summary>
        /// From another thread the action is queued and the caller does not wait for it.
        /// </summary>
        public static void ExecuteThreadSafeAsync(Control control, Action action)
        {
            if (control.InvokeRequired)
                control.BeginInvoke(action);
            else
                action();
        }

        public static void ChangeCursor(Control control, Cursor cursor, bool includeChildren)
        {
            ExecuteThreadSafe(control, () => SetCursor(control, cursor, includeChildren));
        }

        private static void SetCursor(Control control, Cursor cursor, bool includeChildren)
        {
            // A web browser refuses a cursor.
            if (!(control is WebBrowserBase))
                control.Cursor = cursor;
            if (includeChildren)
                foreach (Control child in control.Controls)
                    SetCursor(child, cursor, true);
        }
    }
}
