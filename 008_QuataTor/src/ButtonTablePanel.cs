using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// A double-buffered table layout panel, so forms that lay out many controls do not flicker.
/// </summary>
internal class ButtonTablePanel : TableLayoutPanel
{
    public ButtonTablePanel()
    {
        SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
    }

    /// <summary>
    /// Counts the controls that span several columns, which Mono's table leaves out of its preferred width.
    /// </summary>
    public override Size GetPreferredSize(Size proposedSize)
    {
        Size size = base.GetPreferredSize(proposedSize);
        foreach (Control control in Controls)
            if (control.Visible && control.AutoSize && GetColumnSpan(control) > 1)
                size.Width = Math.Max(size.Width, control.PreferredSize.Width + control.Margin.Horizontal + Padding.Horizontal);
        return size;
    }
}
