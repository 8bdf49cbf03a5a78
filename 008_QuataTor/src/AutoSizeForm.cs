using System;
using System.Windows.Forms;

/// <summary>
/// A form that, with AutoSize, is as wide as its children docked Top or Bottom and at least its MinimumSize, as
/// Windows Forms sizes it. Mono leaves those widths out of the size it sets and ignores MinimumSize there.
/// </summary>
public class AutoSizeForm : Form
{
    protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
    {
        if (AutoSize)
        {
            foreach (Control child in Controls)
                if (child.Visible && child.AutoSize && (child.Dock == DockStyle.Top || child.Dock == DockStyle.Bottom))
                    width = Math.Max(width, SizeFromClientSize(child.PreferredSize).Width + Padding.Horizontal);
            width = Math.Max(width, MinimumSize.Width);
            height = Math.Max(height, MinimumSize.Height);
        }
        base.SetBoundsCore(x, y, width, height, specified);
    }
}
