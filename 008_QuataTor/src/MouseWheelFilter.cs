using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using System.Drawing;
using Lantevex.QuataTor.UI.Common.Utilities;

/// <summary>
/// Sends wheel messages to the window under the cursor when that window belongs to the watched
/// control.
/// </summary>
[SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
internal sealed class MouseWheelFilter : IMessageFilter
{
    private readonly Control control;
    public MouseWheelFilter(Control control)
    {
        this.control = control;
    }
    public bool PreFilterMessage(ref Message m)
    {
        // If the application has received a WM_MOUSEWHEEL (0x20A) or WM_MOUSEHWHEEL (0x020E), find the window under the cursor
        if (m.Msg == 0x020A || m.Msg == 0x020E)
        {
            // The wheel message carries the screen cursor position packed in LParam, low word X
            // and high word Y.
            Point pt = new Point(unchecked((int)m.LParam.ToInt64()));
            IntPtr handle = WindowHelper.WindowFromPoint(new WindowHelper.POINT(pt));

            // If the window that received it is not the window under the cursor...
            if (handle != IntPtr.Zero && handle != m.HWnd && (Control.FromHandle(handle) == control || Control.FromChildHandle(handle) == control))
            {
                // Forward the message to the window under the cursor
                WindowHelper.SendMessage(handle, m.Msg, m.WParam, m.LParam);
                // Returning true consumes the original message so the focused window does not
                // scroll as well.
                return true;
            }
        }
        return false;
    }
}
